/*
 * Defines report data holders and report name constants. TableForReportMoving collects report rows
 * for one subtype, split by movement stage: opening remains, received, issued, spoiled and closing
 * remains. MovingOnType holds the matching per-stage counts and amounts as nullable numbers. The
 * rest are enums and string constants that name statuses, pages, messages and report templates.
 */
using System.Collections.Generic;
using IS.DaldeNia.Core.Data.View;

namespace IS.DaldeNia.Core.Data.Consts
{
    /// <summary>
    /// Таблица движения блоков одного подтипа за период.
    /// </summary>
    public class TableForReportMoving
    {
        /// <summary>
        /// Every stage list is created here, so callers can add rows right away.
        /// RemainsOnEndDayWriteOff starts at 0.
        /// </summary>
        public TableForReportMoving()
        {
            RemainsOnStartDay = new List<SpecialDocumentReportView>();
            ReceptSpecialDocumentBlock = new List<SpecialDocumentReportView>();
            GaveSpecialDocumentBlock = new List<SpecialDocumentReportView>();
            SpoiledSpecialDocumentBlock = new List<SpecialDocumentReportView>();
            RemainsOnEndDay = new List<SpecialDocumentReportView>();
        }

        /// <summary>
        /// Identifies which subtype this table describes; the stage lists themselves carry no
        /// subtype filter.
        /// </summary>
        public long SubtypeId { get; set; }

        public string SubtypeName { get; set; }

        public string ItemAnaliticCode { get; set; }

        /// <summary>
        /// Nullable, so a table can exist with no inspectorate set.
        /// </summary>
        public long? InspectorateId { get; set; }

        /// <summary>Остаток на начало периода.</summary>
        public List<SpecialDocumentReportView> RemainsOnStartDay { get; set; }

        /// <summary>Поступило.</summary>
        public List<SpecialDocumentReportView> ReceptSpecialDocumentBlock { get; set; }

        /// <summary>Выдано.</summary>
        public List<SpecialDocumentReportView> GaveSpecialDocumentBlock { get; set; }

        /// <summary>Испорчено.</summary>
        public List<SpecialDocumentReportView> SpoiledSpecialDocumentBlock { get; set; }

        /// <summary>Остаток на конец периода.</summary>
        public List<SpecialDocumentReportView> RemainsOnEndDay { get; set; }

        /// <summary>Из выданного списано (к уничтожению).</summary>
        public int RemainsOnEndDayWriteOff { get; set; }
    }

    /// <summary>
    /// Движение бланков одного подтипа за период: количества и суммы.
    /// </summary>
    public class MovingOnType
    {
        /// <summary>
        /// Only the name is text; every stage is a pair of an int? count and a decimal? amount, in
        /// the same order as the lists in TableForReportMoving.
        /// </summary>
        public string SubtypeName { get; set; }

        /// <summary>
        /// Null here is distinct from 0, so a stage that was never computed can be told apart from
        /// an empty one.
        /// </summary>
        public int? RemainsOnStartDay { get; set; }

        public decimal? RemainsOnStartDayPrice { get; set; }

        public int? ReceptSpecialDocumentBlock { get; set; }

        public decimal? ReceptSpecialDocumentBlockPrice { get; set; }

        public int? GaveSpecialDocumentBlock { get; set; }

        public decimal? GaveSpecialDocumentBlockPrice { get; set; }

        public int? RemainsOnEndDay { get; set; }

        public decimal? RemainsOnEndDayPrice { get; set; }
    }

    /// <summary>
    /// Типы статусов, выделяемые в отчёте о движении (3 — обычная выдача).
    /// </summary>
    public enum ConstsSpecialDocumentReport : long
    {
        /// <summary>Выдан для погашения первичных.</summary>
        СПЕЦДОКУМЕНТ_ВЫДАН_ДЛЯ_ЛИКВИДАЦИИ_ПОГАШЕННЫХ_ПЕРВИЧНЫХ = 4,

        /// <summary>Выдан для погашения черновиков (в модуле такой статус не присваивается).</summary>
        СПЕЦДОКУМЕНТ_ВЫДАН_ДЛЯ_ЛИКВИДАЦИИ_ПОГАШЕННЫХ_ЧЕРНОВИКОВ = 8
    }

    /// <summary>
    /// Страница операций с лицами.
    /// </summary>
    public enum PersonOperationPage
    {
        /// <summary>
        /// The only member, with value 0, which is also default(PersonOperationPage), so an unset
        /// field already equals WriteOffAct.
        /// </summary>
        WriteOffAct
    }

    /// <summary>
    /// Тексты, связанные с печатью.
    /// </summary>
    public static class PrintTypeConsts
    {
        /// <summary>
        /// User-facing message text, unlike the template names below.
        /// </summary>
        public const string UnsupportedOpenOffice = "Отчёт не поддерживается в OpenOffice.";

        /// <summary>Шаблон Word заключения о выдаче бланков изготовителю.</summary>
        public const string Print76IssueBlankToManufacturerConclusion = "Print76IssueBlankToManufacturerConclusion";
    }

    /// <summary>
    /// Имена шаблонов отчётов.
    /// </summary>
    public static class ReportTemplateConsts
    {
        /// <summary>
        /// Each template constant's value is identical to its own name, so renaming the constant
        /// without its value keeps the requested template unchanged. The names are sorted
        /// ordinally.
        /// </summary>
        public const string AllFullRemians = "AllFullRemians";
        /// <summary>
        /// Differs from AllFullRemians only by the missing "Full"; they are separate template
        /// names.
        /// </summary>
        public const string AllRemians = "AllRemians";
        public const string MovingOnBlock = "MovingOnBlock";
        public const string PrintInventory = "PrintInventory";
        public const string PrintInvoice = "PrintInvoice";
        public const string PrintIssuedWriteOffAct = "PrintIssuedWriteOffAct";
        /// <summary>
        /// A distinct template from PrintIssuedWriteOffAct; nothing in this class maps one to the
        /// other.
        /// </summary>
        public const string PrintIssuedWriteOffAct63 = "PrintIssuedWriteOffAct63";
        public const string PrintReceptInvoiceWayBillForGive = "PrintReceptInvoiceWayBillForGive";
        public const string PrintReceptInvoiceWayBillForRegion = "PrintReceptInvoiceWayBillForRegion";
        public const string PrintRequisitionSlip = "PrintRequisitionSlip";
        public const string PrintSpoilAct = "PrintSpoilAct";
        public const string PrintSurrendedGrzWriteOffAct = "PrintSurrendedGrzWriteOffAct";
        /// <summary>
        /// Separate from PrintSurrendedGrzWriteOffAct; the caller must choose between them
        /// explicitly.
        /// </summary>
        public const string PrintSurrendedGrzWriteOffActOrder52 = "PrintSurrendedGrzWriteOffActOrder52";
        public const string PrintWaybillReference = "PrintWaybillReference";
        public const string PrintWriteOffAct = "PrintWriteOffAct";
        public const string PrintWriteOffActOrder52 = "PrintWriteOffActOrder52";
        public const string PrintWriteOffActSamara = "PrintWriteOffActSamara";
        public const string PrintWriteOffPerPerson = "PrintWriteOffPerPerson";
        public const string ReportGaveReceiptSpecialDocumentJournal = "ReportGaveReceiptSpecialDocumentJournal";
        public const string ReportGivenSpecialDocument = "ReportGivenSpecialDocument";
        public const string ReportMovingSpecialDocument = "ReportMovingSpecialDocument";
        /// <summary>
        /// Four ByBlock variants follow, each a distinct string with no shared fallback. Ordinal
        /// sorting puts the underscore variant last.
        /// </summary>
        public const string ReportMovingSpecialDocumentByBlock = "ReportMovingSpecialDocumentByBlock";
        public const string ReportMovingSpecialDocumentByBlockAllInsp = "ReportMovingSpecialDocumentByBlockAllInsp";
        public const string ReportMovingSpecialDocumentByBlockRegion = "ReportMovingSpecialDocumentByBlockRegion";
        public const string ReportMovingSpecialDocumentByBlock_Omsk = "ReportMovingSpecialDocumentByBlock_Omsk";
        /// <summary>
        /// By-type counterparts of the by-block templates, with a Region variant.
        /// </summary>
        public const string ReportMovingSpecialDocumentByType = "ReportMovingSpecialDocumentByType";
        public const string ReportMovingSpecialDocumentByTypeRegion = "ReportMovingSpecialDocumentByTypeRegion";
        public const string ReportReceiptSpecialDocument = "ReportReceiptSpecialDocument";
        public const string ReportSpecialDocumentCircularSaldoSheet = "ReportSpecialDocumentCircularSaldoSheet";
        public const string ReportSpecialDocumentCircularSaldoSheetWithBlocks = "ReportSpecialDocumentCircularSaldoSheetWithBlocks";
        public const string ReportSpecialDocumentReminsByBlockRegion = "ReportSpecialDocumentReminsByBlockRegion";
        public const string ReportSpecialDocumentReminsByTypeRegion = "ReportSpecialDocumentReminsByTypeRegion";
        public const string ReportSpecialDocumentTransfer = "ReportSpecialDocumentTransfer";
        /// <summary>
        /// Used as it stands; the Region variant follows as its own template name.
        /// </summary>
        public const string ReportSpecialProductionForTornenor = "ReportSpecialProductionForTornenor";
        public const string ReportSpecialProductionForTornenorRegion = "ReportSpecialProductionForTornenorRegion";
        public const string ReportWriteOff = "ReportWriteOff";
        public const string ReportWriteOffSpecialDocument = "ReportWriteOffSpecialDocument";
        /// <summary>
        /// Unrelated by value to PrintIssuedWriteOffAct, even though both concern issued
        /// write-offs.
        /// </summary>
        public const string SpecialDocumentIssuedWriteOffNew = "SpecialDocumentIssuedWriteOffNew";
        /// <summary>
        /// The last constant; new names keep the ordinal order only if they are inserted in place
        /// rather than appended here.
        /// </summary>
        public const string SpecialDocumentQRCodeGeneration = "SpecialDocumentQRCodeGeneration";
    }
}
