/*
 * Edits a write-off act: its number and date, a grid of the plates it writes off, and buttons that
 * print the act in two layouts. Layout and bindings are declared at construction.
 * CreateEditViewModel then binds the fields, fills the grid and toolbar from the view model, locks
 * the toolbar when the act is read-only, and wires the print buttons to the view model's print
 * methods.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinControls;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Акт списания сданных ГРЗ: номер, дата списания, список ГРЗ и печать акта.
    /// </summary>
    public class SurrenderedGrzWriteOffActEditWinForm : FakeSurrenderedGrzWriteOffActEditWinForm
    {
        private readonly BindingSource _model = new BindingSource { DataSource = typeof(SurrenderedGrzWriteOffAct) };
        /// <summary>
        /// Created with the form, so that EditFormHelper.AddGrid in InitializeComponent can place
        /// it above the grid.
        /// </summary>
        private readonly ToolStrip _toolBar = new ToolStrip();
        private EditFormButtonsControl _buttons;
        private TableLayoutPanel _fields;
        private FlowLayoutPanel _printButtons;
        private DataGridControl _grid;

        public SurrenderedGrzWriteOffActEditWinForm()
        {
            InitializeComponent();
        }

        protected override IAbstractEditViewModel<SurrenderedGrzWriteOffAct> CreateEditViewModel(ExecuteType executeType, SurrenderedGrzWriteOffAct item, object[] properties)
        {
            var viewModel = new SurrenderedGrzWriteOffActEditViewModel(executeType, item, this);
            EditFormHelper.Bind(viewModel, _model, _buttons, _fields);
            // The grid shows the view model's list of the act's plates, and toolbar commands act
            // on that same list.
            _grid.ShowRows(viewModel.WriteOffItemDataCollection);
            _toolBar.ShowCommands(viewModel.Bars);
            // In read-only mode the toolbar is disabled, so plates cannot be added or removed. The
            // print buttons stay available.
            _toolBar.Enabled = !viewModel.IsReadOnly;
            // Each print button calls the view model directly. Its handlers decide what is
            // printed.
            _printButtons.AddButton("Печать акта", viewModel.PrintWriteOff);
            _printButtons.AddButton("Акт (приказ № 52)", viewModel.PrintWriteOffOrder52);
            return viewModel;
        }

        private void InitializeComponent()
        {
            _buttons = new EditFormButtonsControl();
            _fields = EditFormHelper.CreateLayout(this, _buttons, 700, 450, out _printButtons);
            _fields.AddField("Номер", new TextEdit { Dock = DockStyle.Fill }, "EditValue", _model, "Number");
            _fields.AddField("Дата списания", new DateEdit { Dock = DockStyle.Fill }, "EditValue", _model, "WriteOffDate");
            _grid = EditFormHelper.AddGrid(this, _toolBar, "Subtype.Name", "Тип", "Serie", "Серия", "NumberWithMask", "Номер",
                "SurrenderDate", "Дата сдачи", "Inspector.FullName", "Сотрудник");
            Text = "Акт списания сданных ГРЗ";
        }
    }
}
