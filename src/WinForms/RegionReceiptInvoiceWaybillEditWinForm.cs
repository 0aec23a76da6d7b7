/*
 * Edit form for a regional receipt waybill. The constructor builds the header fields bound through
 * _model, a grid of document blocks with its toolbar, and a panel for print buttons.
 * CreateEditViewModel then creates the view model and fills these controls from it: lookup lists,
 * the inspector label, block rows, toolbar commands and the two print actions. It uses controls
 * created by InitializeComponent, so they must exist first.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinControls;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Накладная прихода спецпродукции на склад региона: реквизиты, блоки бланков и печать накладной.
    /// </summary>
    public class RegionReceiptInvoiceWaybillEditWinForm : FakeReceiptInvoiceWaybillEditWinForm
    {
        private readonly BindingSource _model = new BindingSource { DataSource = typeof(RegionReceiptInvoiceWaybill) };
        private readonly ToolStrip _toolBar = new ToolStrip();
        private EditFormButtonsControl _buttons;
        private TableLayoutPanel _fields;
        private FlowLayoutPanel _printButtons;
        private DataLookUpEdit _inspector;
        private DataLookUpEdit _supplier;
        private DataGridControl _grid;

        public RegionReceiptInvoiceWaybillEditWinForm()
        {
            InitializeComponent();
        }

        protected override IAbstractEditViewModel<RegionReceiptInvoiceWaybill> CreateEditViewModel(ExecuteType executeType, RegionReceiptInvoiceWaybill item, object[] properties)
        {
            var viewModel = new RegionReceiptInvoiceWaybillEditViewModel(executeType, item, this, this);
            _inspector.Properties.DataSource = viewModel.InspectorListCollectionView;
            _supplier.Properties.DataSource = viewModel.SupplierListCollectionView;
            // Takes the control just before the inspector editor in the table's Controls as its
            // label, so the fields must keep that order. When the view model gives no role label,
            // the default text is used.
            _fields.Controls[_fields.Controls.GetChildIndex(_inspector) - 1].Text = viewModel.LabelInspectoreRole ?? "Получил";
            // Binding runs after the lookups get their data sources, so the bound Supplier and
            // Inspector values can be shown from those lists.
            EditFormHelper.Bind(viewModel, _model, _buttons, _fields);
            _grid.ShowRows(viewModel.SpecialDocumentBlockDataCollection);
            _toolBar.ShowCommands(viewModel.BarSpecialDocumentBlock);
            _printButtons.AddButton("Справка к накладной", viewModel.PrintWaybillReference);
            // Visibility is set once here from the flag, when the view model is created.
            _printButtons.AddButton("Накладная", viewModel.PrintWayBill).Visible = viewModel.IsVisiblyPrintWayBillButton;
            return viewModel;
        }

        private void InitializeComponent()
        {
            _buttons = new EditFormButtonsControl();
            _fields = EditFormHelper.CreateLayout(this, _buttons, 760, 520, out _printButtons);
            _fields.AddField("Номер", new TextEdit { Dock = DockStyle.Fill }, "EditValue", _model, "Number");
            _fields.AddField("Дата документа", new DateEdit { Dock = DockStyle.Fill }, "EditValue", _model, "DocumentDate");
            _fields.AddField("Дата прихода", new DateEdit { Dock = DockStyle.Fill }, "EditValue", _model, "OperationDate");
            _supplier = _fields.AddField("Поставщик", EditFormHelper.LookUp("Name"), "EditValue", _model, "Supplier");
            _inspector = _fields.AddField("Получил", EditFormHelper.LookUp("FullName"), "EditValue", _model, "Inspector");
            _fields.AddField("Сопроводительный документ", new TextEdit { Dock = DockStyle.Fill }, "EditValue", _model, "CoveringDocument");
            _fields.AddField("Примечание", new TextEdit { Dock = DockStyle.Fill }, "EditValue", _model, "Note");
            _grid = EditFormHelper.AddGrid(this, _toolBar, "Subtype.Name", "Тип", "Serie", "Серия", "StartNumberWithMask", "Номер от",
                "EndNumberWithMask", "до", "Count", "Количество", "Price", "Цена", "Note", "Примечание");
            Text = "Накладная прихода спецпродукции";
        }
    }
}
