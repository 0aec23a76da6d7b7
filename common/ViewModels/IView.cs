using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using IS.DaldeNia.Platform.Core.Data.Enum;

namespace IS.DaldeNia.UI.Common.ViewModels
{
    /// <summary>
    /// Представление: сообщения, курсор и панель загрузки. Члены интерфейса не содержат типов WPF
    /// (под Mono их нет), перегрузки с перечислениями WPF даны расширениями <see cref="ViewExtensions"/>.
    /// </summary>
    public interface IView
    {
        /// <summary>Сообщение с заголовком представления по умолчанию.</summary>
        void ShowMessage(string message);

        /// <summary>Сообщение с заголовком.</summary>
        void ShowMessage(string message, string caption);

        /// <summary>Модальное сообщение с кнопками; caption null — заголовок по умолчанию.</summary>
        DialogResult ShowMessage(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);

        /// <summary>Курсор ожидания.</summary>
        void SetWaitCursor();

        /// <summary>Обычный курсор.</summary>
        void SetDefaultCursor();

        /// <summary>Показывает или скрывает панель загрузки.</summary>
        void VisibleLoadForm(bool visible);

        /// <summary>Текст панели загрузки.</summary>
        void SetLoadText(string text);
    }

    /// <summary>Перегрузки ShowMessage с перечислениями WPF (значения совпадают с WinForms).</summary>
    public static class ViewExtensions
    {
        /// <summary>Модальное сообщение с заголовком по умолчанию.</summary>
        public static MessageBoxResult ShowMessage(this IView view, string message, MessageBoxButton button, MessageBoxImage image)
        {
            return (MessageBoxResult)view.ShowMessage(message, null, (MessageBoxButtons)button, (MessageBoxIcon)image);
        }

        /// <summary>Модальное сообщение с заголовком.</summary>
        public static MessageBoxResult ShowMessage(this IView view, string message, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            return (MessageBoxResult)view.ShowMessage(message, caption, (MessageBoxButtons)button, (MessageBoxIcon)image);
        }
    }

    /// <summary>Представление формы редактирования.</summary>
    public interface IEditView : IView
    {
    }

    /// <summary>Представление списка с формой редактирования его записей.</summary>
    public interface IDataView<T> : IView
    {
        /// <summary>Форма редактирования записи.</summary>
        IExecutableForm<T> EditForm { get; }
    }

    /// <summary>Форма редактирования, открываемая модально.</summary>
    public interface IExecutableForm<T>
    {
        /// <summary>Открывает форму; callback получает сохранённую запись (при отмене не вызывается).</summary>
        void Execute(ExecuteType executeType, T item, Action<T> callback = null, params object[] properties);
    }

    /// <summary>Форма списка, открываемая модально.</summary>
    public interface IExecutableDataForm<T>
    {
        /// <summary>Открывает список; callback получает выбранную запись или вызывается при закрытии.</summary>
        void Execute(DataFormExecuteType executeType, Action<T> callback = null, params object[] properties);
    }

    /// <summary>Модель формы редактирования для кнопок ОК/Отмена.</summary>
    public interface IAbstractEditViewModel
    {
        /// <summary>Только просмотр.</summary>
        bool IsReadOnly { get; }

        /// <summary>Сохранить и закрыть.</summary>
        ICommand SaveCommand { get; }

        /// <summary>Отменить и закрыть.</summary>
        ICommand CancelCommand { get; }
    }

    /// <summary>Модель формы редактирования записи T.</summary>
    public interface IAbstractEditViewModel<T> : IAbstractEditViewModel
    {
        /// <summary>Редактируемая запись.</summary>
        T Model { get; }

        /// <summary>Работа завершена: сохранённая запись или null при отмене.</summary>
        event Action<T> ExecutionFinished;
    }
}
