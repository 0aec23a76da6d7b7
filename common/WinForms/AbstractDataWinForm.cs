using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using DevExpress.XtraGrid.Views.Grid;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;
using IS.DaldeNia.UI.Common.WinControls;

namespace IS.DaldeNia.UI.Common.WinForms
{
    /// <summary>
    /// Основа форм списка записей T: Execute создаёт модель списка (CreateDataViewModel) и показывает в таблице
    /// её DataCollection (строка в фокусе = CurrentItem) с панелью команд из её Bars. В режиме выбора
    /// двойной щелчок или «Выбрать» передаёт запись в callback и закрывает форму; в прочих режимах callback
    /// вызывается при закрытии с текущей записью.
    /// </summary>
    public abstract class AbstractDataWinForm<T> : AbstractViewWinForm, IDataView<T>, IExecutableDataForm<T>, ISaveForm
    {
        private readonly ToolStrip _toolBar = new CommandToolStrip();
        private Action<T> _callback;
        private bool _selectMode;
        private bool _picked;

        /// <summary>Создаёт форму с таблицей и панелью команд (модель создаётся в Execute).</summary>
        protected AbstractDataWinForm()
        {
            DataGrid = new DataGridControl { Dock = DockStyle.Fill, MainView = new GridView { OptionsBehavior = { Editable = false } } };
            DataGrid.DoubleClick += (s, e) => PickCurrent();
            Controls.Add(DataGrid);
            Controls.Add(_toolBar);
        }

        /// <summary>Форма редактирования записи (по умолчанию нет).</summary>
        public virtual IExecutableForm<T> EditForm => null;

        /// <summary>Таблица записей (наследники задают её колонки; без колонок — все свойства записи).</summary>
        protected DataGridControl DataGrid { get; }

        /// <summary>Модель списка, созданная CreateDataViewModel.</summary>
        protected object DataViewModel { get; private set; }

        /// <summary>Открывает список; properties передаются модели без изменений.</summary>
        public void Execute(DataFormExecuteType executeType, Action<T> callback = null, params object[] properties)
        {
            _callback = callback;
            _selectMode = executeType == DataFormExecuteType.Select || executeType == DataFormExecuteType.ExecuteForSelect
                          || executeType == DataFormExecuteType.Creating;
            DataViewModel = CreateDataViewModel(executeType, properties ?? new object[0])
                            ?? throw new InvalidOperationException("Форма " + GetType().Name + " не создала модель представления.");
            var type = DataViewModel.GetType();
            type.GetEvent("ItemSelected")?.AddEventHandler(DataViewModel, new Action<T>(OnItemSelected));
            type.GetEvent("ToolbarCreated")?.AddEventHandler(DataViewModel, new EventHandler((s, e) => BuildToolBar()));
            type.GetMethod("EnsureToolBar", Type.EmptyTypes)?.Invoke(DataViewModel, null);
            var collection = Collection;
            if (collection != null)
            {
                DataGrid.DataSource = collection.SourceCollection;
                DataGrid.SetCollection(collection);
                collection.CurrentChanged += (s, e) => RefreshToolBarState();
            }
            BuildToolBar();
            FormLayoutStore.Restore(this);
            MdiManager.ShowInMainWindow(this);
        }

        /// <summary>Сохраняет положение и размер формы.</summary>
        public void SaveForm()
        {
            FormLayoutStore.Save(this);
        }

        /// <summary>
        /// Создаёт модель списка (наследник AbstractDataViewModel: DataCollection, Bars, SelectCommand, ItemSelected);
        /// по умолчанию — уже заданная DataViewModel.
        /// </summary>
        protected virtual object CreateDataViewModel(DataFormExecuteType executeType, object[] properties)
        {
            return DataViewModel;
        }

        /// <summary>Сохраняет настройки; без выбора в режиме выбора callback не вызывается.</summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            SaveForm();
            base.OnFormClosed(e);
            if (!_picked && !_selectMode && _callback != null)
            {
                _callback(Collection?.CurrentItem is T current ? current : default(T));
            }
        }

        private ICollectionView Collection => DataViewModel?.GetType().GetProperty("DataCollection")?.GetValue(DataViewModel) as ICollectionView;

        private void PickCurrent()
        {
            if (_selectMode)
            {
                (DataViewModel?.GetType().GetProperty("SelectCommand")?.GetValue(DataViewModel) as ICommand)?.Execute(null);
            }
        }

        private void OnItemSelected(T item)
        {
            _picked = true;
            Close();
            _callback?.Invoke(item);
        }

        private void BuildToolBar()
        {
            _toolBar.Items.Clear();
            if (_selectMode)
            {
                _toolBar.Items.Add(new ToolStripButton("Выбрать", null, (s, e) => PickCurrent()));
            }
            var bars = (DataViewModel as AbstractViewModel)?.Bars ?? new System.Collections.ObjectModel.ObservableCollection<BarModel>();
            foreach (var bar in bars)
            {
                if (_toolBar.Items.Count > 0)
                {
                    _toolBar.Items.Add(new ToolStripSeparator());
                }
                _toolBar.Items.AddRange(bar.Commands.Where(c => c != null).Select(CreateItem).ToArray());
            }
            RefreshToolBarState();
        }

        private ToolStripItem CreateItem(MyCommand command)
        {
            var group = command as MyGroupCommand;
            var parentCommand = command as MyParentCommand;
            ToolStripItem item;
            if (group != null)
            {
                var dropDown = new ToolStripDropDownButton();
                dropDown.DropDownItems.AddRange(group.Commands.Where(c => c != null).Select(CreateItem).ToArray());
                item = dropDown;
            }
            else if (parentCommand != null && parentCommand.Type == MyParentCommandType.Color)
            {
                item = new ToolStripLabel { BackColor = parentCommand.Color };
            }
            else
            {
                item = new ToolStripButton();
                item.Click += (s, e) =>
                {
                    command.Execute(null);
                    RefreshToolBarState();
                };
            }
            item.Text = group == null || group.ShowCaption ? command.Caption : null;
            item.Image = command.SmallGlyph;
            item.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            item.Tag = command;
            return item;
        }

        private void RefreshToolBarState()
        {
            foreach (var item in AllItems(_toolBar.Items))
            {
                if (item.Tag is MyCommand command)
                {
                    item.Enabled = command.IsEnabled || command is MyGroupCommand;
                    item.Visible = command.IsVisible;
                }
            }
        }

        private static IEnumerable<ToolStripItem> AllItems(ToolStripItemCollection items)
        {
            return items.Cast<ToolStripItem>().SelectMany(i => new[] { i }.Concat(i is ToolStripDropDownItem d ? AllItems(d.DropDownItems) : new ToolStripItem[0]));
        }

        /// <summary>
        /// Панель команд, которая, закрываясь, отдаёт клавиатуру: Mono после Esc в выпадающем списке оставляет её панели
        /// и после закрытия окна обращается к закрытой панели в цикле сообщений (ObjectDisposedException завершает программу).
        /// </summary>
        private sealed class CommandToolStrip : ToolStrip
        {
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    ProcessDialogKey(Keys.Escape);
                }
                base.Dispose(disposing);
            }
        }
    }
}
