/*
 * Models an inspectorate's request for blanks. A request holds the requested amount per subtype in
 * its block rows, keeps a history of status records and links to the issue waybill created for it.
 * The current status is not stored: LastStatus derives it from the history each time, taking the
 * latest change date and breaking ties by the higher Id. Request rows also implement ICountable,
 * keyed by subtype, so counting code can treat them like other per-subtype quantities. The two
 * argument classes only carry data into the status-change and status-history forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Заявка инспекции на спецпродукцию.
    /// </summary>
    public class SpecialProductionRequest : DomainObject
    {
        public SpecialProductionRequest()
        {
            // Both collections start empty so a new request can take rows and statuses before it
            // is saved, and so LastStatus returns null on a request with no history instead of
            // failing.
            SpecialProductionRequestBlocks = new HashSet<SpecialProductionRequestBlock>();
            SpecialProductionRequestStatus = new HashSet<SpecialProductionRequestStatus>();
        }

        public long Number { get; set; }

        public DateTime? Date { get; set; }

        public string Note { get; set; }

        public long? Inspector_Id { get; set; }

        public Inspector Inspector { get; set; }

        /// <summary>Накладная выдачи, созданная по заявке.</summary>
        public long? InspectorateReceiptInvoiceWaybill_Id { get; set; }

        public InspectorateReceiptInvoiceWaybill InspectorateReceiptInvoiceWaybill { get; set; }

        public ICollection<SpecialProductionRequestBlock> SpecialProductionRequestBlocks { get; set; }

        public ICollection<SpecialProductionRequestStatus> SpecialProductionRequestStatus { get; set; }

        /// <summary>Последний по дате статус заявки; null, если статусов нет.</summary>
        public SpecialProductionRequestStatus LastStatus => SpecialProductionRequestStatus.OrderByDescending(x => x.ChangeDate).ThenByDescending(x => x.Id).FirstOrDefault();
    }

    /// <summary>
    /// Строка заявки: запрошенное количество бланков подтипа.
    /// </summary>
    public class SpecialProductionRequestBlock : DomainObject, ICountable
    {
        public int Amount { get; set; }

        public long? Subtype_Id { get; set; }

        public Subtype Subtype { get; set; }

        public long? SpecialProductionRequest_Id { get; set; }

        public SpecialProductionRequest SpecialProductionRequest { get; set; }

        /// <summary>Временный ключ несохранённой строки в форме.</summary>
        public int? TempId { get; set; }

        /// <summary>
        /// The ICountable key falls back from the foreign key to the loaded Subtype's Id and then
        /// to 0. For example, Subtype_Id null with a loaded Subtype of Id 4 gives 4, and a row with
        /// neither set is counted under key 0.
        /// </summary>
        long ICountable.Id => Subtype_Id ?? Subtype?.Id ?? 0;

        /// <summary>
        /// Title is null whenever the Subtype navigation is not loaded, even if Subtype_Id is set.
        /// </summary>
        string ICountable.Title => Subtype?.Name;

        int ICountable.Count => Amount;
    }

    /// <summary>
    /// Статус заявки в истории.
    /// </summary>
    public class SpecialProductionRequestStatus : DomainObject
    {
        /// <summary>
        /// Unlike the nullable dates elsewhere in the model, ChangeDate is never null, so every
        /// status takes part in the LastStatus ordering with a real date.
        /// </summary>
        public DateTime ChangeDate { get; set; }

        public long? Inspector_Id { get; set; }

        public Inspector Inspector { get; set; }

        public long? SpecialProductionRequestStatusType_Id { get; set; }

        public SpecialProductionRequestStatusType SpecialProductionRequestStatusType { get; set; }

        public long? SpecialProductionRequest_Id { get; set; }

        public SpecialProductionRequest SpecialProductionRequest { get; set; }
    }

    /// <summary>
    /// Тип статуса заявки: 1 — принято, 2 — утверждено, 3 — выполнено.
    /// </summary>
    public class SpecialProductionRequestStatusType : DomainObject
    {
        public const long Принято = 1;

        public const long Утверждено = 2;

        public const long Выполнено = 3;

        public string Title { get; set; }
    }

    /// <summary>
    /// Аргумент формы смены статуса заявки.
    /// </summary>
    public class SpecialProductionRequestStatusChangeArgument
    {
        public long RequestId { get; set; }
    }

    /// <summary>
    /// Аргумент формы истории статусов заявки.
    /// </summary>
    public class SpecialProductionRequestStatusHistoryArgument
    {
        public List<SpecialProductionRequestStatus> Statuses { get; set; }
    }
}
