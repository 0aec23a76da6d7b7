/*
 * Builds the edit window for one write-off act: header fields bound to the act, a grid of
 * write-off ranges with its own toolbar, and a row of print buttons. InitializeComponent creates
 * the empty layout and bindings when the form is constructed. CreateEditViewModel then builds a
 * WriteOffActEditViewModel and wires it in: it fills the three lookups, relabels the inspector
 * field, binds fields and buttons, shows the item rows and commands, and attaches the print
 * actions. The signatures form is a new WriteOffActPersonEditWinForm on each read.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinControls;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;
using IS.DaldeNia.UI.SpecialDocument.Views;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Акт списания бланков: реквизиты, диапазоны списываемых бланков и печатные формы акта.
    /// </summary>
    public class WriteOffActEditWinForm : FakeWriteOffActEditWinForm, IWriteOffActEditView
    {
        /// <summary>
        /// The source is typed by WriteOffAct rather than by an instance, so the field bindings
        /// made in InitializeComponent can exist before any act is loaded.
        /// </summary>
        private readonly BindingSource _model = new BindingSource { DataSource = typeof(WriteOffAct) };
        private readonly ToolStrip _toolBar = new ToolStrip();
        private EditFormButtonsControl _buttons;
        private TableLayoutPanel _fields;
        private FlowLayoutPanel _printButtons;
        private DataLookUpEdit _inspector;
        private DataLookUpEdit _regionInspector;
        private DataLookUpEdit _writeOffType;
        private DataGridControl _grid;

        public WriteOffActEditWinForm()
        {
            InitializeComponent();
        }

        /// <summary>Подписи и комиссия печатных форм акта.</summary>
        public IExecutableForm<WriteOffAct> WriteOffActPersonEdit => new WriteOffActPersonEditWinForm();

        protected override IAbstractEditViewModel<WriteOffAct> CreateEditViewModel(ExecuteType executeType, WriteOffAct item, object[] properties)
        {
            var viewModel = new WriteOffActEditViewModel(executeType, item, this, this);
            _inspector.Properties.DataSource = viewModel.InspectorListCollectionView;
            _regionInspector.Properties.DataSource = viewModel.RegionInspectorListCollectionView;
            _writeOffType.Properties.DataSource = viewModel.TypeOffWriteOffListCollectionView;
            // The label is taken to be the control just before the inspector editor in the layout,
            // so this relies on each field's label being added immediately ahead of its editor. A
            // null role keeps the default caption.
            _fields.Controls[_fields.Controls.GetChildIndex(_inspector) - 1].Text = viewModel.LabelInspectoreRole ?? "Сотрудник";
            EditFormHelper.Bind(viewModel, _model, _buttons, _fields);
            _grid.ShowRows(viewModel.WriteOffItemDataCollection);
            _toolBar.ShowCommands(viewModel.BarWriteOffItem);
            // Only this button goes through a command, executed with a null parameter; the others
            // pass the model's methods directly.
            _printButtons.AddButton("Акт списания", () => viewModel.PrintWriteOffCommand.Execute(null));
            _printButtons.AddButton("Справка", viewModel.PrintWriteOffReference);
            _printButtons.AddButton("Испорченные", viewModel.PrintSpoil);
            _printButtons.AddButton("Акт (Самара)", viewModel.PrintWriteOffSamara);
            _printButtons.AddButton("Акт (приказ № 52)", viewModel.PrintWriteOffOrder52);
            _printButtons.AddButton("Акт по сотруднику", viewModel.PrintWriteOffPerPerson);
            _printButtons.AddButton("Требование-накладная", viewModel.PrintRequisitionSlip);
            return viewModel;
        }

        private void InitializeComponent()
        {
            _buttons = new EditFormButtonsControl();
            _fields = EditFormHelper.CreateLayout(this, _buttons, 760, 560, out _printButtons);
            _fields.AddField("Номер", new TextEdit { Dock = DockStyle.Fill }, "EditValue", _model, "Number");
            _fields.AddField("Дата документа", new DateEdit { Dock = DockStyle.Fill }, "EditValue", _model, "DocumentDate");
            _fields.AddField("Дата списания", new DateEdit { Dock = DockStyle.Fill }, "EditValue", _model, "OperationDate");
            _writeOffType = _fields.AddField("Вид списания", EditFormHelper.LookUp("Name"), "EditValue", _model, "WriteOffType");
            _inspector = _fields.AddField("Сотрудник", EditFormHelper.LookUp("FullName"), "EditValue", _model, "Inspector");
            _regionInspector = _fields.AddField("Областной инспектор", EditFormHelper.LookUp("FullName"), "EditValue", _model, "RegionInspector_Id");
            _regionInspector.Properties.ValueMember = "Id";
            _grid = EditFormHelper.AddGrid(this, _toolBar, "SpecialDocumentBlock.Subtype.Name", "Тип", "SpecialDocumentBlock.Serie", "Серия",
                "StartNumberWithMask", "Номер от", "EndNumberWithMask", "до", "Count", "Количество", "Note", "Примечание");
            Text = "Акт списания спецпродукции";
        }
    }
}
