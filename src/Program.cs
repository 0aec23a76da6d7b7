using System;
using System.Configuration;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common;

namespace IS.DaldeNia.UI.SpecialDocument
{
    /// <summary>
    /// Запуск модуля спецпродукции: заполняет контекст пользователя из настроек и открывает главное окно.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // Тексты и документы модуля рассчитаны на русскую культуру (даты dd.MM.yyyy, «31 декабря 2025»).
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("ru-RU");
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = CultureInfo.DefaultThreadCurrentCulture;
            Application.EnableVisualStyles();
            // Ошибка команды любой формы показывается сообщением; главное окно остаётся открытым.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (s, e) => MessageBox.Show(e.Exception.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // Файл данных берётся из настройки DataFile; при первом запуске UnitOfWork копирует в него SeedData.xml.
            Current.SignIn(long.Parse(ConfigurationManager.AppSettings["InspectorId"]));
            Form main = MdiManager.CreateMainForm("Спецпродукция");
            ScreensMenu.Register();
            ReportsMenu.Register();
            Application.Run(main);
        }
    }
}
