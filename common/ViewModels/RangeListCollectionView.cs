/*
 * Two collection views wrap a caller-owned IList and change it in place. RangeListCollectionView
 * builds on WPF's ListCollectionView, and RangeCollectionView implements ICollectionView by hand
 * with only a current position. Both send every list change through a private Changed step, which
 * refreshes only while CollectionChangedEnabled is true; switching the flag from false to true
 * runs one catch-up refresh. RangeList does the actual replace or append. CollectionHelper
 * switches the flag off around a replacement, then finds the previous current row again by
 * DomainObject Id rather than by reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.UI.Common.ViewModels
{
    /// <summary>
    /// Представление коллекции, меняющее сам переданный ему список (замена, добавление, очистка).
    /// </summary>
    public interface IRangeCollectionView : ICollectionView
    {
        /// <summary>false — изменения списка не обновляют представление до включения.</summary>
        bool CollectionChangedEnabled { get; set; }

        /// <summary>Заменяет содержимое списка элементами items.</summary>
        void Refresh(IEnumerable items);
    }

    /// <summary>ListCollectionView (WPF) над изменяемым списком: сортировка, добавление и удаление через представление.</summary>
    public class RangeListCollectionView : ListCollectionView, IRangeCollectionView
    {
        /// <summary>
        /// The base class exposes the source only as IEnumerable, so this reference is what the add
        /// and clear methods use to edit the list.
        /// </summary>
        private readonly IList _list;
        /// <summary>
        /// While false, Changed skips the refresh and the event, so several edits end in a single
        /// refresh.
        /// </summary>
        private bool _enabled = true;

        /// <summary>Представление над list; list остаётся источником и меняется на месте.</summary>
        public RangeListCollectionView(IList list)
            : base(list)
        {
            _list = list;
        }

        /// <summary>Список заменён, дополнен или очищен.</summary>
        public event Action ListCollectionChanged;

        /// <inheritdoc />
        public bool CollectionChangedEnabled
        {
            get { return _enabled; }
            set
            {
                var wasEnabled = _enabled;
                _enabled = value;
                if (value && !wasEnabled)
                {
                    // Only a false-to-true switch gets here; this one refresh covers every edit
                    // made while disabled.
                    Changed();
                }
            }
        }

        /// <summary>Добавляет элементы в конец списка.</summary>
        public void AddRangeWithoutClear(IEnumerable items)
        {
            // With clear false, items are appended after the existing rows.
            RangeList.Add(_list, items, false);
            Changed();
        }

        /// <summary>Очищает список.</summary>
        public void Clear()
        {
            _list.Clear();
            Changed();
        }

        /// <inheritdoc />
        public void Refresh(IEnumerable items)
        {
            // RangeList copies items before clearing, so passing this view's own list as items
            // keeps its contents instead of emptying it.
            RangeList.Add(_list, items, true);
            Changed();
        }

        private void Changed()
        {
            if (_enabled)
            {
                // Re-reads the list and reapplies the view's sorting before listeners are told.
                Refresh();
                // Raised after the refresh, so handlers see the updated view; never raised while
                // disabled.
                ListCollectionChanged?.Invoke();
            }
        }
    }

    /// <summary>
    /// Представление коллекции без WPF (WindowsBase): текущая строка над изменяемым списком, без сортировки,
    /// фильтра и группировки. Строки списков по умолчанию.
    /// </summary>
    public class RangeCollectionView : IRangeCollectionView
    {
        private readonly IList _list;
        private bool _enabled = true;

        /// <summary>Представление над list; list остаётся источником и меняется на месте.</summary>
        public RangeCollectionView(IList list)
        {
            _list = list;
            // Starts on the first row, or at -1 (before first) when the list is empty.
            CurrentPosition = _list.Count > 0 ? 0 : -1;
        }

        /// <inheritdoc />
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <inheritdoc />
        public event EventHandler CurrentChanged;

        /// <inheritdoc />
        public event CurrentChangingEventHandler CurrentChanging;

        /// <inheritdoc />
        public bool CollectionChangedEnabled
        {
            get { return _enabled; }
            set
            {
                var wasEnabled = _enabled;
                _enabled = value;
                if (value && !wasEnabled)
                {
                    // Here the catch-up is a Reset notification plus restoring the current row
                    // through Refresh().
                    Changed();
                }
            }
        }

        /// <inheritdoc />
        public bool CanFilter => false;

        /// <inheritdoc />
        public bool CanGroup => false;

        /// <inheritdoc />
        public bool CanSort => false;

        /// <inheritdoc />
        public CultureInfo Culture { get; set; }

        /// <inheritdoc />
        public object CurrentItem => CurrentPosition >= 0 && CurrentPosition < _list.Count ? _list[CurrentPosition] : null;

        /// <inheritdoc />
        public int CurrentPosition { get; private set; }

        /// <summary>Фильтр не поддерживается (CanFilter = false).</summary>
        public Predicate<object> Filter
        {
            get { return null; }
            // Any assignment, null included, throws, which matches CanFilter being false.
            set { throw new NotSupportedException("Фильтр не поддерживается."); }
        }

        /// <inheritdoc />
        public ObservableCollection<GroupDescription> GroupDescriptions => null;

        /// <inheritdoc />
        public ReadOnlyObservableCollection<object> Groups => null;

        /// <inheritdoc />
        public bool IsCurrentAfterLast => CurrentPosition >= _list.Count;

        /// <inheritdoc />
        public bool IsCurrentBeforeFirst => CurrentPosition < 0;

        /// <inheritdoc />
        public bool IsEmpty => _list.Count == 0;

        /// <inheritdoc />
        public SortDescriptionCollection SortDescriptions => SortDescriptionCollection.Empty;

        /// <inheritdoc />
        public IEnumerable SourceCollection => _list;

        /// <inheritdoc />
        public void Refresh(IEnumerable items)
        {
            // Same copy-then-replace as the WPF view; Changed then raises Reset unless disabled.
            RangeList.Add(_list, items, true);
            Changed();
        }

        /// <summary>Обновляет представление, сохраняя текущую строку (иначе первая).</summary>
        public void Refresh()
        {
            // The current row is remembered by object, so the cursor follows it: if it was at
            // index 2 and now sits at 0, position becomes 0; if it is gone, the first row is
            // chosen, or -1 for an empty list.
            var current = CurrentItem;
            var index = current == null ? -1 : _list.IndexOf(current);
            // Reset is raised even when the list did not change.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            SetCurrent(index >= 0 ? index : _list.Count > 0 ? 0 : -1);
        }

        /// <inheritdoc />
        public bool Contains(object item) => _list.Contains(item);

        /// <inheritdoc />
        public IDisposable DeferRefresh() => new DeferredRefresh(this);

        /// <inheritdoc />
        public bool MoveCurrentTo(object item) => SetCurrent(item == null ? -1 : _list.IndexOf(item));

        /// <inheritdoc />
        public bool MoveCurrentToFirst() => SetCurrent(_list.Count > 0 ? 0 : -1);

        /// <inheritdoc />
        public bool MoveCurrentToLast() => SetCurrent(_list.Count - 1);

        /// <inheritdoc />
        public bool MoveCurrentToNext() => SetCurrent(Math.Min(CurrentPosition + 1, _list.Count));

        /// <inheritdoc />
        public bool MoveCurrentToPrevious() => SetCurrent(Math.Max(CurrentPosition - 1, -1));

        /// <inheritdoc />
        public bool MoveCurrentToPosition(int position)
        {
            // Both off-row positions, -1 and Count, are accepted.
            if (position < -1 || position > _list.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(position));
            }
            return SetCurrent(position);
        }

        /// <inheritdoc />
        public IEnumerator GetEnumerator() => _list.GetEnumerator();

        private bool SetCurrent(int position)
        {
            if (position != CurrentPosition)
            {
                // The args mark the change as not cancelable, so handlers cannot veto it;
                // CurrentChanged follows only after the position is set.
                CurrentChanging?.Invoke(this, new CurrentChangingEventArgs(false));
                CurrentPosition = position;
                CurrentChanged?.Invoke(this, EventArgs.Empty);
            }
            // True only when the position lands on a non-null item.
            return CurrentItem != null;
        }

        private void Changed()
        {
            if (_enabled)
            {
                // Unlike the WPF view, no separate event is raised; the Reset inside Refresh is
                // the notification.
                Refresh();
            }
        }

        /// <summary>
        /// DeferRefresh returns this; disposing it, as at the end of a using block, runs one
        /// Refresh.
        /// </summary>
        private sealed class DeferredRefresh : IDisposable
        {
            private readonly RangeCollectionView _view;

            public DeferredRefresh(RangeCollectionView view)
            {
                _view = view;
            }

            public void Dispose() => _view.Refresh();
        }
    }

    /// <summary>Обновление представлений списков с сохранением текущей строки (по Id).</summary>
    public static class CollectionHelper
    {
        /// <summary>
        /// Заменяет строки представления элементами items и делает текущей строку с Id записи current
        /// (null — прежней текущей); не найдена и selectFirst — первую.
        /// </summary>
        public static void Refresh(IRangeCollectionView view, IEnumerable items, object current = null, bool selectFirst = false)
        {
            // The Id is taken before the items are replaced; current overrides the view's own row.
            // If neither is a DomainObject, the id is null and only selectFirst can move the
            // cursor.
            var id = IdOf(current ?? view.CurrentItem);
            // Disabled so view.Refresh(items) does not refresh on its own; re-enabling in finally
            // runs the single refresh, even when the replacement throws.
            view.CollectionChangedEnabled = false;
            try
            {
                view.Refresh(items);
            }
            finally
            {
                view.CollectionChangedEnabled = true;
            }
            // Matched by Id: if the old current row had Id 42 and the new items hold another
            // object with Id 42, that object becomes current.
            var row = id == null ? null : view.SourceCollection.Cast<object>().FirstOrDefault(x => IdOf(x) == id);
            if (row != null)
            {
                view.MoveCurrentTo(row);
            }
            else if (selectFirst)
            {
                view.MoveCurrentToFirst();
            }
        }

        /// <summary>Заменяет на месте строку с тем же Id, что у item (порядок и текущая строка сохраняются); новую строку добавляет и делает текущей.</summary>
        public static void RefreshItem(IRangeCollectionView view, object item)
        {
            // A source that is not an IList, or an item without a DomainObject Id, makes this a
            // no-op.
            var list = view.SourceCollection as IList;
            var id = IdOf(item);
            if (list == null || id == null)
            {
                return;
            }
            // Checked before the swap, because afterwards the old current object is no longer in
            // the list.
            var wasCurrent = IdOf(view.CurrentItem) == id;
            for (var i = 0; i < list.Count; i++)
            {
                if (IdOf(list[i]) == id)
                {
                    list[i] = item;
                    view.Refresh();
                    if (wasCurrent)
                    {
                        // For RangeCollectionView, Refresh has just fallen back to the first row
                        // because the old object is gone; this puts the cursor on the replacement.
                        view.MoveCurrentTo(item);
                    }
                    return;
                }
            }
            // No row with that Id exists, so the item is appended and made current.
            list.Add(item);
            view.Refresh();
            view.MoveCurrentTo(item);
        }

        /// <summary>
        /// Null for null or non-DomainObject values, which callers treat as having no identity.
        /// </summary>
        private static long? IdOf(object item) => (item as DomainObject)?.Id;
    }

    internal static class RangeList
    {
        public static void Add(IList list, IEnumerable items, bool clear)
        {
            // Null items count as empty, so with clear true the list ends empty; copying before
            // clearing lets items be the list itself.
            var copy = items == null ? new List<object>() : items.Cast<object>().ToList();
            if (clear)
            {
                list.Clear();
            }
            foreach (var item in copy)
            {
                list.Add(item);
            }
        }
    }
}
