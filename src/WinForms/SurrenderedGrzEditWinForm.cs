/*
 * Edits one surrendered plate: subtype, series, number and surrender date. Whenever the subtype
 * changes, the number editor's mask is switched, depending on whether the subtype's Id equals
 * ModelFormat.TaxiSubtypeId. A "Очистить серию" button clears the series through the view model
 * and then refreshes the bound controls. The button is enabled only when the view model is not
 * read-only.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinControls;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Сданный ГРЗ (бланк): подтип, серия, номер и дата сдачи.
    /// </summary>
    public class SurrenderedGrzEditWinForm : FakeSurrenderedGrzEditWinForm
    {
        /// <summary>
        /// Typed to SurrenderedGrz, so the fields can be bound before the edited plate exists.
        /// </summary>
        private readonly BindingSource _model = new BindingSource { DataSource = typeof(SurrenderedGrz) };
        private EditFormButtonsControl _buttons;
        private TableLayoutPanel _fields;
        private DataLookUpEdit _subtype;
        private SpecialDocumentNumberEdit _number;

        public SurrenderedGrzEditWinForm()
        {
            InitializeComponent();
        }

        protected override IAbstractEditViewModel<SurrenderedGrz> CreateEditViewModel(ExecuteType executeType, SurrenderedGrz item, object[] properties)
        {
            var viewModel = new SurrenderedGrzEditViewModel(executeType, item, this);
            // The subtype choices come from the view model. Selecting one raises EditValueChanged
            // and so updates the number mask.
            _subtype.Properties.DataSource = viewModel.SubTypeCollection;
            EditFormHelper.Bind(viewModel, _model, _buttons, _fields);
            _fields.AddButton("Очистить серию", () =>
            {
                // The series is changed on the model object, not in the text box, so the bound
                // controls do not see it on their own.
                viewModel.ClearSerie();
                // Re-reads every bound value into the controls. false means only values changed,
                // not the list schema.
                _model.ResetBindings(false);
            }).Enabled = !viewModel.IsReadOnly;
            return viewModel;
        }

        private void InitializeComponent()
        {
            _buttons = new EditFormButtonsControl();
            _fields = EditFormHelper.CreateLayout(this, _buttons, 420, 170);
            _subtype = _fields.AddField("Тип", EditFormHelper.LookUp("Name"), "EditValue", _model, "Subtype");
            _fields.AddField("Серия", new TextEdit { Dock = DockStyle.Fill }, "EditValue", _model, "Serie");
            _number = _fields.AddField("Номер", EditFormHelper.NumberEdit(), "EditValue", _model, "Number");
            _fields.AddField("Дата сдачи", new DateEdit { Dock = DockStyle.Fill }, "EditValue", _model, "SurrenderDate");
            _subtype.EditValueChanged += (s, e) => EditFormHelper.SetNumberMask((_subtype.EditValue as Subtype)?.Id == ModelFormat.TaxiSubtypeId, _number);
            Text = "Сдача ГРЗ";
        }
    }
}
