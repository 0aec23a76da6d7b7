/*
 * Shows a register of write-off acts filtered by period and inspectorate. The constructor builds
 * the grid columns and an empty filter panel. CreateDataViewModel then creates the
 * WriteOffActMainDataViewModel and fills the panel. It binds two date pickers to StartDate and
 * EndDate and a drop-down to Inspectorate, whose rows come from InspectorateList and are shown by
 * Name.
 */
using System.Drawing;
using System.Windows.Forms;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Реестр актов на списание по инспекциям за период (только просмотр).
    /// </summary>
    public class WriteOffActMainDataWinForm : FakeWriteOffActDataWinForm
    {
        /// <summary>
        /// The panel is made in the constructor but filled only in CreateDataViewModel, because its
        /// editors bind to the model created there.
        /// </summary>
        private readonly FlowLayoutPanel _fields;

        public WriteOffActMainDataWinForm()
        {
            Text = "Реестр актов на списание";
            Size = new Size(900, 500);
            _fields = this.AddFieldsPanel();
            DataGrid.SetColumns("Number", "Номер", "DocumentDate", "Дата документа", "OperationDate", "Дата операции",
                "WriteOffTypeName", "Вид списания", "InspectorateName", "Инспекция");
        }

        protected override object CreateDataViewModel(DataFormExecuteType executeType, object[] properties)
        {
            var viewModel = new WriteOffActMainDataViewModel(this);
            _fields.AddField("С", new DateTimePicker { Width = 110, Format = DateTimePickerFormat.Short }, "Value", viewModel, "StartDate");
            _fields.AddField("по", new DateTimePicker { Width = 110, Format = DateTimePickerFormat.Short }, "Value", viewModel, "EndDate");
            // With DropDownList style the user can pick only an entry of
            // InspectorateList.SourceCollection and cannot type a value.
            _fields.AddField("Инспекция", new ComboBox { Width = 250, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name",
                DataSource = viewModel.InspectorateList.SourceCollection }, "SelectedItem", viewModel, "Inspectorate");
            _fields.AddButton("Все инспекции", viewModel.Refresh1);
            return viewModel;
        }
    }
}
