/*
 * Lists surrendered special products loaded through SurrenderedGrzDAO. In Select mode the list
 * holds only items not yet written off as of WriteOffDateForSelect, and changing that date reloads
 * it at once. In the other modes it holds all items. Editing and deleting are refused for any item
 * whose stored record already points to a write-off act. Selecting is refused when the item was
 * surrendered after the chosen write-off date.
 */
using System;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.Core.Data.Extension;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    /// <summary>
    /// Модель представлений для списка сданных спецпродуктов
    /// </summary>
    public class SurrenderedGrzDataViewModel :
        AbstractDataViewModel<SurrenderedGrz, SurrenderedGrzDAO, IDataView<SurrenderedGrz>>
    {
        #region Поля

        /// <summary>
        /// Дата списания
        /// </summary>
        private DateTime _writeOffDateForSelect;

        #endregion



        #region Свойства


        /// <summary>
        /// Дата списания
        /// </summary>
        public DateTime WriteOffDateForSelect
        {
            get
            {
                return _writeOffDateForSelect;
            }
            set
            {
                _writeOffDateForSelect = value;
                // Reloads as soon as the date changes, so in Select mode the list always matches
                // the latest date. In other modes the reload still runs, but the date is not used.
                RefreshCollection();
            }
        }

        /// <summary>
        /// May stay null. The refusal messages below then use the overload without a title.
        /// </summary>
        protected override string DialogBoxContainerTitle { get; set; }

        #endregion



        #region Конструктор

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="executeType">Тип выполнения (добавление, редактирование и т.д.)</param>
        /// <param name="view">Интерфейс List-View</param>
        /// <param name="dialogBoxContainerTitle">Титульник диалоговых окон</param>
        public SurrenderedGrzDataViewModel(DataFormExecuteType executeType, IDataView<SurrenderedGrz> view, string dialogBoxContainerTitle)
            : base(executeType, view)
        {
            DialogBoxContainerTitle = dialogBoxContainerTitle;
        }

        #endregion



        #region Переопределённые методы

        protected override void CreateToolBar()
        {
            // Clearing first keeps repeated calls from stacking a second bar of the same commands.
            Bars.Clear();

            BarModel mainBar = new BarModel();
            Bars.Add(mainBar);

            mainBar.Commands.Add(AddCommand);
            mainBar.Commands.Add(EditCommand);
            mainBar.Commands.Add(ShowCommand);
            mainBar.Commands.Add(DeleteCommand);
            mainBar.Commands.Add(RefreshCommand);

            // Runs only after all five commands are in the bar, so it works on the full set.
            ChangeToolbarVisibility();

            OnToolbarCreated();
        }

        protected override void RefreshCollection(SurrenderedGrz item = null)
        {
            // Only Select mode filters by the write-off date. Every other execute type falls
            // through to the full list.
            if (_executeType == DataFormExecuteType.Select)
            {
                CollectionHelper.Refresh(DataCollection, Client.GetNotWriteOff(WriteOffDateForSelect), item);
            }
            else
            {
                CollectionHelper.Refresh(DataCollection, Client.GetAll(), item);
            }

        }

        protected override void AskAndDelete()
        {
            // The write-off check loads the record again by Id from the DAO. It therefore uses the
            // stored state rather than the list item, which may be stale.
            if (SelectedItem != null)
            {
                //Если уже использовали в списании грз запрет
                if (GetDAO<SurrenderedGrzDAO>().GetById(SelectedItem.Id).WriteOffAct_Id != null)
                {
                    string message = "Нельзя удалять списанную спецпродукцию!";

                    // A null title uses the one-argument overload, and a set title is passed along
                    // with the message.
                    if (DialogBoxContainerTitle == null) _view.ShowMessage(message);
                    else _view.ShowMessage(message, DialogBoxContainerTitle);

                    return;
                }
            }
            // Also reached when nothing is selected, leaving that case to the base logic.
            base.AskAndDelete();
        }

        protected override void EditWithCheck()
        {
            if (SelectedItem != null)
            {
                //Если уже использовали в списании грз запрет
                if (GetDAO<SurrenderedGrzDAO>().GetById(SelectedItem.Id).WriteOffAct_Id != null)
                {
                    string message = "Нельзя изменять списанную спецпродукцию!";

                    if (DialogBoxContainerTitle == null) _view.ShowMessage(message);
                    else _view.ShowMessage(message, DialogBoxContainerTitle);

                    return;
                }
            }
            base.EditWithCheck();
        }

        protected override void Select()
        {
            if (SelectedItem != null)
            {
                // The comparison is strict. An item surrendered on 10 March with a write-off date
                // of 5 March is refused. The same date on both passes.
                if (SelectedItem.SurrenderDate > WriteOffDateForSelect)
                {
                    _view.ShowMessage("Нельзя списать ГРЗ датой раньше, чем он был сдан!");
                    return;
                }

                // Nested inside the null check, so with no selection nothing happens and no
                // message is shown.
                base.Select();
            }
        }
        #endregion
    }
}
