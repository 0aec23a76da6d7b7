/*
 * Lists inspectorates' requests for special products, with one grid column per field, including
 * the latest status title. Each row's background is coloured by its last status type through a
 * CellFormatting handler. Several properties return new edit forms: for the request, for a
 * waybill, for a status change and for the status history. The view model takes this form as its
 * view and uses them. The base class calls CreateDataViewModel to obtain a
 * SpecialProductionRequestDataViewModel.
 */
using System.Drawing;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;
using IS.DaldeNia.UI.SpecialDocument.Views;
using IS.DaldeNia.UI.SpecialDocument.WinForms.SpecialProductionRequestForms;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Заявки инспекций на спецпродукцию; строки окрашены по последнему статусу (цвета легенды панели).
    /// </summary>
    public class SpecialProductionRequestDataWinForm : AbstractDataWinForm<SpecialProductionRequest>, ISpecialProductionDataView
    {
        /// <summary>
        /// Indexed by status type id. Index 0, Color.Empty, is never applied because the handler
        /// requires an id above 0.
        /// </summary>
        private static readonly Color[] StatusColors = { Color.Empty, Color.LightBlue, Color.LightGreen, Color.CadetBlue, Color.Red };

        public SpecialProductionRequestDataWinForm()
        {
            Text = "Заявки на спецпродукцию";
            Size = new Size(900, 500);
            // Property paths and headers alternate.
            // LastStatus.SpecialProductionRequestStatusType.Title shows the title of the most
            // recent status.
            DataGrid.SetColumns("Number", "Номер", "Date", "Дата", "Inspector.Inspectorate.Name", "Инспекция", "Inspector.FullName", "Сотрудник",
                "LastStatus.SpecialProductionRequestStatusType.Title", "Статус", "Note", "Примечание");
            // Attaches to the first DataGridView found among the grid's child controls. First
            // throws if there is none.
            DataGrid.Controls.OfType<System.Windows.Forms.DataGridView>().First().CellFormatting += (s, e) =>
            {
                // If the row is not a SpecialProductionRequest or has no LastStatus, the id
                // becomes 0 and the cell keeps its default colour.
                var type = ((DevExpress.XtraGrid.Views.Grid.GridView)DataGrid.MainView).GetRow(e.RowIndex) is SpecialProductionRequest row
                    ? row.LastStatus?.SpecialProductionRequestStatusType_Id ?? 0 : 0;
                // Only ids from 1 to StatusColors.Length - 1 are coloured. For example, id 2 gives
                // LightGreen and id 4 gives Red, while 5 or more is left alone.
                if (type > 0 && type < StatusColors.Length)
                {
                    e.CellStyle.BackColor = StatusColors[type];
                }
            };
        }

        /// <summary>Форма заявки.</summary>
        public override IExecutableForm<SpecialProductionRequest> EditForm => new SpecialProductionRequestEditWinForm();

        /// <summary>Форма заявки.</summary>
        public IExecutableForm<SpecialProductionRequest> RequestEditForm => new SpecialProductionRequestEditWinForm();

        /// <summary>Форма накладной по заявке.</summary>
        public IExecutableForm<InspectorateReceiptInvoiceWaybill> WaybillEditForm => new InspectorateReceiptInvoiceWaybillEditWinForm();

        /// <summary>Форма смены статуса.</summary>
        public IExecutableForm<SpecialProductionRequestStatus> StatusChangeWinForm => new SpecialProductionRequestStatusChangeWinForm();

        /// <summary>История статусов.</summary>
        public IExecutableDataForm<SpecialProductionRequestStatus> StatusHistoryForm => new SpecialProductionRequestStatusHistoryDataWinForm();

        /// <summary>
        /// Only this form is passed on. The executeType argument is not used.
        /// </summary>
        protected override object CreateDataViewModel(DataFormExecuteType executeType, object[] properties)
        {
            return new SpecialProductionRequestDataViewModel(executeType, this);
        }
    }
}
