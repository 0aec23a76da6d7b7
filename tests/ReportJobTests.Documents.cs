/*
 * Prints each document through SpecialDocumentReportManager with the arguments a screen or the
 * reports menu passes, then checks chosen cells of the newest output file for its template. Each
 * test rebuilds ReportJobData, signed in as the region by default. Build(1) signs in as
 * inspectorate 1 and Build(3) as inspectorate 2. Several tests print again after nulling a block
 * price, to show how an unpriced block prints and drops out of totals. The helpers fetch what to
 * print through a fresh UnitOfWork.
 */
using System;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Enums;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.SpecialDocument;
using Xunit;
using static IS.DaldeNia.Tests.ReportJobData;
using M = IS.DaldeNia.UI.SpecialDocument.ViewModels.SpecialDocumentReportManager;
using O = IS.DaldeNia.UI.Common.ClientOptionManager;

namespace IS.DaldeNia.Tests
{
    /// <summary>
    /// Печать документов (накладные, справки, акты) и актов за период: вызов как у экрана или меню «Отчёты».
    /// </summary>
    public partial class ReportJobTests
    {
        /// <summary>
        /// Full subtype names as these documents print them; some reports print the short names
        /// instead.
        /// </summary>
        private const string Talon = "Талон о прохождении технического осмотра", Grz = "Государственный регистрационный знак тип 1";

        /// <summary>
        /// Returns the signed-in inspector's act of one write-off type. Type 5 finds inspectorate
        /// 1's act and type 3 the return act of inspectorate 2. Single fails if there is not
        /// exactly one.
        /// </summary>
        private static WriteOffAct Act(long type) => new UnitOfWork().Set<WriteOffAct>().Single(x => x.WriteOffType_Id == type && x.Inspector_Id == Current.Inspector_Id);

        /// <summary>
        /// Waybill 5 is the issue to inspectorate 1.
        /// </summary>
        private static InspectorateReceiptInvoiceWaybill Issue() => new UnitOfWork().Set<InspectorateReceiptInvoiceWaybill>().Single(x => x.Number == "5");

        /// <summary>
        /// Reads an option of the current inspectorate by id. The values for ids 13 and 3 are
        /// passed as signatory arguments.
        /// </summary>
        private static string Option(long id) => new OptionDAO(new UnitOfWork()).Get(Current.Inspectorate_Id, id).ValueData;

        /// <summary>
        /// Returns the only surrendered-plate act, with its plates ordered by number, 11 then 12.
        /// </summary>
        private static (SurrenderedGrzWriteOffAct Act, System.Collections.Generic.List<SurrenderedGrz> Plates) GrzAct()
        {
            var uow = new UnitOfWork();
            var act = uow.Set<SurrenderedGrzWriteOffAct>().Single();
            return (act, uow.Set<SurrenderedGrz>().Where(x => x.WriteOffAct_Id == act.Id).OrderBy(x => x.Number).ToList());
        }

        [Fact]
        public void RegionWaybillPricesBlocksWithVat()
        {
            var d = Build();
            var waybill = new UnitOfWork().Set<RegionReceiptInvoiceWaybill>().Single();
            // The talon row is 10 × 5 = 50, tax 9, total 59. The plate row is 4 × 100 = 400, tax
            // 72, total 472. Totals are 14 forms, 450, 81 and 531, the tax being 18% of each sum.
            M.PrintRegionWayBill(waybill, Current.Inspectorate.LongPrintName, "1");
            const string t = "PrintReceptInvoiceWayBillForRegion";
            Assert.Equal("АО «Гознак»|001|Счёт № 7", d.Cells(t, 10, 11, 21, 53));
            Assert.Equal(Talon + " (серия:АА)|000001-000010|10|50|9|59", d.Cells(t, 15, 1, 16, 27, 42, 48, 54));
            Assert.Equal("000001-000004|4|400|72|472", d.Cells(t, 16, 16, 27, 42, 48, 54));
            Assert.Equal("14|450|81|531", d.Cells(t, 17, 31, 42, 48, 54));
            // The price change is made on the loaded object and not saved, so the print uses the
            // object passed in. The talon sum becomes 0 and the totals drop to 400, 72 and 472,
            // while the count stays 14.
            waybill.SpecialDocumentBlock.First().Price = null;
            M.PrintRegionWayBill(waybill, Current.Inspectorate.LongPrintName, "1");
            Assert.Equal("0|14|400|72|472", d.Cells(t, 15, 42) + "|" + d.Cells(t, 17, 31, 42, 48, 54));
        }

        [Fact]
        public void RegionWaybillReferenceGivesAGroupPerBlock()
        {
            var d = Build();
            // There is one group per block. Each group opens with a row carrying its sum, 50 and
            // then 400, followed by the subtype name and count. The document number prints as
            // eight digits.
            M.PrintRegionWaybillReference(new UnitOfWork().Set<RegionReceiptInvoiceWaybill>().Single(), Current.Inspectorate.LongPrintName, "1");
            const string t = "PrintWaybillReference";
            Assert.Contains("от 09.01.2024 № 00000001", d.Cells(t, 3, 1));
            Assert.Equal("Поступление БСО|50", d.Cells(t, 18, 1, 29));
            Assert.Equal(Talon + "|10", d.Cells(t, 19, 9, 15));
            Assert.Equal("Поступление БСО|400", d.Cells(t, 23, 1, 29));
            Assert.Equal(Grz + "|4", d.Cells(t, 24, 9, 15));
        }

        [Fact]
        public void InspectorateWaybillListsIssuedRangesAndSigners()
        {
            var d = Build();
            var issue = Issue();
            // Talons 3 to 7 give 5 × 5 = 25 and plates 1 to 3 give 3 × 100 = 300, for totals of 8
            // forms and 325.
            M.PrintInspectorateWayBill(issue, Current.Inspectorate.LongPrintName, "1");
            const string t = "PrintReceptInvoiceWayBillForGive";
            Assert.Equal("ТРЕБОВАНИЕ-НАКЛАДНАЯ № 5", d.Cells(t, 2, 2));
            Assert.Equal("Региональное управление Гостехнадзора|Инспекция Гостехнадзора № 1", d.Cells(t, 8, 7, 19));
            Assert.Equal("101|" + Talon + " (серия:АА)|000003-000007|5|25", d.Cells(t, 16, 9, 12, 21, 30, 41));
            Assert.Equal("201|000001-000003|3|300", d.Cells(t, 17, 9, 21, 30, 41));
            Assert.Equal("8|8|325", d.Cells(t, 18, 30, 34, 41));
            Assert.Equal("Иванов И.И.|Петров П.П.", d.Cells(t, 20, 32) + "|" + d.Cells(t, 23, 32));
            // The price is changed through the issue's graph without saving. The talon sum prints
            // empty and the total falls to 300.
            issue.InspectorateSpecialDocumentBlock.First().SpecialDocumentBlock.Price = null;
            M.PrintInspectorateWayBill(issue, Current.Inspectorate.LongPrintName, "1");
            Assert.Equal("|300", d.Cells(t, 16, 41) + "|" + d.Cells(t, 18, 41));
        }

        [Fact]
        public void InspectorateWaybillReferenceTotalsTheTransfer()
        {
            var d = Build();
            // There is a transfer group per block: 25 for talons, 300 for plates, 325 in all.
            M.PrintInspectorateWaybillReference(Issue(), Current.Inspectorate.LongPrintName, "1");
            const string t = "PrintWaybillReference";
            Assert.Equal("Перемещение БСО|25", d.Cells(t, 18, 1, 29));
            Assert.Equal(Talon + "|5|5|25", d.Cells(t, 19, 9, 15, 27, 29));
            Assert.Equal("Петров Пётр Петрович", d.Cells(t, 20, 9));
            Assert.Equal("300|3", d.Cells(t, 23, 29) + "|" + d.Cells(t, 24, 15));
            Assert.Equal("325", d.Cells(t, 28, 30));
        }

        [Fact]
        public void InspectorateRequisitionSlipTotalsTheBlocks()
        {
            var d = Build();
            var issue = Issue();
            // Print passes the signatory options in the manager's parameter order, so both prints
            // use the same values.
            void Print() => M.PrintInspectorateRequisitionSlip(issue, Current.Inspectorate.LongPrintName, O.RequestedName, O.RequestedPost, O.PermittedPost, O.PermittedName,
                O.ReleasedPost, O.ReleasedName, O.ReceivedName, O.ResponsiblePerformerPost, O.ResponsiblePerformerName, O.ReceivedPost, "1");
            Print();
            const string t = "PrintRequisitionSlip";
            Assert.Equal("Запросил", d.Cells(t, 11, 20));
            Assert.Equal("Региональное управление Гостехнадзора|Инспекция Гостехнадзора № 1", d.Cells(t, 7, 13) + "|" + d.Cells(t, 8, 13));
            // Ranges print unpadded with their series, so АА 3-7 shows 5 forms and 25.
            Assert.Equal(Talon + "|АА 3-7|5|25", d.Cells(t, 18, 1, 14, 50, 56));
            Assert.Equal("ВВ 1-3|3|300", d.Cells(t, 19, 14, 50, 56));
            Assert.Equal("325", d.Cells(t, 20, 56));
            // After the price is removed, the talon sum is empty and the total is 300.
            issue.InspectorateSpecialDocumentBlock.First().SpecialDocumentBlock.Price = null;
            Print();
            Assert.Equal("|300", d.Cells(t, 18, 56) + "|" + d.Cells(t, 20, 56));
        }

        [Fact]
        public void WriteOffReferenceGivesAGroupPerItem()
        {
            var d = Build(1);
            // Signed in as inspectorate 1, whose act writes off АА 5-6 (2 × 5 = 10) and ВВ 2
            // (100), one group each.
            M.PrintWriteOffReference(Act(5), Current.Inspectorate.LongPrintName, "1");
            const string t = "PrintWaybillReference";
            Assert.Contains("Акт списания БСО от 20.02.2024 № 00000001", d.Cells(t, 10, 4));
            Assert.Equal("Списание БСО|10", d.Cells(t, 18, 1, 29));
            Assert.Equal("1.03.1|" + Talon + "|2", d.Cells(t, 19, 17, 22, 27));
            Assert.Equal("100|" + Grz + "|1", d.Cells(t, 23, 29) + "|" + d.Cells(t, 24, 22, 27));
        }

        [Fact]
        public void SpoilActHasARowPerForm()
        {
            var d = Build(1);
            // There is one row per form: АА 5, АА 6 and ВВ 2. The subtype name appears only on the
            // first row of a block.
            M.PrintSpoil(Act(5), "1");
            const string t = "PrintSpoilAct";
            Assert.Contains("20.02.2024", d.Cells(t, 7, 1));
            Assert.Equal(Talon + "|1|АА|5", d.Cells(t, 26, 1, 2, 4, 5));
            Assert.Equal("|1|АА|6", d.Cells(t, 27, 1, 2, 4, 5));
            Assert.Equal(Grz + "|1|ВВ|2", d.Cells(t, 28, 1, 2, 4, 5));
        }

        [Fact]
        public void CommissionWriteOffActHasARowPerFormAndSigners()
        {
            var d = Build(1);
            // Signatory and date arguments come from options set by Build or read by id, in the
            // manager's order. The order number 12 appears in the text.
            M.PrintWriteOffAct(Act(5), Current.Inspectorate.LongPrintName, Option(13), Option(3), "1", O.ComissionChiefPost, O.ComissionChiefName,
                O.ComissionFirstMemberPost, O.ComissionFirstMemberName, O.ComissionSecondMemberPost, O.ComissionSecondMemberName, O.LastWorkingDay,
                O.WriteOffStartDate, O.WriteOffEndDate, O.ComissionEstablismentOrderDate, O.ComissionEstablismentOrderNumber, O.InspectorateDirector, O.WriteOffResponsiblePerson);
            const string t = "PrintWriteOffAct";
            Assert.Equal("Начальник|АКТ № 00000001|Начальник инспекции|Петров П.П.", d.Cells(t, 2, 30) + "|" + d.Cells(t, 6, 1) + "|" + d.Cells(t, 13, 18) + "|" + d.Cells(t, 12, 34));
            Assert.Contains("№ 12,", d.Cells(t, 22, 1));
            // One row per form, with count 1 and the destruction method.
            Assert.Equal(Talon + "|000005|АА|Уничтожение|1", d.Cells(t, 27, 1, 8, 11, 16, 28));
            Assert.Equal("000006|" + Grz + "|000002|ВВ", d.Cells(t, 28, 8) + "|" + d.Cells(t, 29, 1, 8, 11));
            Assert.Equal("Председатель|Сидоров С.С.|Член комиссии", d.Cells(t, 31, 13, 32) + "|" + d.Cells(t, 34, 13));
        }

        [Fact]
        public void SamaraWriteOffActHasARowPerItemWithSums()
        {
            var d = Build(1);
            // There is one row per item range, with first, last, count, price and sum. АА 5-6
            // gives 2 × 5 = 10 and ВВ 2-2 gives 1 × 100 = 100.
            M.PrintWriteOffActSamara(Act(5), Current.Inspectorate.LongPrintName, "1");
            const string t = "PrintWriteOffActSamara";
            Assert.Equal("00000001|Инспекция Гостехнадзора № 1", d.Cells(t, 8, 83) + "|" + d.Cells(t, 12, 46));
            Assert.Equal(Talon + "|АА|5|6|2|5|10|Уничтожение", d.Cells(t, 26, 1, 30, 48, 66, 81, 100, 115, 127));
            Assert.Equal(Grz + "|ВВ|2|2|1|100|100", d.Cells(t, 27, 1, 30, 48, 66, 81, 100, 115));
        }

        [Fact]
        public void PerPersonWriteOffActTotalsTheItems()
        {
            var d = Build(1);
            // Ranges print padded as first-last, and the footer totals the counts, 2 + 1 = 3.
            M.PrintWriteOffPerPerson(Act(5), Current.Inspectorate.Code.ToString(), Current.Inspectorate.LongPrintName, "1", O.ComissionChiefPost, O.ComissionChiefName,
                O.ComissionFirstMemberPost, O.ComissionFirstMemberName, O.ComissionSecondMemberPost, O.ComissionSecondMemberName, O.LastWorkingDay,
                O.WriteOffStartDate, O.WriteOffEndDate, O.ComissionEstablismentOrderDate, O.ComissionEstablismentOrderNumber, O.InspectorateDirector, O.WriteOffResponsiblePerson);
            const string t = "PrintWriteOffPerPerson";
            Assert.Equal("АКТ № 1/Инспекция Гостехнадзора № 1", d.Cells(t, 6, 1));
            Assert.Equal(Talon + "|000005-000006|АА|Уничтожение|2", d.Cells(t, 27, 1, 8, 11, 16, 27));
            Assert.Equal(Grz + "|000002-000002|ВВ|1", d.Cells(t, 28, 1, 8, 11, 27));
            Assert.Equal("3|Председатель", d.Cells(t, 29, 27) + "|" + d.Cells(t, 31, 13));
        }

        [Fact]
        public void Order52WriteOffActHasARowPerForm()
        {
            var d = Build(1);
            // The same per-form rows as the commission act, in another layout.
            M.PrintWriteOffOrder52(Act(5), Current.Inspectorate.LongPrintName, Option(13), Option(3), "1");
            const string t = "PrintWriteOffActOrder52";
            Assert.Equal("00000001|Начальник инспекции|Петров П.П.", d.Cells(t, 10, 31) + "|" + d.Cells(t, 17, 30, 55));
            Assert.Equal("000005|АА|Уничтожение", d.Cells(t, 35, 1, 11, 21));
            Assert.Equal("000006|АА", d.Cells(t, 36, 1, 11));
            Assert.Equal("000002|ВВ|Уничтожение", d.Cells(t, 37, 1, 11, 21));
        }

        [Fact]
        public void ReturnActRequisitionSlipNamesSenderReceiverAndTotals()
        {
            // Signed in as inspectorate 2 through inspector 3. The sender is the act inspector's
            // inspectorate and the receiver is the zero inspectorate. The signer is the region
            // inspector found through RegionInspector_Id.
            var d = Build(3);
            var uow = new UnitOfWork();
            var act = Act(3);
            var regionInspector = new InspectorDAO(uow).GetById(act.RegionInspector_Id.Value);
            void Print() => M.PrintWriteOffActRequisitionSlip(act, Current.Inspectorate.LongPrintName, new InspectorateDAO(uow).GetById(act.Inspector.Inspectorate_Id.Value).LongPrintName,
                new InspectorateDAO(uow).GetZeroInspectorate().LongPrintName, regionInspector.InitialsName, O.RequestedName, O.RequestedPost, O.PermittedPost, O.PermittedName,
                O.ReleasedPost, O.ReleasedName, O.ResponsiblePerformerPost, O.ResponsiblePerformerName, O.ReceivedPost, "1");
            Print();
            const string t = "PrintRequisitionSlip";
            Assert.Equal("Инспекция Гостехнадзора № 2|Региональное управление Гостехнадзора", d.Cells(t, 7, 13) + "|" + d.Cells(t, 8, 13));
            // Each item is its own row: АА 8-8 and АА 9-9 at 5 each, total 10.
            Assert.Equal(Talon + "|АА 8-8|1|5", d.Cells(t, 18, 1, 14, 50, 56));
            Assert.Equal("АА 9-9|1|5", d.Cells(t, 19, 14, 50, 56));
            Assert.Equal("10|Иванов И.И.", d.Cells(t, 20, 56) + "|" + d.Cells(t, 29, 28));
            // Both items share the talon block, so nulling its price empties both sums. The total
            // prints 0 here, not empty.
            act.WriteOffItem.First().SpecialDocumentBlock.Price = null;
            Print();
            Assert.Equal("АА 8-8||0", d.Cells(t, 18, 14, 56) + "|" + d.Cells(t, 20, 56));
        }

        [Fact]
        public void SurrenderedGrzActHasARowPerPlate()
        {
            var d = Build(1);
            var (act, plates) = GrzAct();
            // Plate 11 has subtype 2 and prints the full name; plate 12 has none and prints ГРЗ.
            M.PrintSurrenderGrzWriteOffAct(act, Current.Inspectorate.LongPrintName, Option(13), Option(3), plates, O.TemplatesType);
            const string t = "PrintSurrendedGrzWriteOffAct";
            Assert.Equal("АКТ № 00000003|Начальник инспекции", d.Cells(t, 6, 1) + "|" + d.Cells(t, 13, 18));
            Assert.Equal(Grz + "|000011|ВВ|Списание сданных бланков|1", d.Cells(t, 27, 1, 8, 11, 16, 28));
            Assert.Equal("ГРЗ|000012|АВ|1", d.Cells(t, 28, 1, 8, 11, 28));
        }

        [Fact]
        public void SurrenderedGrzOrder52ActHasARowPerPlate()
        {
            var d = Build(1);
            var (act, plates) = GrzAct();
            M.PrintSurrenderedGrzWriteOffOrder52(act, Current.Inspectorate.LongPrintName, Option(13), Option(3), plates, O.TemplatesType);
            const string t = "PrintSurrendedGrzWriteOffActOrder52";
            Assert.Equal("00000003|Инспекция Гостехнадзора № 1", d.Cells(t, 10, 31) + "|" + d.Cells(t, 15, 9));
            Assert.Equal("000011|ВВ|" + Grz + "|Списание сданных бланков", d.Cells(t, 35, 1, 11, 21, 31));
            Assert.Equal("000012|АВ|ГРЗ", d.Cells(t, 36, 1, 11, 21));
        }

        [Fact]
        public void InvoiceTotalsTheWaybillAndSpellsTheSum()
        {
            var d = Build();
            // ReportsMenu.Trading builds the waybill for inspectorate 1 in the window; its ranges
            // and sums match issue 5.
            var waybill = ReportsMenu.Trading(InspectorateOf(1).Id, Feb1, Feb29);
            M.PrintInvoice(waybill, new Person { Fullname = waybill.ReceivingPerson, Inn = InspectorateOf(1).INN }, Current.Inspector, "1");
            const string t = "PrintInvoice";
            Assert.Equal("5|Региональное управление Гостехнадзора|Петров П.П.|3800000002", d.Cells(t, 1, 71) + "|" + d.Cells(t, 4, 27) + "|" + d.Cells(t, 8, 27) + "|" + d.Cells(t, 10, 112));
            // Ranges are unpadded with a leading apostrophe. Totals are 8 and 325, and the sum is
            // spelled out in words with kopecks.
            Assert.Equal(Talon + " (серия АА)|'3-7|5|25", d.Cells(t, 22, 1, 27, 74, 94));
            Assert.Equal("'1-3|3|300", d.Cells(t, 23, 27, 74, 94));
            Assert.Equal("8|325", d.Cells(t, 24, 74, 94));
            Assert.Equal("Триста двадцать пять рублей 00 копеек", d.Cells(t, 26, 47));
        }

        [Fact]
        public void TradingWaybillListsBlocksForTheReceiver()
        {
            var d = Build();
            var waybill = ReportsMenu.Trading(InspectorateOf(1).Id, Feb1, Feb29);
            M.PrintTraidingOrganizationWayBill(waybill, new Person { Fullname = waybill.ReceivingPerson }, Current.Inspector, Current.Inspectorate.LongPrintName, "1");
            const string t = "PrintReceptInvoiceWayBillForGive";
            Assert.Equal("Петров Пётр Петрович|Петров П.П.", d.Cells(t, 8, 19) + "|" + d.Cells(t, 23, 32));
            Assert.Equal(Talon + " (серия:АА)|000003-000007|5|25", d.Cells(t, 16, 12, 21, 30, 41));
            Assert.Equal("000001-000003|300", d.Cells(t, 17, 21, 41));
            Assert.Equal("8|8|325", d.Cells(t, 18, 30, 34, 41));
            // Nulling the first trading block's price empties its sum and leaves a total of 300.
            waybill.TradingSpecialDocumentBlock.First().Price = null;
            M.PrintTraidingOrganizationWayBill(waybill, new Person { Fullname = waybill.ReceivingPerson }, Current.Inspector, Current.Inspectorate.LongPrintName, "1");
            Assert.Equal("|300", d.Cells(t, 16, 41) + "|" + d.Cells(t, 18, 41));
        }

        [Fact]
        public void ConclusionFillsRangesCountAndDate()
        {
            var d = Build();
            // Word skips the header line of the text document. Ranges print padded with their
            // series and the count is 8. The date parts are the issue's day, the month name in the
            // genitive and a two-digit year, and Region stays empty.
            M.PrintConclusion(ReportsMenu.Trading(InspectorateOf(1).Id, Feb1, Feb29), Current.RegionCode);
            Assert.Equal(new[] { "Region: ", "Blanks: АА 000003 - АА 000007, ВВ 000001 - ВВ 000003", "BlankNumber: 8", "Day: 05", "Month: февраля", "Year: 24" },
                d.Word("Print76IssueBlankToManufacturerConclusion"));
        }

        [Fact]
        public void MonthlyDestructionActGroupsRangesByInspectorate()
        {
            var d = Build();
            // Rows group by inspectorate. Inspectorate 1 has ВВ 2 (100) and АА 5-6 (10), then the
            // region has АА 10 (5), totalling 4 forms and 115. The return act falls in another
            // month.
            M.PrintWriteOff("февраль", 2024, null);
            const string t = "ReportWriteOff";
            Assert.Equal("Региональное управление|Гостехнадзора", d.Cells(t, 1, 1) + "|" + d.Cells(t, 2, 1));
            Assert.Equal("Инспекция № 1", d.Cells(t, 61, 2));
            Assert.Equal("1|ГРЗ тип 1|ВВ|000002|1|100|Уничтожение", d.Cells(t, 62, 1, 2, 3, 4, 5, 6, 7));
            Assert.Equal("2|Талон ТО|000005 - 000006|2|10", d.Cells(t, 63, 1, 2, 4, 5, 6));
            Assert.Equal("Региональное управление|3|000010|5", d.Cells(t, 64, 2) + "|" + d.Cells(t, 65, 1, 4, 6));
            Assert.Equal("4|115", d.Cells(t, 66, 5, 6));
            // Here the price is saved, since this report reads its acts from the store by month.
            // The talon rows go empty and the total drops to 100.
            var uow = new UnitOfWork();
            uow.Set<SpecialDocumentBlock>().Single(x => x.Serie == "АА").Price = null;
            uow.SaveChanges();
            M.PrintWriteOff("февраль", 2024, null);
            Assert.Equal("|100", d.Cells(t, 63, 6) + "|" + d.Cells(t, 66, 6));
        }

        [Fact]
        public void IssuedWriteOffActGroupsNumbersAndSumsThem()
        {
            var d = Build();
            var inspectorate = InspectorateOf(1);
            // WrittenOff supplies the forms. Rows group by subtype with their numbers joined, and
            // the total is a SUM formula over the two item rows.
            M.PrintIssuedWriteOff(inspectorate.Id, Feb1, Feb29, "1", O.InspectorateDirector, O.WriteOffResponsiblePerson, O.ComissionChiefPost, O.ComissionChiefName,
                O.ComissionFirstMemberPost, O.ComissionFirstMemberName, O.ComissionSecondMemberPost, O.ComissionSecondMemberName, O.ComissionEstablismentOrderNumber,
                O.ComissionEstablismentOrderDate, O.LastWorkingDay, SpecialDocumentPrintReportEnum.WriteOff, ReportsMenu.WrittenOff(inspectorate.Id, Feb1, Feb29));
            const string t = "PrintIssuedWriteOffAct";
            Assert.Equal("АКТ № 1/2|Инспекция Гостехнадзора № 1|Начальник инспекции|Петров П.П.", d.Cells(t, 6, 1) + "|" + d.Cells(t, 11, 9) + "|" + d.Cells(t, 13, 18) + "|" + d.Cells(t, 12, 34));
            Assert.Equal("ГРЗ тип 1|000002|ВВ|Уничтожение|1", d.Cells(t, 27, 1, 8, 13, 17, 28));
            Assert.Equal("Талон ТО|000005 - 000006|2", d.Cells(t, 28, 1, 8, 28));
            Assert.Equal("Итого|=SUM(AB27:AB28)", d.Cells(t, 29, 1, 28));
            Assert.Equal("Председатель|Сидоров С.С.", d.Cells(t, 31, 11, 32));
        }

        [Fact]
        public void IssuedWriteOffNewActGroupsNumbersAndTotalsThem()
        {
            var d = Build();
            // Set so that the second member's signature row shows a post.
            O.ComissionSecondMemberPost = "Второй член комиссии";
            var inspectorate = InspectorateOf(1);
            M.PrintIssuedWriteOffNew(inspectorate, Feb1, Feb29, "1", O.InspectorateDirector, O.WriteOffResponsiblePerson, O.ComissionChiefPost, O.ComissionChiefName,
                O.ComissionFirstMemberPost, O.ComissionFirstMemberName, O.ComissionSecondMemberPost, O.ComissionSecondMemberName, O.ComissionEstablismentOrderNumber,
                O.ComissionEstablismentOrderDate, O.LastWorkingDay, ReportsMenu.WrittenOff(inspectorate.Id, Feb1, Feb29));
            const string t = "SpecialDocumentIssuedWriteOffNew";
            // The cells read are the act number, day, month, inspectorate name and INN.
            Assert.Equal("1/2|29|февраля|Инспекция Гостехнадзора № 1|3800000002", d.Cells(t, 10, 33) + "|" + d.Cells(t, 14, 20, 25) + "|" + d.Cells(t, 15, 10) + "|" + d.Cells(t, 17, 32));
            Assert.Equal("ГРЗ тип 1|000002|ВВ|1|Уничтожение", d.Cells(t, 37, 1, 2, 12, 22, 23));
            Assert.Equal("Талон ТО|000005 - 000006|2", d.Cells(t, 38, 1, 2, 22));
            Assert.Equal("Итого|3", d.Cells(t, 39, 1, 22));
            Assert.Equal("Председатель|Сидоров С.С.", d.Cells(t, 42, 13, 44));
            Assert.Equal("Второй член комиссии", d.Cells(t, 48, 13));
        }

        [Fact]
        public void Form63ListsEveryWrittenOffForm()
        {
            var d = Build();
            var inspectorate = InspectorateOf(1);
            // There is one numbered row per form: ВВ 2, then АА 5 and АА 6.
            M.PrintIssuedWriteOff63(inspectorate.Id, inspectorate.Name, Current.Inspector.Post + " " + Current.Inspector.InitialsName, Feb1, Feb29, ReportsMenu.WrittenOff(inspectorate.Id, Feb1, Feb29), "1");
            const string t = "PrintIssuedWriteOffAct63";
            Assert.Equal("с 01.02.2024 по 29.02.2024 Инспекция № 1|Сформировал: Главный специалист Иванов И.И.", d.Cells(t, 2, 1) + "|" + d.Cells(t, 3, 1));
            Assert.Equal("1|ГРЗ тип 1|ВВ|2|Уничтожение", d.Cells(t, 6, 1, 2, 3, 4, 5));
            Assert.Equal("3|Талон ТО|АА|6", d.Cells(t, 8, 1, 2, 3, 4));
        }

        [Fact]
        public void WrittenOffListsGiveEachFormItsActAndTheStrictActItsRanges()
        {
            var d = Build();
            var inspectorate = InspectorateOf(1);
            var feb22 = new DateTime(2024, 2, 22);
            var uow = new UnitOfWork();
            // A second act of type 1 for inspectorate 1 writes off every form numbered 3 or 7: ВВ
            // 3, АА 3 and АА 7.
            var act = uow.Add(new WriteOffAct { Number = 2, DocumentDate = feb22, OperationDate = feb22, Inspector = uow.Set<Inspector>().Single(x => x.Id == 1), WriteOffType_Id = 1 });
            foreach (var doc in uow.Set<Platform.Core.Data.SpecialDocument>().Where(x => x.Number == 3 || x.Number == 7))
            {
                act.WriteOffItem.Add(new WriteOffItem(doc.Number.Value, doc.Number.Value, null, act, doc.SpecialDocumentBlock));
                // Each form gets state 6 on the act date, the same state the write-off acts in
                // Build give.
                doc.SpecialDocumentState.Add(new SpecialDocumentState { SpecialDocument = doc, ChangeDate = feb22, SpecialDocumentStateType_Id = 6, Inspector = act.Inspector });
            }
            uow.SaveChanges();
            M.PrintIssuedWriteOff63(inspectorate.Id, inspectorate.Name, "", Feb1, Feb29, ReportsMenu.WrittenOff(inspectorate.Id, Feb1, Feb29), "1");
            // Each row carries its own act. ВВ 3 shows Порча with the new act's date and
            // inspector, while ВВ 2 keeps Уничтожение with the first act's date.
            Assert.Equal("1|ВВ|3|Порча|" + string.Format("{0}", feb22) + "|Петров Пётр Петрович|1", d.Cells("PrintIssuedWriteOffAct63", 6, 1, 3, 4, 5, 6, 7, 8));
            Assert.Equal("2|ВВ|2|Уничтожение|" + string.Format("{0}", new DateTime(2024, 2, 20)), d.Cells("PrintIssuedWriteOffAct63", 7, 1, 3, 4, 5, 6));
            M.PrintIssuedWriteOff(inspectorate.Id, Feb1, Feb29, "1", null, null, null, null, null, null, null, null, null, null, null, SpecialDocumentPrintReportEnum.WriteOff, ReportsMenu.WrittenOff(inspectorate.Id, Feb1, Feb29));
            // The issued list joins non-adjacent numbers with a comma, as in 000003, 000007, and
            // shows adjacent numbers as a span.
            Assert.Equal("000003, 000007|Порча|000005 - 000006|Уничтожение", d.Cells("PrintIssuedWriteOffAct", 29, 8, 17) + "|" + d.Cells("PrintIssuedWriteOffAct", 30, 8, 17));
            var commission = new[] { new PersonInfo { Post = O.ComissionChiefPost, Name = O.ComissionChiefName } }.ToList();
            // WrittenOffRanges feeds the strict act, here with a null order number and dates at
            // the window end.
            M.PrintActBlankStrong(inspectorate, "1", null, Feb29, Feb29, Feb1, Feb29, ReportsMenu.WrittenOffRanges(inspectorate.Id, Feb1, Feb29), commission);
            const string t = "PrintWriteOffActSamara";
            // ВВ 3 is one row at 100. АА 3 and АА 7 stay separate rows because they are not
            // adjacent, and the older АА 5-6 row follows.
            Assert.Equal("ВВ|3|3|1|100|100|Порча", d.Cells(t, 26, 30, 48, 66, 81, 100, 115, 127));
            Assert.Equal("АА|3|3|1|АА|7|7|1", d.Cells(t, 28, 30, 48, 66, 81) + "|" + d.Cells(t, 29, 30, 48, 66, 81));
            Assert.Equal("Талон ТО|АА|5|6|2|5|10|Уничтожение", d.Cells(t, 30, 1, 30, 48, 66, 81, 100, 115, 127));
            Assert.Equal("Председатель|Сидоров С.С.", d.Cells(t, 34, 34, 96));
        }

        [Fact]
        public void StrictAccountabilityActListsFormsAndCommission()
        {
            var d = Build();
            var inspectorate = InspectorateOf(1);
            var commission = new[] { new PersonInfo { Post = O.ComissionChiefPost, Name = O.ComissionChiefName }, new PersonInfo { Post = O.ComissionFirstMemberPost, Name = "Петров П.П." } }.ToList();
            // Null option dates fall back to the window end. The commission is joined into one
            // sentence, and order number 12 is printed.
            M.PrintActBlankStrong(inspectorate, "1", O.ComissionEstablismentOrderNumber, O.ComissionEstablismentOrderDate ?? Feb29, O.LastWorkingDay ?? Feb29, Feb1, Feb29, ReportsMenu.WrittenOffRanges(inspectorate.Id, Feb1, Feb29), commission);
            const string t = "PrintWriteOffActSamara";
            Assert.Equal("1/2|Инспекция Гостехнадзора № 1|12", d.Cells(t, 8, 83) + "|" + d.Cells(t, 12, 46) + "|" + d.Cells(t, 19, 111));
            Assert.Equal("Комиссия в составе: Председатель Сидоров С.С., Член комиссии Петров П.П.", d.Cells(t, 17, 1));
            Assert.Equal("ГРЗ тип 1|ВВ|2|2|1|100|100|Уничтожение", d.Cells(t, 26, 1, 30, 48, 66, 81, 100, 115, 127));
            Assert.Equal("Талон ТО|АА|5|6|2|5|10", d.Cells(t, 27, 1, 30, 48, 66, 81, 100, 115));
            Assert.Equal("Член комиссии|Петров П.П.", d.Cells(t, 32, 34, 96));
        }
    }
}
