using System;
using System.Drawing;
using System.Windows.Input;

namespace IS.DaldeNia.UI.Common.ViewModels
{
    /// <summary>Команда панели инструментов: действие, доступность, подпись и значки.</summary>
    public class MyCommand : ICommand
    {
        private readonly Action _execute;

        /// <summary>Команда с действием; canExecute — доступна ли (обычно право пользователя).</summary>
        public MyCommand(Action execute, bool canExecute)
        {
            _execute = execute;
            IsEnabled = canExecute;
        }

        /// <summary>Команда без действия (группа, легенда).</summary>
        protected MyCommand()
        {
        }

        /// <summary>Не используется: доступность задаётся при создании.</summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        /// <summary>Подпись.</summary>
        public string Caption { get; set; }

        /// <summary>Большой значок.</summary>
        public Image LargeGlyph { get; set; }

        /// <summary>Малый значок.</summary>
        public Image SmallGlyph { get; set; }

        /// <summary>Доступна.</summary>
        public bool IsEnabled { get; set; }

        /// <summary>Показывается на панели.</summary>
        public bool IsVisible { get; set; } = true;

        /// <inheritdoc />
        public bool CanExecute(object parameter)
        {
            return IsEnabled && _execute != null;
        }

        /// <inheritdoc />
        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute();
            }
        }
    }

    /// <summary>Команда, всегда выполняющая действие.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;

        /// <summary>Команда с действием.</summary>
        public RelayCommand(Action execute)
        {
            _execute = execute;
        }

        /// <summary>Не используется: команда всегда доступна.</summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <inheritdoc />
        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
