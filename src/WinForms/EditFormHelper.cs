using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Mask;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;
using IS.DaldeNia.UI.Common.WinControls;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Построение форм редактирования модуля: таблица «подпись — поле», кнопки внизу, таблица строк с панелью
    /// команд модели, маска номера бланка и режим только чтения.
    /// </summary>
    public static class EditFormHelper
    {
        /// <summary>
        /// Размещает на форме таблицу полей (сверху), строку кнопок печати и кнопки ОК/Отмена (снизу);
        /// возвращает таблицу полей (поля добавляются FormFieldsHelper.AddField).
        /// </summary>
        public static TableLayoutPanel CreateLayout(Form form, EditFormButtonsControl buttons, int width, int height, out FlowLayoutPanel printButtons)
        {
            var fields = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, Padding = new Padding(4) };
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            printButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 36;
            form.Controls.Add(fields);
            form.Controls.Add(printButtons);
            form.Controls.Add(buttons);
            form.ClientSize = new Size(width, height);
            return fields;
        }

        /// <summary>То же без строки кнопок печати.</summary>
        public static TableLayoutPanel CreateLayout(Form form, EditFormButtonsControl buttons, int width, int height)
        {
            return CreateLayout(form, buttons, width, height, out _);
        }

        /// <summary>
        /// Таблица строк (колонки парами «поле, подпись») с панелью команд над ней, занимающая остаток формы.
        /// </summary>
        public static DataGridControl AddGrid(Form form, ToolStrip toolBar, params string[] fieldsAndCaptions)
        {
            var grid = new DataGridControl { Dock = DockStyle.Fill };
            grid.SetColumns(fieldsAndCaptions);
            form.Controls.Add(grid);
            toolBar.Dock = DockStyle.Top;
            form.Controls.Add(toolBar);
            toolBar.BringToFront();
            grid.BringToFront();
            return grid;
        }

        /// <summary>Показывает в таблице строки представления коллекции (строка в фокусе — его CurrentItem).</summary>
        public static void ShowRows(this DataGridControl grid, ICollectionView rows)
        {
            grid.DataSource = rows.SourceCollection;
            grid.SetCollection(rows);
        }

        /// <summary>Заполняет панель видимыми командами панелей модели; недоступные команды серые.</summary>
        public static ToolStrip ShowCommands(this ToolStrip toolBar, IEnumerable<BarModel> bars)
        {
            toolBar.Items.Clear();
            foreach (var command in bars.SelectMany(b => b.Commands).Where(c => c != null && c.IsVisible))
            {
                toolBar.Items.Add(new ToolStripButton(command.Caption, command.SmallGlyph, (s, e) => command.Execute(null)) { Enabled = command.IsEnabled });
            }
            return toolBar;
        }

        /// <summary>Кнопка команды формы (печать и т. п.).</summary>
        public static Button AddButton(this Control panel, string caption, Action action)
        {
            var button = new Button { Text = caption, AutoSize = true };
            button.Click += (s, e) => action();
            panel.Controls.Add(button);
            return button;
        }

        /// <summary>Выбор записи из списка: значение — сама строка, показывается displayMember.</summary>
        public static DataLookUpEdit LookUp(string displayMember)
        {
            var edit = new DataLookUpEdit { Dock = DockStyle.Fill };
            edit.Properties.DisplayMember = displayMember;
            return edit;
        }

        /// <summary>Поле номера бланка (числовая маска из шести цифр).</summary>
        public static SpecialDocumentNumberEdit NumberEdit()
        {
            var edit = new SpecialDocumentNumberEdit { Dock = DockStyle.Fill };
            edit.Properties.Mask.MaskType = MaskType.Numeric;
            edit.Properties.Mask.EditMask = "000000";
            edit.Properties.Mask.UseMaskAsDisplayFormat = true;
            return edit;
        }

        /// <summary>Маска номеров: семь цифр для такси (подтип 53), иначе шесть.</summary>
        public static void SetNumberMask(bool isTaxiType, params SpecialDocumentNumberEdit[] edits)
        {
            foreach (var edit in edits)
            {
                edit.Properties.Mask.EditMask = isTaxiType ? "0000000" : "000000";
            }
        }

        /// <summary>Показывает запись модели в полях, отдаёт модель кнопкам ОК/Отмена и закрывает поля в режиме просмотра.</summary>
        public static void Bind<T>(IAbstractEditViewModel<T> viewModel, BindingSource model, EditFormButtonsControl buttons, Control fields)
        {
            model.DataSource = viewModel.Model;
            buttons.ViewModel = viewModel;
            SetReadOnly(fields, viewModel.IsReadOnly);
        }

        /// <summary>Поля формы только для чтения (режим просмотра).</summary>
        public static void SetReadOnly(Control root, bool readOnly)
        {
            foreach (Control control in root.Controls)
            {
                var edit = control as BaseEdit;
                if (edit != null)
                {
                    edit.ReadOnly = readOnly;
                }
                else if (control is CheckBox)
                {
                    control.Enabled = !readOnly;
                }
                else
                {
                    SetReadOnly(control, readOnly);
                }
            }
        }
    }
}
