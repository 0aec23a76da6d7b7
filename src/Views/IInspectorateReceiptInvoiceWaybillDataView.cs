/*
 * Declares the forms an inspectorate waybill edit view exposes: editors for inspectorate and
 * regular special document blocks, a write-off act form, and a special production request form,
 * each of them an IExecutableForm.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.UI.Common.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.Views
{
    public interface IInspectorateReceiptInvoiceWaybillDataView : IEditView
    {
        IExecutableForm<InspectorateSpecialDocumentBlock> IssueBlock { get; }

        IExecutableForm<SpecialDocumentBlock> ReceiptBlockInInspectorate { get; }

        IExecutableForm<WriteOffAct> WriteOffActPersonEdit { get; }
        
        // ФОРМА ДЛЯ ЗАПУСКА В УИС ЗАЯВКИ И СОЗДАНИЯ ИНСПЕКЦИОННОЙ НАКЛАДНОЙ
        IExecutableForm<SpecialProductionRequest> SpecialProductionRequestEditForm { get; }

    }
}
