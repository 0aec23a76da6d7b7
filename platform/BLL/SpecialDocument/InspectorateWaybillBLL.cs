/*
 * Holds the business logic for waybills that issue blanks from the region store to an
 * inspectorate. InspectorateReceiptInvoiceWayBillBLL deletes a whole waybill. It checks that the
 * waybill exists, the delete right and the rule from the region option. It refuses while any blank
 * in the waybill's rows is busy, and asks about a linked request through the shared Ask round. It
 * then removes the rows, the blocks created in the inspectorate and the request's latest
 * "Выполнено" status, and commits. IssueSpecialDocumentBlockBLL validates one issued row: its
 * fields, overlaps with other rows, and edits against the prior state. AddSpecialDocumentBlock
 * then applies the status changes in the unit of work without saving. Removed, Added and Covers
 * compare the new range with the old one number by number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.BLL.Validate;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Security;

namespace IS.DaldeNia.BLL.SpecialDocument
{
    using Blank = Platform.Core.Data.SpecialDocument;

    /// <summary>
    /// Удаление накладной выдачи в инспекцию.
    /// </summary>
    public class InspectorateReceiptInvoiceWayBillBLL : BaseCRUDBLL<InspectorateReceiptInvoiceWaybill, InspectorateReceiptInvoiceWayBillDAO>
    {
        /// <summary>Действие клиента: показать список занятых бланков.</summary>
        public const string ShowSpecialDocumentList = "ShowSpecialDocumentList";

        /// <summary>
        /// Decides, from the centralized-accounting region option, whether the current user may
        /// change a given waybill.
        /// </summary>
        private readonly InspectorateReceiptInvoiceWaybillValidateRightItem _rightItem;

        public InspectorateReceiptInvoiceWayBillBLL(UserRights userRights, UnitOfWork uow, InspectorateReceiptInvoiceWaybillValidateRightItem rightItem)
            : base(userRights, uow)
        {
            _rightItem = rightItem;
        }

        /// <summary>
        /// Удаляет накладную с её диапазонами и статусами «Получена» (блоки, созданные в инспекции, — с бланками и заведённой для них накладной прихода)
        /// и сохраняет. Отказ — без права, по настройке 27 или если бланки уже выданы, списаны, испорчены;
        /// накладная по заявке удаляется после ответа «да» на вопрос о снятии отметки «Выполнено».
        /// </summary>
        public ResultSave DeleteItem(long waybillId, SpecialProductionRequestParamValidate p, QueryParamDeserialize q)
        {
            var waybill = GetCRUDDAO().GetById(waybillId);
            // Three checks are chained: a missing waybill, no "DL" right on the waybill table,
            // then the option rule. The first reason found is returned.
            var deny = waybill == null ? "Накладная не найдена" : !HasRight("DL") ? "Нет права на удаление накладных" : _rightItem.GetDenyReason(waybill);
            if (deny != null)
            {
                return ResultSave.Error(deny);
            }
            // Busy blanks block deletion whatever the answers are. The attached question carries
            // ShowSpecialDocumentList so the client can fetch the numbers through
            // GetSpecialDocumentBusyList.
            if (BusyBlanks(waybill).Any())
            {
                var refused = ResultSave.Error("Невозможно удалить накладную: из неё бланки выданы, списаны или испорчены.");
                refused.Questions = new List<QuestionMessage> { new QuestionMessage { Message = "Просмотреть номера бланков?", BehaviorType = ShowSpecialDocumentList } };
                return refused;
            }
            var request = new SpecialProductionRequestDAO(Context).GetByInspectorateReceiptWayBillId(waybillId);
            // With no linked request, no question is asked and Ask returns null, so deletion goes
            // ahead. With a request, the first call returns the open question. A later call with
            // "yes" in p.Questions goes ahead, and a "no" returns an unsaved result with no
            // questions.
            var asked = Ask(p, request == null ? new QuestionMessage[0] : new[]
            {
                new QuestionMessage { Message = string.Format("Накладная оформлена по заявке № {0}: отметка «Выполнено» будет снята с заявки. Удалить накладную?", request.Number) }
            });
            if (asked != null)
            {
                return asked;
            }
            var rangeDao = new InspectorateSpecialDocumentBlockDAO(Context);
            foreach (var range in waybill.InspectorateSpecialDocumentBlock.ToList())
            {
                var block = range.SpecialDocumentBlock;
                // A missing block counts as not created in the inspectorate.
                var created = block?.IsCreatedInInspectorate == true;
                rangeDao.DeleteBlockFromLocal(range, !created, false);
                // For a block created in the inspectorate, its blanks, the block and its receipt
                // waybill are removed as well.
                if (created)
                {
                    block.SpecialDocument.ToList().ForEach(Context.Remove);
                    Context.Remove(block);
                    Context.Remove(block.ReceiptInvoiceWaybill);
                }
            }
            if (request != null)
            {
                // Both the navigation property and the key are cleared, so the request no longer
                // points to the deleted waybill.
                request.InspectorateReceiptInvoiceWaybill = null;
                request.InspectorateReceiptInvoiceWaybill_Id = null;
                // Only the latest "Выполнено" status by ChangeDate is removed. If the request was
                // marked done on two dates, the earlier status stays.
                var done = request.SpecialProductionRequestStatus.Where(x => x.SpecialProductionRequestStatusType_Id == SpecialProductionRequestStatusType.Выполнено)
                    .OrderBy(x => x.ChangeDate).LastOrDefault();
                if (done != null)
                {
                    Context.Remove(done);
                }
            }
            // The waybill is removed last. Commit then saves all the removals in one SaveChanges.
            Context.Remove(waybill);
            return Commit();
        }

        /// <summary>Список бланков накладной, которые уже выданы, списаны или испорчены.</summary>
        public string GetSpecialDocumentBusyList(long waybillId)
        {
            var waybill = GetCRUDDAO().GetById(waybillId);
            // An unknown id gives an empty string. Otherwise there is one line per busy blank in
            // ascending number order, showing its current status name.
            return waybill == null ? string.Empty : string.Join(Environment.NewLine,
                BusyBlanks(waybill).Select(d => string.Format("№ {0} — {1}", d.SerieNumber, d.CurrentState?.SpecialDocumentStateType?.Name)));
        }

        /// <summary>
        /// Only blank numbers inside each row's StartNumber..EndNumber are counted. Other blanks of
        /// the same block are ignored, and rows without a block are skipped.
        /// </summary>
        private static IEnumerable<Blank> BusyBlanks(InspectorateReceiptInvoiceWaybill waybill) =>
            waybill.InspectorateSpecialDocumentBlock.Where(b => b.SpecialDocumentBlock != null)
                .SelectMany(b => b.SpecialDocumentBlock.SpecialDocument.Where(d => d.Number >= b.StartNumber && d.Number <= b.EndNumber && BlankStates.BusyInInspectorate(d)))
                .OrderBy(d => d.Number);
    }

    /// <summary>
    /// Выдача диапазона бланков со склада региона по накладной в инспекцию.
    /// </summary>
    public class IssueSpecialDocumentBlockBLL : BaseCRUDBLL<InspectorateSpecialDocumentBlock, InspectorateSpecialDocumentBlockDAO>
    {
        public IssueSpecialDocumentBlockBLL(UserRights userRights, UnitOfWork uow) : base(userRights, uow)
        {
        }

        /// <summary>Блок и диапазон заданы, начало не больше конца, диапазон лежит в блоке.</summary>
        public ValidateResult IsValidate(InspectorateSpecialDocumentBlock model, IssueSpecialDocumentBlockParamValidate p)
        {
            var block = model.SpecialDocumentBlock;
            // The first failing check gives the message. The range must lie inside the block: a
            // block of 1000-1999 rejects 1500-2100.
            return ValidateResult.Of(block == null ? "Не выбран блок спецпродукции"
                : model.StartNumber == null || model.EndNumber == null ? "Не указан диапазон номеров"
                : model.StartNumber > model.EndNumber ? "Начальный номер больше конечного"
                : model.StartNumber < block.StartNumber || model.EndNumber > block.EndNumber
                    ? string.Format("Диапазон {0}-{1} выходит за пределы блока {2}", model.StartNumberWithMask, model.EndNumberWithMask, block.SerieWithNumber)
                : null);
        }

        /// <summary>
        /// Диапазон не выдан по другой строке: пересечение с этой накладной или с бланками, которые и сейчас
        /// в инспекции, — ошибка; с бланками, возвращёнными на склад, — вопрос о повторной выдаче.
        /// </summary>
        public ValidateResult IsExistOtherReceiptInvoiceWaybill(InspectorateSpecialDocumentBlock model, IssueSpecialDocumentBlockParamValidate p)
        {
            var result = new ValidateResult();
            // Other rows of the same block, matched by reference or Id, whose range overlaps this
            // one.
            foreach (var other in Context.Set<InspectorateSpecialDocumentBlock>().Where(x => !ReferenceEquals(x, model)
                && Same(x.SpecialDocumentBlock, model.SpecialDocumentBlock) && x.StartNumber <= model.EndNumber && x.EndNumber >= model.StartNumber))
            {
                var waybill = other.InspectorateReceiptInvoiceWaybill;
                // The shared part of the two ranges. Another row of 100-300 and this row of
                // 200-400 share 200-300.
                int from = Math.Max(other.StartNumber.Value, model.StartNumber.Value), to = Math.Min(other.EndNumber.Value, model.EndNumber.Value);
                var range = string.Format("{0}-{1}", ModelFormat.Mask(from, model.SpecialDocumentBlock.Subtype_Id), ModelFormat.Mask(to, model.SpecialDocumentBlock.Subtype_Id));
                // An overlap within the same waybill is an error at once, and the remaining rows
                // are not checked.
                if (Same(waybill, p.ReceiptInvoiceWaybill))
                {
                    return ValidateResult.Of(string.Format("Диапазон пересекается со строкой {0}-{1} этой накладной", other.StartNumberWithMask, other.EndNumberWithMask));
                }
                var doc = string.Format("№ {0} от {1:dd.MM.yyyy}", waybill?.Number, waybill?.DocumentDate);
                // If any blank in the shared part is not back in the Received status, it is still
                // issued and the row is rejected. If every blank has been returned, a question is
                // added and the loop continues, giving one question per overlapping row.
                if (model.SpecialDocumentBlock.SpecialDocument.Any(d => d.Number >= from && d.Number <= to && BlankStates.TypeOf(d.CurrentState) != BlankStates.Received))
                {
                    return ValidateResult.Of(string.Format("Бланки {0} уже выданы по накладной {1}", range, doc));
                }
                (result.Questions ?? (result.Questions = new List<QuestionMessage>())).Add(new QuestionMessage
                {
                    Message = string.Format("Бланки {0} уже выдавались по накладной {1} и возвращены на склад. Выдать их повторно?", range, doc)
                });
            }
            // Questions stays null when nothing overlaps.
            return result;
        }

        /// <summary>Исключаемые номера должны быть в статусе «Получена» (2), добавляемые — на складе региона (1).</summary>
        public ValidateResult IsPossibleEdit(InspectorateSpecialDocumentBlock model, IssueSpecialDocumentBlockParamValidate p)
        {
            // A number taken out of the row must still be in exactly the InspectorateReceived
            // status. A later status means the blank has moved on.
            var stuck = Removed(model, p.OldBlockState).FirstOrDefault(d => BlankStates.TypeOf(d.CurrentState) != BlankStates.InspectorateReceived);
            if (stuck != null)
            {
                return ValidateResult.Of(string.Format("Бланк {0} выдан или списан: исключить его из накладной нельзя", stuck.SerieNumber));
            }
            // A number with no blank gives an empty group, and FirstOrDefault turns that into
            // null.
            var blanks = model.SpecialDocumentBlock.SpecialDocument.ToLookup(d => d.Number);
            // The bad numbers are in ascending order, so the message gives the lowest and highest
            // bad number. Gaps are possible: with 105, 110 and 190 bad, the message reads from 105
            // to 190.
            var bad = Added(model, p.OldBlockState).Where(n => BlankStates.TypeOf(blanks[n].FirstOrDefault()?.CurrentState) != BlankStates.Received).ToList();
            return ValidateResult.Of(bad.Count == 0 ? null
                : string.Format("Бланки из диапазона с {0} до {1} уже выданы, списаны или испорчены", bad.First(), bad.Last()));
        }

        /// <summary>
        /// В контексте: строка входит в накладную; бланкам добавленных номеров, лежащим на складе региона, — статус
        /// «Получена» на получателя накладной; у исключённых номеров этот статус снимается.
        /// </summary>
        public void AddSpecialDocumentBlock(InspectorateSpecialDocumentBlock model, IssueSpecialDocumentBlockParamValidate p)
        {
            // The Contains check stops the row from being added twice when the same row is edited
            // again.
            if (p.ReceiptInvoiceWaybill != null && !p.ReceiptInvoiceWaybill.InspectorateSpecialDocumentBlock.Contains(model))
            {
                p.ReceiptInvoiceWaybill.InspectorateSpecialDocumentBlock.Add(model);
            }
            foreach (var d in Removed(model, p.OldBlockState))
            {
                // For each removed blank, only its latest InspectorateReceived status in
                // chronological order is removed. Earlier statuses stay.
                Context.Remove(BlankStates.Chronological(d).LastOrDefault(s => BlankStates.TypeOf(s) == BlankStates.InspectorateReceived));
            }
            // The inspector is taken from the passed waybill, then from the row's own waybill,
            // then falls back to the current user.
            var inspector = (p.ReceiptInvoiceWaybill ?? model.InspectorateReceiptInvoiceWaybill)?.Inspector ?? CurrentInspector;
            var now = DateTime.Now;
            var type = StateType(BlankStates.InspectorateReceived);
            var blanks = model.SpecialDocumentBlock.SpecialDocument.ToLookup(d => d.Number);
            // Only blanks still in Received get the new status; any others are skipped. The list
            // is built before AddState runs, so the filter reads the statuses as they were before
            // this step.
            foreach (var d in Added(model, p.OldBlockState).SelectMany(n => blanks[n]).Where(d => BlankStates.TypeOf(d.CurrentState) == BlankStates.Received).ToList())
            {
                AddState(d, type, now, inspector);
            }
        }

        /// <summary>Бланки прежнего диапазона, которых нет в новом.</summary>
        private static List<Blank> Removed(InspectorateSpecialDocumentBlock model, InspectorateSpecialDocumentBlock old) =>
            old?.SpecialDocumentBlock == null ? new List<Blank>() : old.SpecialDocumentBlock.SpecialDocument
                .Where(d => d.Number >= old.StartNumber && d.Number <= old.EndNumber && !Covers(model, old.SpecialDocumentBlock, d.Number)).ToList();

        /// <summary>Номера нового диапазона, которых не было в прежнем.</summary>
        private static IEnumerable<int?> Added(InspectorateSpecialDocumentBlock model, InspectorateSpecialDocumentBlock old) =>
            Enumerable.Range(model.StartNumber.Value, model.Count).Select(n => (int?)n).Where(n => !Covers(old, model.SpecialDocumentBlock, n));

        /// <summary>
        /// A null range covers nothing. For a new row, Added therefore yields every number and
        /// Removed yields none.
        /// </summary>
        private static bool Covers(InspectorateSpecialDocumentBlock range, SpecialDocumentBlock block, int? number) =>
            range != null && Same(range.SpecialDocumentBlock, block) && number >= range.StartNumber && number <= range.EndNumber;
    }
}
