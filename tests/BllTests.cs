/*
 * Tests the business rules for blank stock: helpers for amounts in words, control digits and
 * report line splits, then validation of issued ranges, region blocks, surrendered plates,
 * write-off acts and request status changes, and finally deletion of inspectorate waybills. Most
 * tests start from TestStore.Fresh and add rows through a UnitOfWork. Checks of stored results
 * open a separate UnitOfWork, so they see only what SaveChanges wrote. BllStock builds the shared
 * starting stock, and its Issue and AddState helpers move blanks between states the way the tests
 * need.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.BLL.SpecialDocument;
using IS.DaldeNia.BLL.SpecialDocument.Param;
using IS.DaldeNia.BLL.SpecialDocument.Utils;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.BLL.SpecialDocument;
using IS.DaldeNia.Platform.BLL.Validate;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.Common.Parsers;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Security;
using IS.DaldeNia.Platform.DAL.Common;
using Xunit;

namespace IS.DaldeNia.Tests
{
    /// <summary>
    /// Склад региона в свежем хранилище: накладная прихода «П-1» с блоком АА 1..10 (статус 1); выдача диапазонов
    /// в инспекцию № 1 (получатель — инспектор 1). Вошёл инспектор регионального управления (2).
    /// </summary>
    internal sealed class BllStock
    {
        /// <summary>
        /// Every row the fixture and its tests add goes through this one unit of work. Tests call
        /// SaveChanges on it when a later check has to read stored data.
        /// </summary>
        public readonly UnitOfWork Uow = new UnitOfWork(false);
        public readonly RegionReceiptInvoiceWaybill RegionWaybill;
        public readonly SpecialDocumentBlock Block;

        public BllStock()
        {
            // The store is reset first, because subtype 1 and inspector 1 are then read back from
            // it by id.
            TestStore.Fresh();
            RegionWaybill = Uow.Add(new RegionReceiptInvoiceWaybill { Number = "П-1", DocumentDate = new DateTime(2024, 3, 1) });
            // Both Subtype_Id and the loaded Subtype row are set, so validation can use either one
            // without a lookup.
            Block = Uow.Add(new SpecialDocumentBlock { Serie = "АА", Price = 10, StartNumber = 1, EndNumber = 10, Subtype_Id = 1, Subtype = Uow.Set<Subtype>().First(x => x.Id == 1), ReceiptInvoiceWaybill = RegionWaybill });
            // The block also joins the waybill's own collection, so code that walks from the
            // waybill reaches it before anything is saved.
            RegionWaybill.SpecialDocumentBlock.Add(Block);
            // Creates blanks 1..10 inside the block. Each starts in state 1, which the tests treat
            // as free stock at the region store.
            new SpecialDocumentBlockBLL(Current.UserRights, Uow).AddSpecialDocument(Block, 1, 10, true);
            Uow.SaveChanges();
        }

        /// <summary>
        /// Each access builds a fresh BLL over the same unit of work and the current rights, so it
        /// always sees the rows the test has added so far.
        /// </summary>
        public IssueSpecialDocumentBlockBLL IssueBll => new IssueSpecialDocumentBlockBLL(Current.UserRights, Uow);

        /// <summary>
        /// Each call adds a new waybill dated 2 March 2024 for inspector 1. That date shows up as
        /// "от 02.03.2024" in the expected messages.
        /// </summary>
        public InspectorateReceiptInvoiceWaybill Waybill(string number) =>
            Uow.Add(new InspectorateReceiptInvoiceWaybill { Number = number, DocumentDate = new DateTime(2024, 3, 2), Inspector = Uow.Set<Inspector>().First(x => x.Id == 1) });

        /// <summary>
        /// Issues blanks start..end on a new waybill "В-1" and returns the range. The new states
        /// reach the store only when the caller saves.
        /// </summary>
        public InspectorateSpecialDocumentBlock Issue(int start, int end)
        {
            var waybill = Waybill("В-1");
            var range = Uow.Add(new InspectorateSpecialDocumentBlock { StartNumber = start, EndNumber = end, SpecialDocumentBlock = Block, InspectorateReceiptInvoiceWaybill = waybill });
            IssueBll.AddSpecialDocumentBlock(range, new IssueSpecialDocumentBlockParamValidate { ReceiptInvoiceWaybill = waybill });
            return range;
        }

        /// <summary>
        /// Single throws if the block has no blank with this number.
        /// </summary>
        public IS.DaldeNia.Platform.Core.Data.SpecialDocument Blank(int number) => Block.SpecialDocument.Single(x => x.Number == number);

        /// <summary>
        /// For example, after Issue(1, 5) and a save, blank 5 gives 2 and blank 6 still gives 1.
        /// </summary>
        public long? State(int number) => Blank(number).CurrentState.SpecialDocumentStateType_Id;

        /// <summary>
        /// Callers pass times after the issue, so the added state becomes the blank's current one.
        /// Two calls 10 ms apart leave the later type current.
        /// </summary>
        public void AddState(int number, long type, DateTime date)
        {
            var state = Uow.Add(new SpecialDocumentState(date, type, 1, Uow.Set<SpecialDocumentStateType>().First(x => x.Id == type), null) { SpecialDocument = Blank(number) });
            Blank(number).SpecialDocumentState.Add(state);
        }
    }

    public class BllHelperTests
    {
        [Fact]
        public void SumInWords_DeclinesRublesAndKopecks()
        {
            // Only the number is spelled out; the currency word comes from
            // GetStringCurrencyRubles.
            Assert.Equal("ноль", NumberHelper.GetCurrencyText(0));
            Assert.Equal("двадцать один", NumberHelper.GetCurrencyText(21));
            Assert.Equal("сто двенадцать", NumberHelper.GetCurrencyText(112));
            Assert.Equal("две тысячи два", NumberHelper.GetCurrencyText(2002));
            Assert.Equal("пять миллионов одна тысяча девятьсот", NumberHelper.GetCurrencyText(5001900));
            // Builds a full line for 1234.56: the spelled-out rubles plus their declined word,
            // then the kopecks as digits plus their declined word.
            var line = NumberHelper.GetCurrencyText(1234) + " " + NumberHelper.GetStringCurrencyRubles(1234, false) + " 56 " + NumberHelper.GetStringCurrencyRubles(56, true);
            Assert.Equal("одна тысяча двести тридцать четыре рубля 56 копеек", line);
            // The declension follows the last digits: 21 gives the singular, 3 the few-form, and
            // 11 and 100 the many-form. The teens stay in the many-form even though they end in
            // 1..4.
            Assert.Equal(new[] { "рубль", "рубля", "рублей", "рублей" }, new[] { 21, 3, 11, 100 }.Select(n => NumberHelper.GetStringCurrencyRubles(n, false)));
            // true switches to kopecks, with the same rule: 1 and 22 use the first two forms,
            // while 12 and 0 use the many-form.
            Assert.Equal(new[] { "копейка", "копейки", "копеек", "копеек" }, new[] { 1, 22, 12, 0 }.Select(n => NumberHelper.GetStringCurrencyRubles(n, true)));
        }

        [Fact]
        public void GisGmpControlDigit_FollowsTheTwoPassRule()
        {
            // 1..9,0 twice with weights 1..10: 2 × 285 = 570, 570 mod 11 = 9.
            Assert.Equal("9", GISGMPHelper.GetControlSum("12345678901234567890", false));
            // 9×1 + 6×2 = 21 → 10, second pass 9×3 + 6×4 = 51 → 7.
            Assert.Equal("7", GISGMPHelper.GetControlSum("96", false));
            // 5 + 4 + 12 = 21 → 10, second pass 15 + 8 + 20 = 43 → 10 → 0; a given control digit is left out.
            Assert.Equal("0", GISGMPHelper.GetControlSum("524", false));
            Assert.Equal("0", GISGMPHelper.GetControlSum("5247", true));
        }

        [Fact]
        public void ReportLinesCutAtWhitespace_AndFullMessage()
        {
            const string name = "Бланк паспорта самоходной машины ЕАЭС для регистрации";
            // The cut falls at the last space within 30 characters. "Бланк паспорта самоходной" is
            // 25 characters, and adding " машины" would reach 32.
            Assert.Equal("Бланк паспорта самоходной", ReportHelper.GetFirstTillWhitespace(name, 30));
            var rest = ReportHelper.GetRestFromWhitespace(name, 30, 0);
            // The 27-character rest fits within 30, so the whole rest is returned and nothing
            // remains after it.
            Assert.Equal("машины ЕАЭС для регистрации", ReportHelper.GetFirstTillWhitespace(rest, 30));
            Assert.Equal(string.Empty, ReportHelper.GetRestFromWhitespace(rest, 30, 0));
            // With no whitespace in the first 30 characters, the rest starts right at the limit.
            Assert.Equal("ABCDE", ReportHelper.GetRestFromWhitespace(new string('Z', 30) + "ABCDE", 30, 0));
            // GetFullMessage joins the outer message and the inner exception's message with a line
            // break.
            Assert.Equal("внешняя" + Environment.NewLine + "внутренняя", new Exception("внешняя", new Exception("внутренняя")).GetFullMessage());
        }
    }

    public class BllValidationTests
    {
        [Fact]
        public void IssueRange_InsideBlock_NotOnAnotherWaybill_OnlyFreeBlanks()
        {
            var s = new BllStock();
            // Blanks 1..5 go to waybill В-1 and 6..10 stay free.
            var first = s.Issue(1, 5);
            // The issue dialog sets only the range's waybill: saving the range joins it to the waybill's rows.
            Assert.Same(first, Assert.Single(first.InspectorateReceiptInvoiceWaybill.InspectorateSpecialDocumentBlock));
            s.Uow.SaveChanges();
            // Issuing puts the blanks of the range into state 2 and leaves the others in state 1.
            Assert.Equal(new long?[] { 2, 1 }, new[] { s.State(5), s.State(6) });
            // A second waybill, В-2, so that В-1 counts as another waybill in the checks below.
            var p = new IssueSpecialDocumentBlockParamValidate { ReceiptInvoiceWaybill = s.Waybill("В-2") };
            var range = new InspectorateSpecialDocumentBlock { SpecialDocumentBlock = s.Block, StartNumber = 4, EndNumber = 12 };
            // Bounds are shown with six digits, and the range must lie wholly inside the block.
            Assert.Equal("Диапазон 000004-000012 выходит за пределы блока АА 000001-000010", s.IssueBll.IsValidate(range, p).Message);
            range.EndNumber = 8;
            Assert.True(s.IssueBll.IsValidate(range, p).IsValidate);
            // Only the overlap with the range on В-1 is reported: 4..5 out of the requested 4..8.
            Assert.Equal("Бланки 000004-000005 уже выданы по накладной № В-1 от 02.03.2024", s.IssueBll.IsExistOtherReceiptInvoiceWaybill(range, p).Message);
            // Blanks 4 and 5 are no longer in state 1, so this range cannot be issued.
            Assert.Equal("Бланки из диапазона с 4 до 5 уже выданы, списаны или испорчены", s.IssueBll.IsPossibleEdit(range, p).Message);

            // Returned to the region store (7, then 1): issuing them again is a question.
            var later = DateTime.Now.AddMinutes(1);
            // State 7 then state 1, 10 ms apart, leaves blank 4 back in state 1 with its earlier
            // issue on В-1 still on record.
            s.AddState(4, 7, later);
            s.AddState(4, 1, later.AddMilliseconds(10));
            range.StartNumber = 4;
            range.EndNumber = 4;
            // A blank that was issued before and returned is not refused. Instead the result holds
            // one question that the user must confirm.
            var again = s.IssueBll.IsExistOtherReceiptInvoiceWaybill(range, p);
            Assert.True(again.IsValidate);
            Assert.Equal("Бланки 000004-000004 уже выдавались по накладной № В-1 от 02.03.2024 и возвращены на склад. Выдать их повторно?", Assert.Single(again.Questions).Message);
            Assert.True(s.IssueBll.IsPossibleEdit(range, p).IsValidate);

            // Editing the first range 1..5 to 1..2: blank 3 was handed out (3), so it cannot leave; 5 can.
            s.AddState(3, 3, later);
            // OldBlockState describes the range as it was stored, 1..5. Comparing it with the
            // edited bounds shows which blanks would leave the waybill.
            var edit = new IssueSpecialDocumentBlockParamValidate
            {
                ReceiptInvoiceWaybill = first.InspectorateReceiptInvoiceWaybill,
                OldBlockState = new InspectorateSpecialDocumentBlock(1, 5, null, 0, s.Block.Id, first.InspectorateReceiptInvoiceWaybill, s.Block)
            };
            first.EndNumber = 2;
            // Shrinking 1..5 to 1..2 would drop blanks 3, 4 and 5. Blank 3 is in state 3, so the
            // edit is refused, and the message names that blank.
            Assert.Equal("Бланк АА 000003 выдан или списан: исключить его из накладной нельзя", s.IssueBll.IsPossibleEdit(first, edit).Message);
            edit.OldBlockState.EndNumber = 3;
            first.EndNumber = 3;
            first.StartNumber = 2;
            edit.OldBlockState.StartNumber = 1;
            // With the old range 1..3 and the new range 2..3, only blank 1 leaves. It is merely
            // issued (state 2), so the edit is allowed.
            Assert.True(s.IssueBll.IsPossibleEdit(first, edit).IsValidate);
            s.IssueBll.AddSpecialDocumentBlock(first, edit);
            // Saving the edit returns blank 1 to state 1 and keeps blank 2 issued.
            Assert.Equal(new long?[] { 1, 2 }, new[] { s.State(1), s.State(2) });
        }

        [Fact]
        public void RegionBlock_RequisitesOverlapAndEdit()
        {
            var s = new BllStock();
            var bll = new SpecialDocumentBlockBLL(Current.UserRights, s.Uow);
            var p = new SpecialDocumentBlockParamValidate { IsRegion = true, ReceiptInvoiceWaybill = s.RegionWaybill };
            // The lower-case serie and the 7-digit end number test requisite checks before any
            // overlap check.
            var block = new SpecialDocumentBlock { Serie = "аа", Price = 5, Subtype_Id = 1, StartNumber = 990000, EndNumber = 1000001 };
            // 1000001 has seven digits, which subtype 1 does not accept.
            Assert.Equal("Номер бланка этого подтипа — не более 6 цифр", bll.IsValidate(block, p).Message);
            block.Subtype_Id = ModelFormat.TaxiSubtypeId;
            var taxi = bll.IsValidate(block, p);
            Assert.True(taxi.IsValidate);
            // The taxi subtype accepts the longer numbers but asks to confirm the size: 1000001 -
            // 990000 + 1 = 10002 blanks.
            Assert.Equal("В блоке 10002 бланков. Сохранить блок?", Assert.Single(taxi.Questions).Message);
            block.Price = null;
            Assert.Equal("Не указана цена бланка", bll.IsValidate(block, p).Message);

            block.Subtype_Id = 1;
            block.StartNumber = 8;
            block.EndNumber = 15;
            // 8..15 overlaps the stored block 1..10 on the same waybill. The message shows the
            // stored serie "АА", not the entered "аа".
            Assert.Equal("Диапазон пересекается с блоком АА 000001-000010 этой накладной", bll.IsExistOtherReceiptInvoiceWaybill(block, p).Message);
            p.ReceiptInvoiceWaybill = new RegionReceiptInvoiceWaybill();
            // Against a different, empty waybill, the same overlap is reported as blanks already
            // received on waybill П-1.
            Assert.Equal("Бланки АА 000001-000010 уже оприходованы по накладной № П-1 от 01.03.2024", bll.IsExistOtherReceiptInvoiceWaybill(block, p).Message);
            block.StartNumber = 11;
            // 11..15 lies past the stored block's end, so no overlap remains.
            Assert.True(bll.IsExistOtherReceiptInvoiceWaybill(block, p).IsValidate);

            // Blank 10 is issued, so it is no longer free stock.
            s.Issue(10, 10);
            // A snapshot of the block as stored, series АА over 1..10. The edit checks below
            // compare the changed block with it.
            p.OldBlockState = new SpecialDocumentBlock("АА", null, 10, 1, 10, false, 1, s.Block.Subtype, s.RegionWaybill);
            s.Block.EndNumber = 9;
            // Ending the block at 9 would drop the issued blank 10, so the change is refused.
            Assert.Equal("Бланк АА 000010 уже выдан или списан: исключить его из блока нельзя", bll.CheckEditAndAddStatus(s.Block, p).Message);
            s.Block.Serie = "АБ";
            s.Block.EndNumber = 12;
            // Once any blank of the block has left state 1, the serie can no longer change, even
            // if the range still covers it.
            Assert.Equal("Бланки блока уже выданы или списаны: серию и подтип менять нельзя", bll.CheckEditAndAddStatus(s.Block, p).Message);
            s.Block.Serie = "АА";
            s.Block.StartNumber = 2;
            // Range 2..12: blank 1 is still free and may be dropped, and blanks 11 and 12 are
            // added.
            Assert.True(bll.CheckEditAndAddStatus(s.Block, p).IsValidate);
            s.Uow.SaveChanges();
            using (var check = new UnitOfWork(false))
            {
                var blanks = check.Set<IS.DaldeNia.Platform.Core.Data.SpecialDocument>().Where(x => x.SpecialDocumentBlock_Id == s.Block.Id).ToList();
                // After the save, the block holds numbers 2..12: Enumerable.Range(2, 11) yields
                // eleven numbers starting at 2.
                Assert.Equal(Enumerable.Range(2, 11), blanks.Select(x => x.Number.Value).OrderBy(x => x));
                // A blank added by widening the block starts in state 1.
                Assert.Equal(1, blanks.Single(x => x.Number == 12).CurrentState.SpecialDocumentStateType_Id);
            }
        }

        [Fact]
        public void SurrenderedGrz_AndItsWriteOffAct()
        {
            TestStore.Fresh();
            var uow = new UnitOfWork(false);
            var bll = new SurrenderedGrzBLL(Current.UserRights, uow);
            var grz = new SurrenderedGrz { Subtype_Id = 2, Subtype = uow.Set<Subtype>().First(x => x.Id == 2), Serie = "А", Number = 123, SurrenderDate = DateTime.Today, Inspector_Id = 1 };
            Assert.True(bll.IsValidate(grz, new BaseParamValidate()).IsValidate);
            uow.Add(grz);
            uow.SaveChanges();
            var twin = new SurrenderedGrz { Subtype_Id = 2, Subtype = grz.Subtype, Serie = "а", Number = 123, SurrenderDate = DateTime.Today, Inspector_Id = 1 };
            // A serie that differs only in letter case still counts as the same plate, so the copy
            // is refused.
            Assert.Equal("ГРЗ тип 1 а 000123 уже сдан", bll.IsValidate(twin, new BaseParamValidate()).Message);
            twin.Number = 124;
            twin.SurrenderDate = DateTime.Today.AddDays(1);
            // The surrender date may not be later than today.
            Assert.Equal("Дата сдачи позже текущей даты", bll.IsValidate(twin, new BaseParamValidate()).Message);

            var actBll = new SurrenderedGrzWriteOffActBLL(Current.UserRights, uow);
            // The write-off date is the end of today, so a plate surrendered today still fits and
            // one surrendered tomorrow does not.
            var act = uow.Add(new SurrenderedGrzWriteOffAct { Number = 1, WriteOffDate = DateHelper.EndOfDay(DateTime.Today), Inspector_Id = 2 });
            var p = new SurrenderedGrzWriteOffActParamValidate { WriteOffItemDataCollection = new List<SurrenderedGrz>() };
            Assert.Equal("В акте нет ни одной записи", actBll.IsValidate(act, p).Message);
            p.WriteOffItemDataCollection.Add(grz);
            Assert.True(actBll.IsValidate(act, p).IsValidate);
            p.WriteOffItemDataCollection.Add(twin);
            // The refusal names the first plate in the list whose surrender date is after the
            // write-off date.
            Assert.Equal(string.Format("а 000124 сдан {0:dd.MM.yyyy}, позже даты списания", twin.SurrenderDate), actBll.IsValidate(act, p).Message);

            // Linking the plate to the act is what deletion has to undo below.
            grz.WriteOffAct = act;
            uow.SaveChanges();
            using (var other = new UnitOfWork(false))
            {
                // A UserRights with nothing granted is refused before anything is deleted.
                var refused = new SurrenderedGrzWriteOffActBLL(new UserRights(), other).DeleteItem(act.Id, new BaseParamValidate(), new QueryParamDeserialize(""));
                Assert.Equal(new object[] { false, MessageType.Error, "Нет права на удаление актов" }, new object[] { refused.IsSaved, refused.MessageType, refused.Message });
                Assert.True(new SurrenderedGrzWriteOffActBLL(Current.UserRights, other).DeleteItem(act.Id, new BaseParamValidate(), new QueryParamDeserialize("")).IsSaved);
            }
            using (var check = new UnitOfWork(false))
            {
                Assert.Empty(check.Set<SurrenderedGrzWriteOffAct>());
                // Deleting the act keeps the plate and clears its link to the act.
                Assert.Null(check.Set<SurrenderedGrz>().Single().WriteOffAct_Id);
            }
        }

        [Fact]
        public void WriteOffAct_RequisitesReturnInspectorAndNumberWarning()
        {
            TestStore.Fresh();
            var uow = new UnitOfWork(false);
            var bll = new WriteOffActEditBLL(Current.UserRights, uow);
            var inspector = uow.Set<Inspector>().First(x => x.Id == 2);
            var act = new WriteOffAct { Number = 1, DocumentDate = DateTime.Today, OperationDate = DateTime.Today, Inspector = inspector, WriteOffType = uow.Set<WriteOffType>().First(x => x.Id == 5) };
            act.WriteOffItem.Add(new WriteOffItem { StartNumber = 1, EndNumber = 2 });
            var ok = bll.IsValidate(act, new BaseParamValidate());
            // A valid act gives no message at all, so a warning would show up as a non-null
            // Message.
            Assert.True(ok.IsValidate && ok.Message == null);
            act.WriteOffType = uow.Set<WriteOffType>().First(x => x.Id == 3);
            // Write-off type 3 needs a region inspector to be chosen.
            Assert.Equal("Для акта списания с типом «Возврат» необходимо выбрать областного инспектора", bll.IsValidate(act, new BaseParamValidate()).Message);
            act.RegionInspector_Id = 2;
            // When DataCollection is set, the rows are counted from it instead of from
            // act.WriteOffItem. Setting it to null restores the act's own rows.
            bll.DataCollection = new List<WriteOffItem>();
            Assert.Equal("В акте нет ни одной строки", bll.IsValidate(act, new BaseParamValidate()).Message);
            bll.DataCollection = null;
            // A second act with the same number is added to the same unit of work.
            uow.Add(new WriteOffAct { Number = 1, Inspector = inspector });
            var warning = bll.IsValidate(act, new BaseParamValidate());
            // A duplicate number is only a warning: validation passes and returns the question as
            // its message.
            Assert.True(warning.IsValidate);
            Assert.Equal("Акт списания № 1 уже есть. Сохранить акт с этим номером?", warning.Message);
        }

        [Fact]
        public void RequestStatusChange_Transitions()
        {
            TestStore.Fresh();
            var uow = new UnitOfWork(false);
            var bll = new SpecialProductionRequestStatusChangeBLL(Current.UserRights, uow);
            var request = uow.Add(new SpecialProductionRequest { Number = 1, Date = DateTime.Today, Inspector_Id = 1 });
            // The request starts in status Принято, dated an hour ago, so later status dates are
            // measured against it.
            request.SpecialProductionRequestStatus.Add(uow.Add(new SpecialProductionRequestStatus { ChangeDate = DateTime.Now.AddHours(-1), SpecialProductionRequestStatusType_Id = SpecialProductionRequestStatusType.Принято, SpecialProductionRequest = request }));
            uow.SaveChanges();
            var p = new SpecialProductionRequestStatusChangeParamValidate { SpecialProductionRequestId = request.Id };
            var status = new SpecialProductionRequestStatus { ChangeDate = DateTime.Now, SpecialProductionRequestStatusType_Id = SpecialProductionRequestStatusType.Утверждено, SpecialProductionRequest_Id = request.Id };
            Assert.True(bll.IsValidate(status, p).IsValidate);
            // Sets the new status type and date on the same status row and returns the refusal
            // message, or null if there is none.
            string Refusal(long type, DateTime date)
            {
                status.SpecialProductionRequestStatusType_Id = type;
                status.ChangeDate = date;
                return bll.IsValidate(status, p).Message;
            }
            Assert.Equal("Заявка уже имеет статус «Принято»", Refusal(SpecialProductionRequestStatusType.Принято, DateTime.Now));
            Assert.Equal("Статус «Выполнено» заявка получает при создании накладной по ней", Refusal(SpecialProductionRequestStatusType.Выполнено, DateTime.Now));
            // Two hours ago is earlier than the Принято status recorded an hour ago.
            Assert.Equal("Дата смены статуса раньше даты предыдущего статуса", Refusal(SpecialProductionRequestStatusType.Утверждено, DateTime.Now.AddHours(-2)));
            // Setting only the link to a waybill is enough to freeze the request's status.
            request.InspectorateReceiptInvoiceWaybill_Id = 5;
            Assert.Equal("По заявке уже создана накладная, смена статуса запрещена", Refusal(SpecialProductionRequestStatusType.Утверждено, DateTime.Now));
        }
    }

    public class BllDeleteItemTests
    {
        /// <summary>
        /// Each call uses its own unit of work, so every round reads the stored state afresh.
        /// Option 27 is passed to the rights check, and the refusal it leads to is checked in a
        /// later test.
        /// </summary>
        private static ResultSave Delete(long waybillId, SpecialProductionRequestParamValidate p)
        {
            using (var uow = new UnitOfWork(false))
            {
                var bll = new InspectorateReceiptInvoiceWayBillBLL(Current.UserRights, uow,
                    new InspectorateReceiptInvoiceWaybillValidateRightItem(new RegionOptionBLL(Current.UserRights, uow), 27L));
                return bll.DeleteItem(waybillId, p, new QueryParamDeserialize(""));
            }
        }

        [Fact]
        public void WaybillByRequest_AsksThenDeletesRangesAndReceiptStates()
        {
            var s = new BllStock();
            var waybill = s.Issue(1, 5).InspectorateReceiptInvoiceWaybill;
            var request = s.Uow.Add(new SpecialProductionRequest { Number = 7, InspectorateReceiptInvoiceWaybill = waybill });
            // A request in status Выполнено, linked to the waybill, makes deletion ask before it
            // goes ahead.
            request.SpecialProductionRequestStatus.Add(s.Uow.Add(new SpecialProductionRequestStatus { ChangeDate = DateTime.Now, SpecialProductionRequestStatusType_Id = SpecialProductionRequestStatusType.Выполнено, SpecialProductionRequest = request }));
            s.Uow.SaveChanges();

            var p = new SpecialProductionRequestParamValidate();
            // The first round does not delete anything and returns a single question.
            var round = Delete(waybill.Id, p);
            Assert.False(round.IsSaved);
            var question = Assert.Single(round.Questions);
            Assert.Equal("Накладная оформлена по заявке № 7: отметка «Выполнено» будет снята с заявки. Удалить накладную?", question.Message);
            p.Questions = round.Questions;
            // A returned question with no answer set counts as rejected.
            Assert.True(BaseParamValidateHandler.IsExistsRejectedQuestion(p.Questions));
            var rejected = Delete(waybill.Id, p);
            Assert.False(rejected.IsSaved);
            // A rejected round ends with nothing saved and no new questions.
            Assert.Null(rejected.Questions);

            question.QuestionResult = true;
            // With the question answered yes, the same parameters now lead to the deletion.
            var done = Delete(waybill.Id, p);
            Assert.True(done.IsSaved);
            Assert.Null(done.Questions);
            using (var check = new UnitOfWork(false))
            {
                Assert.Empty(check.Set<InspectorateReceiptInvoiceWaybill>());
                Assert.Empty(check.Set<InspectorateSpecialDocumentBlock>());
                // Removing the waybill and its ranges returns every blank to state 1.
                Assert.All(check.Set<IS.DaldeNia.Platform.Core.Data.SpecialDocument>(), d => Assert.Equal(1, d.CurrentState.SpecialDocumentStateType_Id));
                var stored = check.Set<SpecialProductionRequest>().Single();
                Assert.Null(stored.InspectorateReceiptInvoiceWaybill_Id);
                // The request is kept, but its link to the waybill and its status rows are
                // removed.
                Assert.Empty(stored.SpecialProductionRequestStatus);
            }
        }

        [Fact]
        public void WaybillWithUsedBlanks_OrAgainstOption27_IsRefused()
        {
            var s = new BllStock();
            var waybill = s.Issue(1, 5).InspectorateReceiptInvoiceWaybill;
            // Blank 2 moves on to state 3, so the waybill can no longer be deleted.
            s.AddState(2, 3, DateTime.Now.AddMinutes(1));
            s.Uow.SaveChanges();

            var busy = Delete(waybill.Id, new SpecialProductionRequestParamValidate());
            Assert.Equal(MessageType.Error, busy.MessageType);
            Assert.Equal("Невозможно удалить накладную: из неё бланки выданы, списаны или испорчены.", busy.Message);
            // The refusal carries a single question whose behaviour type asks to show the list of
            // busy blanks.
            Assert.Equal(InspectorateReceiptInvoiceWayBillBLL.ShowSpecialDocumentList, Assert.Single(busy.Questions).BehaviorType);
            using (var uow = new UnitOfWork(false))
            {
                // Building the busy list needs no rights validator, so null is passed.
                var bll = new InspectorateReceiptInvoiceWayBillBLL(Current.UserRights, uow, null);
                Assert.Equal("№ АА 000002 — Выдан", bll.GetSpecialDocumentBusyList(waybill.Id));
            }

            // Option 27 set to "0" limits an inspectorate to the waybills it created itself.
            s.Uow.Set<RegionOption>().First(x => x.Id == 27).ValueData = "0";
            s.Uow.SaveChanges();
            var option = Delete(waybill.Id, new SpecialProductionRequestParamValidate());
            Assert.False(option.IsSaved);
            Assert.Equal("Без централизованного учёта спецпродукции инспекция может изменять только созданные ею накладные", option.Message);
            using (var check = new UnitOfWork(false))
            {
                // After both refusals the waybill is still stored.
                Assert.Single(check.Set<InspectorateReceiptInvoiceWaybill>());
            }
        }

        [Fact]
        public void InspectorateOwnWaybill_GoesWithTheRegionWaybillMadeForIt()
        {
            var s = new BllStock();
            // This block counts as created by the inspectorate, so option 27 set to "0" does not
            // block its waybill.
            s.Block.IsCreatedInInspectorate = true;
            var waybill = s.Issue(1, 10).InspectorateReceiptInvoiceWaybill;
            s.Uow.Set<RegionOption>().First(x => x.Id == 27).ValueData = "0";
            // Inspector 1 gets DL on every table ("*"), then signs in, so the deletion runs as the
            // inspectorate.
            s.Uow.Add(new UserRight { Inspector_Id = 1, TableName = "*", Right = "DL" });
            s.Uow.SaveChanges();
            Current.SignIn(1);

            Assert.True(Delete(waybill.Id, new SpecialProductionRequestParamValidate()).IsSaved);
            using (var check = new UnitOfWork(false))
            {
                // Deleting the inspectorate's own waybill also removes the region waybill the
                // block came in on.
                Assert.Empty(check.Set<RegionReceiptInvoiceWaybill>());
            }
        }
    }
}
