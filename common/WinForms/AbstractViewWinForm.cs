using System.Drawing;
using System.Windows.Forms;
using IS.DaldeNia.UI.Common.ViewModels;

namespace IS.DaldeNia.UI.Common.WinForms
{
    /// <summary>
    /// Основа форм: сообщения (MessageBox WinForms), курсор ожидания и панель загрузки поверх формы.
    /// </summary>
    public abstract class AbstractViewWinForm : Form, IView
    {
        private Label _loadLabel;

        /// <summary>Сообщение с заголовком формы.</summary>
        public void ShowMessage(string message)
        {
            ShowMessage(message, Text);
        }

        /// <summary>Сообщение с заголовком.</summary>
        public void ShowMessage(string message, string caption)
        {
            MessageBox.Show(this, message, caption ?? Text);
        }

        /// <summary>Модальное сообщение с кнопками; caption null — заголовок формы.</summary>
        public DialogResult ShowMessage(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(this, message, caption ?? Text, buttons, icon);
        }

        /// <summary>Курсор ожидания.</summary>
        public void SetWaitCursor()
        {
            Cursor = Cursors.WaitCursor;
            Cursor.Current = Cursors.WaitCursor;
        }

        /// <summary>Обычный курсор.</summary>
        public void SetDefaultCursor()
        {
            Cursor = Cursors.Default;
            Cursor.Current = Cursors.Default;
        }

        /// <summary>Показывает или скрывает панель загрузки.</summary>
        public void VisibleLoadForm(bool visible)
        {
            LoadLabel.Visible = visible;
            if (visible)
            {
                LoadLabel.BringToFront();
            }
            Refresh();
        }

        /// <summary>Текст панели загрузки (перерисовывается сразу: загрузка идёт в этом же потоке).</summary>
        public void SetLoadText(string text)
        {
            LoadLabel.Text = text;
            LoadLabel.Refresh();
        }

        private Label LoadLabel
        {
            get
            {
                if (_loadLabel == null)
                {
                    _loadLabel = new Label
                    {
                        Text = "Загрузка...",
                        Dock = DockStyle.Fill,
                        TextAlign = ContentAlignment.MiddleCenter,
                        BackColor = SystemColors.Info,
                        Font = new Font(Font.FontFamily, 12f),
                        Visible = false
                    };
                    Controls.Add(_loadLabel);
                }
                return _loadLabel;
            }
        }
    }
}
