/*
 * Edits a special-production request together with its blocks. On Create the constructor stamps
 * the date, current inspector and a new number, and adds an initial status whose type is read by
 * id 1. The blocks are shown by a nested data view model over Model's own block collection, and
 * its delete event removes blocks from that collection. Save refuses a request without blocks,
 * reloads each block's subtype by id, then leaves the rest to the base save.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.UI.SpecialDocument.Views;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels.SpecialProductionRequestModels
{
    public class SpecialProductionRequestEditViewModel : AbstractEditViewModel<SpecialProductionRequest, SpecialProductionRequestDAO, IEditView>
    {
        /// <summary>
        /// Both DAOs are created on first use with the view model's _context, so their reads and
        /// deletes go through that context.
        /// </summary>
        private SubtypeDAO _subtypeDao;
        private SpecialProductionRequestBlockDAO _blockDao;

        public SpecialProductionRequestEditViewModel(ExecuteType executeType, SpecialProductionRequest item, PersonView person, IEditView view, ISpecialProductionRequestBlockDataView blockView)
            : base(executeType, item, view)
        {
            if (executeType == ExecuteType.Create)
            {
                Model.Date = DateTime.Now;
                Model.Inspector_Id = Current.Inspector.Id;

                Model.Number = Client.GetNewNumber();
            }

            // Only CreateByTemplate is passed on to the blocks; Create and Edit both give Nothing.
            var blockExecuteType = executeType == ExecuteType.CreateByTemplate ? DataFormExecuteType.CreateByTemplate : DataFormExecuteType.Nothing;
            SpecialProductionRequestsViewModel = new SpecialProductionRequestBlockDataViewModel(blockView, blockExecuteType, person, Model.SpecialProductionRequestBlocks);
            SpecialProductionRequestsViewModel.BlockDelete += SpecialProductionRequestsViewModel_BlockDelete;

            if (_executeType == ExecuteType.Create)
            {
                var statusType = GetDAO<SpecialProductionRequestStatusTypeDAO>().GetById(1); // Принято
                if (statusType == null)
                {
                    _view.ShowMessage("Не найден статус \"Принято\" для заявки на спецпродукцию!", MessageBoxButton.OK, MessageBoxImage.Error);
                    // Returning here leaves a new request without any status; the status step is
                    // the last one, so nothing else is skipped.
                    return;
                }
                var newStatus = new SpecialProductionRequestStatus()
                {
                    ChangeDate = DateTime.Now,
                    Inspector_Id = Current.Inspector_Id,
                    SpecialProductionRequestStatusType_Id = statusType.Id,
                    SpecialProductionRequest = Model
                };

                Model.SpecialProductionRequestStatus.Add(newStatus);
            }

        }

        private SubtypeDAO SubtypeDao
        {
            get
            {
                if (_subtypeDao == null)
                    _subtypeDao = new SubtypeDAO(_context);
                return _subtypeDao;
            }
        }

        private SpecialProductionRequestBlockDAO BlockDao
        {
            get
            {
                if (_blockDao == null)
                    _blockDao = new SpecialProductionRequestBlockDAO(_context);
                return _blockDao;
            }
        }

        private void SpecialProductionRequestsViewModel_BlockDelete(object sender, SpecialProductionRequestBlockDataViewModel.BlockDeleteEventArgs e)
        {
            var block = e.Block;
            // An Id of 0 marks a block not yet stored, such as one added in this form, so it is
            // only removed from the collection. A stored block is deleted through BlockDao as soon
            // as the event arrives, before Save.
            if (block.Id != 0)
            {
                BlockDao.Delete(e.Block.Id);
            }
            Model.SpecialProductionRequestBlocks.Remove(block); 
        }

        public SpecialProductionRequestBlockDataViewModel SpecialProductionRequestsViewModel { get;private set; }

        protected override bool Save(bool exit)
        {
            // A request must keep at least one block; returning false stops the save before
            // base.Save runs.
            if (Model.SpecialProductionRequestBlocks.Count == 0)
            {
                _view.ShowMessage("Заявка не содержит блоков.", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            foreach (var sprBlock in Model.SpecialProductionRequestBlocks)
            {
                // Each block with a Subtype_Id gets its Subtype replaced by the one read through
                // SubtypeDao; blocks without one keep their current Subtype.
                if (sprBlock.Subtype_Id != null)
                    sprBlock.Subtype = SubtypeDao.GetById((long)sprBlock.Subtype_Id);
            }

            return base.Save(exit);
        }
    }
}
