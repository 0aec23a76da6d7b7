/*
 * Edit form for an InspectorateReceiptInvoiceWaybill. It only derives from
 * AbstractEditWinForm<InspectorateReceiptInvoiceWaybill> and adds no members, so all its behavior
 * comes from that base form.
 */
using IS.DaldeNia.BLL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.UI.Common.WinForms;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Форма редактирования ПН-СФ-ТН Инспекции
    /// </summary> 
    public class FakeInspectorateReceiptInvoiceWaybillEditWinForm : AbstractEditWinForm<InspectorateReceiptInvoiceWaybill>
    {
        /// <summary>
        /// Only calls the parameterless base constructor; no setup of its own is done here.
        /// </summary>
        public FakeInspectorateReceiptInvoiceWaybillEditWinForm()
            :base()
        { }
    }
   
}
