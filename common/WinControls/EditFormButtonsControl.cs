/*
 * Puts Save and Cancel buttons on an edit form and forwards their clicks to the view model's
 * commands. In read-only mode, Save is hidden and Cancel is relabelled as Close.
 */
using System.Windows.Forms;
using IS.DaldeNia.UI.Common.ViewModels;

namespace IS.DaldeNia.UI.Common.WinControls
{
    /// <summary>Кнопки «Сохранить» и «Отмена» формы редактирования (команды модели представления).</summary>
    public class EditFormButtonsControl : UserControl
    {
        private readonly Button _save = new Button { Text = "Сохранить", Width = 90 };
        private readonly Button _cancel = new Button { Text = "Отмена", Width = 90 };
        private IAbstractEditViewModel _viewModel;

        /// <summary>Создаёт кнопки справа внизу.</summary>
        public EditFormButtonsControl()
        {
            // With right-to-left flow, the first button added (Cancel) sits at the far right, and
            // Save sits to its left.
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(4) };
            panel.Controls.Add(_cancel);
            panel.Controls.Add(_save);
            Controls.Add(panel);
            _save.Click += (s, e) =>
            {
                // Save runs only if the parent form's validation of its controls passes; with no
                // parent form, it runs directly.
                if (ParentForm == null || ParentForm.Validate())
                {
                    _viewModel?.SaveCommand.Execute(null);
                }
            };
            _cancel.Click += (s, e) => _viewModel?.CancelCommand.Execute(null);
        }

        /// <summary>Модель формы; в режиме просмотра остаётся только «Закрыть».</summary>
        public IAbstractEditViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                // A null model keeps Save visible. IsReadOnly is read only when the model is
                // assigned, so later changes to it are not reflected.
                _save.Visible = value == null || !value.IsReadOnly;
                _cancel.Text = _save.Visible ? "Отмена" : "Закрыть";
            }
        }
    }
}
