using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Security;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.Platform.BLL
{
    /// <summary>
    /// Вид сообщения результата сохранения.
    /// </summary>
    public enum MessageType
    {
        None,
        Error
    }

    /// <summary>
    /// Результат сохранения (удаления) на сервере: сохранено ли, ошибка, вопросы пользователю.
    /// </summary>
    public class ResultSave
    {
        public bool IsSaved { get; set; }

        public MessageType MessageType { get; set; }

        public string Message { get; set; }

        /// <summary>Вопросы, на которые нужен ответ; null — спрашивать нечего.</summary>
        public List<QuestionMessage> Questions { get; set; }

        /// <summary>Отказ с сообщением.</summary>
        public static ResultSave Error(string message) => new ResultSave { MessageType = MessageType.Error, Message = message };
    }

    /// <summary>
    /// Основа бизнес-логики сущности T: права пользователя, DAO и вопросы на единице работы.
    /// </summary>
    public abstract class BaseCRUDBLL<T, TDAO> where T : DomainObject, new() where TDAO : BaseDAO<T>
    {
        protected BaseCRUDBLL(UserRights userRights, UnitOfWork uow)
        {
            UserRights = userRights;
            Context = uow;
        }

        protected UserRights UserRights { get; }

        protected UnitOfWork Context { get; }

        public TDAO GetCRUDDAO() => DaoFactory.GetDAO<TDAO>(Context);

        /// <summary>Вошедший сотрудник из этой единицы работы.</summary>
        protected Inspector CurrentInspector => Context.Set<Inspector>().FirstOrDefault(x => x.Id == Current.Inspector_Id);

        /// <summary>Есть ли у пользователя право right на таблицу сущности (или на все таблицы).</summary>
        protected bool HasRight(string right) => UserRights != null && UserRights.Has(typeof(T).Name, right);

        /// <summary>Одна и та же запись: тот же объект или тот же сохранённый Id.</summary>
        protected static bool Same(DomainObject a, DomainObject b) => a != null && b != null && (ReferenceEquals(a, b) || a.Id != 0 && a.Id == b.Id);

        /// <summary>
        /// Круг вопросов сервера: все вопросы задаются сразу, ответы приходят в p.Questions следующего вызова.
        /// null — на все вопросы ответили «да»; иначе результат с открытыми вопросами или, при отказе, без них.
        /// </summary>
        protected static ResultSave Ask(BaseParamValidate p, params QuestionMessage[] questions)
        {
            var answers = p?.Questions ?? new List<QuestionMessage>();
            bool Answered(QuestionMessage q, bool yes) => answers.Any(a => a.Message == q.Message && a.QuestionResult == yes);
            if (questions.Any(q => Answered(q, false)))
            {
                return new ResultSave();
            }
            var open = questions.Where(q => !Answered(q, true)).ToList();
            return open.Count == 0 ? null : new ResultSave { Questions = open };
        }

        /// <summary>Сохраняет единицу работы и сообщает об успехе.</summary>
        protected ResultSave Commit()
        {
            Context.SaveChanges();
            return new ResultSave { IsSaved = true };
        }

        /// <summary>Тип статуса бланка из этой единицы работы.</summary>
        protected SpecialDocumentStateType StateType(long id) => Context.Set<SpecialDocumentStateType>().FirstOrDefault(x => x.Id == id);

        /// <summary>Добавляет бланку статус type на дату date.</summary>
        protected void AddState(Core.Data.SpecialDocument document, SpecialDocumentStateType type, DateTime date, Inspector inspector)
        {
            var state = new SpecialDocumentState(date, type.Id, inspector?.Id, type, inspector) { SpecialDocument = document };
            document.SpecialDocumentState.Add(state);
            Context.Add(state);
        }
    }
}

namespace IS.DaldeNia.Platform.BLL.Common
{
    /// <summary>
    /// Вопрос бизнес-логики пользователю и его ответ.
    /// </summary>
    public class QuestionMessage
    {
        // Значок хранится числом (MessageBoxImage.Question), чтобы класс загружался и без WPF (Mono).
        private int _icon = 32;

        public string Message { get; set; }

        /// <summary>Действие клиента после ответа «да» (например, "ShowSpecialDocumentList").</summary>
        public string BehaviorType { get; set; }

        /// <summary>Ответ пользователя: true — согласен.</summary>
        public bool QuestionResult { get; set; }

        public MessageBoxImage MessageTypeIcon
        {
            get => (MessageBoxImage)_icon;
            set => _icon = (int)value;
        }
    }

    /// <summary>
    /// Результат проверки: IsValidate = false с сообщением — ошибка; true с сообщением — предупреждение.
    /// </summary>
    public class ValidateResult
    {
        public ValidateResult()
        {
            IsValidate = true;
        }

        public bool IsValidate { get; set; }

        public string Message { get; set; }

        /// <summary>Вопросы пользователю; null — нет.</summary>
        public List<QuestionMessage> Questions { get; set; }

        /// <summary>Ошибка с сообщением error; без ошибки (null) — успешная проверка.</summary>
        public static ValidateResult Of(string error) => new ValidateResult { IsValidate = error == null, Message = error };
    }

    /// <summary>
    /// Разбор ответов на вопросы.
    /// </summary>
    public static class BaseParamValidateHandler
    {
        /// <summary>Есть ли вопрос, на который ответили «нет».</summary>
        public static bool IsExistsRejectedQuestion(List<QuestionMessage> questions) => questions != null && questions.Any(x => !x.QuestionResult);
    }

    /// <summary>
    /// Региональные настройки.
    /// </summary>
    public class RegionOptionBLL : BaseCRUDBLL<global::IS.DaldeNia.Core.Data.RegionOption, PlatformRegionOptionDAO>
    {
        public RegionOptionBLL(UserRights userRights, UnitOfWork uow) : base(userRights, uow)
        {
        }

        /// <summary>Значение настройки; null, если она не задана.</summary>
        public string GetValue(long optionId) => GetCRUDDAO().Get(optionId)?.ValueData;
    }
}

namespace IS.DaldeNia.Platform.BLL.Param
{
    using IS.DaldeNia.Core.Data.Enum;
    using IS.DaldeNia.Platform.Core.Data.Enum;

    /// <summary>
    /// Параметры проверки: ответы на заданные ранее вопросы.
    /// </summary>
    public class BaseParamValidate
    {
        public List<QuestionMessage> Questions { get; set; }
    }

    /// <summary>
    /// Параметры запроса удаления; модуль передаёт "" — параметров нет, и удаление их не читает.
    /// </summary>
    public class QueryParamDeserialize
    {
        public QueryParamDeserialize(string serialized)
        {
        }
    }

    /// <summary>
    /// Параметры удаления накладной выдачи в инспекцию.
    /// </summary>
    public class SpecialProductionRequestParamValidate : BaseParamValidate
    {
        /// <summary>Вид списка, из которого удаляют.</summary>
        public ReceiptInvoiceWayBillType Type { get; set; }
    }

    /// <summary>
    /// Параметры проверки диапазона, выдаваемого по накладной в инспекцию.
    /// </summary>
    public class IssueSpecialDocumentBlockParamValidate : BaseParamValidate
    {
        public ExecuteType ExecuteType { get; set; }

        public InspectorateReceiptInvoiceWaybill ReceiptInvoiceWaybill { get; set; }

        /// <summary>Диапазон до изменения; null — новый.</summary>
        public InspectorateSpecialDocumentBlock OldBlockState { get; set; }
    }

    /// <summary>
    /// Параметры проверки блока накладной прихода.
    /// </summary>
    public class SpecialDocumentBlockParamValidate : BaseParamValidate
    {
        /// <summary>Приход на склад региона (иначе — в инспекцию).</summary>
        public bool IsRegion { get; set; }

        public RegionReceiptInvoiceWaybill ReceiptInvoiceWaybill { get; set; }

        /// <summary>Блок до изменения; null — новый.</summary>
        public SpecialDocumentBlock OldBlockState { get; set; }
    }
}

namespace IS.DaldeNia.Platform.BLL.Validate
{
    using IS.DaldeNia.Platform.BLL.Common;

    /// <summary>
    /// Право изменять накладную выдачи в инспекцию по настройке централизованного учёта.
    /// </summary>
    public class InspectorateReceiptInvoiceWaybillValidateRightItem
    {
        private readonly RegionOptionBLL _options;
        private readonly long _optionId;

        public InspectorateReceiptInvoiceWaybillValidateRightItem(RegionOptionBLL options, long regionOptionId)
        {
            _options = options;
            _optionId = regionOptionId;
        }

        /// <summary>
        /// Причина запрета; null — можно. При централизованном учёте («1») накладные склада региона меняет только
        /// региональное управление, иначе инспекция меняет только созданные ею накладные.
        /// </summary>
        public string GetDenyReason(InspectorateReceiptInvoiceWaybill waybill)
        {
            var central = waybill.InspectorateSpecialDocumentBlock.Any(b => b.SpecialDocumentBlock?.IsCreatedInInspectorate == false);
            if (_options.GetValue(_optionId) == "1")
            {
                return Current.IsMain && central ? null
                    : "При централизованном учёте спецпродукции изменять можно только накладные склада региона, и только региональному управлению";
            }
            return !Current.IsMain && !central && waybill.Inspector?.Inspectorate_Id == Current.Inspectorate_Id ? null
                : "Без централизованного учёта спецпродукции инспекция может изменять только созданные ею накладные";
        }
    }
}

namespace IS.DaldeNia.Platform.BLL.Services
{
    /// <summary>Пространство имён служб.</summary>
    public static class PlatformBllServicesNamespace { }
}

namespace IS.DaldeNia.Platform.BLL.Constants
{
    /// <summary>Пространство имён констант.</summary>
    public static class PlatformBllConstantsNamespace { }
}

namespace IS.DaldeNia.Platform.BLL.Reports
{
    /// <summary>Пространство имён отчётов.</summary>
    public static class PlatformBllReportsNamespace { }
}

namespace IS.DaldeNia.Platform.BLL.Security
{
    /// <summary>Пространство имён безопасности.</summary>
    public static class PlatformBllSecurityNamespace { }
}

namespace IS.DaldeNia.Platform.BLL.Common.Managment
{
    /// <summary>Пространство имён управления.</summary>
    public static class PlatformBllManagmentNamespace { }
}
