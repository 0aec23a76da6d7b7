/*
 * Builds a two-tab window for the document store in code. The store tab stacks the regional and
 * inspection remains grids above a tickable document grid with its toolbar, inspectorate pickers
 * and period fields. The search tab holds search criteria, a toolbar and a tickable result grid.
 * CreateDataViewModel creates the view model from the region flag and wires every control to it.
 * Text and date fields are bound by property name, combo choices go back through callbacks, and
 * view model events trigger bulk ticking and committing of pending edits. Static helpers build the
 * grids and combos and reach each grid's inner DataGridView.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.Views;
using IS.DaldeNia.UI.Common.WinControls;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;
using IS.DaldeNia.UI.SpecialDocument.Views;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Склад бланков (остатки региона и инспекций, бланки инспекции за период) и поиск бланков по инспекциям;
    /// первый параметр Execute — true для склада региона.
    /// </summary>
    public class SpecialDocumentStoreWinForm : AbstractDataWinForm<Platform.Core.Data.SpecialDocument>, ISpecialDocumentStore
    {
        /// <summary>
        /// Pipe-separated pairs of field name and header, split in Grid. Pick is the only column
        /// users may edit.
        /// </summary>
        private const string FormColumns = "Pick|Выбор|Name|Наименование|Serie|Серия|NumberWithMask|Номер|State|Статус|ChangeDate|Дата статуса|InspectorateCode|Инспекция|InspectorName|Сотрудник|PersonName|Получатель|Price|Цена|NoUsmt|Не передавать в УСМТ";
        /// <summary>
        /// Remains rows describe number ranges (StartNumber to EndNumber) rather than single
        /// documents.
        /// </summary>
        private const string RemainsColumns = "Name|Наименование|Serie|Серия|StartNumber|С номера|EndNumber|По номер|CodeInspectionName|Инспекция";
        private readonly TabPage _store = new TabPage("Склад");
        private readonly TabPage _search = new TabPage("Поиск");

        public SpecialDocumentStoreWinForm()
        {
            Text = "Склад спецбланков";
            Size = new Size(1100, 700);
            // The base form's own grid is hidden; the tab control holds the grids.
            DataGrid.Visible = false;
            var tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.AddRange(new[] { _store, _search });
            Controls.Add(tabs);
            tabs.BringToFront();
        }

        /// <summary>История статусов бланка.</summary>
        public IExecutableDataForm<SpecialDocumentState> SpecialDocumentStateHistory => new SpecialDocumentStateHistoryDataWinForm();

        /// <summary>Форма приходной накладной региона.</summary>
        public IExecutableForm<RegionReceiptInvoiceWaybill> RegionWayBillEditForm => new RegionReceiptInvoiceWaybillEditWinForm();

        /// <summary>Форма накладной инспекции.</summary>
        public IExecutableForm<InspectorateReceiptInvoiceWaybill> InspectorateWayBillEditForm => new InspectorateReceiptInvoiceWaybillEditWinForm();

        /// <summary>Ввод пароля службы поддержки.</summary>
        public ITextForm PasswordForm => new PasswordTextForm();

        protected override object CreateDataViewModel(DataFormExecuteType executeType, object[] properties)
        {
            // properties[0] must be a boxed bool; true opens the regional store.
            var vm = new SpecialDocumentStoreDataViewModel(executeType, this, (bool)properties[0]);
            Text = vm.IsRegion ? "Склад спецбланков региона" : "Склад спецбланков инспекции";

            // Tickable grid: double-clicking a row runs OpenWayBillSpecialDocumentStore.
            var forms = Grid(vm.SpecialDocumentListCollectionView, FormColumns, true, vm.OpenWayBillSpecialDocumentStore);
            var remains = new SplitContainer { Dock = DockStyle.Fill };
            // Remains grids are read-only; double-click opens the regional or the inspection
            // waybill.
            remains.Panel1.Controls.Add(Grid(vm.SpecialDocumentBlockListCollectionView, RemainsColumns, false, vm.OpenWayBillRegionStore));
            remains.Panel1.Controls.Add(new Label { Text = "Остатки склада региона", Dock = DockStyle.Top });
            remains.Panel2.Controls.Add(Grid(vm.SpecialDocumentBlockOnInspectionsListCollectionView, RemainsColumns, false, vm.OpenWayBillInspectorateStore));
            remains.Panel2.Controls.Add(new Label { Text = "Остатки в инспекциях", Dock = DockStyle.Top });
            var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            split.Panel1.Controls.Add(remains);
            split.Panel2.Controls.Add(forms);
            split.Panel2.Controls.Add(new ToolStrip().ShowCommands(vm.BarSpecialDocument));
            _store.Controls.Add(split);
            var fields = _store.AddFieldsPanel();
            // For a region, a leading "Регион и все инспекции" entry maps to null; otherwise there
            // is no such entry.
            var remainsPicker = fields.AddField("Остатки", Picker(vm.InspectorateRemiensListCollectionView, vm.IsRegion ? "Регион и все инспекции" : null,
                vm.SelectedInspectorateRemiens, i => vm.SelectedInspectorateRemiens = (Inspectorate)i));
            // Only a region can change the remains inspectorate.
            remainsPicker.Enabled = vm.IsRegion;
            fields.AddField("Бланки инспекции", Picker(vm.InspectorateBlanksListCollectionView, null, vm.SelectedInspectorateBlanks,
                i => vm.SelectedInspectorateBlanks = (Inspectorate)i));
            // Bound by property name; picking a date writes StartDate or EndDate on the view
            // model.
            fields.AddField("С", new DateTimePicker { Width = 110, Format = DateTimePickerFormat.Short }, "Value", vm, "StartDate");
            fields.AddField("по", new DateTimePicker { Width = 110, Format = DateTimePickerFormat.Short }, "Value", vm, "EndDate");
            fields.AddButton("Обновить", () =>
            {
                // Rebuilds the full list first, then the shown list with a null argument.
                vm.RefreshAllSpecialDocumentListCollectionView();
                vm.RefreshSpecialDocumentListCollectionView(null);
            });
            // The view model raises these events; the form ticks or unticks every row, or commits
            // a pending tick before the view model uses Pick.
            vm.EventToSelectVisible += () => ToggleAll(vm.SpecialDocumentListCollectionView, forms);
            vm.EventToRefreshGrid += () => CommitTicks(forms);

            // In search results, double-click runs ssHistory instead of opening a waybill.
            var found = Grid(vm.SpecialDocumentSearchResultListCollectionView, FormColumns, true, vm.ssHistory);
            _search.Controls.Add(found);
            _search.Controls.Add(new ToolStrip().ShowCommands(vm.BarSearchSpecialDocument));
            var search = _search.AddFieldsPanel();
            search.AddField("Наименование", new TextBox { Width = 150 }, "Text", vm, "SearchSpecialDocumentName");
            search.AddField("Серия", new TextBox { Width = 70 }, "Text", vm, "SearchSpecialDocumentSerie");
            search.AddField("Номер", new TextBox { Width = 90 }, "Text", vm, "SearchSpecialDocumentNumber");
            // "Любой" maps to null, which is passed on as no status filter; with selected null,
            // "Любой" starts selected.
            search.AddField("Статус", Picker(vm.SpecialDocumentStateTypeListCollectionView, "Любой", null, t => vm.SearchSpecialDocumentStateType = (SpecialDocumentStateType)t));
            search.AddField("Накладная инспекции", new TextBox { Width = 90 }, "Text", vm, "SearchSpecialDocumentWaybillNumber");
            search.AddField("Накладная региона", new TextBox { Width = 90 }, "Text", vm, "SearchSpecialDocumentRegionWaybillNumber");
            search.AddField("Инспекция", Picker(vm.InspectorateSearchResultListCollectionView, "Все", null, i => vm.SearchSpecialDocumentInspectorate = (Inspectorate)i));
            search.AddField("С", new DateTimePicker { Width = 110, Format = DateTimePickerFormat.Short }, "Value", vm, "StartDateSearch");
            search.AddField("по", new DateTimePicker { Width = 110, Format = DateTimePickerFormat.Short }, "Value", vm, "EndDateSearch");
            search.AddButton("Найти", vm.StartSearch);
            vm.ssEventToSelectVisible += () => ToggleAll(vm.SpecialDocumentSearchResultListCollectionView, found);
            vm.ssEventToRefreshGrid += () => CommitTicks(found);
            return vm;
        }

        private static DataGridControl Grid(ICollectionView collection, string columns, bool ticks, Action open)
        {
            // Editable is set from ticks, so remains grids reject all editing.
            var grid = new DataGridControl { Dock = DockStyle.Fill, MainView = new GridView { OptionsBehavior = { Editable = ticks } } };
            grid.SetColumns(columns.Split('|'));
            grid.ShowRows(collection);
            grid.DoubleClick += (s, e) => open();
            // Each column's Tag holds its GridColumn. Editing starts only in the Pick column; a
            // click in, say, Serie is cancelled.
            Inner(grid).CellBeginEdit += (s, e) => e.Cancel = ((GridColumn)Inner(grid).Columns[e.ColumnIndex].Tag).FieldName != "Pick";
            return grid;
        }

        private static System.Windows.Forms.DataGridView Inner(DataGridControl grid)
        {
            // Takes the first DataGridView child; First throws when the control has none.
            return grid.Controls.OfType<System.Windows.Forms.DataGridView>().First();
        }

        private static void ToggleAll(ICollectionView collection, DataGridControl grid)
        {
            // Assumes every row is a SpecialDocumentView, or the Cast throws.
            var rows = collection.Cast<SpecialDocumentView>().ToList();
            // If any row is unticked, all become ticked; only when all are ticked are they all
            // cleared. For example, with 3 rows and 1 unticked, all 3 become ticked.
            var pick = rows.Any(r => !r.Pick);
            rows.ForEach(r => r.Pick = pick);
            // Pick changed outside the grid, so the grid is redrawn to show it.
            Inner(grid).Invalidate();
        }

        private static void CommitTicks(DataGridControl grid)
        {
            // EndEdit commits a tick still being edited in the current cell before the grid is
            // redrawn.
            Inner(grid).EndEdit();
            Inner(grid).Invalidate();
        }

        private static ComboBox Picker(IEnumerable items, string nullText, object selected, Action<object> select)
        {
            var picker = new ComboBox { Width = 220, DropDownStyle = ComboBoxStyle.DropDownList, FormattingEnabled = true };
            // Shows an item's Name property if it has one; other items, such as the nullText
            // string, are shown as they are.
            picker.Format += (s, e) => e.Value = e.ListItem.GetType().GetProperty("Name")?.GetValue(e.ListItem) ?? e.ListItem;
            if (nullText != null)
            {
                picker.Items.Add(nullText);
            }
            picker.Items.AddRange(items.Cast<object>().ToArray());
            // With both selected and nullText null, nothing is selected.
            picker.SelectedItem = selected ?? nullText;
            // Any string item, that is the nullText entry, becomes null. The handler is attached
            // after the initial selection, so that selection does not call select.
            picker.SelectedIndexChanged += (s, e) => select(picker.SelectedItem is string ? null : picker.SelectedItem);
            return picker;
        }
    }
}
