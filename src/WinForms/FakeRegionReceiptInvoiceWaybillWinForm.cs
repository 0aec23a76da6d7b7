/*
 * Display form for RegionReceiptInvoiceWaybill records. As an IDataView it hands out
 * RegionReceiptInvoiceWaybillEditWinForm as its editor, and SaveSettings forwards to the form's
 * own ISaveForm.SaveForm.
 */
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinForms;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    public class FakeRegionReceiptInvoiceWaybillWinForm : AbstractDataWinForm<RegionReceiptInvoiceWaybill>, IDataView<RegionReceiptInvoiceWaybill>
    {
        public FakeRegionReceiptInvoiceWaybillWinForm()
            : base()
        { }

        #region IDataView<RegionReceiptInvoiceWaybill> Members

        /// <summary>
        /// Explicit implementation, visible only through
        /// IDataView&lt;RegionReceiptInvoiceWaybill&gt;.
        /// </summary>
        IExecutableForm<RegionReceiptInvoiceWaybill> IDataView<RegionReceiptInvoiceWaybill>.EditForm
        {
            get
            {
                // Each read returns a new editor instance.
                return new RegionReceiptInvoiceWaybillEditWinForm();
            }
        }

        #endregion

        /// <summary>
        /// The cast reaches SaveForm even when ISaveForm is implemented explicitly; if the form did
        /// not implement ISaveForm, the cast would throw InvalidCastException.
        /// </summary>
        public void SaveSettings()
        {
                ((ISaveForm)this).SaveForm();
        }
    }
}
