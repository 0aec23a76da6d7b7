using System;
using System.Windows.Forms;

namespace IS.DaldeNia.UI.Common
{
    /// <summary>
    /// Главное MDI-окно программы: меню экранов и отчётов, дочерние формы и общие сообщения.
    /// </summary>
    public static class MdiManager
    {
        private static MenuStrip _menu;
        private static bool _fromMenu;

        /// <summary>Главное окно (создаётся при запуске).</summary>
        public static Form MainForm { get; private set; }

        /// <summary>Создаёт главное окно с пустым меню.</summary>
        public static Form CreateMainForm(string title)
        {
            _menu = new MenuStrip();
            MainForm = new Form { Text = title, IsMdiContainer = true, Width = 1200, Height = 850, WindowState = FormWindowState.Maximized, MainMenuStrip = _menu };
            MainForm.Controls.Add(_menu);
            return MainForm;
        }

        /// <summary>Добавляет пункт в меню главного окна; ошибка пункта показывается сообщением, окно остаётся открытым.</summary>
        public static void AddMenuItem(string menu, string item, Action action)
        {
            ToolStripMenuItem parent = null;
            foreach (ToolStripMenuItem m in _menu.Items)
            {
                if (m.Text == menu)
                {
                    parent = m;
                }
            }
            if (parent == null)
            {
                parent = new ToolStripMenuItem(menu);
                _menu.Items.Add(parent);
            }
            parent.DropDownItems.Add(item, null, (s, e) =>
            {
                try
                {
                    _fromMenu = true;
                    action();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(MainForm, ex.Message, item, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    _fromMenu = false;
                }
            });
        }

        /// <summary>
        /// Показывает форму: открытую из меню — внутри главного окна, открытую из другой формы — диалогом
        /// (вызывающий код продолжает работу после её закрытия).
        /// </summary>
        public static void ShowInMainWindow(Form form)
        {
            if (MainForm != null && !_fromMenu)
            {
                form.ShowDialog(MainForm);
                return;
            }
            _fromMenu = false;
            form.MdiParent = MainForm;
            form.Show();
        }

        /// <summary>Сообщение поверх главного окна.</summary>
        public static void ShowMessage(string message)
        {
            ShowMessage(message, MainForm?.Text ?? string.Empty);
        }

        /// <summary>Сообщение с заголовком поверх главного окна.</summary>
        public static void ShowMessage(string message, string caption)
        {
            MessageBox.Show(MainForm, message, caption);
        }

        /// <summary>Модальное сообщение с кнопками поверх главного окна; возвращает нажатую кнопку.</summary>
        public static System.Windows.MessageBoxResult ShowMessage(string message, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage image)
        {
            return (System.Windows.MessageBoxResult)MessageBox.Show(MainForm, message, caption, (MessageBoxButtons)button, (MessageBoxIcon)image);
        }

        /// <summary>Отмечает обязательное поле (светло-жёлтый фон).</summary>
        public static void SetMandatory(Control editor)
        {
            editor.BackColor = System.Drawing.Color.LightYellow;
        }
    }
}
