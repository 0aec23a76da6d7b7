using System;
using System.Collections.Generic;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data.View
{
    /// <summary>
    /// Строка отчёта: блок (диапазон бланков) в таблицах движения и инвентаризации.
    /// </summary>
    public class SpecialDocumentReportView
    {
        /// <summary>Наименование подтипа.</summary>
        public string SubType { get; set; }

        public long? Subtype_Id { get; set; }

        public string Serie { get; set; }

        /// <summary>Первый номер диапазона.</summary>
        public int? Number { get; set; }

        public int? EndNumber { get; set; }

        /// <summary>Первый номер всего блока.</summary>
        public int? StartNumberBlock { get; set; }

        public int? EndNumberBlock { get; set; }

        public int? Count { get; set; }

        /// <summary>Цена одного бланка.</summary>
        public decimal? Price { get; set; }

        public decimal? Sum { get; set; }

        /// <summary>Списано бланков.</summary>
        public int WriteOff { get; set; }

        /// <summary>Строка уже учтена отчётом.</summary>
        public bool IsAdd { get; set; }

        /// <summary>Id типа статуса.</summary>
        public long? StateTypeId { get; set; }

        public string InspectorName { get; set; }

        public int? InspectorateCode { get; set; }

        public DateTime? WayBillOperationDate { get; set; }
    }

    /// <summary>
    /// Строка журнала выдачи и получения бланков.
    /// </summary>
    public class GaveReceiptSpecialDocumentView
    {
        public DateTime? OperationDate { get; set; }

        public string WayBillNumber { get; set; }

        public int? SdCount { get; set; }

        /// <summary>Серия и диапазон номеров.</summary>
        public string SerieNumberRange { get; set; }

        public long? Inspector_Id { get; set; }

        public long? Inspectorate_Id { get; set; }

        public bool? IsCreatedInInspectorate { get; set; }
    }

    /// <summary>
    /// Строка отчёта о передаче бланков между сотрудниками.
    /// </summary>
    public class TransferSpecialDocumentView
    {
        public DateTime? OperationDate { get; set; }

        public int? IssueInspectorateCode { get; set; }

        public string IssueInspectorName { get; set; }

        public int? InspectorateCode { get; set; }

        public string InspectorName { get; set; }

        public string Name { get; set; }

        public string Serie { get; set; }

        public string Number { get; set; }

        public int? SdCount { get; set; }
    }

    /// <summary>
    /// Строка отчёта о списании бланков.
    /// </summary>
    public class WriteOffSpecialDocumentView
    {
        public DateTime? OperationDate { get; set; }

        public string InspectorName { get; set; }

        public int? InspectorateCode { get; set; }

        public string Name { get; set; }

        public string Serie { get; set; }

        public string Number { get; set; }

        public int? SdCount { get; set; }

        public string Reason { get; set; }
    }

    /// <summary>
    /// Накладная выдачи бланков торговой организации (для печати).
    /// </summary>
    public class TradingOrganizationIssueWaybill
    {
        public TradingOrganizationIssueWaybill()
        {
            TradingSpecialDocumentBlock = new List<TradingSpecialDocumentBlock>();
        }

        public string Number { get; set; }

        public DateTime? DocumentDate { get; set; }

        public DateTime? OperationDate { get; set; }

        public Inspector Inspector { get; set; }

        public string ReceivingPerson { get; set; }

        public ICollection<TradingSpecialDocumentBlock> TradingSpecialDocumentBlock { get; set; }
    }

    /// <summary>
    /// Названия месяцев.
    /// </summary>
    public static class StringMonth
    {
        private static readonly string[] _genitive = { "января", "февраля", "марта", "апреля", "мая", "июня", "июля", "августа", "сентября", "октября", "ноября", "декабря" };

        /// <summary>Название месяца (1–12) в родительном падеже.</summary>
        public static string GetStringMonth(int month)
        {
            return _genitive[month - 1];
        }
    }
}
