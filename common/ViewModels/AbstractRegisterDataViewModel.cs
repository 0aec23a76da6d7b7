using System;
using System.Collections.Generic;
using System.ComponentModel;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;

namespace IS.DaldeNia.UI.Common.ViewModels
{
    /// <summary>
    /// Журнал строк TItem за период; просмотр открывает запись T строки в форме представления.
    /// </summary>
    public abstract class AbstractRegisterDataViewModel<TItem, T, TDAO, TView> : AbstractDataViewModel<TItem, TDAO, TView>
        where TItem : DomainObject, new()
        where T : DomainObject, new()
        where TDAO : BaseDAO<TItem>
        where TView : IDataView<T>
    {
        private DateTime _startDate = new DateTime(DateTime.Today.Year, 1, 1);
        private DateTime _endDate = DateTime.Now;

        /// <summary>Настройка завершена: до этого список не запрашивается.</summary>
        protected bool _initialized;

        /// <summary>Создаёт журнал (сортируемое представление строк) и загружает его.</summary>
        protected AbstractRegisterDataViewModel(TView view)
            : base(DataFormExecuteType.View, view)
        {
            DataCollection = new RangeListCollectionView(new List<TItem>());
            _initialized = true;
            RefreshCollection();
        }

        /// <summary>Начало периода.</summary>
        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; RefreshCollection(); OnPropertyChanged(() => StartDate); }
        }

        /// <summary>Конец периода.</summary>
        public DateTime EndDate
        {
            get { return _endDate; }
            set { _endDate = value; RefreshCollection(); OnPropertyChanged(() => EndDate); }
        }

        /// <summary>Список подразделений для выбора.</summary>
        public ICollectionView InspectorateList { get; set; }

        /// <summary>Вид операции журнала.</summary>
        protected abstract IS.DaldeNia.Core.Data.Consts.PersonOperationPage OperationType { get; }

        /// <summary>Проверка нарушений лица.</summary>
        protected abstract bool CheckPersonViolations();

        /// <summary>Печать журнала.</summary>
        protected abstract void Print();

        /// <summary>Открывает запись текущей строки для просмотра.</summary>
        protected override void Show()
        {
            if (SelectedItem != null)
            {
                _view.EditForm.Execute(ExecuteType.Show, new T { Id = SelectedItem.Id });
            }
        }
    }
}
