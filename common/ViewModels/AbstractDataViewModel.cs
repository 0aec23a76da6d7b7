using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common.ViewModels.Controls;

namespace IS.DaldeNia.UI.Common.ViewModels
{
    /// <summary>
    /// Базовая модель списка записей T: коллекция строк, текущая запись, панель команд
    /// (добавить, изменить, удалить, просмотр, обновить), открывающих форму редактирования представления.
    /// </summary>
    public abstract class AbstractDataViewModel<T, TDAO, TView> : ValidationViewModel
        where T : DomainObject, new()
        where TDAO : BaseDAO<T>
        where TView : IView
    {
        private MyCommand _addCommand, _editCommand, _deleteCommand, _showCommand, _refreshCommand;

        /// <summary>Режим открытия списка.</summary>
        protected DataFormExecuteType _executeType;

        /// <summary>Представление.</summary>
        protected TView _view;

        /// <summary>Создаёт модель и загружает список.</summary>
        protected AbstractDataViewModel(DataFormExecuteType executeType, TView view)
            : this(view, null)
        {
            _executeType = executeType;
            IsEditing = !IsSelectMode && executeType != DataFormExecuteType.Read && executeType != DataFormExecuteType.View;
            RefreshCollection();
        }

        /// <summary>Создаёт модель без загрузки (строки задаёт наследник).</summary>
        protected AbstractDataViewModel(TView view, PersonView personForOperation)
        {
            _view = view;
            _context = new UnitOfWork();
            Client = DaoFactory.GetDAO<TDAO>(_context);
            DataCollection = new RangeCollectionView(new List<T>());
            IsEditing = true;
        }

        /// <summary>Панель инструментов построена заново.</summary>
        public event EventHandler ToolbarCreated;

        /// <summary>Запись выбрана (режим выбора).</summary>
        public event Action<T> ItemSelected;

        /// <summary>Родителю нужно обновиться.</summary>
        public event EventHandler RefreshParent;

        /// <summary>Список обновлён.</summary>
        public event EventHandler CollectionRefreshed;

        /// <summary>Строки списка; CurrentItem — текущая строка.</summary>
        public IRangeCollectionView DataCollection { get; protected set; }

        /// <summary>Текущая запись.</summary>
        public virtual T SelectedItem => DataCollection?.CurrentItem as T;

        /// <summary>Есть строки.</summary>
        public bool HasItems => DataCollection != null && !DataCollection.IsEmpty;

        /// <summary>Выбрать текущую запись (режим выбора).</summary>
        public ICommand SelectCommand => new RelayCommand(Select);

        /// <summary>Разрешены добавление, изменение и удаление.</summary>
        protected bool IsEditing { get; set; }

        /// <summary>Список открыт для выбора записи.</summary>
        protected bool IsSelectMode => _executeType == DataFormExecuteType.Select || _executeType == DataFormExecuteType.ExecuteForSelect
                                       || _executeType == DataFormExecuteType.Creating;

        /// <summary>DAO записей на контексте модели.</summary>
        protected TDAO Client { get; }

        /// <summary>Параметры формы редактирования.</summary>
        protected virtual object[] EditFormProperties => new object[0];

        /// <summary>Заголовок сообщений (null — заголовок представления).</summary>
        protected virtual string DialogBoxContainerTitle { get; set; }

        /// <inheritdoc />
        protected override IView MessageView => _view;

        /// <summary>Добавить.</summary>
        protected MyCommand AddCommand => _addCommand ?? (_addCommand = Command(Add, "Добавить", "add2", UserHasRights("IN")));

        /// <summary>Изменить.</summary>
        protected MyCommand EditCommand => _editCommand ?? (_editCommand = Command(EditWithCheck, "Изменить", "note_new", UserHasRights("UP")));

        /// <summary>Удалить.</summary>
        protected MyCommand DeleteCommand => _deleteCommand ?? (_deleteCommand = Command(AskAndDeleteWithCheck, "Удалить", "delete2", UserHasRights("DL")));

        /// <summary>Просмотр.</summary>
        protected MyCommand ShowCommand => _showCommand ?? (_showCommand = Command(Show, "Просмотр", "view", true));

        /// <summary>Обновить.</summary>
        protected MyCommand RefreshCommand => _refreshCommand ?? (_refreshCommand = Command(() => ReloadAndRefresh(SelectedItem), "Обновить", "replace2", true));

        /// <summary>Строит панель инструментов, если её ещё нет (вызывает форма).</summary>
        public void EnsureToolBar()
        {
            if (Bars.Count == 0)
            {
                CreateToolBar();
            }
        }

        /// <summary>Есть ли у пользователя право на таблицу записей.</summary>
        protected bool UserHasRights(string right)
        {
            return Current.UserHasRights(_context.GetTableName<T>(), right);
        }

        /// <summary>Панель: добавить, изменить, удалить, просмотр, обновить.</summary>
        protected virtual void CreateToolBar()
        {
            Bars.Clear();
            var bar = new BarModel();
            Bars.Add(bar);
            bar.Commands.Add(AddCommand);
            bar.Commands.Add(EditCommand);
            bar.Commands.Add(DeleteCommand);
            bar.Commands.Add(ShowCommand);
            bar.Commands.Add(RefreshCommand);
            ChangeToolbarVisibility();
            OnToolbarCreated();
        }

        /// <summary>Скрывает команды правки, когда правка запрещена режимом.</summary>
        protected void ChangeToolbarVisibility()
        {
            foreach (var command in Bars.SelectMany(b => b.Commands))
            {
                if (command != null && (command == _addCommand || command == _editCommand || command == _deleteCommand))
                {
                    command.IsVisible = IsEditing;
                }
            }
        }

        /// <summary>Сообщает представлению о новой панели.</summary>
        protected void OnToolbarCreated()
        {
            ToolbarCreated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Новая запись в форме редактирования.</summary>
        protected virtual void Add()
        {
            EditForm?.Execute(ExecuteType.Add, null, ReloadAndRefreshRow, EditFormProperties);
        }

        /// <summary>Изменение текущей записи.</summary>
        protected virtual void Edit()
        {
            if (SelectedItem != null)
            {
                EditForm?.Execute(ExecuteType.Edit, SelectedItem, ReloadAndRefreshRow, EditFormProperties);
            }
        }

        /// <summary>Просмотр текущей записи.</summary>
        protected virtual void Show()
        {
            if (SelectedItem != null)
            {
                EditForm?.Execute(ExecuteType.Show, SelectedItem, null, EditFormProperties);
            }
        }

        /// <summary>Удаляет текущую запись; ошибка показывается предупреждением.</summary>
        protected virtual void Delete()
        {
            try
            {
                Client.DeleteAndCommit(SelectedItem);
                RefreshCollection();
            }
            catch (Exception ex)
            {
                _view.ShowMessage(ex.Message, DialogBoxContainerTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>Изменение после проверки.</summary>
        protected virtual void EditWithCheck()
        {
            if (SelectedItem != null && CheckCanEdit(SelectedItem))
            {
                Edit();
            }
        }

        /// <summary>Удаление после проверки.</summary>
        protected virtual void AskAndDeleteWithCheck()
        {
            if (SelectedItem != null && CheckCanEdit(SelectedItem))
            {
                AskAndDelete();
            }
        }

        /// <summary>Удаление после подтверждения.</summary>
        protected virtual void AskAndDelete()
        {
            if (SelectedItem != null && _view.ShowMessage("Удалить выбранную запись?", DialogBoxContainerTitle,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Delete();
            }
        }

        /// <summary>Передаёт текущую запись форме, открытой для выбора.</summary>
        protected virtual void Select()
        {
            if (SelectedItem != null && IsSelectMode)
            {
                ItemSelected?.Invoke(SelectedItem);
            }
        }

        /// <summary>Можно ли изменять и удалять запись.</summary>
        protected virtual bool CheckCanEdit(DomainObject obj)
        {
            return obj != null;
        }

        /// <summary>Можно ли удалить текущую запись: выбрана и есть право удаления.</summary>
        protected bool CheckCanDeletePaymentDocument()
        {
            return SelectedItem != null && UserHasRights("DL");
        }

        /// <summary>Перезагружает список.</summary>
        protected void RefreshCollection()
        {
            RefreshCollection(null);
        }

        /// <summary>Перечитывает записи из хранилища и делает item текущим.</summary>
        protected virtual void RefreshCollection(T item)
        {
            Client.Load();
            CollectionHelper.Refresh(DataCollection, Client.GetAll(), item);
        }

        /// <summary>Перечитывает запись item.Id и заменяет её строку (или добавляет).</summary>
        protected virtual void RefreshCollectionById(DomainObject item)
        {
            if (item == null)
            {
                return;
            }
            var row = Client.GetById(item.Id);
            if (row != null && DataCollection.SourceCollection.OfType<DomainObject>().Any(x => x.Id == row.Id))
            {
                CollectionHelper.RefreshItem(DataCollection, row);
            }
            else
            {
                RefreshCollection(row);
            }
        }

        /// <summary>Сообщает родителю об изменении.</summary>
        protected void OnRefreshParent()
        {
            RefreshParent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Сообщает об обновлении списка.</summary>
        protected void OnCollectionRefreshed()
        {
            CollectionRefreshed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Перечитывает записи T из хранилища (их сохранила другая форма) и обновляет список.</summary>
        private void ReloadAndRefresh(T item)
        {
            Client.Load();
            RefreshCollection(item);
        }

        /// <summary>После формы редактирования: перечитывает хранилище и строку сохранённой записи.</summary>
        private void ReloadAndRefreshRow(T item)
        {
            Client.Load();
            RefreshCollectionById(item);
        }

        private IExecutableForm<T> EditForm => (_view as IDataView<T>)?.EditForm;

        private static MyCommand Command(Action action, string caption, string icon, bool canExecute)
        {
            return new MyCommand(action, canExecute)
            {
                Caption = caption,
                LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/" + icon + "_32.png"),
                SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/" + icon + "_16.png")
            };
        }
    }
}
