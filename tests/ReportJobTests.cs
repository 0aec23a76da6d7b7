/*
 * Tests for the reports in the Reports menu, one per report. Each test builds the February data
 * with Build and calls one static print method of the report manager, through the alias M. It then
 * reads cells of the generated stub workbook by template name, row and columns. Cells joins the
 * listed columns with a pipe, one value per column, so each expected string has exactly as many
 * parts as columns are passed. Two tests save extra states or waybills through a UnitOfWork before
 * printing, so the report also sees those records.
 */
using System;
using System.Linq;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using Xunit;
using static IS.DaldeNia.Tests.ReportJobData;
using M = IS.DaldeNia.UI.SpecialDocument.ViewModels.SpecialDocumentReportManager;

namespace IS.DaldeNia.Tests
{
    /// <summary>
    /// Отчёты о движении и остатках (меню «Отчёты»): вызов как из меню, проверка ячеек файла заглушки Excel.
    /// </summary>
    public partial class ReportJobTests
    {
        [Fact]
        public void MovementByBlockForAllInspectoratesMergesTheirRangesPerSubtype()
        {
            var d = Build();
            // Passing null for the inspectorate and for the last argument prints the
            // all-inspectorates variant, and the header still names the regional office.
            M.PrintReportSpecialDocumentBlockByInspectorate(null, Feb1, Feb29, null);
            const string t = "ReportMovingSpecialDocumentByBlockAllInsp";
            Assert.Contains("01.02.2024 по 29.02.2024 по Региональное управление", d.Cells(t, 2, 1));
            // Rows 13 and 14 both belong to the Талон ТО subtype: the ranges АА 3–7 and АА 8–9
            // issued to the two inspectorates follow one another under that one subtype.
            Assert.Equal("Талон ТО|1|АА|000003|000007|5|1|000004", d.Cells(t, 13, 1, 9, 10, 11, 12, 13, 15, 17));
            Assert.Equal("2|АА|000008|000009|2|2|2", d.Cells(t, 14, 9, 10, 11, 12, 13, 19, 20));
            Assert.Equal("2|000008|2", d.Cells(t, 15, 22, 24, 26));
            Assert.Equal("Итого за период:|10|335|5|3|5|120", d.Cells(t, 16, 1, 13, 14, 19, 20, 26, 27));
        }

        [Fact]
        public void RegionMovementByBlockShowsStoreStockAndIssues()
        {
            var d = Build();
            M.PrintReportSpecialDocumentBlockByRegion(Feb1, Feb29, "1", Current.Inspectorate.Name);
            const string t = "ReportMovingSpecialDocumentByBlockRegion";
            // ВВ 1–4 comes to 400 for 4 documents, so 100 each; issuing 1–3 for 300 leaves only
            // 000004 in store.
            Assert.Equal("ГРЗ тип 1|ВВ|000001|000004|4|400|000001|000003|3|300|000004|1", d.Cells(t, 8, 1, 3, 4, 5, 6, 7, 14, 15, 16, 17, 19, 21));
            Assert.Equal("Талон ТО|000001|000010|000003|000009|7|35|000001|000002|10", d.Cells(t, 12, 1, 4, 5, 14, 15, 16, 17, 19, 20, 22));
            Assert.Equal("000010|1", d.Cells(t, 13, 14, 16));
            Assert.Equal("Итого за период:|14|450|0|11|340|3|110", d.Cells(t, 14, 1, 6, 7, 11, 16, 17, 21, 22));
        }

        [Fact]
        public void YaroslavlMovementGroupsIssuesAndRemainsUnderTheirReceipt()
        {
            var d = Build();
            var inspectorate = InspectorateOf(1);
            // The Yaroslavl variant prints a list fetched here rather than querying it itself, so
            // the list must cover the same inspectorate and period as the print call.
            var list = new SpecialDocumentReportDAO(new UnitOfWork(false)).ReportSpecialDocumentBlockByInspectorate(inspectorate.Id, Feb1, Feb29);
            M.PrintReportSpecialDocumentBlockByInspectorateYaroslavl(inspectorate, list, Feb1, Feb29);
            const string t = "ReportMovingSpecialDocumentByBlock";
            Assert.Contains("по Инспекция № 1", d.Cells(t, 2, 1));
            // Issues of ВВ 000001 and 000002 fill rows 8 and 9 under the receipt ВВ 1–3, and the
            // remaining 000003 stands in column 20 of the receipt row.
            Assert.Equal("ГРЗ тип 1|ВВ|000001|000003|3|000001|000001|000003", d.Cells(t, 8, 1, 8, 9, 10, 11, 14, 15, 20));
            Assert.Equal("000002|1", d.Cells(t, 9, 14, 17));
            // The talon receipt АА 3–7 is split the same way: 000004 is issued in row 12 and 5–6
            // in row 13, which leaves 000003 and 000007 as remains.
            Assert.Equal("Талон ТО|000003|000007|5|25|000004|000003", d.Cells(t, 12, 1, 9, 10, 11, 12, 14, 20));
            Assert.Equal("000005|000006|2|2|000007", d.Cells(t, 13, 14, 15, 16, 17, 20));
            Assert.Equal("Итого за период:|0|8|325|5|3|215|3|110", d.Cells(t, 14, 1, 6, 11, 12, 16, 17, 18, 22, 23));
        }

        [Fact]
        public void MovementByTypeOfAnInspectorateCountsEachSubtype()
        {
            var d = Build();
            M.PrintReportMovingOnTypeByInspectorate(InspectorateOf(1), Feb1, Feb29);
            const string t = "ReportMovingSpecialDocumentByType";
            Assert.Contains("по Инспекция № 1", d.Cells(t, 2, 1));
            // The last four values satisfy start + receipt − issue = end: 0 + 3 − 2 = 1 here and 0
            // + 5 − 3 = 2 on the talon row.
            Assert.Equal("1|ГРЗ тип 1|0|3|2|1", d.Cells(t, 5, 1, 2, 3, 4, 5, 6));
            Assert.Equal("5|Талон ТО|0|5|3|2", d.Cells(t, 9, 1, 2, 3, 4, 5, 6));
        }

        [Fact]
        public void RegionMovementByTypeCountsTheStore()
        {
            var d = Build();
            M.PrintReportMovingOnTypeByRegion(Feb1, Feb29, "1", Current.Inspectorate.Name);
            const string t = "ReportMovingSpecialDocumentByTypeRegion";
            Assert.Contains("по Региональное управление", d.Cells(t, 2, 1));
            // The last value equals the first less the third: 4 − 3 = 1 and 10 − 8 = 2.
            Assert.Equal("ГРЗ тип 1|4|0|3|1", d.Cells(t, 5, 2, 3, 4, 5, 6));
            Assert.Equal("Талон ТО|10|0|8|2", d.Cells(t, 9, 2, 3, 4, 5, 6));
        }

        [Fact]
        public void ShortMovementByBlockShowsWholeBlocks()
        {
            var d = Build();
            M.PrintReportMovingOnBlockByInspectorate(InspectorateOf(1), Feb1, Feb29, "1");
            // The whole block ВВ 1–4 appears, not the range 1–3 that the inspectorate received.
            Assert.Equal("ГРЗ тип 1|ВВ|000001|000004|4|0|2|1", d.Cells("MovingOnBlock", 5, 1, 2, 3, 4, 5, 6, 7, 8));
            Assert.Equal("Талон ТО|АА|000001|000010|10|0|3|2", d.Cells("MovingOnBlock", 6, 1, 2, 3, 4, 5, 6, 7, 8));
        }

        [Fact]
        public void SaldoSheetWithBlocksTotalsSumsAndCounts()
        {
            var d = Build();
            M.PrintReportSpecialDocumentCircularSaldoSheetWithBlocks(InspectorateOf(1), Feb1, Feb29, "1");
            const string t = "ReportSpecialDocumentCircularSaldoSheetWithBlocks";
            Assert.Equal("Инспекция Гостехнадзора № 1", d.Cells(t, 1, 1));
            Assert.Equal("ГРЗ тип 1|300|100|100", d.Cells(t, 9, 1, 23, 30, 35));
            Assert.Equal("ВВ|000001|000003|3|1|1", d.Cells(t, 10, 11, 12, 13, 23, 30, 35));
            Assert.Equal("Талон ТО|25|5", d.Cells(t, 17, 1, 23, 30));
            // Sums: 300 + 25 = 325 received, 325 − 215 = 110 left. Counts on the next row: 3 + 5 =
            // 8 received, 8 − 5 = 3 left.
            Assert.Equal("Итого|0|325|215|110", d.Cells(t, 21, 1, 14, 23, 30, 35));
            Assert.Equal("0|8|5|3", d.Cells(t, 22, 14, 23, 30, 35));
            // Cells in column 35 of rows 7 and 8 repeat the closing sum and count.
            Assert.Equal("110|3", d.Cells(t, 7, 35) + "|" + d.Cells(t, 8, 35));

            // 10.03 АА 4-6 снова получены: остаток на конец АА 3-7 охватывает два начальных диапазона и считается один раз.
            var uow = new UnitOfWork();
            foreach (var doc in uow.Set<Platform.Core.Data.SpecialDocument>().Where(x => x.SpecialDocumentBlock.Serie == "АА" && x.Number >= 4 && x.Number <= 6))
            {
                doc.SpecialDocumentState.Add(new SpecialDocumentState { SpecialDocument = doc, ChangeDate = new DateTime(2024, 3, 10), SpecialDocumentStateType_Id = 2, Inspector_Id = 1 });
            }
            uow.SaveChanges();
            // March opens with February's closing 110 for 3 documents.
            M.PrintReportSpecialDocumentCircularSaldoSheetWithBlocks(InspectorateOf(1), new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), "1");
            // 110 + 3 × 5 = 125 and 3 + 3 = 6, with no issues in March.
            Assert.Equal("125|6", d.Cells(t, 7, 35) + "|" + d.Cells(t, 8, 35));
        }

        [Fact]
        public void RegionRemainsByBlockSplitStoreInspectoratesIssuesAndWriteOffs()
        {
            var d = Build();
            M.PrintReportRemiansSpecialDocumentBlockByRegion(Feb1, Feb29, "1", Current.Inspectorate.Name);
            const string t = "ReportSpecialDocumentReminsByBlockRegion";
            Assert.Equal("ГРЗ тип 1|ВВ|000001|000004|4|1|0|1|1|1", d.Cells(t, 5, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10));
            // Columns 6 to 10 add up to the block size: 2 + 0 + 4 + 1 + 3 = 10, and 1 + 0 + 1 + 1
            // + 1 = 4 on the row above.
            Assert.Equal("Талон ТО|АА|000001|000010|10|2|0|4|1|3", d.Cells(t, 6, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10));
        }

        [Fact]
        public void RegionRemainsByTypeSumTheBlocksOfEachSubtype()
        {
            var d = Build();
            // The start date lies in January, yet the header names only 29.02.2024 as the date of
            // the remains.
            M.PrintReportRemiansSpecialDocumentTypeByRegion(new DateTime(2024, 1, 1), Feb29, "1", Current.Inspectorate.Name);
            const string t = "ReportSpecialDocumentReminsByTypeRegion";
            Assert.Contains("на 29.02.2024 по Региональное управление", d.Cells(t, 2, 1));
            Assert.Equal("ГРЗ тип 1|1|0|1|1|1", d.Cells(t, 4, 1, 2, 3, 4, 5, 6));
            Assert.Equal("Талон ТО|2|0|4|1|3", d.Cells(t, 5, 1, 2, 3, 4, 5, 6));
        }

        [Fact]
        public void RemainsOfAllInspectoratesHaveAColumnPerIssuableSubtype()
        {
            var d = Build();
            M.PrintReportAllRemians(Feb29);
            Assert.Equal("ГРЗ тип 1|Разрешение такси|Свидетельство о регистрации|Талон ТО", d.Cells("AllRemians", 3, 3, 4, 5, 6));
            // Each inspectorate's row holds one count per subtype column of row 3, so the taxi
            // permit and registration certificate columns show zeros.
            Assert.Equal("1|Инспекция № 1|1|0|0|2", d.Cells("AllRemians", 4, 1, 2, 3, 4, 5, 6));
            Assert.Equal("2|Инспекция № 2|0|0|0|2", d.Cells("AllRemians", 5, 1, 2, 3, 4, 5, 6));
        }

        [Fact]
        public void FullRemainsOfAllInspectoratesGiveStartReceiptIssueEnd()
        {
            var d = Build();
            M.PrintReportAllFullRemians(Feb1, Feb29);
            Assert.Equal("ГРЗ тип 1|Талон ТО", d.Cells("AllFullRemians", 3, 3, 15));
            // Each subtype spans four columns: start, receipt, issue and end. That gives 0 + 3 − 2
            // = 1 for ГРЗ and 0 + 5 − 3 = 2 for Талон ТО.
            Assert.Equal("1|Инспекция № 1|0|3|2|1|0|5|3|2", d.Cells("AllFullRemians", 5, 1, 2, 3, 4, 5, 6, 15, 16, 17, 18));
            Assert.Equal("Инспекция № 2|0|2|0|2", d.Cells("AllFullRemians", 6, 2, 15, 16, 17, 18));
        }

        [Fact]
        public void InventoryListsTheRangesHeldAtTheEndWithTotals()
        {
            var d = Build();
            var inspectorate = InspectorateOf(1);
            // The inventory takes the id and the long print name separately, and that name is the
            // one that appears on Лист1.
            M.PrintInventory(inspectorate.Id, Feb29, inspectorate.LongPrintName);
            Assert.Equal("Инспекция Гостехнадзора № 1", d.CellsOf("PrintInventory", "Лист1", 8, 5));
            Assert.Equal("1|ГРЗ тип 1|ВВ|000003|100|1|100", d.CellsOf("PrintInventory", "Лист2", 6, 1, 2, 10, 11, 12, 13, 14));
            Assert.Equal("3|Талон ТО|АА|000007|5|1|5", d.CellsOf("PrintInventory", "Лист2", 8, 1, 2, 10, 11, 12, 13, 14));
            // Totals: 100 for ВВ 000003 plus 5 for each of two talons gives 110 for 3 documents.
            Assert.Equal("x|3|110", d.CellsOf("PrintInventory", "Лист2", 9, 10, 13, 14));
        }

        [Fact]
        public void JournalOfAnInspectorateListsItsWaybillLines()
        {
            var d = Build();
            // The zero inspectorate from InspectorateDAO is passed as the last argument of the
            // journal call.
            M.PrintReportReceiptGaveSpecialDocumentJournal(InspectorateOf(1), Feb1, Feb29, new InspectorateDAO(new UnitOfWork(false)).GetZeroInspectorate());
            const string t = "ReportGaveReceiptSpecialDocumentJournal";
            Assert.Equal("Инспекция Гостехнадзора № 1", d.Cells(t, 1, 1));
            Assert.Equal("1|Региональное управление Гостехнадзора,  Накладная №5|5|АА 000003-000007", d.Cells(t, 7, 1, 3, 4, 5));
            Assert.Equal("2|3|ВВ 000001-000003", d.Cells(t, 8, 1, 4, 5));
        }

        [Fact]
        public void RegionJournalWithMoreReceiptsThanIssuesShowsTheIssueWaybill()
        {
            var d = Build();
            var uow = new UnitOfWork();
            // Add returns the added waybill, so its block collection is filled in one expression:
            // ББ 1–5 at 5 each, received on 1 February.
            uow.Add(new RegionReceiptInvoiceWaybill { Number = "2", OperationDate = new DateTime(2024, 2, 1), Inspector_Id = 2, Supplier_Id = 1 })
                .SpecialDocumentBlock.Add(new SpecialDocumentBlock { Serie = "ББ", StartNumber = 1, EndNumber = 5, Price = 5, Subtype_Id = 1 });
            uow.SaveChanges();
            // The period ends on 5 February, so receipt №2 falls inside it.
            M.PrintReportReceiptGaveSpecialDocumentJournalRegion(new DateTime(2024, 1, 1), new DateTime(2024, 2, 5), Current.Inspectorate.LongPrintName);
            const string t = "ReportGaveReceiptSpecialDocumentJournal";
            Assert.Equal("1|Накладная №1|Накладная №5|5|АА 000003-000007", d.Cells(t, 7, 1, 3, 7, 9, 10));
            // The empty trailing values show that no issue is paired with receipt №2 in its row.
            Assert.Equal("3|Накладная №2||", d.Cells(t, 9, 1, 3, 7, 9));
        }

        [Fact]
        public void RegionJournalPairsReceiptsWithIssuesToInspectorates()
        {
            var d = Build();
            M.PrintReportReceiptGaveSpecialDocumentJournalRegion(new DateTime(2024, 1, 1), Feb29, Current.Inspectorate.LongPrintName);
            const string t = "ReportGaveReceiptSpecialDocumentJournal";
            // Receipt №1 with АА 1–10 shares row 7 with issue №5 of АА 3–7 to inspectorate 1, and
            // row 8 pairs ВВ 1–4 with ВВ 1–3 in the same way.
            Assert.Equal("1|Накладная №1|10|АА 000001-000010|Накладная №5|Инспекция Гостехнадзора № 1, Петров П.П.|5|АА 000003-000007", d.Cells(t, 7, 1, 3, 4, 5, 7, 8, 9, 10));
            Assert.Equal("4|ВВ 000001-000004|3|ВВ 000001-000003", d.Cells(t, 8, 4, 5, 9, 10));
            // With no receipt left to pair, issue №6 of АА 8–9 to inspectorate 2 stands alone with
            // an empty receipt column.
            Assert.Equal("3||Накладная №6|Инспекция Гостехнадзора № 2, Сидоров С.С.|2|АА 000008-000009", d.Cells(t, 9, 1, 3, 7, 8, 9, 10));
        }
    }
}
