using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.Views;

namespace IS.DaldeNia.UI.SpecialDocument.Views
{
    /// <summary>
    ///     Объект просмотра бланков СП.
    /// </summary>
    public interface ISpecialDocumentStore : IDataView<Platform.Core.Data.SpecialDocument>
    {
        /// <summary>
        /// История статусов для выбранного бланка
        /// </summary>
        IExecutableDataForm<SpecialDocumentState> SpecialDocumentStateHistory { get; }

        /// <summary>
        /// Форма для ввода квитанции накладной.
        /// </summary>
        IExecutableForm<RegionReceiptInvoiceWaybill> RegionWayBillEditForm { get; }

        /// <summary>
        /// Форма для ввода инспекционной накладной.
        /// </summary>
        IExecutableForm<InspectorateReceiptInvoiceWaybill> InspectorateWayBillEditForm { get; }
        /// <summary>
        /// Form for entering a text value, used as a password prompt in the blank store.
        /// </summary>
        ITextForm PasswordForm { get; }
    }
}
