using System.Collections.Generic;
using IS.DaldeNia.UI.Common.Infrastructure.Count;

namespace IS.DaldeNia.UI.Common.ViewModels.Count
{
    /// <summary>Модель, ведущая счётчики по типам для дочерних форм.</summary>
    public interface ICountingViewModel
    {
        /// <summary>Счётчики.</summary>
        IEnumerable<TotalCountable> DataSource { get; }
    }
}
