/*
 * Edits one request line, which is a subtype and an amount. The edited object is returned to the
 * request's line grid and this form does not save it. At construction the layout declares a
 * subtype lookup and an amount text box, bound through a typed BindingSource. When the base class
 * asks for a view model, the form creates one, gives the lookup its subtype list and binds the
 * source, buttons and fields to it.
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
    /// Строка заявки: подтип и количество (возвращается таблице заявки, в базу не пишется).
    /// </summary>
    public class SpecialProductionRequestBlockEditWinForm : AbstractEditWinForm<SpecialProductionRequestBlock>
    {
        /// <summary>
        /// The source is typed to SpecialProductionRequestBlock, so InitializeComponent can declare
        /// field bindings before any row exists. EditFormHelper.Bind supplies the real object
        /// later.
        /// </summary>
        private readonly BindingSource _model = new BindingSource { DataSource = typeof(SpecialProductionRequestBlock) };
        private EditFormButtonsControl _buttons;
        private TableLayoutPanel _fields;
        private DataLookUpEdit _subtype;

        public SpecialProductionRequestBlockEditWinForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The base edit form calls this once it has an item. The properties argument is not used
        /// here.
        /// </summary>
        protected override IAbstractEditViewModel<SpecialProductionRequestBlock> CreateEditViewModel(ExecuteType executeType, SpecialProductionRequestBlock item, object[] properties)
        {
            var viewModel = new SpecialProductionRequestBlockEditViewModel(executeType, item, this);
            // The lookup list comes from the view model, so the choices for "Тип" are only known
            // at this point, not in InitializeComponent.
            _subtype.Properties.DataSource = viewModel.SubtypeCollection;
            EditFormHelper.Bind(viewModel, _model, _buttons, _fields);
            return viewModel;
        }

        private void InitializeComponent()
        {
            _buttons = new EditFormButtonsControl();
            _fields = EditFormHelper.CreateLayout(this, _buttons, 400, 110);
            _subtype = _fields.AddField("Тип", EditFormHelper.LookUp("Name"), "EditValue", _model, "Subtype");
            _fields.AddField("Количество", new TextEdit { Dock = DockStyle.Fill }, "EditValue", _model, "Amount");
            Text = "Спецпродукция заявки";
        }
    }
}
