using System.Collections.Generic;
using IS.DaldeNia.Core.Data.View;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    /// <summary>
    /// Подтип и его блоки (строки отчётов по блокам).
    /// </summary>
    public class ReportSubtypeBlocks<T>
    {
        public string Subtype { get; set; }

        public List<T> blockList { get; set; }
    }

    /// <summary>
    /// Движение по блоку в инспекции: остаток на начало, выдано, остаток на конец.
    /// </summary>
    public class ReportMovingBlockItem
    {
        public SpecialDocumentReportView Block { get; set; }

        public int RemainsOnStartDay { get; set; }

        public int GaveSpecialDocumentBlock { get; set; }

        public int RemainsOnEndDay { get; set; }
    }

    /// <summary>
    /// Остатки, выдача и списание по блоку (или подтипу) в регионе.
    /// </summary>
    public class ReportRegionRemains
    {
        public string Subtype { get; set; }

        public string Serie { get; set; }

        public int? StartNamberBlock { get; set; }

        public int? EndNumberBlock { get; set; }

        public int Count { get; set; }

        public int RemainsInRegion { get; set; }

        /// <summary>Выдано со склада региона (торговым организациям).</summary>
        public int GaveToTrandingOrganization { get; set; }

        public int RemainsInAllInspectorates { get; set; }

        public int GaveInAllInspectorates { get; set; }

        public int WriteOff { get; set; }
    }

    /// <summary>
    /// Инспекция и количества по каждому выдаваемому подтипу.
    /// </summary>
    public class ReportRemainsRow
    {
        /// <summary>Наименование инспекции.</summary>
        public string Name { get; set; }

        public List<ReportRemainsItem> Subtype { get; set; }
    }

    /// <summary>
    /// Количества одного подтипа в инспекции: на начало, получено, расход, на конец.
    /// </summary>
    public class ReportRemainsItem
    {
        public string Subtype { get; set; }

        public int countStartDate { get; set; }

        public int countReceipt { get; set; }

        public int countGave { get; set; }

        public int count { get; set; }
    }

    /// <summary>
    /// Строка акта уничтожения неиспользованных бланков за месяц.
    /// </summary>
    public class ReportWriteOffRow
    {
        public string InspectorateName { get; set; }

        public string SubtypeName { get; set; }

        public string Serie { get; set; }

        public int StartNumber { get; set; }

        public int EndNumber { get; set; }

        public decimal? PriceOfOne { get; set; }

        public string Reason { get; set; }
    }
}
