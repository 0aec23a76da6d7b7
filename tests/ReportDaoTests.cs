/*
 * Runs SpecialDocumentReportDAO queries on the ReportJobData history, signed in as the region
 * inspector. Each test rebuilds the history and checks per-subtype list shape, balances and listed
 * ranges.
 */
using System;
using System.Linq;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using Xunit;
using static IS.DaldeNia.Tests.ReportJobData;

namespace IS.DaldeNia.Tests
{
    /// <summary>
    /// Запросы отчётов, печать которых не проверяют ReportJobTests, на истории ReportJobData.
    /// </summary>
    public class ReportDaoTests
    {
        [Fact]
        public void EveryMovingTableHasOneEntryPerSubtypeInTheSameOrder()
        {
            Build();
            var dao = new SpecialDocumentReportDAO(new UnitOfWork());
            // Every subtype id, sorted; each moving table must list each subtype exactly once.
            var subtypes = new UnitOfWork().Set<Subtype>().Select(x => x.Id).OrderBy(x => x).ToList();
            var lists = new[]
            {
                dao.ReportSpecialDocumentBlockByInspectorate(InspectorateOf(1).Id, Feb1, Feb29),
                dao.ReportSpecialDocumentBlockByInspectorate(InspectorateOf(2).Id, Feb1, Feb29),
                dao.ReportSpecialDocumentBlockByRegion(Feb1, Feb29),
                dao.ReportReceiptSpecialDocument(InspectorateOf(1).Id, Feb1, Feb29)
            };
            Assert.Equal(subtypes, lists[0].Select(x => x.SubtypeId).OrderBy(x => x));
            // All four lists must give subtypes in the same order as the first list.
            Assert.All(lists, list => Assert.Equal(lists[0].Select(x => x.SubtypeId), list.Select(x => x.SubtypeId)));
            Assert.Equal(subtypes.Count, dao.ReportMovingOnTypeRegion(Feb1, Feb29).Count);
        }

        [Fact]
        public void BalancesReceiptWriteOffAndIssueListsFollowTheHistory()
        {
            Build();
            var dao = new SpecialDocumentReportDAO(new UnitOfWork());
            var first = InspectorateOf(1).Id;
            // Inspectorate 1 keeps one plate, ВВ 3: plates 1 to 3 were issued to it, 1 was issued
            // out and 2 written off. It keeps two talons, АА 3 and 7: talons 3 to 7 were issued to
            // it, 4 was issued out and 5 and 6 written off.
            Assert.Equal(new[] { "ГРЗ тип 1:1", "Талон ТО:2" }, dao.ReportSpecialDocumentBlockByInspectorate(first, Feb1, Feb29)
                .Where(x => x.GaveSpecialDocumentBlock.Any()).Select(x => $"{x.SubtypeName}:{x.RemainsOnEndDayWriteOff}").OrderBy(x => x));
            // Remaining value is count times price: 1 × 100 for plates and 2 × 5 for talons.
            Assert.Equal(new[] { "ГРЗ тип 1:100", "Талон ТО:10" }, dao.ReportMovingOnType(first, Feb1, Feb29)
                .Where(x => x.RemainsOnEndDay > 0).Select(x => $"{x.SubtypeName}:{x.RemainsOnEndDayPrice:0}").OrderBy(x => x));
            var receipt = dao.ReportReceiptSpecialDocumentRegion(new DateTime(2024, 1, 1), Feb29).Single(x => x.SubtypeId == 1).ReceptSpecialDocumentBlock;
            // The talon receipt is a single range, 1 to 10, with count 10.
            Assert.Equal("1-10:10", string.Join(",", receipt.Select(x => $"{x.Number}-{x.EndNumber}:{x.Count}")));
            Assert.Equal(new[] { "ВВ 000002:1", "АА 000005-000006:2" }, dao.ReportWriteOffSpecialDocument(first, Feb1, Feb29).Select(x => $"{x.Serie} {x.Number}:{x.SdCount}"));
            // The region list adds the region's own act for АА 10. The return act falls after the
            // window.
            Assert.Equal(new int?[] { 1, 2, 1 }, dao.ReportWriteOffSpecialDocumentRegion(Feb1, Feb29).Select(x => x.SdCount));
            // With null filters, only the two forms issued out, ВВ 1 and АА 4, are listed.
            Assert.Equal(new[] { "ВВ 000001 Выдан", "АА 000004 Выдан" }, dao.ReportMovingSpecialDocument(null, Feb1, Feb29, null).Select(x => $"{x.Serie} {x.NumberWithMask} {x.State}"));
        }
    }
}
