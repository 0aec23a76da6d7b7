/*
 * Spells an int amount in Russian words and picks the form of рубль or копейка that agrees with a
 * number. GetCurrencyText splits the absolute value into billions, millions, thousands and units;
 * AddGroup spells each nonzero group of three digits and appends its noun declined by Decline,
 * with feminine one and two only for thousands.
 */
using System.Collections.Generic;

namespace IS.DaldeNia.Platform.Common.Parsers
{
    /// <summary>
    /// Суммы прописью.
    /// </summary>
    public static class NumberHelper
    {
        /// <summary>
        /// Indexed by the digit; index 0 is empty so a zero digit adds nothing and is dropped at
        /// the end of AddGroup.
        /// </summary>
        private static readonly string[] _units = { "", "один", "два", "три", "четыре", "пять", "шесть", "семь", "восемь", "девять" };
        private static readonly string[] _teens = { "десять", "одиннадцать", "двенадцать", "тринадцать", "четырнадцать", "пятнадцать", "шестнадцать", "семнадцать", "восемнадцать", "девятнадцать" };
        /// <summary>
        /// Indexes 0 and 1 are empty because 0–9 come from _units and 10–19 from _teens.
        /// </summary>
        private static readonly string[] _tens = { "", "", "двадцать", "тридцать", "сорок", "пятьдесят", "шестьдесят", "семьдесят", "восемьдесят", "девяносто" };
        private static readonly string[] _hundreds = { "", "сто", "двести", "триста", "четыреста", "пятьсот", "шестьсот", "семьсот", "восемьсот", "девятьсот" };

        /// <summary>Целое число прописью в мужском роде («двадцать один»), как перед словом «рубль».</summary>
        public static string GetCurrencyText(int amount)
        {
            if (amount == 0)
            {
                return "ноль";
            }
            var words = new List<string>();
            // Widened to long so negating int.MinValue cannot overflow; its 2147483648 starts with
            // «два миллиарда».
            long n = amount;
            if (n < 0)
            {
                words.Add("минус");
                n = -n;
            }
            AddGroup(words, (int)(n / 1000000000), false, "миллиард", "миллиарда", "миллиардов");
            AddGroup(words, (int)(n / 1000000 % 1000), false, "миллион", "миллиона", "миллионов");
            // Thousands are feminine: 2021 gives «две тысячи двадцать один».
            AddGroup(words, (int)(n / 1000 % 1000), true, "тысяча", "тысячи", "тысяч");
            AddGroup(words, (int)(n % 1000), false, null, null, null);
            return string.Join(" ", words);
        }

        /// <summary>«рубль/рубля/рублей» (при kopecks — «копейка/копейки/копеек») в согласии с числом n.</summary>
        public static string GetStringCurrencyRubles(int n, bool kopecks) =>
            kopecks ? Decline(n, "копейка", "копейки", "копеек") : Decline(n, "рубль", "рубля", "рублей");

        private static string Decline(long n, string one, string few, string many)
        {
            n = n < 0 ? -n : n;
            var rest = n % 100;
            // 11–19 always take the many form; otherwise the last digit decides: 21 рубль, 23
            // рубля, 25 рублей, 112 рублей.
            return rest >= 11 && rest <= 19 ? many : n % 10 == 1 ? one : n % 10 >= 2 && n % 10 <= 4 ? few : many;
        }

        private static void AddGroup(List<string> words, int triad, bool female, string one, string few, string many)
        {
            if (triad == 0)
            {
                return;
            }
            words.Add(_hundreds[triad / 100]);
            var rest = triad % 100;
            // 10–19 is a single word from _teens, so no units word follows it.
            if (rest >= 10 && rest < 20)
            {
                words.Add(_teens[rest - 10]);
            }
            else
            {
                words.Add(_tens[rest / 10]);
                // Only the thousands group passes female, turning 1 and 2 into «одна» and «две».
                words.Add(female && rest % 10 == 1 ? "одна" : female && rest % 10 == 2 ? "две" : _units[rest % 10]);
            }
            words.Add(one == null ? "" : Decline(triad, one, few, many));
            // Empty entries from index 0 and from the units group's missing noun are removed here,
            // e.g. triad 5 adds "", "", "пять", "" and keeps only "пять".
            words.RemoveAll(string.IsNullOrEmpty);
        }
    }
}
