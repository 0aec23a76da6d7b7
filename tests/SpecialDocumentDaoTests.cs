/*
 * Exercises the special-document DAOs against a fresh copy of the seed data. Each test builds a
 * blank history through the nested History helper on one unit of work, saves it, then calls a DAO
 * and asserts which blanks, blocks, plates, acts or states it returns, changes or deletes.
 * History.Block receives blanks with state type 1 at T0 by inspector 2, and History.Issue adds
 * type 2 one hour later by inspector 1. State appends any other type, so each expectation can be
 * traced from those dates and types. Reload and the tests that open several UnitOfWork instances
 * read through a separate unit of work, checking what was committed or what one context sees after
 * another saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.DAL.Stealing;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using Xunit;
using Blank = IS.DaldeNia.Platform.Core.Data.SpecialDocument;

namespace IS.DaldeNia.Tests
{
    public class SpecialDocumentDaoTests
    {
        /// <summary>
        /// Fixed base time: receipt states sit at T0, issues one hour later and most later states
        /// whole days after, so ordering by ChangeDate puts them in that order.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2024, 1, 10, 10, 0, 0);

        /// <summary>
        /// Накладная прихода в регион с блоком бланков (приняты на склад в T0), выдача диапазонов в инспекцию № 1
        /// и добавление статусов — через DAO на одной единице работы. Инспектор 2 — регион, 1 — инспекция № 1.
        /// </summary>
        private sealed class History
        {
            /// <summary>
            /// Shared by every helper below and by tests that query through h.Uow, which lets those
            /// queries see states the helpers add without a save.
            /// </summary>
            public readonly UnitOfWork Uow = new UnitOfWork(false);
            /// <summary>
            /// Region receipt waybill that every Block call attaches its block to; created once per
            /// History.
            /// </summary>
            public readonly RegionReceiptInvoiceWaybill Waybill;

            /// <summary>
            /// Starts each history on a new copy of the seed data with inspector 2 signed in, then
            /// creates the single region waybill.
            /// </summary>
            public History()
            {
                TestStore.Fresh();
                Waybill = new RegionReceiptInvoiceWaybillDAO(Uow).Create();
            }

            /// <summary>
            /// Adds a block of series АБ covering start to end inclusive, with one blank per
            /// number, each given a type-1 state at T0 by inspector 2. Block(1, 5) yields blanks 1
            /// to 5, and a start above the end yields an empty block. Nothing is saved here.
            /// </summary>
            public SpecialDocumentBlock Block(int start, int end, long subtypeId = 1)
            {
                var block = new SpecialDocumentBlockDAO(Uow).Create();
                block.Serie = "АБ";
                block.StartNumber = start;
                block.EndNumber = end;
                block.Subtype = new SubtypeDAO(Uow).GetById(subtypeId);
                Waybill.SpecialDocumentBlock.Add(block);
                for (var n = start; n <= end; n++)
                {
                    var blank = new SpecialDocumentDAO(Uow).Create();
                    blank.Number = n;
                    block.SpecialDocument.Add(blank);
                    State(blank, 1, T0, 2);
                }
                return block;
            }

            /// <summary>
            /// Records an issue to inspector 1 at T0 plus one hour as a range line on a new
            /// inspectorate waybill, and gives each blank numbered from to to (inclusive) a type-2
            /// state at that time. Blanks outside the range keep only their receipt state.
            /// </summary>
            public InspectorateReceiptInvoiceWaybill Issue(SpecialDocumentBlock block, int from, int to)
            {
                var waybill = new InspectorateReceiptInvoiceWayBillDAO(Uow).Create();
                waybill.Inspector = new InspectorDAO(Uow).GetById(1);
                waybill.OperationDate = T0.AddHours(1);
                waybill.InspectorateSpecialDocumentBlock.Add(new InspectorateSpecialDocumentBlock { StartNumber = from, EndNumber = to, SpecialDocumentBlock = block });
                foreach (var blank in block.SpecialDocument.Where(x => x.Number >= from && x.Number <= to))
                {
                    State(blank, 2, T0.AddHours(1));
                }
                return waybill;
            }

            /// <summary>
            /// Sets both the navigation property and the type id, so code reading either one sees
            /// the type before a save; the inspector defaults to 1.
            /// </summary>
            public void State(Blank blank, long type, DateTime date, long inspectorId = 1)
            {
                var state = new SpecialDocumentStateDAO(Uow).Create();
                state.ChangeDate = date;
                state.SpecialDocumentStateType = new SpecialDocumentStateTypeDAO(Uow).GetById(type);
                state.SpecialDocumentStateType_Id = type;
                state.Inspector = new InspectorDAO(Uow).GetById(inspectorId);
                blank.SpecialDocumentState.Add(state);
            }

            /// <summary>
            /// Commits everything the helpers added and returns the history so a save can be
            /// chained, as in h.Save().Uow.
            /// </summary>
            public History Save()
            {
                Uow.SaveChanges();
                return this;
            }
        }

        /// <summary>
        /// Reads through a new unit of work, so assertions see the stored state rather than the
        /// objects tracked by the test's context.
        /// </summary>
        private static Blank Reload(long id) => new SpecialDocumentDAO(new UnitOfWork()).GetById(id);

        /// <summary>
        /// Keeps the given order; Number.Value throws if a blank has no number.
        /// </summary>
        private static int[] Numbers(IEnumerable<Blank> blanks) => blanks.Select(x => x.Number.Value).ToArray();

        /// <summary>
        /// Block 1 to 5, issue 2 to 4, then blank 4 gains type 3. Blanks past type 1 are 2, 3 and
        /// 4; narrowing to 3..5 keeps 3 and 4; past type 2 within 2..4 only blank 4 qualifies.
        /// </summary>
        [Fact]
        public void GetBusyFindsBlanksPastTheReceiptStateWithinTheRange()
        {
            var h = new History();
            var block = h.Block(1, 5);
            h.Issue(block, 2, 4);
            h.State(block.SpecialDocument.Single(x => x.Number == 4), 3, T0.AddDays(1));
            h.Save();
            var dao = new SpecialDocumentDAO(h.Uow);

            Assert.Equal(new[] { 2, 3, 4 }, Numbers(dao.GetBusy(block.Id, 1, false, false)));
            Assert.Equal(new[] { 3, 4 }, Numbers(dao.GetBusy(block.Id, 1, false, false, 3, 5)));
            Assert.Equal(new[] { 4 }, Numbers(dao.GetBusy(block.Id, 2, false, true, 2, 4)));

            // GetBusy can also take an unsaved block as its last argument with block id 0: blank
            // 9, moved from type 1 to type 5 a day later, counts as past type 1.
            var local = new SpecialDocumentBlock();
            local.SpecialDocument.Add(new Blank { Number = 9 });
            h.State(local.SpecialDocument.First(), 1, T0);
            h.State(local.SpecialDocument.First(), 5, T0.AddDays(1), 2);
            Assert.Equal(new[] { 9 }, Numbers(dao.GetBusy(0, 1, true, false, null, null, local)));
        }

        /// <summary>
        /// Three blocks: 1..2 stays in the region, 10..11 is issued in full, and 20..21 has subtype
        /// 2. With no edited block only the first is offered. Passing the issued block's id as the
        /// edited one adds it back, while the subtype-2 block stays out under argument 1 in both
        /// calls.
        /// </summary>
        [Fact]
        public void GetRegionBlockOffersBlocksWithBlanksInTheRegionStorePlusTheEditedOne()
        {
            var h = new History();
            var inStore = h.Block(1, 2);
            var issued = h.Block(10, 11);
            h.Issue(issued, 10, 11);
            h.Block(20, 21, 2);
            h.Save();
            var dao = new SpecialDocumentBlockDAO(h.Uow);

            Assert.Equal(new[] { inStore.Id }, dao.GetRegionBlock(1, null).Select(x => x.Id));
            // Sorted before comparing so the check does not depend on the order the DAO returns.
            Assert.Equal(new[] { inStore.Id, issued.Id }, dao.GetRegionBlock(1, issued.Id).Select(x => x.Id).OrderBy(x => x));
        }

        /// <summary>
        /// One blank, received then issued (types 1 and 2). The first call makes type 5 current and
        /// the blank the one result of GetSpoiled(2). The second call removes that state again,
        /// leaving 1 then 2 by date.
        /// </summary>
        [Fact]
        public void SpoiledOrRecoverTwiceRestoresTheStartingState()
        {
            var h = new History();
            var block = h.Block(1, 1);
            h.Issue(block, 1, 1);
            var id = h.Save().Uow.Set<Blank>().Single().Id;
            // A unit of work separate from h.Uow, so the DAO works from what was saved rather than
            // from the helper's tracked objects.
            var dao = new SpecialDocumentDAO(new UnitOfWork(false));

            dao.SpoiledOrRecoverSpecialDocument(id, 1);
            Assert.Equal(5L, Reload(id).CurrentState.SpecialDocumentStateType_Id);
            Assert.Single(dao.GetSpoiled(2));

            dao.SpoiledOrRecoverSpecialDocument(id, 1);
            Assert.Equal(new long?[] { 1, 2 }, Reload(id).SpecialDocumentState.OrderBy(x => x.ChangeDate).Select(x => x.SpecialDocumentStateType_Id));
        }

        /// <summary>
        /// Both blanks are issued, and blank 2 gains type 3 a day later. Undoing blank 1, whose
        /// latest state is still the issue, fails with the не выдан message. Undoing blank 2 for
        /// inspectorate 2 fails because inspectorate 1 received it. For inspectorate 1 the type-3
        /// state goes and type 2 is current again.
        /// </summary>
        [Fact]
        public void UndoGaveRefusesBlanksNotIssuedOrIssuedByAnotherInspectorateAndUndoesTheIssue()
        {
            var h = new History();
            var block = h.Block(1, 2);
            h.Issue(block, 1, 2);
            h.State(block.SpecialDocument.Single(x => x.Number == 2), 3, T0.AddDays(1));
            h.Save();
            var dao = new SpecialDocumentDAO(new UnitOfWork(false));
            // Ids come from the helper's objects, which the save filled in.
            long first = block.SpecialDocument.Single(x => x.Number == 1).Id, second = block.SpecialDocument.Single(x => x.Number == 2).Id;

            Assert.Contains("не выдан", Assert.Throws<NotImplementedException>(() => dao.UndoGaveSpecialDocument(first, 1)).Message);
            Assert.Contains("другой инспекцией", Assert.Throws<NotImplementedException>(() => dao.UndoGaveSpecialDocument(second, 2)).Message);

            dao.UndoGaveSpecialDocument(second, 1);
            Assert.Equal(2L, Reload(second).CurrentState.SpecialDocumentStateType_Id);
        }

        /// <summary>
        /// Blank 1 gets type 2 both a day before its type-1 receipt and a day after it, so by date
        /// its history reads 2, 1, 2 and only it is listed as inconsistent; blank 2 reads 1, 2.
        /// After CorrectState(2) the early type-2 state is gone, the history reads 1, 2, the later
        /// state is current and nothing is listed.
        /// </summary>
        [Fact]
        public void CorrectStateRepairsAnInconsistentHistory()
        {
            var h = new History();
            var block = h.Block(1, 2);
            h.Issue(block, 2, 2);
            var broken = block.SpecialDocument.Single(x => x.Number == 1);
            h.State(broken, 2, T0.AddDays(-1));
            h.State(broken, 2, T0.AddDays(1));
            h.Save();
            var dao = new SpecialDocumentDAO(new UnitOfWork(false));
            Assert.Equal(broken.Id, dao.GetNotCorrectSpecialDocument(2).Single().Id);

            dao.CorrectState(2);

            var repaired = Reload(broken.Id);
            Assert.Equal(new long?[] { 1, 2 }, repaired.SpecialDocumentState.OrderBy(x => x.ChangeDate).Select(x => x.SpecialDocumentStateType_Id));
            Assert.True(repaired.CurrentState.ChangeDate > T0);
            Assert.Empty(new SpecialDocumentDAO(new UnitOfWork()).GetNotCorrectSpecialDocument(2));
        }

        /// <summary>
        /// Before any issue the region waybill has no child waybill. After issuing 1..2 and giving
        /// blank 3 type 5 it has one, yet the issue waybill is not busy: blank 3 is outside its
        /// range and 1..2 carry only the issue state.
        /// </summary>
        [Fact]
        public void GetChildWayBillAndWaybillGetBusyFollowTheIssueAndLaterStates()
        {
            var h = new History();
            var block = h.Block(1, 3);
            h.Save();
            var regionDao = new RegionReceiptInvoiceWaybillDAO(h.Uow);
            Assert.False(regionDao.GetChildWayBill(h.Waybill.Id));

            var issue = h.Issue(block, 1, 2);
            h.State(block.SpecialDocument.Single(x => x.Number == 3), 5, T0.AddDays(1), 2);
            h.Save();
            var waybillDao = new InspectorateReceiptInvoiceWayBillDAO(h.Uow);
            Assert.True(regionDao.GetChildWayBill(h.Waybill.Id));
            Assert.False(waybillDao.GetBusy(issue.Id));

            // Not saved; the DAO shares h.Uow, so the busy check sees this tracked type-3 state on
            // blank 2.
            h.State(block.SpecialDocument.Single(x => x.Number == 2), 3, T0.AddDays(1));
            Assert.True(waybillDao.GetBusy(issue.Id));
        }

        /// <summary>
        /// Deleting the only region waybill through another unit of work must cascade to its
        /// blocks, their blanks and all their states, leaving each set empty.
        /// </summary>
        [Fact]
        public void DeletingARegionWaybillRemovesItsBlocksBlanksAndStates()
        {
            var h = new History();
            h.Block(1, 2);
            h.Save();

            new RegionReceiptInvoiceWaybillDAO(new UnitOfWork(false)).DeleteAndCommit(h.Waybill);

            var uow = new UnitOfWork();
            Assert.Empty(uow.Set<SpecialDocumentBlock>());
            Assert.Empty(uow.Set<Blank>());
            Assert.Empty(uow.Set<SpecialDocumentState>());
        }

        /// <summary>
        /// The line covers 2..3 although only blank 2 has the type-6 state. After the line is
        /// deleted all three blanks have type 1 current again, and blank 3 stays as it was.
        /// </summary>
        [Fact]
        public void DeletingAWriteOffLineReturnsItsBlanksToTheStateBeforeTheWriteOff()
        {
            var h = new History();
            var block = h.Block(1, 3);
            h.State(block.SpecialDocument.Single(x => x.Number == 2), 6, T0.AddDays(1), 2);
            var act = new WriteOffActDAO(h.Uow).Create();
            act.WriteOffItem.Add(new WriteOffItem(2, 3, null, act, block));
            h.Save();

            new WriteOffItemDAO(h.Uow).DeleteAndCommit(act.WriteOffItem.Single());

            Assert.Equal(new long?[] { 1, 1, 1 }, new UnitOfWork().Set<Blank>().Select(x => x.CurrentState.SpecialDocumentStateType_Id));
        }

        /// <summary>
        /// Here the line and its type-6 states are never saved. Delete with three false flags must
        /// still take the line out of the act's collection and bring both blanks back to type 1 in
        /// memory.
        /// </summary>
        [Fact]
        public void RemovingAnUnsavedWriteOffLineTakesItOutOfTheActAndReturnsItsBlanks()
        {
            var h = new History();
            var block = h.Block(1, 2);
            h.Save();
            var act = new WriteOffActDAO(h.Uow).Create();
            var item = new WriteOffItemDAO(h.Uow).Create();
            item.StartNumber = 1;
            item.EndNumber = 2;
            item.SpecialDocumentBlock = block;
            act.WriteOffItem.Add(item);
            foreach (var blank in block.SpecialDocument)
            {
                h.State(blank, 6, T0.AddDays(1), 2);
            }

            new WriteOffItemDAO(h.Uow).Delete(item, false, false, false);

            Assert.Empty(act.WriteOffItem);
            Assert.All(block.SpecialDocument, d => Assert.Equal(1L, d.CurrentState.SpecialDocumentStateType_Id));
        }

        /// <summary>
        /// The act is deleted through a different unit of work and a BaseDAO&lt;WriteOffAct&gt;
        /// reference. Its line must be removed and blanks 1 and 2 returned from type 6 to type 1,
        /// also when the call is made through the base type.
        /// </summary>
        [Fact]
        public void DeletingAWriteOffActReturnsTheBlanksOfItsLines()
        {
            var h = new History();
            var block = h.Block(1, 2);
            var act = new WriteOffActDAO(h.Uow).Create();
            act.WriteOffItem.Add(new WriteOffItem(1, 2, null, act, block));
            foreach (var blank in block.SpecialDocument)
            {
                h.State(blank, 6, T0.AddDays(1), 2);
            }
            h.Save();

            BaseDAO<WriteOffAct> list = new WriteOffActDAO(new UnitOfWork());
            list.DeleteAndCommit(act);

            var uow = new UnitOfWork();
            Assert.Empty(uow.Set<WriteOffItem>());
            Assert.Equal(new long?[] { 1, 1 }, uow.Set<Blank>().Select(x => x.CurrentState.SpecialDocumentStateType_Id));
        }

        /// <summary>
        /// Creates a surrendered plate of series А in the given context, optionally tied to an
        /// operation and a write-off act; saving is left to the caller.
        /// </summary>
        private static SurrenderedGrz Plate(UnitOfWork uow, int number, DateTime surrendered, long? operationId, SurrenderedGrzWriteOffAct act = null)
        {
            var plate = new SurrenderedGrzDAO(uow).Create();
            plate.Serie = "А";
            plate.Number = number;
            plate.SurrenderDate = surrendered;
            plate.Operation_Id = operationId;
            plate.WriteOffAct = act;
            return plate;
        }

        /// <summary>
        /// Operation 7 owns plate 1 (not written off) and plate 2 (written off by act 12); plate 3
        /// belongs to operation 8. Retrieving operation 7 returns only plate 2, deletes plate 1,
        /// clears plate 2's operation id and leaves plate 3 alone.
        /// </summary>
        [Fact]
        public void RetrieveDocumentsByOperationDeletesUnwrittenOffPlatesAndReturnsWrittenOffOnes()
        {
            TestStore.Fresh();
            var uow = new UnitOfWork(false);
            var act = new SurrenderedGrzWriteOffActDAO(uow).Create();
            act.Number = 12;
            act.WriteOffDate = T0;
            Plate(uow, 1, T0, 7);
            Plate(uow, 2, T0, 7, act);
            Plate(uow, 3, T0, 8);
            uow.SaveChanges();

            var written = new SurrenderedGrzDAO(new UnitOfWork(false)).RetrieveDocumentsByOperation(7, false);

            Assert.Equal(12L, written.Single().WriteOffAct.Number);
            var left = new SurrenderedGrzDAO(new UnitOfWork()).GetAll();
            Assert.Equal(new int?[] { 2, 3 }, left.Select(x => x.Number).OrderBy(x => x));
            Assert.Null(left.Single(x => x.Number == 2).Operation_Id);

            // Под запретом областной опции списанная запись отказывает в удалении: ничего не удаляется и не сохраняется,
            // в том числе отмеченное к удалению в том же контексте (записи реестра хищений).
            uow = new UnitOfWork(false);
            // Operation 9 gets an unwritten plate 4, a plate 5 written off by the act saved above,
            // and one stealing record.
            Plate(uow, 4, T0, 9);
            Plate(uow, 5, T0, 9, new SurrenderedGrzWriteOffActDAO(uow).GetAll().Single());
            new StealingSpecialDocumentDAO(uow).Create().Operation_Id = 9;
            uow.SaveChanges();
            uow = new UnitOfWork(false);
            var stolen = new StealingSpecialDocumentDAO(uow);
            // Both calls share this uow, which ties the pending stealing deletions to the refused
            // retrieval.
            stolen.GetProductionForOperation(9).ForEach(stolen.DeleteFromLocal);
            Assert.Single(new SurrenderedGrzDAO(uow).RetrieveDocumentsByOperation(9, true));
            uow = new UnitOfWork();
            // Two plates for operation 9 means plate 4 was not deleted either.
            Assert.Equal(2, new SurrenderedGrzDAO(uow).GetAll().Count(x => x.Operation_Id == 9));
            Assert.Single(new StealingSpecialDocumentDAO(uow).GetProductionForOperation(9));
        }

        /// <summary>
        /// The cut-off is midnight of T0's day, yet plate 1, surrendered at 10:00 that day, is
        /// included. Plate 2 (it has an act) and plate 3 (surrendered two days later) are not.
        /// </summary>
        [Fact]
        public void GetNotWriteOffSkipsWrittenOffPlatesAndThoseSurrenderedLater()
        {
            TestStore.Fresh();
            var uow = new UnitOfWork(false);
            Plate(uow, 1, T0, null);
            Plate(uow, 2, T0, null, new SurrenderedGrzWriteOffActDAO(uow).Create());
            Plate(uow, 3, T0.AddDays(2), null);
            uow.SaveChanges();

            Assert.Equal(new int?[] { 1 }, new SurrenderedGrzDAO(uow).GetNotWriteOff(T0.Date).Select(x => x.Number));
        }

        /// <summary>
        /// Act one writes off blank 1 on day 1 and act two blank 2 on day 2. The first is not last
        /// because a later act exists. The second is last until blank 2 receives a type-1 state on
        /// day 3, which the DAO sees unsaved through h.Uow.
        /// </summary>
        [Fact]
        public void IsLastWriteOffActIsFalseWhenALaterActOrALaterStateExists()
        {
            var h = new History();
            var block = h.Block(1, 2);
            var dao = new WriteOffActDAO(h.Uow);
            // Builds an act by inspector 2 dated T0 plus the given days, with a one-blank line and
            // a type-6 state on that blank at the same time.
            WriteOffAct Act(int blankNumber, int day)
            {
                var act = dao.Create();
                act.Inspector = new InspectorDAO(h.Uow).GetById(2);
                act.OperationDate = T0.AddDays(day);
                act.WriteOffItem.Add(new WriteOffItem(blankNumber, blankNumber, null, act, block));
                h.State(block.SpecialDocument.Single(x => x.Number == blankNumber), 6, T0.AddDays(day), 2);
                return act;
            }
            var first = Act(1, 1);
            var second = Act(2, 2);
            h.Save();

            Assert.False(dao.IsLastWriteOffAct(first.Id));
            Assert.True(dao.IsLastWriteOffAct(second.Id));
            h.State(block.SpecialDocument.Single(x => x.Number == 2), 1, T0.AddDays(3), 2);
            Assert.False(dao.IsLastWriteOffAct(second.Id));
        }

        /// <summary>
        /// Request numbers start at 1 on an empty store and continue from the highest saved one: 3
        /// and 7 give 8. The act maximum is 0 when empty. With acts 4 (inspector 2) and 9
        /// (inspector 1) it is 4, so only inspector 2's acts count, the inspector TestStore.Fresh
        /// signs in.
        /// </summary>
        [Fact]
        public void NewNumbersFollowTheHighestOnes()
        {
            TestStore.Fresh();
            var uow = new UnitOfWork(false);
            var requests = new SpecialProductionRequestDAO(uow);
            // Asked before anything is saved, which covers the empty-store case.
            Assert.Equal(1, requests.GetNewNumber());
            requests.Create().Number = 3;
            requests.Create().Number = 7;

            var acts = new WriteOffActDAO(uow);
            Assert.Equal(0, acts.GetMaxDocumentNumber());
            foreach (var (number, inspector) in new[] { (4L, 2L), (9L, 1L) })
            {
                var act = acts.Create();
                act.Number = number;
                act.Inspector = new InspectorDAO(uow).GetById(inspector);
            }
            uow.SaveChanges();

            Assert.Equal(8, new SpecialProductionRequestDAO(new UnitOfWork()).GetNewNumber());
            Assert.Equal(4, new WriteOffActDAO(new UnitOfWork()).GetMaxDocumentNumber());
        }

        /// <summary>
        /// One long-lived unit of work, opened before the issue, must see the issue saved through
        /// h.Uow: the region waybill gains a child and blank 1 becomes busy, blank 2 not.
        /// </summary>
        [Fact]
        public void RegionWaybillChecksSeeBlanksIssuedByAnotherForm()
        {
            var h = new History();
            var block = h.Block(1, 2);
            h.Save();
            var list = new UnitOfWork();
            Assert.False(new RegionReceiptInvoiceWaybillDAO(list).GetChildWayBill(h.Waybill.Id));
            Assert.Empty(new SpecialDocumentDAO(list).GetBusyReceptWayBill(h.Waybill.Id));

            h.Issue(block, 1, 1);
            h.Save();

            Assert.True(new RegionReceiptInvoiceWaybillDAO(list).GetChildWayBill(h.Waybill.Id));
            Assert.Equal(new[] { 1 }, Numbers(new SpecialDocumentDAO(list).GetBusyReceptWayBill(h.Waybill.Id)));
        }

        /// <summary>
        /// A blank with a type-2 state dated before its receipt is listed by two long-lived units
        /// of work. Once a third deletes that state, the list no longer shows it, and CorrectState
        /// on the other context leaves just the receipt state.
        /// </summary>
        [Fact]
        public void NotCorrectListAndCorrectionSeeAStateDeletedByAnotherForm()
        {
            var h = new History();
            var blank = h.Block(1, 1).SpecialDocument.Single();
            h.State(blank, 2, T0.AddDays(-1));
            h.Save();
            var list = new SpecialDocumentDAO(new UnitOfWork());
            var correction = new SpecialDocumentDAO(new UnitOfWork());
            Assert.Single(list.GetNotCorrectSpecialDocument(2));
            Assert.Single(correction.GetNotCorrectSpecialDocument(2));

            new SpecialDocumentStateDAO(new UnitOfWork(false)).DeleteAndCommit(blank.SpecialDocumentState.Single(x => x.SpecialDocumentStateType_Id == 2).Id);

            Assert.Empty(list.GetNotCorrectSpecialDocument(2));
            correction.CorrectState(2);
            Assert.Equal(new long?[] { 1 }, Reload(blank.Id).SpecialDocumentState.Select(x => x.SpecialDocumentStateType_Id));
        }

        /// <summary>
        /// A register opened on the empty store, querying T0 to T0 plus one day, must pick up an
        /// act saved and then deleted through other units of work.
        /// </summary>
        [Fact]
        public void WriteOffActRegisterSeesActsSavedAndDeletedByAnotherForm()
        {
            TestStore.Fresh();
            var register = new WriteOffActViewDAO(new UnitOfWork());
            Assert.Empty(register.Get(null, T0, T0.AddDays(1)));

            var uow = new UnitOfWork(false);
            var act = new WriteOffActDAO(uow).Create();
            act.OperationDate = T0;
            act.Inspector = new InspectorDAO(uow).GetById(2);
            uow.SaveChanges();
            Assert.Equal(act.Id, register.Get(null, T0, T0.AddDays(1)).Single().Id);

            new WriteOffActDAO(new UnitOfWork(false)).DeleteAndCommit(act.Id);
            Assert.Empty(register.Get(null, T0, T0.AddDays(1)));
        }

        /// <summary>
        /// A blank whose current state is type 6 cannot be spoiled. The refusal is an
        /// InvalidOperationException naming the blank's series and number, and the stored current
        /// state stays type 6.
        /// </summary>
        [Fact]
        public void SpoilingAWrittenOffBlankIsRefusedAndSavesNothing()
        {
            var h = new History();
            var blank = h.Block(1, 1).SpecialDocument.Single();
            h.State(blank, 6, T0.AddDays(1), 2);
            h.Save();

            var error = Assert.Throws<InvalidOperationException>(() => new SpecialDocumentDAO(new UnitOfWork(false)).SpoiledOrRecoverSpecialDocument(blank.Id, 2));

            Assert.Contains(blank.SerieNumber, error.Message);
            Assert.Equal(6L, Reload(blank.Id).CurrentState.SpecialDocumentStateType_Id);
        }
    
        /// <summary>
        /// A request saved with status Принято at T0 is listed. Another unit of work then adds a
        /// later Утверждено status and a second request, and the same list DAO must report two
        /// requests with Утверждено as the last status.
        /// </summary>
        [Fact]
        public void RequestListSeesStatusesAndRequestsSavedByOtherForms()
        {
            TestStore.Fresh();
            var saving = new UnitOfWork(false);
            var request = new SpecialProductionRequestDAO(saving).Create();
            request.Inspector_Id = 2;
            request.SpecialProductionRequestStatus.Add(new SpecialProductionRequestStatus { ChangeDate = T0, SpecialProductionRequestStatusType_Id = SpecialProductionRequestStatusType.Принято });
            saving.SaveChanges();
            var list = new SpecialProductionRequestDAO(new UnitOfWork());
            Assert.Equal(SpecialProductionRequestStatusType.Принято, list.GetByInspectorateId(null).Single().LastStatus.SpecialProductionRequestStatusType_Id);

            var other = new UnitOfWork(false);
            var approved = new SpecialProductionRequestStatusDAO(other).Create();
            approved.SpecialProductionRequest_Id = request.Id;
            approved.SpecialProductionRequestStatusType_Id = SpecialProductionRequestStatusType.Утверждено;
            approved.ChangeDate = T0.AddDays(1);
            new SpecialProductionRequestDAO(other).Create().Inspector_Id = 2;
            other.SaveChanges();

            Assert.Equal(2, list.GetByInspectorateId(null).Count);
            Assert.Equal(SpecialProductionRequestStatusType.Утверждено, list.GetById(request.Id).LastStatus.SpecialProductionRequestStatusType_Id);
        }
}
}
