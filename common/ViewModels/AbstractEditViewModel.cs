using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Windows.Input;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;

namespace IS.DaldeNia.UI.Common.ViewModels
{
    /// <summary>
    /// Базовая модель формы редактирования записи T: загрузка или создание через DAO на контексте,
    /// проверка, сохранение, отмена и событие завершения для формы.
    /// </summary>
    public abstract class AbstractEditViewModel<T, TDAO, TView> : ValidationViewModel, IAbstractEditViewModel<T>
        where T : DomainObject, new()
        where TDAO : BaseDAO<T>
        where TView : IEditView
    {
        /// <summary>Режим открытия.</summary>
        protected ExecuteType _executeType;

        /// <summary>Представление.</summary>
        protected TView _view;

        /// <summary>Родительская модель (её контекст разделяется).</summary>
        protected ValidationViewModel _parentViewModel;

        /// <summary>Создаёт модель на новом контексте.</summary>
        protected AbstractEditViewModel(ExecuteType executeType, T item, TView view)
            : this(executeType, item, view, null)
        {
        }

        /// <summary>Создаёт модель на контексте родителя (если он задан); item null — новая запись.</summary>
        protected AbstractEditViewModel(ExecuteType executeType, T item, TView view, ValidationViewModel parentViewModel)
        {
            _executeType = executeType;
            _view = view;
            _parentViewModel = parentViewModel;
            _context = parentViewModel?._context ?? new UnitOfWork();
            Client = DaoFactory.GetDAO<TDAO>(_context);
            if (item == null)
            {
                Model = Client.Create();
            }
            else
            {
                ReloadAndFill(item);
            }
        }

        /// <summary>Работа завершена: сохранённая запись или null при отмене.</summary>
        public event Action<T> ExecutionFinished;

        /// <summary>Редактируемая запись.</summary>
        public T Model { get; protected set; }

        /// <summary>Режим просмотра.</summary>
        public bool IsReadOnly => _executeType == ExecuteType.Show || _executeType == ExecuteType.View
                                  || _executeType == ExecuteType.Read || _executeType == ExecuteType.eView;

        /// <summary>Сохранить и закрыть (кнопка ОК).</summary>
        public ICommand SaveCommand => new RelayCommand(() =>
        {
            try
            {
                SaveAndExit();
            }
            catch (Exception ex)
            {
                _view.ShowMessage(ex.Message, null, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        });

        /// <summary>Отменить и закрыть.</summary>
        public virtual ICommand CancelCommand => new RelayCommand(Cancel);

        /// <summary>DAO записи на контексте модели.</summary>
        protected TDAO Client { get; }

        /// <inheritdoc />
        protected override IView MessageView => _view;

        /// <summary>Имя свойства записи из выражения <c>x => x.Prop</c>.</summary>
        protected string GetPropertyName<TProperty>(Expression<Func<T, TProperty>> property)
        {
            return MemberName(property.Body);
        }

        /// <summary>Загружает запись из контекста.</summary>
        protected virtual void ReloadAndFill(T item)
        {
            Model = Client.GetById(item.Id) ?? throw new ApplicationException("На сервере не найдена запрошенная запись.");
        }

        /// <summary>Проверка перед сохранением.</summary>
        protected virtual bool IsValidate()
        {
            return Model != null;
        }

        /// <summary>Записывает изменения контекста.</summary>
        protected virtual void SaveChanges()
        {
            _context.SaveChanges();
        }

        /// <summary>Проверяет и сохраняет; при exit завершает работу формы.</summary>
        protected virtual bool Save(bool exit)
        {
            try
            {
                if (!IsValidate())
                {
                    return false;
                }
                SaveChanges();
            }
            catch (ApplicationException e)
            {
                _view.ShowMessage("Невозможно сохранить запись: " + e.GetFullMessage(), null, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            if (exit)
            {
                RaiseExecutionFinishedEvent(Model);
            }
            return true;
        }

        /// <summary>Сохранить и закрыть.</summary>
        protected virtual void SaveAndExit()
        {
            Save(true);
        }

        /// <summary>Отменяет правку: новая запись убирается из контекста.</summary>
        protected virtual void Cancel()
        {
            if (Model != null && _context.IsNew(Model))
            {
                Client.DeleteFromLocal(Model);
            }
            RaiseExecutionFinishedEvent(null);
        }

        /// <summary>Сообщает форме о завершении работы.</summary>
        protected void RaiseExecutionFinishedEvent(T item)
        {
            ExecutionFinished?.Invoke(item);
        }

        /// <summary>Присваивает элементы properties доступным для записи свойствам target того же типа (по порядку).</summary>
        protected void LoadProperties(object[] properties, object target)
        {
            var free = target.GetType().GetProperties().Where(p => p.CanWrite && p.GetSetMethod() != null).ToList();
            foreach (var value in (properties ?? new object[0]).Where(v => v != null))
            {
                var property = free.FirstOrDefault(p => p.PropertyType == value.GetType());
                if (property != null)
                {
                    property.SetValue(target, value);
                    free.Remove(property);
                }
            }
        }
    }
}
