/*
 * Business classes over BaseCRUDBLL that validate SurrenderedGrz records, write-off acts and
 * request status changes. Each IsValidate passes the message of the first failed check, or null,
 * to ValidateResult.Of, so checks run in a fixed order and a record with several problems reports
 * only the earliest. SurrenderedGrzWriteOffActBLL.DeleteItem releases the records tied to an act
 * before removing it and committing. OptionBLL reads one inspectorate setting, and ReportHelper
 * splits text at whitespace into a first report line and its remainder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.BLL.SpecialDocument.Param;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Security;

namespace IS.DaldeNia.BLL.SpecialDocument
{
    /// <summary>
    /// Сведения о сдаче ГРЗ (бланка).
    /// </summary>
    public class SurrenderedGrzBLL : BaseCRUDBLL<SurrenderedGrz, SurrenderedGrzDAO>
    {
        /// <summary>
        /// Passes the user's rights and the shared unit of work to the base class; the class keeps
        /// no state of its own.
        /// </summary>
        public SurrenderedGrzBLL(UserRights userRights, UnitOfWork uow) : base(userRights, uow)
        {
        }

        /// <summary>Подтип, номер, дата сдачи (не в будущем) и сотрудник заданы; тот же знак не сдан дважды.</summary>
        public ValidateResult IsValidate(SurrenderedGrz item, BaseParamValidate p)
        {
            // The subtype may be known only by its key or only by the attached Subtype, so either
            // is taken; the duplicate search below reads other records the same way.
            var subtypeId = item.Subtype_Id ?? item.Subtype?.Id;
            // The date check compares only the date part with today, so any time later today
            // passes. Duplicate rule: a record that Same does not match to item, with the same
            // subtype and number and a series equal after trimming and ignoring case, null
            // counting as empty; e.g. series " ab " and "AB" with the same number clash. The
            // message joins only the non-blank parts of subtype name, series and masked number.
            return ValidateResult.Of(subtypeId == null ? "Не выбран тип"
                : item.Number == null ? "Не указан номер"
                : item.SurrenderDate == null ? "Не указана дата сдачи"
                : item.SurrenderDate.Value.Date > DateTime.Today ? "Дата сдачи позже текущей даты"
                : item.Inspector_Id == null && item.Inspector == null ? "Не указан сотрудник"
                : Context.Set<SurrenderedGrz>().Any(x => !Same(x, item) && (x.Subtype_Id ?? x.Subtype?.Id) == subtypeId
                    && x.Number == item.Number && string.Equals((x.Serie ?? "").Trim(), (item.Serie ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
                    ? string.Join(" ", new[] { item.Subtype?.Name, item.Serie, item.NumberWithMask }.Where(x => !string.IsNullOrWhiteSpace(x))) + " уже сдан"
                : null);
        }
    }

    /// <summary>
    /// Подтипы бланков.
    /// </summary>
    public class SubtypeBLL : BaseCRUDBLL<Subtype, SubtypeDAO>
    {
        public SubtypeBLL(UserRights userRights, UnitOfWork uow) : base(userRights, uow)
        {
        }
    }

    /// <summary>
    /// Акт списания сданных ГРЗ.
    /// </summary>
    public class SurrenderedGrzWriteOffActBLL : BaseCRUDBLL<SurrenderedGrzWriteOffAct, SurrenderedGrzWriteOffActDAO>
    {
        public SurrenderedGrzWriteOffActBLL(UserRights userRights, UnitOfWork uow) : base(userRights, uow)
        {
        }

        /// <summary>Номер, дата и сотрудник заданы; в акте есть строки, и ни одна не сдана позже даты списания.</summary>
        public ValidateResult IsValidate(SurrenderedGrzWriteOffAct act, SurrenderedGrzWriteOffActParamValidate p)
        {
            // Found before the checks run: with a null WriteOffDate the lifted comparison is
            // false, so nothing counts as late, and records without a surrender date never count.
            // Example: a record surrendered 10.03 in an act written off 05.03 is reported.
            var late = p.WriteOffItemDataCollection?.FirstOrDefault(x => x.SurrenderDate > act.WriteOffDate);
            return ValidateResult.Of(act.Number == null ? "Не указан номер акта"
                : act.WriteOffDate == null ? "Не указана дата списания"
                : act.Inspector_Id == null && act.Inspector == null ? "Не указан сотрудник"
                : p.WriteOffItemDataCollection == null || p.WriteOffItemDataCollection.Count == 0 ? "В акте нет ни одной записи"
                : late != null ? string.Format("{0} {1} сдан {2:dd.MM.yyyy}, позже даты списания", late.Serie, late.NumberWithMask, late.SurrenderDate)
                : null);
        }

        /// <summary>Удаляет акт, освобождая его записи, и сохраняет.</summary>
        public ResultSave DeleteItem(long actId, BaseParamValidate p, QueryParamDeserialize q)
        {
            var act = GetCRUDDAO().GetById(actId);
            // A missing act is reported before the right is checked, so the message names the
            // first problem.
            if (act == null || !HasRight("DL"))
            {
                return ResultSave.Error(act == null ? "Акт не найден" : "Нет права на удаление актов");
            }
            // Each record pointing at the act is released by clearing both the navigation and its
            // key, so UnitOfWork.Relink sees one consistent change; a record left pointing at the
            // act would either be deleted with it or make the save fail on the reference check.
            foreach (var item in new SurrenderedGrzDAO(Context).GetByWriteOffAct(actId))
            {
                item.WriteOffAct = null;
                item.WriteOffAct_Id = null;
            }
            // The removal and the released records are saved together by the Commit that follows.
            Context.Remove(act);
            return Commit();
        }
    }

    /// <summary>
    /// Проверка акта списания бланков.
    /// </summary>
    public class WriteOffActEditBLL : BaseCRUDBLL<WriteOffAct, WriteOffActDAO>
    {
        public WriteOffActEditBLL(UserRights userRights, UnitOfWork uow) : base(userRights, uow)
        {
        }

        /// <summary>Строки акта, показанные пользователю (WriteOffItem); без них — строки самого акта.</summary>
        public IEnumerable DataCollection { get; set; }

        /// <summary>
        /// Реквизиты заданы, строки есть, у «Возврата» (3) выбран сотрудник региона; номер, занятый другим
        /// актом инспекции, — предупреждение.
        /// </summary>
        public ValidateResult IsValidate(WriteOffAct act, BaseParamValidate p)
        {
            // When DataCollection is set, only its WriteOffItem elements count, so a collection
            // holding other types yields zero rows and fails the row check; without it the act's
            // own rows are used.
            var items = DataCollection?.OfType<WriteOffItem>().ToList() ?? act.WriteOffItem.ToList();
            var result = ValidateResult.Of(act.Number == null ? "Не указан номер акта"
                : act.DocumentDate == null ? "Не указана дата документа"
                : act.OperationDate == null ? "Не указана дата операции"
                : act.Inspector == null ? "Не указан сотрудник"
                : act.WriteOffType == null ? "Не указан тип списания"
                : act.WriteOffType.Id == 3 && act.RegionInspector_Id == null ? "Для акта списания с типом «Возврат» необходимо выбрать областного инспектора"
                : items.Count == 0 ? "В акте нет ни одной строки"
                : null);
            // Runs only after every required check passed, which also guarantees act.Inspector is
            // not null here. Another act with the same number and the same inspectorate of its
            // inspector is reported through Message on the same result object rather than as a new
            // failure.
            if (result.IsValidate && Context.Set<WriteOffAct>().Any(x => !Same(x, act) && x.Number == act.Number
                && x.Inspector?.Inspectorate_Id == act.Inspector.Inspectorate_Id))
            {
                result.Message = string.Format("Акт списания № {0} уже есть. Сохранить акт с этим номером?", act.Number);
            }
            return result;
        }
    }

    /// <summary>
    /// Смена статуса заявки на спецпродукцию.
    /// </summary>
    public class SpecialProductionRequestStatusChangeBLL : BaseCRUDBLL<SpecialProductionRequestStatus, SpecialProductionRequestStatusDAO>
    {
        public SpecialProductionRequestStatusChangeBLL(UserRights userRights, UnitOfWork uow) : base(userRights, uow)
        {
        }

        /// <summary>
        /// По заявке нет накладной; статус выбран и отличается от последнего; «Выполнено» ставит только накладная;
        /// дата не раньше даты последнего статуса.
        /// </summary>
        public ValidateResult IsValidate(SpecialProductionRequestStatus status, SpecialProductionRequestStatusChangeParamValidate p)
        {
            // The request comes from the parameter's id, not from the status, so p must carry the
            // request being changed.
            var request = Context.Set<SpecialProductionRequest>().FirstOrDefault(x => x.Id == p.SpecialProductionRequestId);
            // The status being validated is excluded by reference, in case it is already in the
            // request's collection, so last is the latest other status by ChangeDate, ties going
            // to the higher Id.
            var last = request?.SpecialProductionRequestStatus.Where(x => !ReferenceEquals(x, status)).OrderBy(x => x.ChangeDate).ThenBy(x => x.Id).LastOrDefault();
            var type = status.SpecialProductionRequestStatusType_Id ?? status.SpecialProductionRequestStatusType?.Id;
            // Only the stored key of the last status is compared; e.g. last type 2 and new type 2
            // gives the «уже имеет статус» message with that type's Title.
            var lastType = last?.SpecialProductionRequestStatusType_Id;
            // A request with a waybill rejects any change before the status itself is looked at; a
            // date earlier than the last status is rejected, an equal date passes.
            return ValidateResult.Of(request == null ? "Заявка не найдена"
                : request.InspectorateReceiptInvoiceWaybill_Id != null ? "По заявке уже создана накладная, смена статуса запрещена"
                : type == null ? "Не выбран статус"
                : type == lastType ? string.Format("Заявка уже имеет статус «{0}»", Context.Set<SpecialProductionRequestStatusType>().FirstOrDefault(x => x.Id == type)?.Title)
                : type == SpecialProductionRequestStatusType.Выполнено ? "Статус «Выполнено» заявка получает при создании накладной по ней"
                : last != null && status.ChangeDate < last.ChangeDate ? "Дата смены статуса раньше даты предыдущего статуса"
                : null);
        }
    }

    /// <summary>
    /// Параметры проверки смены статуса заявки.
    /// </summary>
    public class SpecialProductionRequestStatusChangeParamValidate : BaseParamValidate
    {
        public long SpecialProductionRequestId { get; set; }
    }
}

namespace IS.DaldeNia.BLL.SpecialDocument.Param
{
    /// <summary>
    /// Параметры проверки акта списания сданных ГРЗ.
    /// </summary>
    public class SurrenderedGrzWriteOffActParamValidate : BaseParamValidate
    {
        /// <summary>Записи акта, показанные пользователю; null, пока не заданы.</summary>
        public List<SurrenderedGrz> WriteOffItemDataCollection { get; set; }
    }
}

namespace IS.DaldeNia.BLL.Common
{
    /// <summary>
    /// Настройки инспекций.
    /// </summary>
    public class OptionBLL : BaseCRUDBLL<InspectorateOption, OptionDAO>
    {
        public OptionBLL(UserRights userRights, UnitOfWork uow) : base(userRights, uow)
        {
        }

        /// <summary>Настройка optionId инспекции; null, если не задана.</summary>
        public InspectorateOption Get(long inspectorateId, int optionId) => GetCRUDDAO().Get(inspectorateId, optionId);
    }
}

namespace IS.DaldeNia.BLL.SpecialDocument.Utils
{
    /// <summary>
    /// Разбиение текста на строки отчёта.
    /// </summary>
    public static class ReportHelper
    {
        /// <summary>Первые не более maxLength символов текста, обрезанные по последнему пробелу.</summary>
        public static string GetFirstTillWhitespace(string text, int maxLength)
        {
            // Leading spaces are dropped first so the cut index counts from the first visible
            // character; null reads as empty.
            var t = (text ?? string.Empty).Trim();
            // Example: "abc def ghi" with maxLength 6 cuts at the space at index 3 and gives
            // "abc".
            return t.Substring(0, CutAt(t, maxLength)).TrimEnd();
        }

        /// <summary>Остаток текста (с позиции start) после первой строки GetFirstTillWhitespace.</summary>
        public static string GetRestFromWhitespace(string text, int maxLength, int start)
        {
            var t = (text ?? string.Empty);
            // start is clamped to 0..Length, so an offset past the end gives an empty remainder
            // instead of an exception; the same trimming and cut as in GetFirstTillWhitespace
            // follow, so with start 0 both methods split at the same point, e.g. "abc def ghi", 6,
            // 0 gives "def ghi".
            t = t.Substring(Math.Min(Math.Max(start, 0), t.Length)).Trim();
            return t.Substring(CutAt(t, maxLength)).TrimStart();
        }

        /// <summary>
        /// Index where the first part ends: the whole length if the text fits, else the last
        /// whitespace at or before maxLength, else a hard cut at maxLength.
        /// </summary>
        private static int CutAt(string text, int maxLength)
        {
            if (text.Length <= maxLength)
            {
                return text.Length;
            }
            // Starts at maxLength itself, so a space just after the limit keeps a word ending
            // exactly at the limit whole: "abc def" with 3 cuts at 3 and gives "abc". Index 0 is
            // not checked; after trimming it is never whitespace.
            for (var i = maxLength; i > 0; i--)
            {
                if (char.IsWhiteSpace(text[i]))
                {
                    return i;
                }
            }
            // No whitespace in range: a single long word is split inside, e.g. "abcdefgh" with 3
            // gives "abc" and "defgh".
            return maxLength;
        }
    }
}
