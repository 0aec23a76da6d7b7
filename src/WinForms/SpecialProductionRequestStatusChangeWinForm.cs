/*
 * Changes a request's status, and the user picks only the new status type. The request id comes
 * from the caller through properties[0]. The view model builds the status record and supplies the
 * status type list. The lookup shows each type's Title and writes its Id into
 * SpecialProductionRequestStatusType_Id on the bound model.
 */
using System.Windows.Forms;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinControls;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.SpecialDocument.ViewModels.SpecialProductionRequestModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms.SpecialProductionRequestForms
{
    /// <summary>
    /// Смена статуса заявки: выбирается тип статуса (дата, заявка и сотрудник задаются моделью).
    /// </summary>
    public class SpecialProductionRequestStatusChangeWinForm : AbstractEditWinForm<SpecialProductionRequestStatus>
    {
        /// <summary>
        /// The type here is only a schema for the bindings. The view model's Model replaces it in
        /// CreateEditViewModel.
        /// </summary>
        private readonly BindingSource _model = new BindingSource { DataSource = typeof(SpecialProductionRequestStatus) };
        private EditFormButtonsControl _buttons;
        private DataLookUpEdit _status;

        public SpecialProductionRequestStatusChangeWinForm()
        {
            InitializeComponent();
        }

        /// <summary>properties[0] — SpecialProductionRequestStatusChangeArgument с id заявки.</summary>
        protected override IAbstractEditViewModel<SpecialProductionRequestStatus> CreateEditViewModel(ExecuteType executeType, SpecialProductionRequestStatus item, object[] properties)
        {
            // properties[0] must be a SpecialProductionRequestStatusChangeArgument. A missing
            // array element or a different type throws here, before any view model exists.
            var requestId = ((SpecialProductionRequestStatusChangeArgument)properties[0]).RequestId;
            var viewModel = new SpecialProductionRequestStatusChangeViewModel(executeType, requestId, item, this);
            _status.Properties.DataSource = viewModel.StatusTypes;
            // This form does not use EditFormHelper.Bind. It points the source at the view model's
            // Model and wires the buttons separately below.
            _model.DataSource = viewModel.Model;
            _buttons.ViewModel = viewModel;
            return viewModel;
        }

        private void InitializeComponent()
        {
            _buttons = new EditFormButtonsControl();
            var fields = EditFormHelper.CreateLayout(this, _buttons, 380, 80);
            _status = fields.AddField("Новый статус", EditFormHelper.LookUp("Title"), "EditValue", _model, "SpecialProductionRequestStatusType_Id");
            _status.Properties.ValueMember = "Id";
            Text = "Смена статуса заявки";
        }
    }
}
