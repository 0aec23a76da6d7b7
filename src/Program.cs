using System;
using System.Windows.Forms;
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
            Application.EnableVisualStyles();
            Form main = MdiManager.CreateMainForm("Спецпродукция");
            Application.Run(main);
        }
    }
}
