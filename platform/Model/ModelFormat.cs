using System;
using System.Linq;

namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>
    /// Общие правила оформления номеров и имён в сущностях.
    /// </summary>
    public static class ModelFormat
    {
        /// <summary>Подтип «такси»: номера из семи цифр.</summary>
        public const long TaxiSubtypeId = 53;

        /// <summary>Номер бланка с ведущими нулями по маске подтипа (6 цифр, у такси 7).</summary>
        public static string Mask(int? number, long? subtypeId)
        {
            return number?.ToString().PadLeft(subtypeId == TaxiSubtypeId ? 7 : 6, '0');
        }

        /// <summary>«Фамилия И.О.» из полного имени.</summary>
        public static string Initials(string fullName)
        {
            var parts = (fullName ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Join(" ", parts.Take(1).Concat(parts.Length > 1 ? new[] { string.Concat(parts.Skip(1).Select(x => x[0] + ".")) } : new string[0]));
        }

        /// <summary>Количество номеров в диапазоне с обоими концами; 0, если диапазон не задан.</summary>
        public static int RangeCount(int? start, int? end)
        {
            return start.HasValue && end.HasValue ? end.Value - start.Value + 1 : 0;
        }
    }
}
