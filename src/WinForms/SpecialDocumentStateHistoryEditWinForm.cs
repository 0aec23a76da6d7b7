/*
 * Edit form for one status entry in a document's history: status type and change date. The caller
 * sets SpecialDocumentId before Execute. CreateEditViewModel copies that id into the view model,
 * fills the status lookup and binds the fields.
 */
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinControls;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Статус бланка в истории: тип статуса и дата изменения.
    /// </summary>
    public class SpecialDocumentStateHistoryEditWinForm : AbstractEditWinForm<SpecialDocumentState>
    {
        private readonly BindingSource _model = new BindingSource { DataSource = typeof(SpecialDocumentState) };
        private EditFormButtonsControl _buttons;
        private TableLayoutPanel _fields;
        private DataLookUpEdit _state;

        public SpecialDocumentStateHistoryEditWinForm()
        {
            InitializeComponent();
        }

        /// <summary>Бланк, которому добавляется статус (задаёт список истории до Execute).</summary>
        public long SpecialDocumentId { get; set; }

        protected override IAbstractEditViewModel<SpecialDocumentState> CreateEditViewModel(ExecuteType executeType, SpecialDocumentState item, object[] properties)
        {
            // The id goes into the view model's SpecilaDocument_Id.
            var viewModel = new SpecialDocumentStateHistoryEditViewModel(executeType, item, this) { SpecilaDocument_Id = SpecialDocumentId };
            // The lookup list of status types comes from the view model's listState.
            _state.Properties.DataSource = viewModel.listState;
            EditFormHelper.Bind(viewModel, _model, _buttons, _fields);
            return viewModel;
        }

        private void InitializeComponent()
        {
            _buttons = new EditFormButtonsControl();
            _fields = EditFormHelper.CreateLayout(this, _buttons, 400, 110);
            _state = _fields.AddField("Статус", EditFormHelper.LookUp("Name"), "EditValue", _model, "SpecialDocumentStateType_Id");
            _state.Properties.ValueMember = "Id";
            var date = _fields.AddField("Дата изменения", new DateEdit { Dock = DockStyle.Fill }, "EditValue", _model, "ChangeDate");
            var picker = date.Controls.OfType<DateTimePicker>().First();
            picker.Format = DateTimePickerFormat.Custom;
            picker.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            Text = "Статус бланка";
        }
    }
}
