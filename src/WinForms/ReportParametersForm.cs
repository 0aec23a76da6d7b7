/*
 * Builds a report parameter dialog whose rows depend on the ReportParameters flags. The
 * constructor adds a labelled row for each requested parameter. It loads inspectorates and
 * subtypes through one UnitOfWork, preselects defaults and ends with the generate and cancel
 * buttons. After the dialog closes, the caller reads the typed properties. Properties for
 * parameters that were not requested return the control defaults or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Что нужно отчёту главного окна.
    /// </summary>
    [Flags]
    public enum ReportParameters
    {
        /// <summary>
        /// Each value is a separate power of two, so values combine with |. Period shows both date
        /// pickers and EndDate shows only the end date. AllInspectorates has an effect only
        /// together with Inspectorate.
        /// </summary>
        Period = 1,
        EndDate = 2,
        Inspectorate = 4,
        AllInspectorates = 8,
        Month = 16,
        Subtype = 32
    }

    /// <summary>
    /// Диалог параметров отчёта: период, подразделение, месяц и год, подтип.
    /// </summary>
    public class ReportParametersForm : Form
    {
        /// <summary>
        /// Index 0 is January, so DateTime.Today.Month - 1 selects the current month.
        /// </summary>
        private static readonly string[] _months = { "январь", "февраль", "март", "апрель", "май", "июнь", "июль", "август", "сентябрь", "октябрь", "ноябрь", "декабрь" };

        private readonly TableLayoutPanel _table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true };
        /// <summary>
        /// Defaults to January 1 of the current year.
        /// </summary>
        private readonly DateTimePicker _start = new DateTimePicker { Format = DateTimePickerFormat.Short, Value = new DateTime(DateTime.Today.Year, 1, 1) };
        private readonly DateTimePicker _end = new DateTimePicker { Format = DateTimePickerFormat.Short, Value = DateTime.Today };
        private readonly ComboBox _inspectorate = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 250 };
        private readonly ComboBox _month = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// The current year must lie within Minimum..Maximum, or setting Value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private readonly NumericUpDown _year = new NumericUpDown { Minimum = 1958, Maximum = 2100, Value = DateTime.Today.Year };
        private readonly ComboBox _subtype = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 250 };

        public ReportParametersForm(string title, ReportParameters parameters)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            MinimizeBox = MaximizeBox = false;
            // One unit of work serves both the inspectorate and the subtype lookups.
            var uow = new UnitOfWork(false);
            if (parameters.HasFlag(ReportParameters.Period))
            {
                _table.AddField("С даты", _start);
            }
            // The end picker appears for either flag. For example, Period|Inspectorate gives the
            // start date, end date and inspectorate rows.
            if (parameters.HasFlag(ReportParameters.Period) || parameters.HasFlag(ReportParameters.EndDate))
            {
                _table.AddField("По дату", _end);
            }
            if (parameters.HasFlag(ReportParameters.Inspectorate))
            {
                var items = new List<object>();
                // The "(все)" string is not an Inspectorate, so choosing it makes the Inspectorate
                // property return null.
                if (parameters.HasFlag(ReportParameters.AllInspectorates))
                {
                    items.Add("(все)");
                }
                // Sorted by Code, so without "(все)" the first item is the inspectorate with the
                // lowest code.
                items.AddRange(new InspectorateDAO(uow).GetAll().OrderBy(x => x.Code));
                _inspectorate.DisplayMember = "Name";
                _inspectorate.Items.AddRange(items.ToArray());
                // Preselects the current inspectorate by Id, otherwise the first item. If no
                // inspectorate exists and "(все)" was not added, items[0] throws.
                _inspectorate.SelectedItem = items.OfType<Inspectorate>().FirstOrDefault(x => x.Id == Current.Inspectorate_Id) ?? items[0];
                _table.AddField("Подразделение", _inspectorate);
            }
            if (parameters.HasFlag(ReportParameters.Month))
            {
                _month.Items.AddRange(_months);
                // Month also makes the Year row appear.
                _month.SelectedIndex = DateTime.Today.Month - 1;
                _table.AddField("Месяц", _month);
                _table.AddField("Год", _year);
            }
            if (parameters.HasFlag(ReportParameters.Subtype))
            {
                // The subtype list always starts with "(все)". It is selected by default, so
                // SubtypeId is null until another subtype is picked.
                var items = new List<object> { "(все)" };
                items.AddRange(new SubtypeDAO(uow).GetAll());
                _subtype.DisplayMember = "Name";
                _subtype.Items.AddRange(items.ToArray());
                _subtype.SelectedIndex = 0;
                _table.AddField("Подтип", _subtype);
            }
            var ok = new Button { Text = "Сформировать", DialogResult = DialogResult.OK, AutoSize = true };
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, AutoSize = true };
            // The buttons take the next free cells of the two-column table, after the field rows.
            _table.Controls.Add(ok);
            _table.Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(_table);
        }

        /// <summary>
        /// .Date drops the time part. The value is returned even when Period was not requested.
        /// </summary>
        public DateTime StartDate => _start.Value.Date;

        public DateTime EndDate => _end.Value.Date;

        /// <summary>Выбранное подразделение; null — все.</summary>
        public Inspectorate Inspectorate => _inspectorate.SelectedItem as Inspectorate;

        /// <summary>
        /// Null when Month was not requested, because nothing is then selected.
        /// </summary>
        public string Month => (string)_month.SelectedItem;

        /// <summary>
        /// NumericUpDown holds a decimal; the cast keeps the whole year.
        /// </summary>
        public int Year => (int)_year.Value;

        /// <summary>Выбранный подтип; null — все.</summary>
        public long? SubtypeId => (_subtype.SelectedItem as Subtype)?.Id;
    }
}
