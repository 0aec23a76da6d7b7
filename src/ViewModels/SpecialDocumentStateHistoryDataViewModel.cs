/*
 * Shows the status history of one special document, whose id arrives as the single constructor
 * property and is loaded through Client.GetHistory into a RangeListCollectionView. The toolbar
 * offers Edit, except when the form is opened for selection, and Show. RefreshToolBar can add Add
 * and Delete later. SelectedItem turns the current history row into a minimal
 * SpecialDocumentState. After an edit a single row is reloaded by id, and after a deletion the
 * whole history is fetched again.
 */
using System;
using System.Linq;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Result;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;
using IS.DaldeNia.UI.Common.Views;
using IS.DaldeNia.UI.SpecialDocument.Views;
using System.Diagnostics;
using IS.DaldeNia.Platform.Core.Data.Enum;
using System.Windows;
using IS.DaldeNia.Core.Data.Domain.SpecialDocument.Views;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public class SpecialDocumentStateHistoryDataViewModel : AbstractDataViewModel
        <SpecialDocumentState, SpecialDocumentStateDAO, IDataView<SpecialDocumentState>>
    {
         /// <summary>
         /// Id of the document whose history is shown; it stays 0 when properties does not hold
         /// exactly one element.
         /// </summary>
         private long _specilaDocument_Id = 0;

        public SpecialDocumentStateHistoryDataViewModel(IS.DaldeNia.Platform.Core.Data.Enum.DataFormExecuteType executeType, IDataView<SpecialDocumentState> view, object[] properties) : base(executeType, view)
        {
            Trace.Assert(properties != null && properties.Count() == 1, "Не заполнен идентификатор бланка.");
            // The assertion does not guard the cast, so the length is checked again before reading
            // the id.
            if (properties.Length == 1)
                _specilaDocument_Id = (long)properties[0];

            // The history is loaded once here; later changes come in through RefreshCollectionById
            // or the reload after deletion.
            DataCollectionHistory = new RangeListCollectionView(Client.GetHistory(_specilaDocument_Id));
        }

        public RangeListCollectionView DataCollectionHistory
        {
            get;
            set;
        }

        #region AbstractDataViewModel Members

        protected override void CreateToolBar()
        {
            Bars.Clear();
            dataBar = new BarModel();
            Bars.Add(dataBar);
            // In selection mode only Show is offered.
            if (_executeType != DataFormExecuteType.ExecuteForSelect)
                dataBar.Commands.Add(EditCommand);

            dataBar.Commands.Add(ShowCommand);
            ChangeToolbarVisibility();
            base.OnToolbarCreated();
        }
        /// <summary>
        /// Left empty because the history view is refreshed by id in RefreshCollectionById instead.
        /// </summary>
        protected override void RefreshCollection(SpecialDocumentState item) { }
        BarModel dataBar;
       

        protected override void RefreshCollectionById(DomainObject item)
        {
            if(item != null)
            {
                // Fetches the single history row for this document and item id, then swaps it into
                // the collection.
                SpecialDocumentStateHistoryView findedItem = Client.GetByIdHistory(_specilaDocument_Id, item.Id);
                CollectionHelper.RefreshItem(DataCollectionHistory, findedItem);
                OnPropertyChanged(() => DataCollectionHistory);
            }
        }

        #endregion
               

        #region Properties

        public string PasswordAdmin
        {
            get;
            set;
        }

        public bool IsVisibleAdmin
        {
            get;
            set;
        }

        #endregion
      

        public void RefreshToolBar()
        {
            // Requires CreateToolBar to have run first, since it sets dataBar. With Edit present,
            // the bar goes from [Edit, Show] to [Add, Edit, Show] and then to [Add, Edit, Delete,
            // Show]. In selection mode it goes from [Show] to [Add, Show, Delete]. Each call
            // inserts the commands again.
            dataBar.Commands.Insert(0, AddCommand);
            dataBar.Commands.Insert(2, DeleteCommand);
            base.OnToolbarCreated();
        }

        public override SpecialDocumentState SelectedItem
        {
            get 
            {
                if (DataCollectionHistory.CurrentItem != null)
                {
                    var current = DataCollectionHistory.CurrentItem as SpecialDocumentStateHistoryView;
                    // A new object is built from the view row rather than loaded, so only Id and
                    // Inspector.Inspectorate_Id are set.
                    var state = new SpecialDocumentState() { Id = current.Id, Inspector = new Inspector() { Inspectorate_Id = current.Inspectorate_Id } };
                    Trace.Assert(current != null, "Объект коллекции имеет неверный тип.");
                    return state;
                }
                return null;
            }
           
        }

        #region Удаление

        protected override void AskAndDeleteWithCheck()
        {
            base.AskAndDeleteWithCheck();
            // The full history is fetched again after the base delete flow, so the list reflects
            // the database state.
            CollectionHelper.Refresh(DataCollectionHistory, Client.GetHistory(_specilaDocument_Id));
        }

        #endregion Удаление

    }
}
