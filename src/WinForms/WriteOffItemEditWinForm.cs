/*
 * Edits one write-off range of an act: subtype, block, start and end numbers, and a note. Two
 * binding sources split the work. The numbers and note bind to the WriteOffItem, while subtype,
 * block and the IsEdit flag bind to WriteOffItemEditViewModel through a proxy. CreateEditViewModel
 * feeds the lookups from the model, follows reloads of the block list and keeps the number mask in
 * step with IsTaxiType.
 */
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using IS.DaldeNia.Core.Data;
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
    /// Диапазон списываемых бланков акта: подтип, блок и номера от — до.
    /// </summary>
    public class WriteOffItemEditWinForm : FakeWriteOffItemEditWinForm
    {
        private readonly BindingSource _model = new BindingSource { DataSource = typeof(WriteOffItem) };
        private readonly BindingSource _viewModelSource = new BindingSource { DataSource = typeof(WriteOffItemEditViewModel) };
        private EditFormButtonsControl _buttons;
        private TableLayoutPanel _fields;
        private DataLookUpEdit _subtype;
        private DataLookUpEdit _block;
        private SpecialDocumentNumberEdit _startNumber;
        private SpecialDocumentNumberEdit _endNumber;

        public WriteOffItemEditWinForm()
        {
            InitializeComponent();
            // These bindings exist only after InitializeComponent, so these lines must follow it.
            // The inverted format makes Enabled the opposite of IsEdit: when IsEdit is true, type
            // and series are locked.
            _subtype.DataBindings["Enabled"].Format += Converters.ConvertBoolToOpposite;
            _block.DataBindings["Enabled"].Format += Converters.ConvertBoolToOpposite;
            MdiManager.SetMandatory(_block);
            MdiManager.SetMandatory(_startNumber);
            MdiManager.SetMandatory(_endNumber);
        }

        /// <summary>properties: акт списания, модель акта, правка вне акта (bool).</summary>
        protected override IAbstractEditViewModel<WriteOffItem> CreateEditViewModel(ExecuteType executeType, WriteOffItem item, object[] properties)
        {
            // The casts need exactly this order and at least three entries; anything else throws
            // before the model is created.
            var viewModel = new WriteOffItemEditViewModel(executeType, item, (WriteOffAct)properties[0], this, (ValidationViewModel)properties[1], (bool)properties[2]);
            _subtype.Properties.DataSource = viewModel.SubTypeCollection;
            _block.Properties.DataSource = viewModel.SpecilaDocumentBlockCollection;
            // Блоки перечитываются при смене подтипа в тот же список: выбор перестраивается по новым строкам.
            viewModel.SpecilaDocumentBlockCollection.ListCollectionChanged +=
                () => _block.Properties.DataSource = viewModel.SpecilaDocumentBlockCollection.SourceCollection;
            EditFormHelper.Bind(viewModel, _model, _buttons, _fields);
            _viewModelSource.DataSource = BindingProxy.Of(viewModel);
            EditFormHelper.SetNumberMask(viewModel.IsTaxiType, _startNumber, _endNumber);
            // Every property change of the model re-applies the mask, not only a change of
            // IsTaxiType.
            viewModel.PropertyChanged += (s, e) => EditFormHelper.SetNumberMask(viewModel.IsTaxiType, _startNumber, _endNumber);
            return viewModel;
        }

        private void InitializeComponent()
        {
            _buttons = new EditFormButtonsControl();
            _fields = EditFormHelper.CreateLayout(this, _buttons, 420, 170);
            _subtype = _fields.AddField("Тип", EditFormHelper.LookUp("Name"), "EditValue", _viewModelSource, "SelectedSubType");
            _subtype.Properties.AllowNullInput = DefaultBoolean.False;
            _subtype.DataBindings.Add("Enabled", _viewModelSource, "IsEdit", true);
            _block = _fields.AddField("Серия", EditFormHelper.LookUp("SerieWithNumber"), "EditValue", _viewModelSource, "SpecialDocumentBlockSelected");
            _block.DataBindings.Add("Enabled", _viewModelSource, "IsEdit", true);
            _startNumber = _fields.AddField("Номер от", EditFormHelper.NumberEdit(), "EditValue", _model, "StartNumber");
            _endNumber = _fields.AddField("до", EditFormHelper.NumberEdit(), "EditValue", _model, "EndNumber");
            _fields.AddField("Примечание", new TextEdit { Dock = DockStyle.Fill }, "EditValue", _model, "Note");
            Text = "Списание бланков";
        }
    }
}
