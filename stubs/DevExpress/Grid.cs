// Replacement of the DevExpress grid written for this project on System.Windows.Forms.DataGridView (not DevExpress code).
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid.Columns
{
    /// <summary>Закрепление колонки.</summary>
    public enum FixedStyle { None, Left }

    /// <summary>Колонка таблицы: поле строки (допускается путь "A.B"), подпись, порядок и редактор.</summary>
    public class GridColumn : Component
    {
        /// <summary>Подпись.</summary>
        public string Caption { get; set; }

        /// <summary>Поле или путь к полю строки.</summary>
        public string FieldName { get; set; }

        /// <summary>Имя.</summary>
        public string Name { get; set; }

        /// <summary>Показана ли колонка.</summary>
        public bool Visible { get; set; } = true;

        /// <summary>Порядок показа.</summary>
        public int VisibleIndex { get; set; }

        /// <summary>Ширина (при ColumnAutoWidth — доля ширины).</summary>
        public int Width { get; set; } = 75;

        /// <summary>Редактор ячеек.</summary>
        public RepositoryItem ColumnEdit { get; set; }

        /// <summary>Закрепление (Left — колонка не прокручивается).</summary>
        public FixedStyle Fixed { get; set; }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    /// <summary>Аргументы вывода ячейки.</summary>
    public class RowCellCustomDrawEventArgs : EventArgs
    {
        /// <summary>Создать аргументы.</summary>
        public RowCellCustomDrawEventArgs(object cellValue, string displayText)
        {
            CellValue = cellValue;
            DisplayText = displayText;
        }

        /// <summary>Значение ячейки.</summary>
        public object CellValue { get; }

        /// <summary>Показываемый текст.</summary>
        public string DisplayText { get; set; }
    }

    /// <summary>Обработчик вывода ячейки.</summary>
    public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);

    /// <summary>Представление данных таблицы.</summary>
    public class BaseView : Component, ISupportInitialize
    {
        /// <summary>Имя.</summary>
        public string Name { get; set; }

        /// <summary>Таблица, которой принадлежит представление.</summary>
        public GridControl GridControl { get; set; }

        /// <summary>Начать настройку.</summary>
        public void BeginInit()
        {
        }

        /// <summary>Закончить настройку и перестроить таблицу.</summary>
        public void EndInit()
        {
            if (GridControl?.MainView == this)
            {
                GridControl.RefreshDataSource();
            }
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    /// <summary>Показ подвала групп.</summary>
    public enum GroupFooterShowMode { Hidden, VisibleAlways }

    /// <summary>Рамка фокуса.</summary>
    public enum DrawFocusRectStyle { CellFocus, RowFocus }

    /// <summary>Поведение таблицы.</summary>
    public class GridOptionsBehavior
    {
        /// <summary>Можно редактировать ячейки.</summary>
        public bool Editable { get; set; } = true;

        /// <summary>Только чтение.</summary>
        public bool ReadOnly { get; set; }
    }

    /// <summary>Вид таблицы.</summary>
    public class GridOptionsView
    {
        /// <summary>Колонки растягиваются по ширине таблицы.</summary>
        public bool ColumnAutoWidth { get; set; } = true;

        /// <summary>Кнопки детализации (детализации нет).</summary>
        public bool ShowDetailButtons { get; set; } = true;

        /// <summary>Панель группировки (группировки нет).</summary>
        public bool ShowGroupPanel { get; set; } = true;
    }

    /// <summary>Выделение в таблице.</summary>
    public class GridOptionsSelection
    {
        /// <summary>Выделять ячейку в фокусе (false — выделяется строка).</summary>
        public bool EnableAppearanceFocusedCell { get; set; } = true;
    }

    /// <summary>Табличное представление: колонки, параметры и строка в фокусе.</summary>
    public class GridView : BaseView
    {
        /// <summary>Колонки.</summary>
        public AddRangeCollection<GridColumn> Columns { get; } = new AddRangeCollection<GridColumn>();

        /// <summary>Показ подвала групп.</summary>
        public GroupFooterShowMode GroupFooterShowMode { get; set; }

        /// <summary>Рамка фокуса (RowFocus — выделяется строка).</summary>
        public DrawFocusRectStyle FocusRectStyle { get; set; } = DrawFocusRectStyle.CellFocus;

        /// <summary>Поведение.</summary>
        public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();

        /// <summary>Вид.</summary>
        public GridOptionsView OptionsView { get; } = new GridOptionsView();

        /// <summary>Выделение.</summary>
        public GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();

        /// <summary>Вывод ячейки: можно заменить текст.</summary>
        public event RowCellCustomDrawEventHandler CustomDrawCell;

        /// <summary>Строка в фокусе сменилась.</summary>
        public event EventHandler FocusedRowChanged;

        /// <summary>Номер строки в фокусе (-1 — нет).</summary>
        public int FocusedRowHandle
        {
            // With no grid or no current cell the handle here is -1, while DevExpress reports
            // GridControl.InvalidRowHandle in that case; a handle set below that lies outside
            // 0..RowCount-1, or set when no column is visible, is silently ignored.
            get => GridControl?.FocusedRow ?? -1;
            set
            {
                if (GridControl != null)
                {
                    GridControl.FocusedRow = value;
                }
            }
        }

        /// <summary>Строка источника данных по номеру (null — нет такой).</summary>
        public object GetRow(int rowHandle)
        {
            return GridControl?.GetRow(rowHandle);
        }

        /// <summary>Поднять FocusedRowChanged.</summary>
        protected internal virtual void OnFocusedRowChanged(EventArgs e)
        {
            // The event here is a plain EventHandler raised with EventArgs.Empty, whereas
            // DevExpress raises FocusedRowChanged with FocusedRowChangedEventArgs carrying the
            // previous and the new row handle.
            FocusedRowChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Only the display text can be changed through CustomDrawCell in this stub, and the
        /// handler runs from cell formatting rather than painting; the DevExpress event args also
        /// carry graphics, bounds, appearance and a Handled flag for drawing the cell yourself.
        /// </summary>
        internal string GetCellText(object cellValue, string text)
        {
            var handler = CustomDrawCell;
            if (handler == null)
            {
                return text;
            }
            var e = new RowCellCustomDrawEventArgs(cellValue, text);
            handler(this, e);
            return e.DisplayText;
        }

        internal void PopulateColumns(Type itemType)
        {
            if (itemType == null)
            {
                return;
            }
            if (MemberPath.IsSimple(itemType))
            {
                Columns.Add(new GridColumn { Caption = "Значение", FieldName = "", Name = "colValue" });
                return;
            }
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(itemType))
            {
                if (property.IsBrowsable)
                {
                    Columns.Add(new GridColumn { Caption = property.DisplayName, FieldName = property.Name, Name = "col" + property.Name, VisibleIndex = Columns.Count });
                }
            }
        }
    }
}

namespace DevExpress.XtraGrid
{
    /// <summary>Редакторы ячеек таблицы.</summary>
    public class RepositoryItemCollection : AddRangeCollection<RepositoryItem>
    {
        /// <summary>Редактор по имени (null — нет такого).</summary>
        public RepositoryItem this[string name] => this.FirstOrDefault(i => i.Name == name);
    }

    /// <summary>Таблица: строки DataSource в колонках MainView; ячейки со списочным ColumnEdit правятся выпадающим списком.</summary>
    public class GridControl : Control, ISupportInitialize
    {
        private readonly System.Windows.Forms.DataGridView _grid = new System.Windows.Forms.DataGridView
        {
            Dock = DockStyle.Fill,
            VirtualMode = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false,
            RowHeadersWidth = 24,
            BackgroundColor = System.Drawing.SystemColors.Window
        };
        private object _dataSource;
        private IList _rows = new ArrayList();
        private BaseView _mainView;
        private BaseEdit _editor;
        private int _initCount;
        private int _focusedRow = -1;

        /// <summary>Создать таблицу.</summary>
        public GridControl()
        {
            Controls.Add(_grid);
            _grid.CellValueNeeded += (s, e) => e.Value = MemberPath.GetValue(GetRow(e.RowIndex), ColumnAt(e.ColumnIndex).FieldName);
            _grid.CellValuePushed += OnCellValuePushed;
            _grid.CellFormatting += OnCellFormatting;
            _grid.CellClick += OnCellClick;
            _grid.CurrentCellChanged += OnCurrentCellChanged;
            _grid.DataError += (s, e) => e.ThrowException = false;
            _grid.Scroll += (s, e) => CloseEditor();
        }

        /// <summary>Источник строк: список, BindingSource или IListSource.</summary>
        public object DataSource
        {
            get => _dataSource;
            set
            {
                if (_dataSource is IBindingList oldList)
                {
                    oldList.ListChanged -= OnListChanged;
                }
                _dataSource = value;
                if (value is IBindingList newList)
                {
                    newList.ListChanged += OnListChanged;
                }
                RefreshDataSource();
            }
        }

        /// <summary>Главное представление.</summary>
        public BaseView MainView
        {
            get => _mainView;
            set
            {
                _mainView = value;
                if (value != null)
                {
                    value.GridControl = this;
                }
                RefreshDataSource();
            }
        }

        /// <summary>Редакторы ячеек.</summary>
        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();

        /// <summary>Все представления таблицы.</summary>
        public AddRangeCollection<BaseView> ViewCollection { get; } = new AddRangeCollection<BaseView>();

        internal int FocusedRow
        {
            get => _grid.CurrentCell?.RowIndex ?? -1;
            set
            {
                var column = _grid.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.Visible);
                if (column != null && value >= 0 && value < _grid.RowCount)
                {
                    _grid.CurrentCell = _grid[column.Index, value];
                }
            }
        }

        /// <summary>Начать настройку.</summary>
        public void BeginInit()
        {
            _initCount++;
        }

        /// <summary>Закончить настройку и построить таблицу.</summary>
        public void EndInit()
        {
            if (_initCount > 0 && --_initCount == 0)
            {
                RefreshDataSource();
            }
        }

        /// <summary>Перечитать источник данных и перестроить колонки и строки.</summary>
        public virtual void RefreshDataSource()
        {
            _rows = MemberPath.ToList(_dataSource);
            if (_initCount > 0)
            {
                return;
            }
            CloseEditor();
            var view = _mainView as GridView;
            var itemType = MemberPath.ItemType(_dataSource);
            _grid.RowCount = 0;
            _grid.Columns.Clear();
            if (view == null)
            {
                return;
            }
            if (view.Columns.Count == 0)
            {
                view.PopulateColumns(itemType);
            }
            _grid.ReadOnly = !view.OptionsBehavior.Editable || view.OptionsBehavior.ReadOnly;
            _grid.SelectionMode = _grid.ReadOnly || view.FocusRectStyle == DrawFocusRectStyle.RowFocus || !view.OptionsSelection.EnableAppearanceFocusedCell
                ? DataGridViewSelectionMode.FullRowSelect : DataGridViewSelectionMode.CellSelect;
            // ShowGroupPanel, ShowDetailButtons and GroupFooterShowMode are never read, so no
            // group panel, detail buttons or group footers appear whatever their values, unlike
            // DevExpress, where the group panel is shown by default.
            _grid.AutoSizeColumnsMode = view.OptionsView.ColumnAutoWidth ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
            foreach (var column in view.Columns.Where(c => c.Visible).OrderBy(c => c.Fixed == FixedStyle.Left ? 0 : 1).ThenBy(c => c.VisibleIndex))
            {
                var property = MemberPath.Find(itemType, column.FieldName);
                var type = property == null ? null : Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                DataGridViewColumn gridColumn = type == typeof(bool) ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
                gridColumn.HeaderText = column.Caption ?? column.FieldName;
                gridColumn.Name = column.Name;
                gridColumn.Tag = column;
                gridColumn.Width = Math.Max(column.Width, 20);
                gridColumn.FillWeight = Math.Max(column.Width, 1);
                // Columns cannot be sorted by clicking their headers here, while a DevExpress grid
                // sorts on a header click by default.
                gridColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
                gridColumn.ReadOnly = property == null || property.IsReadOnly || column.FieldName.Contains('.') || column.ColumnEdit is RepositoryItemLookUpEditBase;
                _grid.Columns.Add(gridColumn);
            }
            foreach (DataGridViewColumn gridColumn in _grid.Columns)
            {
                gridColumn.Frozen = ((GridColumn)gridColumn.Tag).Fixed == FixedStyle.Left;
            }
            _grid.RowCount = _rows.Count;
            _grid.Invalidate();
        }

        internal object GetRow(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < _rows.Count ? _rows[rowHandle] : null;
        }

        private GridColumn ColumnAt(int index)
        {
            return (GridColumn)_grid.Columns[index].Tag;
        }

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                _grid.Invalidate();
            }
            else
            {
                RefreshDataSource();
            }
        }

        private void OnCellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            try
            {
                MemberPath.SetValue(GetRow(e.RowIndex), ColumnAt(e.ColumnIndex).FieldName, e.Value);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex.InnerException is FormatException)
            {
                _grid.InvalidateCell(e.ColumnIndex, e.RowIndex);
            }
        }

        private void OnCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            var column = ColumnAt(e.ColumnIndex);
            if (e.RowIndex < 0 || e.Value is bool)
            {
                return;
            }
            var text = Convert.ToString(e.Value, CultureInfo.CurrentCulture);
            if (column.ColumnEdit is RepositoryItemLookUpEditBase lookUp)
            {
                var row = MemberPath.ToList(lookUp.DataSource).Cast<object>().FirstOrDefault(r => Equals(lookUp.GetValue(r), e.Value));
                text = row != null ? lookUp.GetRowText(row) : lookUp.GetDisplayText(e.Value, e.Value == null ? lookUp.NullText : text);
            }
            else if (column.ColumnEdit != null)
            {
                text = column.ColumnEdit.GetDisplayText(e.Value, text);
            }
            e.Value = (_mainView as GridView)?.GetCellText(e.Value, text) ?? text;
            e.FormattingApplied = true;
        }

        private void OnCellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0 || _grid.ReadOnly)
            {
                return;
            }
            var column = ColumnAt(e.ColumnIndex);
            var editor = column.ColumnEdit?.CreateEditor();
            if (editor == null)
            {
                return;
            }
            CloseEditor();
            var row = GetRow(e.RowIndex);
            editor.Bounds = _grid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
            editor.EditValue = MemberPath.GetValue(row, column.FieldName);
            editor.EditValueChanged += (s, a) =>
            {
                MemberPath.SetValue(row, column.FieldName, editor.EditValue);
                _grid.InvalidateRow(e.RowIndex);
            };
            editor.Leave += (s, a) => BeginInvoke((Action)CloseEditor);
            _editor = editor;
            _grid.Controls.Add(editor);
            editor.Focus();
            editor.ShowPopup();
        }

        private void CloseEditor()
        {
            var editor = _editor;
            if (editor == null)
            {
                return;
            }
            _editor = null;
            _grid.Controls.Remove(editor);
            editor.Dispose();
        }

        private void OnCurrentCellChanged(object sender, EventArgs e)
        {
            if (FocusedRow != _focusedRow)
            {
                _focusedRow = FocusedRow;
                (_mainView as GridView)?.OnFocusedRowChanged(EventArgs.Empty);
            }
        }
    }
}
