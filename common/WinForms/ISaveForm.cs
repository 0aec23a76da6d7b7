using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace IS.DaldeNia.UI.Common.WinForms
{
    /// <summary>Форма, сохраняющая свои настройки (положение, размер).</summary>
    public interface ISaveForm
    {
        /// <summary>Сохраняет настройки формы.</summary>
        void SaveForm();
    }

    /// <summary>Положение и размер форм в файле пользователя (по файлу на тип формы).</summary>
    public static class FormLayoutStore
    {
        /// <summary>Папка файлов (по умолчанию в данных приложения пользователя).</summary>
        public static string Folder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DaldeNia", "Layout");

        /// <summary>Записывает положение, размер и состояние окна формы.</summary>
        public static void Save(Form form)
        {
            var bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            Directory.CreateDirectory(Folder);
            File.WriteAllText(FileOf(form), string.Join(";", bounds.X, bounds.Y, bounds.Width, bounds.Height, (int)form.WindowState));
        }

        /// <summary>Восстанавливает сохранённые положение и размер, если они есть.</summary>
        public static void Restore(Form form)
        {
            var file = FileOf(form);
            var parts = File.Exists(file) ? File.ReadAllText(file).Split(';') : new string[0];
            if (parts.Length != 5 || !parts.All(x => int.TryParse(x, NumberStyles.Integer, CultureInfo.InvariantCulture, out _)))
            {
                return;
            }
            var values = parts.Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            form.StartPosition = FormStartPosition.Manual;
            form.Bounds = new Rectangle(values[0], values[1], values[2], values[3]);
            form.WindowState = (FormWindowState)values[4] == FormWindowState.Minimized ? FormWindowState.Normal : (FormWindowState)values[4];
        }

        private static string FileOf(Form form)
        {
            return Path.Combine(Folder, form.GetType().FullName + ".layout");
        }
    }
}
