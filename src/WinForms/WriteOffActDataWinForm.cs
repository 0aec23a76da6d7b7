/*
 * Sets up the list window for write-off acts at 900 by 500. Its grid shows number, both dates,
 * write-off type, inspector and region inspector through dotted property paths. Loading is handed
 * to a WriteOffActDataViewModel built from the execute type and this form.
 */
using System.Drawing;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Акты на списание спецбланков своей инспекции.
    /// </summary>
    public class WriteOffActDataWinForm : FakeWriteOffActDataWinForm
    {
        public WriteOffActDataWinForm()
        {
            Text = "Акты на списание спецбланков";
            Size = new Size(900, 500);
            DataGrid.SetColumns("Number", "Номер", "DocumentDate", "Дата документа", "OperationDate", "Дата операции",
                "WriteOffType.Name", "Вид списания", "Inspector.FullName", "Сотрудник", "RegionInspector.FullName", "Сотрудник региона");
        }

        protected override object CreateDataViewModel(DataFormExecuteType executeType, object[] properties)
        {
            // The properties argument is not passed on to the model.
            return new WriteOffActDataViewModel(executeType, this);
        }
    }
}
