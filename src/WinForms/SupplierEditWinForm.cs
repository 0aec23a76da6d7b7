/*
 * Edits a supplier's name and code in two text boxes bound through a typed BindingSource. The
 * source's object and the buttons are supplied by EditFormHelper.Bind once the base class asks for
 * a view model.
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
    /// Поставщик спецпродукции.
    /// </summary>
    public class SupplierEditWinForm : AbstractEditWinForm<Supplier>
    {
        private readonly BindingSource _model = new BindingSource { DataSource = typeof(Supplier) };
        private EditFormButtonsControl _buttons;
        private TableLayoutPanel _fields;

        public SupplierEditWinForm()
        {
            InitializeComponent();
        }

        protected override IAbstractEditViewModel<Supplier> CreateEditViewModel(ExecuteType executeType, Supplier item, object[] properties)
        {
            var viewModel = new SupplierEditViewModel(executeType, item, this);
            // Until this call the fields show nothing and the source holds only the Supplier
            // schema.
            EditFormHelper.Bind(viewModel, _model, _buttons, _fields);
            return viewModel;
        }

        private void InitializeComponent()
        {
            _buttons = new EditFormButtonsControl();
            _fields = EditFormHelper.CreateLayout(this, _buttons, 420, 110);
            _fields.AddField("Наименование", new TextEdit { Dock = DockStyle.Fill }, "EditValue", _model, "Name");
            _fields.AddField("Код", new TextEdit { Dock = DockStyle.Fill }, "EditValue", _model, "Code");
            Text = "Поставщик";
        }
    }
}
