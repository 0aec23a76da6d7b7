using System;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using Xunit;

namespace IS.DaldeNia.Tests
{
    /// <summary>
    /// История: 10.01 приход АА 1-10 (по 5 руб.) на склад региона; 05.02 выдача 3-7 в инспекцию № 1;
    /// 10.02 бланк 4 выдан, бланк 5 испорчен; 20.02 акт списания 5-6 в инспекции, 21.02 регион списал 10.
    /// </summary>
    public class ReportDaoTests
    {
        private const long InspectorateId = 2, Talon = 1;
        private static readonly DateTime Feb1 = new DateTime(2024, 2, 1), Feb29 = new DateTime(2024, 2, 29);

        private static SpecialDocumentReportDAO Build()
        {
            TestStore.Fresh();
            var uow = new UnitOfWork();
            var region = uow.Set<Inspector>().Single(x => x.Id == 2);
            var local = uow.Set<Inspector>().Single(x => x.Id == 1);
            var destroy = uow.Set<WriteOffType>().Single(x => x.Id == 5);
            var block = new SpecialDocumentBlock { Serie = "АА", StartNumber = 1, EndNumber = 10, Price = 5, Subtype_Id = Talon };
            uow.Add(new RegionReceiptInvoiceWaybill { Number = "1", OperationDate = new DateTime(2024, 1, 10), Inspector = region }).SpecialDocumentBlock.Add(block);
            void State(int number, long type, DateTime date, Inspector inspector)
            {
                var doc = block.SpecialDocument.SingleOrDefault(x => x.Number == number);
                if (doc == null)
                {
                    block.SpecialDocument.Add(doc = new Platform.Core.Data.SpecialDocument { Number = number });
                }
                doc.SpecialDocumentState.Add(new SpecialDocumentState { SpecialDocument = doc, ChangeDate = date, SpecialDocumentStateType_Id = type, Inspector = inspector });
            }
            void Act(int start, int end, DateTime date, Inspector inspector)
            {
                var act = uow.Add(new WriteOffAct { OperationDate = date, Inspector = inspector, WriteOffType = destroy });
                act.WriteOffItem.Add(new WriteOffItem(start, end, null, act, block));
                for (var n = start; n <= end; n++)
                {
                    State(n, 6, date, inspector);
                }
            }
            for (var n = 1; n <= 10; n++)
            {
                State(n, 1, new DateTime(2024, 1, 10), region);
            }
            var waybill = uow.Add(new InspectorateReceiptInvoiceWaybill { Number = "5", OperationDate = new DateTime(2024, 2, 5), Inspector = local, IssueInspector = region });
            waybill.InspectorateSpecialDocumentBlock.Add(new InspectorateSpecialDocumentBlock { StartNumber = 3, EndNumber = 7, SpecialDocumentBlock = block });
            for (var n = 3; n <= 7; n++)
            {
                State(n, 2, new DateTime(2024, 2, 5, 0, 0, 0, 10), local);
            }
            State(4, 3, new DateTime(2024, 2, 10), local);
            State(5, 5, new DateTime(2024, 2, 10), local);
            Act(5, 6, new DateTime(2024, 2, 20), local);
            Act(10, 10, new DateTime(2024, 2, 21), region);
            uow.SaveChanges();
            return new SpecialDocumentReportDAO(new UnitOfWork());
        }

        private static string Ranges(System.Collections.Generic.IEnumerable<Core.Data.View.SpecialDocumentReportView> rows) =>
            string.Join(",", rows.Select(x => $"{x.Number}-{x.EndNumber}:{x.Count}"));

        [Fact]
        public void InspectorateMovementSplitsBlocksIntoRangesAndBalances()
        {
            var dao = Build();
            var feb = dao.ReportSpecialDocumentBlockByInspectorate(InspectorateId, Feb1, Feb29).Single(x => x.SubtypeId == Talon);
            Assert.Equal("", Ranges(feb.RemainsOnStartDay));
            Assert.Equal("3-7:5", Ranges(feb.ReceptSpecialDocumentBlock));
            Assert.Equal(25m, feb.ReceptSpecialDocumentBlock[0].Sum);
            Assert.Equal("4-4:1,5-6:2", Ranges(feb.GaveSpecialDocumentBlock.OrderBy(x => x.Number)));
            Assert.Equal(new[] { 0, 2 }, feb.GaveSpecialDocumentBlock.OrderBy(x => x.Number).Select(x => x.WriteOff));
            Assert.Equal(2, feb.RemainsOnEndDayWriteOff);
            Assert.Equal("5-5:1", Ranges(feb.SpoiledSpecialDocumentBlock));
            Assert.Equal("3-3:1,7-7:1", Ranges(feb.RemainsOnEndDay));
            Assert.All(feb.RemainsOnEndDay, x => Assert.Equal(1, x.InspectorateCode));

            var march = dao.ReportSpecialDocumentBlockByInspectorate(InspectorateId, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31)).Single(x => x.SubtypeId == Talon);
            Assert.Equal("3-3:1,7-7:1", Ranges(march.RemainsOnStartDay));
            Assert.Empty(march.GaveSpecialDocumentBlock);

            var byType = dao.ReportMovingOnType(InspectorateId, Feb1, Feb29).Single(x => x.SubtypeName == "Талон ТО");
            Assert.Equal(new int?[] { 0, 5, 3, 2 }, new[] { byType.RemainsOnStartDay, byType.ReceptSpecialDocumentBlock, byType.GaveSpecialDocumentBlock, byType.RemainsOnEndDay });
            Assert.Equal(10m, byType.RemainsOnEndDayPrice);
            var blockRow = dao.ReportMovingBlock(InspectorateId, Feb1, Feb29).Single().blockList.Single();
            Assert.Equal(new[] { 0, 3, 2 }, new[] { blockRow.RemainsOnStartDay, blockRow.GaveSpecialDocumentBlock, blockRow.RemainsOnEndDay });

            var inventory = dao.GetInventory(InspectorateId, Feb29);
            Assert.Equal("3-3:1,7-7:1", Ranges(inventory));
            Assert.Equal(10m, inventory.Sum(x => x.Sum.Value));
            Assert.Equal("Выдан", dao.ReportMovingSpecialDocument(null, Feb1, Feb29, null).Single(x => x.Number == 4).State);
        }

        [Fact]
        public void EveryMovingTableHasOneEntryPerSubtypeInTheSameOrder()
        {
            var dao = Build();
            var subtypes = new UnitOfWork().Set<Subtype>().Select(x => x.Id).OrderBy(x => x).ToList();
            var lists = new[]
            {
                dao.ReportSpecialDocumentBlockByInspectorate(InspectorateId, Feb1, Feb29),
                dao.ReportSpecialDocumentBlockByInspectorate(1, Feb1, Feb29),
                dao.ReportSpecialDocumentBlockByRegion(Feb1, Feb29),
                dao.ReportReceiptSpecialDocument(InspectorateId, Feb1, Feb29)
            };
            foreach (var list in lists)
            {
                Assert.Equal(subtypes, list.Select(x => x.SubtypeId).OrderBy(x => x));
                Assert.Equal(lists[0].Select(x => x.SubtypeId), list.Select(x => x.SubtypeId));
            }
            Assert.Equal(subtypes.Count, dao.ReportMovingOnTypeRegion(Feb1, Feb29).Count);
        }

        [Fact]
        public void RegionVariantsFollowTheRegionStore()
        {
            var dao = Build();
            var jan = dao.ReportSpecialDocumentBlockByRegion(new DateTime(2024, 1, 1), new DateTime(2024, 1, 31)).Single(x => x.SubtypeId == Talon);
            Assert.Equal("1-10:10", Ranges(jan.ReceptSpecialDocumentBlock));
            Assert.Equal("1-10:10", Ranges(jan.RemainsOnEndDay));
            var feb = dao.ReportSpecialDocumentBlockByRegion(Feb1, Feb29).Single(x => x.SubtypeId == Talon);
            Assert.Equal("1-10:10", Ranges(feb.RemainsOnStartDay));
            Assert.Equal("3-7:5,10-10:1", Ranges(feb.GaveSpecialDocumentBlock.OrderBy(x => x.Number)));
            Assert.Equal("1-2:2,8-9:2", Ranges(feb.RemainsOnEndDay));
            Assert.Equal("1-10:10", Ranges(dao.ReportReceiptSpecialDocumentRegion(new DateTime(2024, 1, 1), Feb29).Single(x => x.SubtypeId == Talon).ReceptSpecialDocumentBlock));

            var block = dao.ReportRemiansOnBlockRegion(Feb1, Feb29).Single().blockList.Single();
            Assert.Equal(new[] { 10, 4, 0, 2, 1, 3 }, new[] { block.Count, block.RemainsInRegion, block.GaveToTrandingOrganization, block.RemainsInAllInspectorates, block.GaveInAllInspectorates, block.WriteOff });
            Assert.Equal(3, dao.ReportRemiansOnTypeRegion(Feb1, Feb29).Single().WriteOff);

            var journal = dao.ReportGaveReceiptSpecialDocumentJournalRegion(new DateTime(2024, 1, 1), Feb29);
            Assert.Equal(10, journal[0].Single().SdCount);
            Assert.Equal(new long?[] { InspectorateId, 1 }, new[] { journal[1].Single().Inspectorate_Id, journal[1].Single().Inspector_Id });
            Assert.Equal("АА 000003-000007", dao.ReportGaveReceiptSpecialDocumentJournal(InspectorateId, Feb1, Feb29).Single().SerieNumberRange);

            Assert.Equal(new[] { "000005-000006" }, dao.ReportWriteOffSpecialDocument(InspectorateId, Feb1, Feb29).Select(x => x.Number));
            Assert.Equal(new int?[] { 2, 1 }, dao.ReportWriteOffSpecialDocumentRegion(Feb1, Feb29).Select(x => x.SdCount));
        }

        [Fact]
        public void InspectorateRemainsHaveACountForEveryIssuableSubtype()
        {
            var dao = Build();
            var allowed = new UnitOfWork().Set<Subtype>().Count(x => x.IsAllowedIssue);
            var full = dao.ReportAllFullRemiansOnInspectorates(Feb1, Feb29).Single();
            Assert.Equal("Инспекция № 1", full.Name);
            Assert.Equal(allowed, full.Subtype.Count);
            var talon = full.Subtype.Single(x => x.Subtype == "Талон ТО");
            Assert.Equal(new[] { 0, 5, 3, 2 }, new[] { talon.countStartDate, talon.countReceipt, talon.countGave, talon.count });
            var atEnd = dao.ReportAllRemiansOnInspectorates(Feb29).Single();
            Assert.Equal(full.Subtype.Select(x => x.Subtype), atEnd.Subtype.Select(x => x.Subtype));
            Assert.Equal(2, atEnd.Subtype.Single(x => x.Subtype == "Талон ТО").count);
            Assert.Equal(0, dao.ReportAllRemiansOnInspectorates(new DateTime(2024, 2, 4)).Single().Subtype.Sum(x => x.count));
        }

        [Fact]
        public void MonthlyWriteOffIsOrderedByInspectorateName()
        {
            var dao = Build();
            var rows = dao.ReportWriteOff("февраль", 2024);
            Assert.Equal(new[] { "Инспекция № 1:5-6", "Региональное управление:10-10" }, rows.Select(x => $"{x.InspectorateName}:{x.StartNumber}-{x.EndNumber}"));
            Assert.All(rows, x => Assert.Equal("Уничтожение", x.Reason));
            Assert.Equal(2, dao.ReportWriteOff("2", 2024).Count);
            Assert.Empty(dao.ReportWriteOff("марта", 2024));
        }
    }
}
