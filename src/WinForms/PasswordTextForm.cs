/*
 * Modal password prompt: a masked text box above an OK button that closes the dialog with
 * DialogResult.OK, and Enter does the same through AcceptButton. The caller reads Value after the
 * dialog closes.
 */
using System.Drawing;
using System.Windows.Forms;
using IS.DaldeNia.UI.Common.Views;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Диалог ввода пароля службы технической поддержки.
    /// </summary>
    public class PasswordTextForm : Form, ITextForm
    {
        /// <summary>
        /// UseSystemPasswordChar only masks what is shown; Value still returns the typed text as
        /// is.
        /// </summary>
        private readonly TextBox _value = new TextBox { Dock = DockStyle.Top, UseSystemPasswordChar = true };

        public PasswordTextForm()
        {
            Text = "Введите пароль";
            ClientSize = new Size(300, 60);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            var ok = new Button { Text = "ОК", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            AcceptButton = ok;
            Controls.Add(ok);
            Controls.Add(_value);
        }

        /// <summary>Введённый пароль.</summary>
        public string Value => _value.Text;
    }
}
