using System;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Строка списка (поиска) бланков.
    /// </summary>
    public class SpecialDocumentView : DomainObject
    {
        /// <summary>Наименование подтипа.</summary>
        public string Name { get; set; }

        public string Serie { get; set; }

        public int? Number { get; set; }

        /// <summary>Номер с ведущими нулями по маске подтипа.</summary>
        public string NumberWithMask { get; set; }

        /// <summary>Текущий статус.</summary>
        public string State { get; set; }

        public DateTime? ChangeDate { get; set; }

        public long Inspectorate_Id { get; set; }

        public int? InspectorateCode { get; set; }

        public string InspectorName { get; set; }

        public string PersonName { get; set; }

        public string OrganizationType { get; set; }

        public string ItemAnaliticCode { get; set; }

        public decimal? Price { get; set; }

        /// <summary>Не передавать в УСМТ.</summary>
        public bool NoUsmt { get; set; }

        /// <summary>Отмечен в списке.</summary>
        public bool Pick { get; set; }

        /// <summary>Накладная выдачи в инспекцию.</summary>
        public long? WayBill_Id { get; set; }

        /// <summary>Накладная прихода в регион.</summary>
        public long? RegionWayBill_Id { get; set; }

        public long? SpecialDocumentBlockId { get; set; }
    }

    /// <summary>
    /// Строка остатков на складе.
    /// </summary>
    public class StorageRemainsView
    {
        public string Name { get; set; }

        public string Serie { get; set; }

        public int? StartNumber { get; set; }

        public int? EndNumber { get; set; }

        /// <summary>Код и наименование инспекции.</summary>
        public string CodeInspectionName { get; set; }

        public long Inspectorate_Id { get; set; }

        public long? WayBill_Id { get; set; }

        public long? SpecialDocumentBlockId { get; set; }
    }

    /// <summary>
    /// Строка акта выданных (списанных) бланков.
    /// </summary>
    public class IssuedWriteOff
    {
        public string SubType { get; set; }

        public string Serie { get; set; }

        public int Number { get; set; }

        /// <summary>Номера, сгруппированные в диапазоны.</summary>
        public string Numbers { get; set; }

        public string Reason { get; set; }

        public int Counter { get; set; }

        /// <summary>Переводы строк по числу строк в Numbers.</summary>
        public string Resize { get; set; }

        public int StartNumberBlock { get; set; }

        public int EndNumberBlock { get; set; }

        /// <summary>Сумма строки: количество × цена.</summary>
        public decimal? Amount { get; set; }

        public decimal? Price { get; set; }

        public DateTime? ChangeDate { get; set; }

        public string InspectorSurname { get; set; }

        public string InspectorFirstname { get; set; }

        public string InspectorMiddlename { get; set; }

        public int? InspectorateCode { get; set; }
    }

    /// <summary>
    /// Член комиссии, подписывающий акт.
    /// </summary>
    public class PersonInfo
    {
        public string Name { get; set; }

        public string Post { get; set; }
    }

    /// <summary>
    /// Строка списка лиц.
    /// </summary>
    public class PersonView
    {
    }

    /// <summary>
    /// Юридическое лицо — получатель.
    /// </summary>
    public class JuridicalPerson : Person
    {
        public string Kpp { get; set; }
    }

    /// <summary>
    /// Блок, выданный торговой организации.
    /// </summary>
    public class TradingSpecialDocumentBlock
    {
        public Subtype Subtype { get; set; }

        public string Serie { get; set; }

        public int? StartNumber { get; set; }

        public int? EndNumber { get; set; }

        public string StartNumberWithMask => ModelFormat.Mask(StartNumber, Subtype?.Id);

        public string EndNumberWithMask => ModelFormat.Mask(EndNumber, Subtype?.Id);

        public int Count => ModelFormat.RangeCount(StartNumber, EndNumber);

        public decimal? Price { get; set; }

        public string Note { get; set; }
    }

    /// <summary>
    /// Строка накладной.
    /// </summary>
    public class WaybillItemView
    {
    }
}
