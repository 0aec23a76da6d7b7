using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace IS.DaldeNia.UI.Common
{
    /// <summary>
    /// Настройки пользователя на этом компьютере (подписанты, члены комиссии, вид шаблонов печати):
    /// хранятся в XML-файле в папке данных приложения пользователя, каждое изменение сохраняется сразу.
    /// </summary>
    public static class ClientOptionManager
    {
        private static string _filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DaldeNia", "ClientOptions.xml");
        private static Dictionary<string, string> _values;

        /// <summary>Файл настроек (тесты подставляют свой).</summary>
        public static string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; _values = null; }
        }

        /// <summary>Вид шаблонов печати: "2" — OpenOffice/HTML, иначе MS Office; не задан — "1" (MS Office).</summary>
        public static string TemplatesType { get => Get() ?? "1"; set => Set(value); }

        /// <summary>Группировать по цене в отчёте о движении.</summary>
        public static bool GroupByPriceForReport { get => Get() == bool.TrueString; set => Set(value.ToString()); }

        /// <summary>Должность запросившего.</summary>
        public static string RequestedPost { get => Get(); set => Set(value); }

        /// <summary>ФИО запросившего.</summary>
        public static string RequestedName { get => Get(); set => Set(value); }

        /// <summary>Должность разрешившего.</summary>
        public static string PermittedPost { get => Get(); set => Set(value); }

        /// <summary>ФИО разрешившего.</summary>
        public static string PermittedName { get => Get(); set => Set(value); }

        /// <summary>Должность отпустившего.</summary>
        public static string ReleasedPost { get => Get(); set => Set(value); }

        /// <summary>ФИО отпустившего.</summary>
        public static string ReleasedName { get => Get(); set => Set(value); }

        /// <summary>Должность ответственного исполнителя.</summary>
        public static string ResponsiblePerformerPost { get => Get(); set => Set(value); }

        /// <summary>ФИО ответственного исполнителя.</summary>
        public static string ResponsiblePerformerName { get => Get(); set => Set(value); }

        /// <summary>Должность получившего.</summary>
        public static string ReceivedPost { get => Get(); set => Set(value); }

        /// <summary>ФИО получившего.</summary>
        public static string ReceivedName { get => Get(); set => Set(value); }

        /// <summary>Начальник подразделения.</summary>
        public static string InspectorateDirector { get => Get(); set => Set(value); }

        /// <summary>Должность председателя комиссии.</summary>
        public static string ComissionChiefPost { get => Get(); set => Set(value); }

        /// <summary>ФИО председателя комиссии.</summary>
        public static string ComissionChiefName { get => Get(); set => Set(value); }

        /// <summary>Должность первого члена комиссии.</summary>
        public static string ComissionFirstMemberPost { get => Get(); set => Set(value); }

        /// <summary>ФИО первого члена комиссии.</summary>
        public static string ComissionFirstMemberName { get => Get(); set => Set(value); }

        /// <summary>Должность второго члена комиссии.</summary>
        public static string ComissionSecondMemberPost { get => Get(); set => Set(value); }

        /// <summary>ФИО второго члена комиссии.</summary>
        public static string ComissionSecondMemberName { get => Get(); set => Set(value); }

        /// <summary>Номер приказа о создании комиссии.</summary>
        public static string ComissionEstablismentOrderNumber { get => Get(); set => Set(value); }

        /// <summary>Ответственный за списание.</summary>
        public static string WriteOffResponsiblePerson { get => Get(); set => Set(value); }

        /// <summary>Дата приказа о создании комиссии.</summary>
        public static DateTime? ComissionEstablismentOrderDate { get => GetDate(); set => SetDate(value); }

        /// <summary>Начало периода списания.</summary>
        public static DateTime? WriteOffStartDate { get => GetDate(); set => SetDate(value); }

        /// <summary>Конец периода списания.</summary>
        public static DateTime? WriteOffEndDate { get => GetDate(); set => SetDate(value); }

        /// <summary>Последний рабочий день.</summary>
        public static DateTime? LastWorkingDay { get => GetDate(); set => SetDate(value); }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = File.Exists(_filePath)
                        ? XDocument.Load(_filePath).Root.Elements("option").ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
                        : new Dictionary<string, string>();
                }
                return _values;
            }
        }

        private static string Get([CallerMemberName] string name = null)
        {
            return Values.TryGetValue(name, out var value) ? value : null;
        }

        private static void Set(string value, [CallerMemberName] string name = null)
        {
            if (value == null)
            {
                Values.Remove(name);
            }
            else
            {
                Values[name] = value;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_filePath)));
            new XDocument(new XElement("options", Values.Select(v => new XElement("option", new XAttribute("name", v.Key), v.Value)))).Save(_filePath);
        }

        private static DateTime? GetDate([CallerMemberName] string name = null)
        {
            var value = Get(name);
            return value == null ? (DateTime?)null : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        private static void SetDate(DateTime? value, [CallerMemberName] string name = null)
        {
            Set(value?.ToString("o", CultureInfo.InvariantCulture), name);
        }
    }
}
