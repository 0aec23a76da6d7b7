/*
 * Keeps a DevExpress grid and a collection view in step in both directions: focusing a row moves
 * the view's CurrentItem, moving CurrentItem focuses the matching row, and a change reported by
 * the collection rebuilds the rows. The _syncing flag stops each side's update from echoing back
 * through the other handler. DataSource must be set before SetCollection, because SetCollection
 * subscribes and then immediately refreshes the rows from it.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;

namespace IS.DaldeNia.UI.Common.WinControls
{
    /// <summary>
    /// Таблица, связанная с представлением коллекции: строка в фокусе и CurrentItem представления
    /// всегда совпадают, изменения коллекции перестраивают строки.
    /// </summary>
    public class DataGridControl : GridControl
    {
        private ICollectionView _collection;
        private GridView _view;
        /// <summary>
        /// True while one side is being updated from the other, so focus or current-item events
        /// caused by that update are ignored.
        /// </summary>
        private bool _syncing;

        /// <summary>Создаёт таблицу; двойной щелчок по строкам поднимает DoubleClick таблицы.</summary>
        public DataGridControl()
        {
            // Forwards DoubleClick from the child controls present after base construction, so a
            // double-click on the rows reaches handlers of the grid's own DoubleClick.
            foreach (Control inner in Controls)
            {
                inner.DoubleClick += (s, e) => OnDoubleClick(e);
            }
        }

        /// <summary>Представление коллекции (WPF) над списком DataSource; задаётся после DataSource.</summary>
        public CollectionView DataCollection
        {
            get { return _collection as CollectionView; }
            set { SetCollection(value); }
        }

        /// <summary>Связывает таблицу с представлением коллекции над списком DataSource (без типов WPF).</summary>
        public void SetCollection(ICollectionView collection)
        {
            // Detach the previous view so it no longer moves focus or triggers rebuilds here.
            if (_collection != null)
            {
                _collection.CurrentChanged -= OnCurrentChanged;
                _collection.CollectionChanged -= OnCollectionChanged;
            }
            _collection = collection;
            if (collection != null)
            {
                collection.CurrentChanged += OnCurrentChanged;
                collection.CollectionChanged += OnCollectionChanged;
            }
            RefreshDataSource();
        }

        /// <summary>Перестраивает строки и ставит фокус на текущую строку коллекции.</summary>
        public override void RefreshDataSource()
        {
            // The rebuild runs with _syncing set, so focus changes caused by reloading rows do not
            // move CurrentItem.
            _syncing = true;
            try
            {
                base.RefreshDataSource();
                // MainView can be replaced, so the FocusedRowChanged handler is moved to the
                // current GridView.
                if (_view != MainView)
                {
                    if (_view != null)
                    {
                        _view.FocusedRowChanged -= OnFocusedRowChanged;
                    }
                    _view = MainView as GridView;
                    if (_view != null)
                    {
                        _view.FocusedRowChanged += OnFocusedRowChanged;
                    }
                }
            }
            finally
            {
                _syncing = false;
            }
            // After the rebuild, if the collection has no current item, the focused row is pushed
            // into it (the first row usually becomes current); otherwise the row holding
            // CurrentItem gets focus.
            if (_collection?.CurrentItem == null)
            {
                OnFocusedRowChanged(this, EventArgs.Empty);
            }
            else
            {
                OnCurrentChanged(this, EventArgs.Empty);
            }
        }

        private void OnCurrentChanged(object sender, EventArgs e)
        {
            if (_syncing || _view == null)
            {
                return;
            }
            _syncing = true;
            try
            {
                object row;
                // Linear scan by row handle from 0 until GetRow returns null; if CurrentItem sits
                // in the third row, handle 2 is focused. If no row matches, the focus stays where
                // it is.
                for (var i = 0; (row = _view.GetRow(i)) != null; i++)
                {
                    if (Equals(row, _collection.CurrentItem))
                    {
                        _view.FocusedRowHandle = i;
                        break;
                    }
                }
            }
            finally
            {
                _syncing = false;
            }
        }

        private void OnFocusedRowChanged(object sender, EventArgs e)
        {
            var row = _view?.GetRow(_view.FocusedRowHandle);
            // Only a real row that differs from CurrentItem moves the collection, and not while a
            // sync is already in progress.
            if (!_syncing && row != null && _collection != null && !Equals(row, _collection.CurrentItem))
            {
                _syncing = true;
                try
                {
                    _collection.MoveCurrentTo(row);
                }
                finally
                {
                    _syncing = false;
                }
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change reported by the view rebuilds all rows and re-syncs the focus.
            RefreshDataSource();
        }
    }
}
