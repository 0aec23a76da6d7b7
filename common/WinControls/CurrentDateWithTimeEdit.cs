/*
 * Wraps a checkable DateTimePicker as a nullable date-time field: the picker's checkbox decides
 * whether EditValueWithTime reads as a value or as null. Picker changes made by the setter are
 * muted so that each set raises EditValueWithTimeChanged once, from the setter itself.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace IS.DaldeNia.UI.Common.WinControls
{
    /// <summary>Дата со временем (по умолчанию текущие); снятая галочка — пустое значение.</summary>
    public class CurrentDateWithTimeEdit : UserControl
    {
        private readonly DateTimePicker _picker = new DateTimePicker
        {
            Dock = DockStyle.Fill,
            Format = DateTimePickerFormat.Custom,
            CustomFormat = "dd.MM.yyyy HH:mm",
            ShowCheckBox = true
        };
        /// <summary>
        /// True while the setter changes Checked and Value, so any ValueChanged the picker raises
        /// then is not forwarded as a second change event.
        /// </summary>
        private bool _updating;

        /// <summary>Создаёт поле с текущими датой и временем.</summary>
        public CurrentDateWithTimeEdit()
        {
            Controls.Add(_picker);
            Height = _picker.Height;
            EditValueWithTime = DateTime.Now;
            _picker.ValueChanged += (s, e) =>
            {
                if (!_updating)
                {
                    EditValueWithTimeChanged?.Invoke(this, EventArgs.Empty);
                }
            };
        }

        /// <summary>Значение изменилось.</summary>
        public event EventHandler EditValueWithTimeChanged;

        /// <summary>Дата и время; null — не задано.</summary>
        [Bindable(true)]
        public DateTime? EditValueWithTime
        {
            get { return _picker.Checked ? _picker.Value : (DateTime?)null; }
            set
            {
                // Setting the value already shown is a no-op with no event, for example null while
                // unchecked, or 10:00 while checked at 10:00.
                if (value == EditValueWithTime)
                {
                    return;
                }
                _updating = true;
                _picker.Checked = value.HasValue;
                if (value.HasValue)
                {
                    _picker.Value = value.Value;
                }
                _updating = false;
                EditValueWithTimeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Только чтение.</summary>
        public bool ReadOnly
        {
            // Read-only is done by disabling the picker, so it is also greyed out and cannot take
            // focus.
            get { return !_picker.Enabled; }
            set { _picker.Enabled = !value; }
        }
    }
}
