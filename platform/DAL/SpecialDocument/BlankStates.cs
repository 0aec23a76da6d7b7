using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data.Domain.SpecialDocument.Views;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    /// <summary>
    /// Правила истории статусов бланка: порядок, занятость, допустимые переходы.
    /// </summary>
    internal static class BlankStates
    {
        public const long Received = 1, InspectorateReceived = 2, Spoiled = 5, WrittenOff = 6, Returned = 7;

        /// <summary>Допустимые переходы: из статуса (0 — начало истории) в следующий.</summary>
        private static readonly Dictionary<long, long[]> _next = new Dictionary<long, long[]>
        {
            { 0, new long[] { 1 } }, { 1, new long[] { 2, 5, 6 } }, { 2, new long[] { 3, 4, 5, 6, 7 } }, { 5, new long[] { 6 } }, { 7, new long[] { 1 } }
        };

        public static long TypeOf(SpecialDocumentState s) => s?.SpecialDocumentStateType_Id ?? s?.SpecialDocumentStateType?.Id ?? 0;

        /// <summary>Инспекция сотрудника, записавшего статус.</summary>
        public static long? Owner(SpecialDocumentState s) => s?.Inspector?.Inspectorate_Id ?? s?.Inspector?.Inspectorate?.Id;

        public static bool IsWriteOff(SpecialDocumentState s) => TypeOf(s) == WrittenOff || TypeOf(s) == Returned;

        /// <summary>Статусы от старого к новому (дата, уровень типа, Id).</summary>
        public static List<SpecialDocumentState> Chronological(Platform.Core.Data.SpecialDocument d) =>
            d.SpecialDocumentState.OrderBy(x => x.ChangeDate).ThenBy(Level).ThenBy(x => x.Id).ToList();

        /// <summary>Статус бланка на момент end.</summary>
        public static SpecialDocumentState StateAt(Platform.Core.Data.SpecialDocument d, DateTime end) => Chronological(d).LastOrDefault(x => x.ChangeDate <= end);

        /// <summary>Занят для склада региона: у бланка есть статус дальше приёма на склад.</summary>
        public static bool BusyInRegion(Platform.Core.Data.SpecialDocument d) => d.SpecialDocumentState.Any(s => TypeOf(s) != Received);

        /// <summary>Занят для инспекции: после получения инспекцией (2) были другие статусы.</summary>
        public static bool BusyInInspectorate(Platform.Core.Data.SpecialDocument d)
        {
            var current = TypeOf(d.CurrentState);
            return current != 0 && current != InspectorateReceived && (current != Received || d.SpecialDocumentState.Any(s => TypeOf(s) == InspectorateReceived));
        }

        /// <summary>Бланк по-прежнему списан: текущий статус — списание или приём после акта возврата.</summary>
        public static bool StillWrittenOff(Platform.Core.Data.SpecialDocument d) =>
            IsWriteOff(d.CurrentState) || TypeOf(d.CurrentState) == Received && TypeOf(d.PreviousState) == Returned;

        public static bool IsConsistent(Platform.Core.Data.SpecialDocument d)
        {
            long previous = 0;
            foreach (var s in Chronological(d))
            {
                if (!Allowed(previous, TypeOf(s)))
                {
                    return false;
                }
                previous = TypeOf(s);
            }
            return true;
        }

        /// <summary>
        /// Выстраивает историю по допустимым переходам (раньше — что раньше по дате), сдвигает даты
        /// нарушивших порядок статусов на 10 мс после предыдущего и удаляет статусы, которым нет места.
        /// </summary>
        public static void Repair(Platform.Core.Data.SpecialDocument d, UnitOfWork context)
        {
            var rest = Chronological(d);
            SpecialDocumentState last = null;
            while (rest.Count > 0)
            {
                var next = rest.FirstOrDefault(s => Allowed(TypeOf(last), TypeOf(s)));
                if (next == null)
                {
                    context.Remove(rest[0]);
                    rest.RemoveAt(0);
                    continue;
                }
                rest.Remove(next);
                if (last != null && (next.ChangeDate < last.ChangeDate || next.ChangeDate == last.ChangeDate && Level(next) <= Level(last)))
                {
                    next.ChangeDate = last.ChangeDate.Value.AddMilliseconds(10);
                }
                last = next;
            }
        }

        /// <summary>Строка истории статусов.</summary>
        public static SpecialDocumentStateHistoryView Row(SpecialDocumentState s, long id, long? inspectorateId) => new SpecialDocumentStateHistoryView
        {
            Id = id,
            Inspectorate_Id = inspectorateId,
            SerieNumber = s.SpecialDocument?.SerieNumber,
            State = s.SpecialDocumentStateType?.Name,
            ChangeDate = s.ChangeDate,
            InspectorName = s.Inspector?.FullName
        };

        /// <summary>Непрерывные диапазоны номеров.</summary>
        public static IEnumerable<Tuple<int, int>> Runs(IEnumerable<int> numbers) => Runs(numbers.Distinct(), x => x).Select(r => Tuple.Create(r[0], r[r.Count - 1]));

        /// <summary>Разбивает номера на непрерывные отрезки (n, n+1, ...).</summary>
        public static List<List<T>> Runs<T>(IEnumerable<T> items, Func<T, int> number)
        {
            var runs = new List<List<T>>();
            foreach (var item in items.OrderBy(number))
            {
                var last = runs.LastOrDefault();
                if (last != null && number(item) == number(last[last.Count - 1]) + 1)
                {
                    last.Add(item);
                }
                else
                {
                    runs.Add(new List<T> { item });
                }
            }
            return runs;
        }

        private static int Level(SpecialDocumentState s) => s.SpecialDocumentStateType?.Level ?? 0;

        public static bool Allowed(long from, long to) => _next.TryGetValue(from, out var next) && next.Contains(to);
    }
}

namespace IS.DaldeNia.DAL.SpecialDocument.SpecialDocumentNumberVerify
{
    /// <summary>Пространство имён проверки номеров бланков.</summary>
    public static class SpecialDocumentNumberVerifyNamespace
    {
    }
}
