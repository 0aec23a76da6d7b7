/*
 * Read-only list of one request's status changes, showing the date, the status title and the
 * employee. The caller must pass a SpecialProductionRequestStatusHistoryArgument as the first
 * Execute property. The view model uses that argument to choose the rows.
 */
using System.Drawing;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.SpecialDocument.ViewModels.SpecialProductionRequestModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms.SpecialProductionRequestForms
{
    /// <summary>
    /// История статусов заявки; первый параметр Execute — SpecialProductionRequestStatusHistoryArgument.
    /// </summary>
    public class SpecialProductionRequestStatusHistoryDataWinForm : AbstractDataWinForm<SpecialProductionRequestStatus>
    {
        public SpecialProductionRequestStatusHistoryDataWinForm()
        {
            Text = "История статусов заявки";
            Size = new Size(600, 350);
            DataGrid.SetColumns("ChangeDate", "Дата", "SpecialProductionRequestStatusType.Title", "Статус", "Inspector.FullName", "Сотрудник");
        }

        protected override object CreateDataViewModel(DataFormExecuteType executeType, object[] properties)
        {
            // A missing or wrongly typed properties[0] throws here. The executeType argument is
            // not used.
            return new SpecialProductionRequestStatusHistoryDataViewModel(this, (SpecialProductionRequestStatusHistoryArgument)properties[0]);
        }
    }
}
