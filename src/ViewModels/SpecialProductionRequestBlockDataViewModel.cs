/*
 * A view model that lists the blocks of a special production request in a grid and lets the user
 * add, edit, show and delete them through the view's edit form. Blocks is the caller's collection,
 * and DataCollection is a view over a copy of it that RefreshCollection rebuilds after each
 * change. Add and Edit hand the edit form a callback that routes the result through
 * RefreshCollectionByType, which keeps one block per subtype. Delete removes nothing itself: it
 * raises BlockDelete for the owner and then refreshes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;
using IS.DaldeNia.UI.SpecialDocument.Views;
using IS.DaldeNia.Core.Data;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public class SpecialProductionRequestBlockDataViewModel : AbstractDataViewModel<SpecialProductionRequestBlock, SpecialProductionRequestBlockDAO, ISpecialProductionRequestBlockDataView>
    {
        private ISpecialProductionRequestBlockDataView View { get; set; }

        public ICollection<SpecialProductionRequestBlock> Blocks { get; private set; }

        public SpecialProductionRequestBlockDataViewModel(ISpecialProductionRequestBlockDataView view, DataFormExecuteType executeType, PersonView currentPerson, ICollection<SpecialProductionRequestBlock> specProductionBlocks)
            : base(view, currentPerson)
        {
            View = view;
            _executeType = executeType;
            Blocks = specProductionBlocks;
            if (Blocks != null)
                DataCollection = new RangeListCollectionView(Blocks.ToList());
            this.CreateToolBar();
        }

        public event EventHandler<BlockDeleteEventArgs> BlockDelete;

        private void OnBlockDelete(SpecialProductionRequestBlock block)
        {
            // The handler is copied to a local so that a subscriber leaving between the null check
            // and the call cannot cause a null invocation.
            var handler = BlockDelete;
            if (handler != null)
            {
                var args = new BlockDeleteEventArgs { Block = block };
                handler(this, args);
            }
        }

        #region Навигационная панель

        /// <summary>
        /// Добавление записи в коллекцию
        /// </summary>
        /// <param name="item">Объект, который должен добавиться в коллекцию</param>
        /// <param name="executeType">Тип манипуляции, добавление или редактирование</param>
        protected void AfterBlockEdit(SpecialProductionRequestBlock item, ExecuteType executeType)
        {
            RefreshCollectionByType(item, executeType);
        }

        protected void RefreshCollectionByType(SpecialProductionRequestBlock item, ExecuteType executeType)
        {
            if (item == null)
                return;
            try
            {
                // An unsaved block gets a TempId one above the highest existing TempId. For
                // example, existing TempIds 0 and 1 give 2. When Blocks is empty or no block has a
                // TempId, the expression yields null and falls back to 0.
                if (item.Id == 0 && !item.TempId.HasValue)
                    item.TempId = (Blocks.OrderByDescending(x => x.TempId).FirstOrDefault()?.TempId + 1) ?? 0;
                // Saved blocks are matched by Id and unsaved ones by TempId. SingleOrDefault
                // throws if two blocks share the key.
                var source = Blocks.SingleOrDefault(x =>
                    (item.Id != 0 && x.Id == item.Id) || (item.Id == 0 && x.TempId == item.TempId));

                // Another block with the same Subtype_Id makes this call show a message and return
                // with nothing changed. The finally part still runs.
                if (Blocks.Any(x => x.Subtype_Id == item.Subtype_Id && ((item.Id != 0 && x.Id != item.Id) || (item.Id == 0 && x.TempId != item.TempId))))
                {
                    _view.ShowMessage($"Тип {item.Subtype.Name} уже есть в заявке.", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // A block that is not found is appended. A found block has its fields copied in
                // place, so the instance held in Blocks stays the same object.
                if (source == null)
                    Blocks.Add(item);
                else
                {
                    source.Amount = item.Amount;
                    source.Subtype = item.Subtype;
                    source.Subtype_Id = item.Subtype_Id;
                }

                RefreshCollection(item);
                // Selection moves to the block with the edited subtype, which the duplicate check
                // above keeps unique.
                DataCollection.MoveCurrentTo(DataCollection.SourceCollection.OfType<SpecialProductionRequestBlock>()
                    .FirstOrDefault(x => x.Subtype_Id == item.Subtype_Id));
            }
            finally
            {
                // Notifications are re-enabled and the parent is told to refresh even after an
                // early return or an exception.
                DataCollection.CollectionChangedEnabled = true;
                OnRefreshParent();
                OnCollectionRefreshed();
            }
        }

        protected override void CreateToolBar()
        {
            Bars.Clear();
            var barModel = new BarModel();
            Bars.Add(barModel);
            //Для определенных форм отображения удаляем сответствующие кнопки на панели инструментов
            if (_executeType == DataFormExecuteType.Add || _executeType == DataFormExecuteType.Edit)
            {
                barModel.Commands.Add(AddCommand);
                barModel.Commands.Add(DeleteCommand);
                barModel.Commands.Add(EditCommand);
                barModel.Commands.Add(ShowCommand);
                barModel.Commands.Add(RefreshCommand);
            }
            ChangeToolbarVisibility();

            OnToolbarCreated();
        }

        protected override void Add()
        {
            ExecuteType exectType = ExecuteType.Add;
            // The form passes its resulting item to this callback, which applies it to Blocks.
            _view.EditForm.Execute(exectType, null, item => AfterBlockEdit(item, exectType));
        }

        protected override void Edit()
        {
            ExecuteType exectType = ExecuteType.Edit;
            // The block to edit is found by the selected item's subtype. Nothing opens when no
            // block matches.
            var row = Blocks.FirstOrDefault(x => x.Subtype_Id == SelectedItem?.Subtype_Id);
            if (row == null) return;
            _view.EditForm.Execute(exectType, row, item => AfterBlockEdit(item, exectType));
        }

        protected override void Show()
        {
            if (SelectedItem == null) return;
            // No callback is passed, so viewing a block cannot change Blocks.
            _view.EditForm.Execute(ExecuteType.Show, SelectedItem, null);
        }

        protected override void Delete()
        {
            if (!CheckCanDeletePaymentDocument())
                return;
            try
            {
                // A block matching the selected subtype is looked up. Nothing is raised when none
                // exists.
                var stationaryContainerItem = Blocks.FirstOrDefault(x => x.Subtype_Id == SelectedItem.Subtype_Id);
                if (stationaryContainerItem == null)
                    return;
                // Removal is left to BlockDelete subscribers. RefreshCollection(null) then
                // rebuilds the grid from whatever Blocks now holds.
                OnBlockDelete(stationaryContainerItem);
                RefreshCollection(null);
            }
            catch (Exception e)
            {
                // Any failure, including one thrown by a subscriber, is shown as a warning instead
                // of propagating.
                _view.ShowMessage(e.Message, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                OnRefreshParent();
                OnCollectionRefreshed();
            }
        }
        #endregion

        protected override void RefreshCollection(SpecialProductionRequestBlock item)
        {
            try
            {
                // The grid is rebuilt from a fresh list copy of Blocks, and the item is passed
                // along. Nothing is rebuilt while Blocks is null.
                if (Blocks != null)
                    CollectionHelper.Refresh(DataCollection, Blocks.ToList(), item);
            }
            finally
            {
                // The finally part re-enables change notifications even when the refresh throws.
                DataCollection.CollectionChangedEnabled = true;
            }
        }

        /// <summary>
        /// Carries the block being deleted to BlockDelete subscribers.
        /// </summary>
        public class BlockDeleteEventArgs : EventArgs
        {
            public SpecialProductionRequestBlock Block { get; set; }
        }
    }
}
