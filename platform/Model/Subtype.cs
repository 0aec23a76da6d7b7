namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>
    /// Вид спецпродукции (талон техосмотра, ГРЗ, свидетельство...).
    /// </summary>
    public class SpecialDocumentType : DomainObject
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Подтип бланка спецпродукции.
    /// </summary>
    public class Subtype : DomainObject
    {
        public string Name { get; set; }

        /// <summary>Полное наименование для печати.</summary>
        public string NameForPrintFull { get; set; }

        /// <summary>Код аналитического учёта.</summary>
        public string ItemAnaliticCode { get; set; }

        /// <summary>Подтип выдаётся (попадает в отчёты о выдаче).</summary>
        public bool IsAllowedIssue { get; set; }

        public long? SpecialDocumentType_Id { get; set; }

        public SpecialDocumentType SpecialDocumentType { get; set; }
    }

    /// <summary>
    /// Тип статуса бланка: 1 — принят на склад региона, 2 — получен инспекцией, 3, 4 — выдан,
    /// 5 — испорчен, 6 — списан, 7 — списан актом возврата.
    /// </summary>
    public class SpecialDocumentStateType : DomainObject
    {
        public string Name { get; set; }

        /// <summary>Порядок статусов с одинаковой датой изменения.</summary>
        public int Level { get; set; }
    }
}
