/*
 * Edit form for one block of documents in a receipt waybill: subtype, series, price, number range
 * and note. The constructor builds the fields and then adjusts the subtype's Enabled binding and
 * marks the mandatory editors. CreateEditViewModel receives the waybill and its validation model
 * through properties. It fills the subtype list and binds the fields and the view model proxy. It
 * keeps the number input mask in step with the view model's IsTaxiType.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.Converters;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.Common.WinControls;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Блок бланков накладной прихода: подтип, серия, цена и диапазон номеров (при создании — по бланку на номер).
    /// </summary>
    public class SpecialDocumentBlockEditWinForm : FakeSpecialDocumentBlockEditWinForm
    {
        private readonly BindingSource _model = new BindingSource { DataSource = typeof(SpecialDocumentBlock) };
        private readonly BindingSource _viewModelSource = new BindingSource { DataSource = typeof(SpecialDocumentBlockEditViewModel) };
        private EditFormButtonsControl _buttons;
        private TableLayoutPanel _fields;
        private DataLookUpEdit _subtype;
        private SpecialDocumentNumberEdit _startNumber;
        private SpecialDocumentNumberEdit _endNumber;

        public SpecialDocumentBlockEditWinForm()
        {
            InitializeComponent();
            // Possible only after InitializeComponent has added the Enabled binding to IsEdit.
            // Before that, the indexer would find no binding. ConvertBoolToOpposite then formats
            // the IsEdit value before it reaches Enabled.
            _subtype.DataBindings["Enabled"].Format += Converters.ConvertBoolToOpposite;
            MdiManager.SetMandatory(_subtype);
            MdiManager.SetMandatory(_startNumber);
            MdiManager.SetMandatory(_endNumber);
        }

        /// <summary>properties: накладная прихода, модель накладной, признак прихода в регион (bool).</summary>
        protected override IAbstractEditViewModel<SpecialDocumentBlock> CreateEditViewModel(ExecuteType executeType, SpecialDocumentBlock item, object[] properties)
        {
            var waybill = (RegionReceiptInvoiceWaybill)properties[0];
            // properties[0] must be the waybill and properties[1] a ValidationViewModel; the whole
            // array is passed on as well.
            var viewModel = new SpecialDocumentBlockEditViewModel(executeType, item, waybill, this, (ValidationViewModel)properties[1], properties);
            // Модель сразу вносит новый блок в накладную; отменённый новый блок из неё убирается.
            viewModel.ExecutionFinished += block =>
            {
                // Only blocks created in Add mode are removed. An edited existing block stays in
                // the waybill whatever the result.
                if (block == null && executeType == ExecuteType.Add)
                {
                    waybill.SpecialDocumentBlock.Remove(viewModel.Model);
                }
            };
            _subtype.Properties.DataSource = viewModel.SubTypeCollection;
            EditFormHelper.Bind(viewModel, _model, _buttons, _fields);
            // Set after Bind so the IsEdit binding on the subtype editor reads from the view model
            // through the proxy.
            _viewModelSource.DataSource = BindingProxy.Of(viewModel);
            // The mask is applied once now and again after every property change of the view
            // model, whatever property changed.
            EditFormHelper.SetNumberMask(viewModel.IsTaxiType, _startNumber, _endNumber);
            viewModel.PropertyChanged += (s, e) => EditFormHelper.SetNumberMask(viewModel.IsTaxiType, _startNumber, _endNumber);
            return viewModel;
        }

        private void InitializeComponent()
        {
            _buttons = new EditFormButtonsControl();
            _fields = EditFormHelper.CreateLayout(this, _buttons, 420, 210);
            _subtype = _fields.AddField("Тип", EditFormHelper.LookUp("Name"), "EditValue", _model, "Subtype");
            _subtype.DataBindings.Add("Enabled", _viewModelSource, "IsEdit", true);
            _fields.AddField("Серия", new TextEdit { Dock = DockStyle.Fill }, "EditValue", _model, "Serie");
            _fields.AddField("Цена", new TextEdit { Dock = DockStyle.Fill }, "EditValue", _model, "Price");
            _startNumber = _fields.AddField("Номер от", EditFormHelper.NumberEdit(), "EditValue", _model, "StartNumber");
            _endNumber = _fields.AddField("до", EditFormHelper.NumberEdit(), "EditValue", _model, "EndNumber");
            _fields.AddField("Примечание", new TextEdit { Dock = DockStyle.Fill }, "EditValue", _model, "Note");
            Text = "Блок спецпродукции";
        }
    }
}
