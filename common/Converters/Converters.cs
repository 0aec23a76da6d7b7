/*
 * Supplies a Binding.Format handler that shows the negation of a bound boolean.
 */
using System.Windows.Forms;

namespace IS.DaldeNia.UI.Common.Converters
{
    /// <summary>Обработчики форматирования привязок.</summary>
    public static class Converters
    {
        /// <summary>Binding.Format: логическое значение на обратное.</summary>
        public static void ConvertBoolToOpposite(object sender, ConvertEventArgs e)
        {
            // Values that are not bool, including null, pass through unchanged.
            if (e.Value is bool value)
            {
                e.Value = !value;
            }
        }
    }
}
