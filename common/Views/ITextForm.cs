using System.Windows.Forms;

namespace IS.DaldeNia.UI.Common.Views
{
    /// <summary>Диалог ввода строки (например, пароля).</summary>
    public interface ITextForm
    {
        /// <summary>Введённое значение.</summary>
        string Value { get; }

        /// <summary>Показывает диалог.</summary>
        DialogResult ShowDialog();
    }
}
