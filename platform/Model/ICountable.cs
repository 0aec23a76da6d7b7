namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Строка, учитываемая при подсчёте количества по подтипам.
    /// </summary>
    public interface ICountable
    {
        /// <summary>Id подтипа.</summary>
        long Id { get; }

        /// <summary>Наименование подтипа.</summary>
        string Title { get; }

        /// <summary>Количество бланков.</summary>
        int Count { get; }
    }
}
