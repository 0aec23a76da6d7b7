namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>
    /// Сотрудник (пользователь) инспекции.
    /// </summary>
    public class Inspector : DomainObject
    {
        /// <summary>Фамилия, имя, отчество.</summary>
        public string FullName { get; set; }

        /// <summary>Должность.</summary>
        public string Post { get; set; }

        public long? Inspectorate_Id { get; set; }

        public Inspectorate Inspectorate { get; set; }

        /// <summary>Пользователь удалён.</summary>
        public bool IsUserDeleted { get; set; }

        /// <summary>Фамилия и инициалы для подписи: «Иванов И.И.».</summary>
        public string InitialsName => ModelFormat.Initials(FullName);
    }

    /// <summary>
    /// Инспекция (подразделение); код 0 — региональный склад.
    /// </summary>
    public class Inspectorate : DomainObject
    {
        public int? Code { get; set; }

        /// <summary>Код инспекции из двух цифр.</summary>
        public string CodeString => Code?.ToString("00");

        public string Name { get; set; }

        /// <summary>Полное наименование для печати.</summary>
        public string LongPrintName { get; set; }

        public string INN { get; set; }

        public string KPP { get; set; }

        public byte? RegionCode { get; set; }
    }

    /// <summary>
    /// Изготовитель (поставщик) бланков.
    /// </summary>
    public class Supplier : DomainObject
    {
        public string Name { get; set; }

        public string Code { get; set; }
    }

    /// <summary>
    /// Получатель по накладной торговой организации.
    /// </summary>
    public class Person : DomainObject
    {
        public string Fullname { get; set; }

        public string Inn { get; set; }

        /// <summary>Фамилия и инициалы.</summary>
        public string InitialsName => ModelFormat.Initials(Fullname);
    }
}
