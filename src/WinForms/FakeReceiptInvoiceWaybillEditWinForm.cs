/*
 * Edit form for a RegionReceiptInvoiceWaybill that also serves as an ISpecialDocumentBlockDatView.
 * Its only member supplies the form used to edit SpecialDocumentBlock entries, which is reached
 * through IDataView<SpecialDocumentBlock>.
 */
using IS.DaldeNia.BLL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.SpecialDocument.Views;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Форма редактирования выдачи специального документа: ПН-СФ-ТН       
    /// </summary>
    public class FakeReceiptInvoiceWaybillEditWinForm : AbstractEditWinForm<RegionReceiptInvoiceWaybill>, ISpecialDocumentBlockDatView
    {
        #region ISpecialDocumentBlockDatView members
        /// <summary>
        /// Explicit interface implementation, so it can only be reached through an
        /// IDataView&lt;SpecialDocumentBlock&gt; reference and not on the form type itself.
        /// </summary>
        IExecutableForm<SpecialDocumentBlock> IDataView<SpecialDocumentBlock>.EditForm
        {
            // Each read builds a new SpecialDocumentBlockEditWinForm, so callers never share one
            // editor instance.
            get { return new SpecialDocumentBlockEditWinForm(); }
        }

        #endregion
    }
}
