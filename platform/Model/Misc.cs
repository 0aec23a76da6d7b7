using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Enums;

namespace IS.DaldeNia.Core.Data.Domain.SpecialDocument
{
    /// <summary>
    /// Строка формы списания сданной спецпродукции: предмет и действие с ним.
    /// </summary>
    public class SpecialProductionWriteOff
    {
        public SurrenderedGrz Production { get; set; }

        public WriteOffActionType WriteOffType { get; set; }

        /// <summary>Строки для каждого предмета (действие по умолчанию — уничтожить).</summary>
        public static List<SpecialProductionWriteOff> ConvertFromSurrenderedGrzList(List<SurrenderedGrz> production)
        {
            return production.Select(x => new SpecialProductionWriteOff { Production = x }).ToList();
        }
    }
}

namespace IS.DaldeNia.Core.Data.Domain.SpecialDocument.Arguments
{
    /// <summary>
    /// Аргумент формы списания сданной спецпродукции.
    /// </summary>
    public class SpecialProductionWriteOffArgument
    {
        public List<SurrenderedGrz> SpecialProduction { get; set; }
    }
}

namespace IS.DaldeNia.Core.Data.Domain.SpecialDocument.Views
{
    using IS.DaldeNia.Platform.Core.Data;

    /// <summary>
    /// Строка истории статусов бланка.
    /// </summary>
    public class SpecialDocumentStateHistoryView : DomainObject
    {
        public long? Inspectorate_Id { get; set; }

        public string SerieNumber { get; set; }

        /// <summary>Наименование статуса.</summary>
        public string State { get; set; }

        public DateTime? ChangeDate { get; set; }

        public string InspectorName { get; set; }
    }

    /// <summary>
    /// Строка реестра актов списания.
    /// </summary>
    public class WriteOffActView : DomainObject
    {
        public long? Number { get; set; }

        public DateTime? DocumentDate { get; set; }

        public DateTime? OperationDate { get; set; }

        /// <summary>Наименование типа списания.</summary>
        public string WriteOffTypeName { get; set; }

        public string InspectorateName { get; set; }
    }
}

namespace IS.Core.Data
{
    /// <summary>
    /// Коды типов операций.
    /// </summary>
    public static class PlatformOperationTypeConsts
    {
        /// <summary>Протокол (постановление).</summary>
        public const int ProtocolResolution = 1;
    }
}

namespace IS.DaldeNia.Platform.Core.Data.Consts
{
    /// <summary>
    /// Id видов спецпродукции (SpecialDocumentType).
    /// </summary>
    public static class PlatformSpecialDocumentTypeConsts
    {
        /// <summary>Талон техосмотра.</summary>
        public const long Checkup = 1;

        /// <summary>Государственный регистрационный знак.</summary>
        public const long Grz = 2;

        /// <summary>Свидетельство.</summary>
        public const long Certificate = 3;
    }
}

namespace IS.DaldeNia.Platform.Core.Security
{
    /// <summary>
    /// Права пользователя: пары (таблица, право).
    /// </summary>
    public class UserRights
    {
        private readonly List<KeyValuePair<string, string>> _rights = new List<KeyValuePair<string, string>>();

        /// <summary>Выдать право на таблицу («*» — на все таблицы).</summary>
        public void Add(string table, string right)
        {
            _rights.Add(new KeyValuePair<string, string>(table, right));
        }

        /// <summary>Есть ли у пользователя право на таблицу (или на все таблицы).</summary>
        public bool Has(string table, string right)
        {
            return _rights.Any(x => (x.Key == table || x.Key == "*") && x.Value == right);
        }
    }
}
