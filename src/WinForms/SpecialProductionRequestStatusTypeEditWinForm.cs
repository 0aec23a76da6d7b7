/*
 * Edits a single request status type, whose only field is its title bound to a text box. The typed
 * BindingSource lets InitializeComponent declare the binding early. CreateEditViewModel later
 * creates the view model and connects the source, buttons and field layout to it through
 * EditFormHelper.Bind.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinControls;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.SpecialDocument.ViewModels.SpecialProductionRequestModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Тип статуса заявки на спецпродукцию.
    /// </summary>
    public class SpecialProductionRequestStatusTypeEditWinForm : AbstractEditWinForm<SpecialProductionRequestStatusType>
    {
        /// <summary>
        /// Only a type schema until Bind gives it the view model's object.
        /// </summary>
        private readonly BindingSource _model = new BindingSource { DataSource = typeof(SpecialProductionRequestStatusType) };
        private EditFormButtonsControl _buttons;
        private TableLayoutPanel _fields;

        public SpecialProductionRequestStatusTypeEditWinForm()
        {
            InitializeComponent();
        }

        protected override IAbstractEditViewModel<SpecialProductionRequestStatusType> CreateEditViewModel(ExecuteType executeType, SpecialProductionRequestStatusType item, object[] properties)
        {
            var viewModel = new SpecialProductionRequestStatusTypeEditViewModel(executeType, item, this);
            // Binding here, after the view model exists, is what fills the title box and enables
            // the OK and Cancel buttons.
            EditFormHelper.Bind(viewModel, _model, _buttons, _fields);
            return viewModel;
        }

        private void InitializeComponent()
        {
            _buttons = new EditFormButtonsControl();
            _fields = EditFormHelper.CreateLayout(this, _buttons, 400, 80);
            _fields.AddField("Название", new TextEdit { Dock = DockStyle.Fill }, "EditValue", _model, "Title");
            Text = "Статус заявки";
        }
    }
}
