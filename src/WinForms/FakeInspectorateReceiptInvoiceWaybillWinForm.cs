/*
 * Display form for InspectorateReceiptInvoiceWaybill records. It adds no members to
 * AbstractDataWinForm<InspectorateReceiptInvoiceWaybill>, so it behaves exactly as that base form
 * does.
 */
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinForms;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Форма вывода ПН-СФ-ТН Инспекции
    /// </summary>
    public class FakeInspectorateReceiptInvoiceWaybillWinForm : AbstractDataWinForm<InspectorateReceiptInvoiceWaybill>
    {
        /// <summary>
        /// Only calls the parameterless base constructor.
        /// </summary>
        public FakeInspectorateReceiptInvoiceWaybillWinForm()
            : base()
        { }
    }
}
