using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Mask;

namespace IS.DaldeNia.UI.Common.WinControls
{
    /// <summary>Выбор значения из списка, привязываемый к данным.</summary>
    public class DataLookUpEdit : LookUpEdit
    {
    }

    /// <summary>Текстовое поле, привязываемое к данным.</summary>
    public class DataTextEdit : TextEdit
    {
    }

    /// <summary>
    /// Номер бланка по числовой маске ("000000" — не более шести цифр): значение — число или null;
    /// проверка отклоняет номер, не помещающийся в маску.
    /// </summary>
    public class SpecialDocumentNumberEdit : TextEdit
    {
        private readonly ErrorProvider _error = new ErrorProvider();

        private bool IsNumberInMask()
        {
            var mask = Properties.Mask;
            if (mask.MaskType != MaskType.Numeric || mask.EditMask.Length == 0 || !(EditValue is IFormattable))
            {
                return true;
            }
            var value = Convert.ToDecimal(EditValue);
            return value >= 0 && value.ToString("0").Length <= mask.EditMask.Split('.')[0].Length;
        }

        /// <summary>Номер вне маски отменяет проверку (значение не записывается в источник) и отмечается ошибкой.</summary>
        protected override void OnValidating(CancelEventArgs e)
        {
            var valid = IsNumberInMask();
            _error.SetError(this, valid ? "" : "Номер должен содержать не более " + Properties.Mask.EditMask.Length + " цифр.");
            if (!valid)
            {
                e.Cancel = true;
                return;
            }
            base.OnValidating(e);
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _error.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
