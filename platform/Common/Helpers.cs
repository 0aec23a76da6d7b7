using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using IS.DaldeNia.Core.Data.View;

namespace IS.DaldeNia.Platform.Common
{
    /// <summary>
    /// Даты в документах.
    /// </summary>
    public static class DateHelper
    {
        /// <summary>Месяц даты в родительном падеже («января»); пусто без даты.</summary>
        public static string GetStringMonth(DateTime? date) => date.HasValue ? StringMonth.GetStringMonth(date.Value.Month) : string.Empty;

        /// <summary>Конец дня: 23:59:59.999.</summary>
        public static DateTime EndOfDay(DateTime date) => date.Date.AddDays(1).AddMilliseconds(-1);
    }

    /// <summary>
    /// Текст исключений.
    /// </summary>
    public static class ExceptionHelper
    {
        /// <summary>Сообщение исключения и всех вложенных, по одному в строке.</summary>
        public static string GetFullMessage(this Exception ex)
        {
            var messages = new List<string>();
            for (var e = ex; e != null; e = e.InnerException)
            {
                messages.Add(e.Message);
            }
            return string.Join(Environment.NewLine, messages);
        }
    }

    /// <summary>
    /// Уникальный идентификатор начисления ГИС ГМП.
    /// </summary>
    public static class GISGMPHelper
    {
        /// <summary>
        /// Контрольный разряд УИН: веса 1..10 по кругу, остаток от деления на 11; при остатке 10 — второй проход с
        /// весами, сдвинутыми на 2 (3, 4, ...), и снова 10 даёт 0. Нецифровой символ идёт остатком своего кода от 10.
        /// При hasControlDigit последний символ uin — уже проставленный разряд, он не считается.
        /// </summary>
        public static string GetControlSum(string uin, bool hasControlDigit)
        {
            var digits = (hasControlDigit ? uin.Substring(0, uin.Length - 1) : uin).Select(c => char.IsDigit(c) ? c - '0' : c % 10).ToList();
            int Sum(int shift) => digits.Select((d, i) => d * ((i + shift) % 10 + 1)).Sum() % 11;
            var sum = Sum(0);
            if (sum == 10)
            {
                sum = Sum(2) % 10;
            }
            return sum.ToString(CultureInfo.InvariantCulture);
        }
    }
}

namespace IS.DaldeNia.DAL.Common
{
    using IS.DaldeNia.Core.Data.View;

    /// <summary>
    /// Названия месяцев для отчётов.
    /// </summary>
    public static class MonthHelper
    {
        /// <summary>Месяц (1–12) в родительном падеже.</summary>
        public static string GetMonth(int month) => StringMonth.GetStringMonth(month);
    }
}

namespace IS.DaldeNia.Platform.Common.Services
{
    /// <summary>Пространство имён служб платформы.</summary>
    public static class PlatformCommonServicesNamespace { }
}

namespace IS.DaldeNia.Platform.Encryption
{
    /// <summary>
    /// Пароль службы поддержки для административных операций.
    /// </summary>
    public static class KeyDecoder
    {
        private const string Salt = "DaldeNia.USMT.Support";

        /// <summary>Пароль на день date: восемь цифр из SHA-256 даты с постоянной солью (меняется каждые сутки).</summary>
        public static string MakeUsmtPassword(DateTime date)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Salt + date.ToString("yyyyMMdd", CultureInfo.InvariantCulture)));
                return (BitConverter.ToUInt32(hash, 0) % 100000000).ToString("D8", CultureInfo.InvariantCulture);
            }
        }
    }
}
