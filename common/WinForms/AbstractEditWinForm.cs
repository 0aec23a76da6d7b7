using System;
using System.Windows.Forms;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;

namespace IS.DaldeNia.UI.Common.WinForms
{
    /// <summary>
    /// Основа форм редактирования записи T: Execute создаёт модель (CreateEditViewModel), показывает форму
    /// в главном окне и закрывает её, когда модель завершает работу; callback получает сохранённую запись.
    /// </summary>
    public abstract class AbstractEditWinForm<T> : AbstractViewWinForm, IExecutableForm<T>, IEditView
    {
        /// <summary>Модель представления формы.</summary>
        protected IAbstractEditViewModel<T> _viewModel;

        private Action<T> _callback;
        private bool _finished;
        private bool _closing;

        /// <summary>Создаёт форму (модель создаётся в Execute).</summary>
        protected AbstractEditWinForm()
        {
            IsEnableEscapeButton = true;
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>Esc отменяет правку и закрывает форму.</summary>
        public bool IsEnableEscapeButton { get; set; }

        /// <summary>Открывает форму над записью item (null — новая); properties передаются модели без изменений.</summary>
        public void Execute(ExecuteType executeType, T item, Action<T> callback = null, params object[] properties)
        {
            _callback = callback;
            _viewModel = CreateEditViewModel(executeType, item, properties ?? new object[0])
                         ?? throw new InvalidOperationException("Форма " + GetType().Name + " не создала модель представления.");
            _viewModel.ExecutionFinished += OnExecutionFinished;
            MdiManager.ShowInMainWindow(this);
        }

        /// <summary>Создаёт модель формы (наследники переопределяют; по умолчанию — уже заданная _viewModel).</summary>
        protected virtual IAbstractEditViewModel<T> CreateEditViewModel(ExecuteType executeType, T item, object[] properties)
        {
            return _viewModel;
        }

        /// <inheritdoc />
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape && IsEnableEscapeButton)
            {
                Close();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Закрытие пользователем — отмена через модель; форма закрывается, только когда модель завершила работу
        /// (непрошедшая проверка полей закрытию после завершения не мешает).
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing && _viewModel != null)
            {
                if (!_finished)
                {
                    _closing = true;
                    try
                    {
                        _viewModel.CancelCommand.Execute(null);
                    }
                    finally
                    {
                        _closing = false;
                    }
                }
                e.Cancel = !_finished;
            }
            base.OnFormClosing(e);
        }

        private void OnExecutionFinished(T result)
        {
            _finished = true;
            _viewModel.ExecutionFinished -= OnExecutionFinished;
            if (!_closing)
            {
                Close();
            }
            if (result != null)
            {
                _callback?.Invoke(result);
            }
        }
    }
}
