/*
 * Lists inspection waybills in a grid. The waybill kind, passed as the first Execute argument,
 * picks the window title and goes into the list's view model. EditForm returns a new edit form on
 * each read.
 */
using System.Drawing;
using IS.DaldeNia.Core.Data.Enum;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Накладные инспекций; вид накладных (ReceiptInvoiceWayBillType) — первый параметр Execute.
    /// </summary>
    public class InspectorateReceiptInvoiceWaybillWinForm : FakeInspectorateReceiptInvoiceWaybillWinForm
    {
        public InspectorateReceiptInvoiceWaybillWinForm()
        {
            Size = new Size(900, 500);
            // Arguments come in pairs: a property path of the row object, then the header of its
            // column.
            DataGrid.SetColumns("Number", "Номер", "DocumentDate", "Дата документа", "OperationDate", "Дата операции",
                "Inspector.Inspectorate.Name", "Инспекция", "Inspector.FullName", "Получил", "IssueInspector.FullName", "Выдал", "Note", "Примечание");
        }

        /// <summary>Форма накладной.</summary>
        public override IExecutableForm<InspectorateReceiptInvoiceWaybill> EditForm => new InspectorateReceiptInvoiceWaybillEditWinForm();

        protected override object CreateDataViewModel(DataFormExecuteType executeType, object[] properties)
        {
            // Assumes properties has at least one element of this enum type; otherwise the
            // indexing or the unboxing throws.
            var type = (ReceiptInvoiceWayBillType)properties[0];
            Text = type == ReceiptInvoiceWayBillType.Outgoing ? "Накладные выдачи в инспекции" : "Накладные инспекции";
            return new InspectorateReceiptInvoiceWaybillDataViewModel(executeType, this, type);
        }
    }
}
