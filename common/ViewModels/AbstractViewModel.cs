using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Forms;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.UI.Common.ViewModels.Controls;

namespace IS.DaldeNia.UI.Common.ViewModels
{
    /// <summary>
    /// Корень моделей представления: уведомления об изменении свойств и панели инструментов.
    /// </summary>
    public abstract class AbstractViewModel : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>Изменилось свойство.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Панели инструментов.</summary>
        public ObservableCollection<BarModel> Bars { get; } = new ObservableCollection<BarModel>();

        /// <summary>Сообщает об изменении свойства <c>() => Prop</c>.</summary>
        protected void OnPropertyChanged<TProperty>(Expression<Func<TProperty>> property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(MemberName(property.Body)));
        }

        /// <summary>Имя свойства из выражения <c>(X x) => x.Prop</c>.</summary>
        protected static string GetPropertyName<TSource, TProperty>(Expression<Func<TSource, TProperty>> property)
        {
            return MemberName(property.Body);
        }

        internal static string MemberName(System.Linq.Expressions.Expression body)
        {
            var unary = body as UnaryExpression;
            return ((MemberExpression)(unary != null ? unary.Operand : body)).Member.Name;
        }
    }

    /// <summary>
    /// Модель с контекстом данных и разбором результатов проверок и сохранения бизнес-логики.
    /// </summary>
    public abstract class ValidationViewModel : AbstractViewModel
    {
        /// <summary>Контекст данных модели (дочерние модели разделяют контекст родителя).</summary>
        public UnitOfWork _context;

        /// <summary>Представление для сообщений.</summary>
        protected abstract IView MessageView { get; }

        /// <summary>DAO на том же контексте.</summary>
        protected TD GetDAO<TD>() where TD : class
        {
            return DaoFactory.GetDAO<TD>(_context);
        }

        /// <summary>
        /// Показывает ошибку проверки (при showWarning и сообщение успешной проверки) и задаёт вопросы результата.
        /// </summary>
        protected void HandleValidateResult(ValidateResult result, bool showWarning = true)
        {
            if (!string.IsNullOrEmpty(result.Message) && (!result.IsValidate || showWarning))
            {
                MessageView.ShowMessage(result.Message, null, MessageBoxButtons.OK,
                    result.IsValidate ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
            }
            AskQuestions(result.Questions);
        }

        /// <summary>Показывает ошибку сохранения; при askQuestions задаёт неотвеченные вопросы.</summary>
        protected void HandleResultSave(ResultSave result, bool askQuestions)
        {
            if (result.MessageType == MessageType.Error && !string.IsNullOrEmpty(result.Message))
            {
                MessageView.ShowMessage(result.Message, null, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (askQuestions)
            {
                AskQuestions(result.Questions);
            }
        }

        private void AskQuestions(System.Collections.Generic.List<QuestionMessage> questions)
        {
            if (questions == null)
            {
                return;
            }
            foreach (var question in questions)
            {
                HandleBehavior(question);
            }
        }

        /// <summary>Задаёт вопрос и запоминает ответ в QuestionResult.</summary>
        protected virtual void HandleBehavior(QuestionMessage qm)
        {
            qm.QuestionResult = MessageView.ShowMessage(qm.Message, MessageBoxButton.YesNo, qm.MessageTypeIcon) == MessageBoxResult.Yes;
        }
    }
}
