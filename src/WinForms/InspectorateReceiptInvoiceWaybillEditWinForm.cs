/*
 * Edit form for a waybill that issues special production to an inspectorate or records its
 * receipt. The constructor builds the fields, the block grid and the print row, binding the fields
 * to a typed BindingSource before any record exists. The CreateEditViewModel override then fills
 * the lookups, points the binding at the model's record, shows the blocks with the model's
 * commands and adds print buttons. It relies on controls that InitializeComponent has already
 * created. Request counters are shown at once, and again each time the model reports an updated
 * data source.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Enum;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinControls;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;
using IS.DaldeNia.UI.SpecialDocument.Views;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Накладная выдачи спецпродукции в инспекцию (или её получения): реквизиты, блоки, выполнение заявки и печать.
    /// </summary>
    public class InspectorateReceiptInvoiceWaybillEditWinForm : FakeInspectorateReceiptInvoiceWaybillEditWinForm, IInspectorateReceiptInvoiceWaybillDataView
    {
        /// <summary>
        /// The source is typed by class so bindings can be made in InitializeComponent. Bind later
        /// sets the actual record as DataSource.
        /// </summary>
        private readonly BindingSource _model = new BindingSource { DataSource = typeof(InspectorateReceiptInvoiceWaybill) };
        private readonly ToolStrip _toolBar = new ToolStrip();
        private EditFormButtonsControl _buttons;
        private TableLayoutPanel _fields;
        private FlowLayoutPanel _printButtons;
        private DataLookUpEdit _issueInspector;
        private DataLookUpEdit _inspector;
        private GridControl _request;
        private Label _requestState;
        private DataGridControl _grid;

        public InspectorateReceiptInvoiceWaybillEditWinForm()
        {
            InitializeComponent();
        }

        /// <summary>Выдача блока со склада региона.</summary>
        public IExecutableForm<InspectorateSpecialDocumentBlock> IssueBlock => new IssueSpecialDocumentBlockEditWinForm();

        /// <summary>Приход блока в инспекцию.</summary>
        public IExecutableForm<SpecialDocumentBlock> ReceiptBlockInInspectorate => new SpecialDocumentBlockEditWinForm();

        /// <summary>Подписи требования-накладной.</summary>
        public IExecutableForm<WriteOffAct> WriteOffActPersonEdit => new WriteOffActPersonEditWinForm();

        /// <summary>Заявка, по которой выдаётся спецпродукция.</summary>
        public IExecutableForm<SpecialProductionRequest> SpecialProductionRequestEditForm => new SpecialProductionRequestEditWinForm();

        /// <summary>
        /// properties: вид накладной (ReceiptInvoiceWayBillType) и, при выдаче по заявке, id заявки. Модель различает только
        /// выдачу со склада региона (Inspectorate) и приход, созданный в инспекции (Region): к ним сводятся виды списков и склада.
        /// </summary>
        protected override IAbstractEditViewModel<InspectorateReceiptInvoiceWaybill> CreateEditViewModel(ExecuteType executeType, InspectorateReceiptInvoiceWaybill item, object[] properties)
        {
            // properties[0] must hold a ReceiptInvoiceWayBillType. Region and Created map to
            // Region and every other value maps to Inspectorate, so Outgoing becomes Inspectorate.
            var type = (ReceiptInvoiceWayBillType)properties[0];
            type = type == ReceiptInvoiceWayBillType.Region || type == ReceiptInvoiceWayBillType.Created ? ReceiptInvoiceWayBillType.Region : ReceiptInvoiceWayBillType.Inspectorate;
            // A second argument is read as the request id. With only one argument, the model gets
            // no request.
            var viewModel = new InspectorateReceiptInvoiceWaybillEditViewModel(executeType, item, this, this, type,
                properties.Length > 1 ? (long?)properties[1] : null);
            _issueInspector.Properties.DataSource = viewModel.RegionInspectorList;
            _inspector.Properties.DataSource = viewModel.InspectorList;
            EditFormHelper.Bind(viewModel, _model, _buttons, _fields);
            _grid.ShowRows(viewModel.SpecialDocumentBlockDataCollection);
            _toolBar.ShowCommands(viewModel.BarForSpecialDocumentBlock);
            viewModel.DataSourceUpdated += (s, e) => ShowRequest(viewModel);
            ShowRequest(viewModel);
            _printButtons.AddButton("Справка к накладной", viewModel.PrintWaybillReference);
            _printButtons.AddButton("Накладная", viewModel.PrintWayBill);
            _printButtons.AddButton("Требование-накладная", viewModel.PrintRequisitionSlip);
            // Replaces the placeholder title set in InitializeComponent.
            Text = viewModel.IsRegion ? "Накладная выдачи спецпродукции в инспекцию" : "Накладная получения спецпродукции";
            return viewModel;
        }

        /// <summary>Счётчики заявки: выдано из заявленного по типам (строки нет, если накладная не по заявке).</summary>
        private void ShowRequest(InspectorateReceiptInvoiceWaybillEditViewModel viewModel)
        {
            // The request grid, its caption and the state label appear only when the model has a
            // request data source.
            var visible = viewModel.DataSource != null;
            _request.Visible = _requestState.Visible = visible;
            // AddField puts each caption label just before its editor, so the control at the
            // grid's index minus one is the «Заявка» label, and it hides along with the grid.
            _fields.Controls[_fields.Controls.GetChildIndex(_request) - 1].Visible = visible;
            if (visible)
            {
                _request.DataSource = viewModel.DataSource;
                _requestState.Text = viewModel.IsRequestFulfilled ? "Заявка выполнена" : "Заявка выполнена не полностью";
            }
        }

        /// <summary>
        /// Runs in the constructor so the lookups, grids and print row exist when
        /// CreateEditViewModel writes to them.
        /// </summary>
        private void InitializeComponent()
        {
            _buttons = new EditFormButtonsControl();
            _fields = EditFormHelper.CreateLayout(this, _buttons, 760, 600, out _printButtons);
            _fields.AddField("Номер", new TextEdit { Dock = DockStyle.Fill }, "EditValue", _model, "Number");
            _fields.AddField("Дата документа", new DateEdit { Dock = DockStyle.Fill }, "EditValue", _model, "DocumentDate");
            _fields.AddField("Дата выдачи", new DateEdit { Dock = DockStyle.Fill }, "EditValue", _model, "OperationDate");
            _issueInspector = _fields.AddField("Выдал", EditFormHelper.LookUp("FullName"), "EditValue", _model, "IssueInspector");
            _inspector = _fields.AddField("Получил", EditFormHelper.LookUp("FullName"), "EditValue", _model, "Inspector");
            _fields.AddField("Примечание", new TextEdit { Dock = DockStyle.Fill }, "EditValue", _model, "Note");
            _request = _fields.AddField("Заявка", new GridControl { Dock = DockStyle.Fill, Height = 90 });
            _request.SetColumns("Title", "Тип", "Count", "Выдано", "Total", "Заявлено");
            _requestState = _fields.AddField("", new Label { AutoSize = true });
            _grid = EditFormHelper.AddGrid(this, _toolBar, "SpecialDocumentBlock.Subtype.Name", "Тип", "SpecialDocumentBlock.Serie", "Серия",
                "StartNumberWithMask", "Номер от", "EndNumberWithMask", "до", "Count", "Количество", "Note", "Примечание");
            Text = "Накладная";
        }
    }
}
