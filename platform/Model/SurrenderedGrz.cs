using System;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Сданный на уничтожение ГРЗ (бланк); списывается актом SurrenderedGrzWriteOffAct.
    /// </summary>
    public class SurrenderedGrz : DomainObject
    {
        public string Serie { get; set; }

        public int? Number { get; set; }

        public string NumberWithMask => ModelFormat.Mask(Number, Subtype_Id ?? Subtype?.Id);

        public DateTime? SurrenderDate { get; set; }

        public long? Inspector_Id { get; set; }

        public Inspector Inspector { get; set; }

        public long? Subtype_Id { get; set; }

        public Subtype Subtype { get; set; }

        public long? SpecialDocumentType_Id { get; set; }

        public SpecialDocumentType SpecialDocumentType { get; set; }

        public long? WriteOffAct_Id { get; set; }

        public SurrenderedGrzWriteOffAct WriteOffAct { get; set; }

        /// <summary>Операция (изъятие, хищение), по которой сдан.</summary>
        public long? Operation_Id { get; set; }

        public Operation Operation { get; set; }
    }

    /// <summary>
    /// Акт списания сданных ГРЗ.
    /// </summary>
    public class SurrenderedGrzWriteOffAct : DomainObject
    {
        public long? Number { get; set; }

        public DateTime? WriteOffDate { get; set; }

        public long? Inspector_Id { get; set; }

        public Inspector Inspector { get; set; }
    }

    /// <summary>
    /// Похищенный или утраченный диапазон бланков.
    /// </summary>
    public class StealingSpecialDocument : DomainObject
    {
        /// <summary>true — утрачен, false — похищен.</summary>
        public bool IsLost { get; set; }

        public long? Subtype_Id { get; set; }

        public Subtype Subtype { get; set; }

        public string Serie { get; set; }

        public int? StartNumber { get; set; }

        public int? EndNumber { get; set; }

        public string StartNumberWithMask => ModelFormat.Mask(StartNumber, Subtype_Id ?? Subtype?.Id);

        public string EndNumberWithMask => ModelFormat.Mask(EndNumber, Subtype_Id ?? Subtype?.Id);

        public long? Inspectorate_Id { get; set; }

        public Inspectorate Inspectorate { get; set; }

        /// <summary>Код региона.</summary>
        public string Region { get; set; }

        public long? Operation_Id { get; set; }

        public Operation Operation { get; set; }
    }

    /// <summary>
    /// Операция (изъятие, хищение), к которой привязана спецпродукция.
    /// </summary>
    public class Operation : DomainObject
    {
    }

    /// <summary>
    /// Региональная настройка; включена, когда ValueData = "1" (27 — возврат статусов, 252 — защита
    /// списанных от удаления, 268 — форма списания).
    /// </summary>
    public class RegionOption : DomainObject
    {
        public string Name { get; set; }

        public string ValueData { get; set; }
    }

    /// <summary>
    /// Настройка инспекции (13, 3 — должность и ФИО для подписи).
    /// </summary>
    public class InspectorateOption : DomainObject
    {
        public long Inspectorate_Id { get; set; }

        public Inspectorate Inspectorate { get; set; }

        public long OptionId { get; set; }

        public string ValueData { get; set; }
    }
}
