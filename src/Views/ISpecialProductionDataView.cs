/*
 * Declares a data view over special production requests that also exposes forms for editing a
 * request, editing an inspectorate receipt waybill, changing a request status, and listing status
 * history.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.UI.Common.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.Views
{
    /// <summary>
    ///     Объект просмотра контроля выдачи специальной продукции.
    /// </summary>
    public interface ISpecialProductionDataView : IDataView<SpecialProductionRequest>
    {
        IExecutableForm<SpecialProductionRequest> RequestEditForm { get; }

        IExecutableForm<InspectorateReceiptInvoiceWaybill> WaybillEditForm { get; }

        IExecutableForm<SpecialProductionRequestStatus> StatusChangeWinForm { get; }

        IExecutableDataForm<SpecialProductionRequestStatus> StatusHistoryForm { get; }
    }
}
