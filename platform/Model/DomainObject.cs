namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>
    /// Базовый класс сущностей: идентификатор строки (0 — ещё не сохранена).
    /// </summary>
    public abstract class DomainObject
    {
        public long Id { get; set; }
    }
}
