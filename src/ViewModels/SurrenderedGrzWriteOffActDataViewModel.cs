/*
 * Lists write-off acts of surrendered special products behind the standard add, edit, show, delete
 * and refresh toolbar. Deletion replaces the base behaviour. It builds a BLL inside its own unit
 * of work, deletes the selected act by Id and shows the result. The list is then reloaded, but
 * only when the BLL reports the act as deleted.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.Core.Data.Extension;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;
using IS.DaldeNia.BLL.SpecialDocument;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Param;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    /// <summary>
    /// Модель представлений для акта списания спецпродуктов
    /// </summary>
    public class SurrenderedGrzWriteOffActDataViewModel :
        AbstractDataViewModel<SurrenderedGrzWriteOffAct, SurrenderedGrzWriteOffActDAO, IDataView<SurrenderedGrzWriteOffAct>>
    {
        #region Поля
        /// <summary>
        /// BLL-слой для работы с сущностью
        /// </summary>
        private SurrenderedGrzWriteOffActBLL surrenderedGrzWriteOffActCRUDBLL;

        /// <summary>
        /// Класс параметров для проверки записи в БД
        /// </summary>
        private BaseParamValidate baseParamValidate;

        #endregion


        #region Свойства

        protected override string DialogBoxContainerTitle { get; set; }

        #endregion


        #region Конструктор

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="executeType">Тип выполнения (добавление, редактирование и т.д.)</param>
        /// <param name="view">Интерфейс List-View</param>
        /// <param name="dialogBoxContainerTitle">Титульник диалоговых окон</param>
        public SurrenderedGrzWriteOffActDataViewModel(DataFormExecuteType executeType, IDataView<SurrenderedGrzWriteOffAct> view, string dialogBoxContainerTitle)
            : base(executeType, view)
        {
            DialogBoxContainerTitle = dialogBoxContainerTitle;

            // Created once and reused by every Delete call.
            baseParamValidate = new BaseParamValidate();
        }

        #endregion


        #region Переопределённые методы

        protected override void CreateToolBar()
        {
            Bars.Clear();

            BarModel mainBar = new BarModel();
            Bars.Add(mainBar);

            mainBar.Commands.Add(AddCommand);
            mainBar.Commands.Add(EditCommand);
            mainBar.Commands.Add(ShowCommand);
            mainBar.Commands.Add(DeleteCommand);
            mainBar.Commands.Add(RefreshCommand);

            ChangeToolbarVisibility();

            OnToolbarCreated();
        }

        protected override void Delete()
        {
            // With no selection, Delete does nothing and shows no message.
            if (SelectedItem == null) return;

            ResultSave res = null;

            // Each delete runs in its own unit of work, disposed at the end of the block, rather
            // than in the view model's context.
            using (UnitOfWork uow = new UnitOfWork(false))
            {
                // Rebuilt on every call so that it is bound to this unit of work. The field keeps
                // the last instance afterwards.
                surrenderedGrzWriteOffActCRUDBLL = new SurrenderedGrzWriteOffActBLL(Current.UserRights, uow);

                res = surrenderedGrzWriteOffActCRUDBLL.DeleteItem(SelectedItem.Id, baseParamValidate, new QueryParamDeserialize(""));

                // Shows the outcome to the user while the unit of work is still open.
                HandleResultSave(res, false);
            }

            // Checked after the unit of work is disposed. A delete that was not saved leaves the
            // list unchanged.
            if (res.IsSaved == true)
            {
                RefreshCollection();
            }
        }

        #endregion
    }
}
