/*
 * Shows a request's special-product lines as a grid with a top toolbar of commands. Both are
 * filled from a view model that the request form assigns after it has created one; until then the
 * control stays empty. Message boxes default their caption to the owning form's title.
 * Loading-panel calls are passed to the parent form when it implements IView and are dropped
 * otherwise. EditForm returns a new SpecialProductionRequestBlockEditWinForm on every read, so
 * each line edit gets a fresh form.
 */
using System.Windows.Forms;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinControls;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;
using IS.DaldeNia.UI.SpecialDocument.Views;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Спецпродукция заявки: таблица строк и панель команд модели; строки правятся в SpecialProductionRequestBlockEditWinForm.
    /// </summary>
    public class SpecialProductionRequestBlockDataWinControl : UserControl, ISpecialProductionRequestBlockDataView
    {
        /// <summary>
        /// Docked to the top, so after the grid fills the rest the toolbar stays a strip above it.
        /// </summary>
        private readonly ToolStrip _toolBar = new ToolStrip { Dock = DockStyle.Top };
        /// <summary>
        /// Fills whatever space the top-docked toolbar leaves.
        /// </summary>
        private readonly DataGridControl _grid = new DataGridControl { Dock = DockStyle.Fill };
        private SpecialProductionRequestBlockDataViewModel _viewModel;

        public SpecialProductionRequestBlockDataWinControl()
        {
            // Arguments come in pairs of bound property path and column header, so this gives two
            // columns, with the subtype name read through Subtype.
            _grid.SetColumns("Subtype.Name", "Тип", "Amount", "Количество");
            Controls.Add(_grid);
            // The grid is added before the toolbar. WinForms docks controls lower in the z-order
            // first, so the toolbar takes its top strip and the Fill grid gets only the space
            // below it.
            Controls.Add(_toolBar);
        }

        /// <summary>Модель таблицы (задаётся формой заявки после создания модели; null — пусто).</summary>
        public SpecialProductionRequestBlockDataViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                if (value != null)
                {
                    // The grid and the toolbar both read the same view model, so commands in Bars
                    // act on the rows shown here.
                    _grid.ShowRows(value.DataCollection);
                    _toolBar.ShowCommands(value.Bars);
                    // The handler captures value, so after each refresh of the collection the
                    // toolbar is rebuilt from that view model's Bars.
                    value.CollectionRefreshed += (s, e) => _toolBar.ShowCommands(value.Bars);
                }
            }
        }

        /// <summary>Форма строки заявки.</summary>
        public IExecutableForm<SpecialProductionRequestBlock> EditForm => new SpecialProductionRequestBlockEditWinForm();

        /// <summary>Сообщение с заголовком формы заявки.</summary>
        public void ShowMessage(string message)
        {
            // A null caption makes the overload below fall back to the parent form's title.
            ShowMessage(message, null);
        }

        /// <summary>Сообщение с заголовком.</summary>
        public void ShowMessage(string message, string caption)
        {
            // With a null caption and no parent form, ParentForm?.Text is also null and the box
            // shows no title.
            MessageBox.Show(this, message, caption ?? ParentForm?.Text);
        }

        /// <summary>Модальное сообщение с кнопками.</summary>
        public DialogResult ShowMessage(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // Returns the button the user pressed so that the caller can branch on it, for example
            // Yes or No.
            return MessageBox.Show(this, message, caption ?? ParentForm?.Text, buttons, icon);
        }

        /// <summary>Курсор ожидания.</summary>
        public void SetWaitCursor()
        {
            Cursor = Cursors.WaitCursor;
        }

        /// <summary>Обычный курсор.</summary>
        public void SetDefaultCursor()
        {
            Cursor = Cursors.Default;
        }

        /// <summary>Панель загрузки формы заявки.</summary>
        public void VisibleLoadForm(bool visible)
        {
            (ParentForm as IView)?.VisibleLoadForm(visible);
        }

        /// <summary>Текст панели загрузки формы заявки.</summary>
        public void SetLoadText(string text)
        {
            (ParentForm as IView)?.SetLoadText(text);
        }
    }
}
