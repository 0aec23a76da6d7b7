/*
 * Edits a special-product subtype. The "Вид" lookup is bound to a property of the view model
 * itself, not of the subtype, through a second BindingSource. The other fields are bound to the
 * subtype. The caller passes a bool in properties[0], and the lookup is enabled only when the view
 * model's IsEditMainFields is true.
 */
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
    /// Подтип спецпродукции; вид (талон или ГРЗ) меняется, только если список разрешил правку основных полей.
    /// </summary>
    public class SubtypeEditWinForm : AbstractEditWinForm<Subtype>
    {
        private readonly BindingSource _model = new BindingSource { DataSource = typeof(Subtype) };
        /// <summary>
        /// A second source, so that "Вид" can bind to the view model's SelectedArticleViolations
        /// instead of to a Subtype property.
        /// </summary>
        private readonly BindingSource _viewModelSource = new BindingSource { DataSource = typeof(SubtypeEditViewModel) };
        private EditFormButtonsControl _buttons;
        private TableLayoutPanel _fields;
        private DataLookUpEdit _type;

        public SubtypeEditWinForm()
        {
            InitializeComponent();
        }

        /// <summary>properties[0] — можно ли править основные поля (bool).</summary>
        protected override IAbstractEditViewModel<Subtype> CreateEditViewModel(ExecuteType executeType, Subtype item, object[] properties)
        {
            // properties[0] must be a bool. Otherwise the cast throws before the view model is
            // created.
            var viewModel = new SubtypeEditViewModel(executeType, item, this, (bool)properties[0]);
            _type.Properties.DataSource = viewModel.ListSpecialDocumentType;
            EditFormHelper.Bind(viewModel, _model, _buttons, _fields);
            // The "Вид" binding only gets a real object here, after Bind has connected the subtype
            // fields.
            _viewModelSource.DataSource = BindingProxy.Of(viewModel);
            // Checked once, when the form is created. If IsEditMainFields changes later, the
            // lookup is not updated.
            _type.Enabled = viewModel.IsEditMainFields;
            return viewModel;
        }

        private void InitializeComponent()
        {
            _buttons = new EditFormButtonsControl();
            _fields = EditFormHelper.CreateLayout(this, _buttons, 460, 190);
            _type = _fields.AddField("Вид", EditFormHelper.LookUp("Name"), "EditValue", _viewModelSource, "SelectedArticleViolations");
            _fields.AddField("Наименование", new TextEdit { Dock = DockStyle.Fill }, "EditValue", _model, "Name");
            _fields.AddField("Наименование для печати", new TextEdit { Dock = DockStyle.Fill }, "EditValue", _model, "NameForPrintFull");
            _fields.AddField("Код аналитики", new TextEdit { Dock = DockStyle.Fill }, "EditValue", _model, "ItemAnaliticCode");
            _fields.AddField("Выдаётся", new CheckBox(), "Checked", _model, "IsAllowedIssue");
            Text = "Подтип спецпродукции";
        }
    }
}
