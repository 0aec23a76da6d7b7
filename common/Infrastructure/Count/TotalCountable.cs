using System;
using System.Collections.Generic;

namespace IS.DaldeNia.UI.Common.Infrastructure.Count
{
    /// <summary>Счётчик по типу: отобрано (Count) из требуемого (Total).</summary>
    public class TotalCountable
    {
        /// <summary>Id типа (подтипа спецпродукции).</summary>
        public long Id { get; set; }

        /// <summary>Название.</summary>
        public string Title { get; set; }

        /// <summary>Отобрано.</summary>
        public int Count { get; set; }

        /// <summary>Требуется.</summary>
        public int Total { get; set; }
    }

    /// <summary>Аргументы обновления счётчиков.</summary>
    public class TotalCountableEventArgs : EventArgs
    {
        /// <summary>Счётчики.</summary>
        public IEnumerable<TotalCountable> TotalCountables { get; set; }
    }
}
