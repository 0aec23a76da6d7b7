/*
 * Holds three bindable collection views, for special documents, waybill items and inspectorates,
 * plus a StartDate and EndDate period. RefreshSpecialDocumentListCollectionView loads the
 * documents of the inspectorate that is current in the inspectorate view. It refills the document
 * view in place, so anything bound to that instance sees the new rows. The first constructor sets
 * the period to run from the start of the current year to now.
 */
using System;
using System.Windows.Data;
using System.Collections.Generic;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Core.Data;


namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public class SpecialDocumentInspectorateDataViewModel : AbstractDataViewModel<Platform.Core.Data.SpecialDocument, SpecialDocumentDAO, IDataView<Platform.Core.Data.SpecialDocument>>
    {
        /// <summary>
        /// Refilled in place by the refresh method rather than replaced, although the public setter
        /// can swap the instance.
        /// </summary>
        private ListCollectionView _specialDocumentListCollectionView = new ListCollectionView(new List<Platform.Core.Data.SpecialDocument>());

        private RangeListCollectionView _waybillItemViewListCollectiobView = new RangeListCollectionView(new List<WaybillItemView>());

        private ListCollectionView _inspectorateListCollectionView = new ListCollectionView(new List<Inspectorate>());

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }
        
        public SpecialDocumentInspectorateDataViewModel(DataFormExecuteType executeType, IDataView<Platform.Core.Data.SpecialDocument> view)
            : base(executeType, view)
        {
            // Sets the period from January 1 of the current year to the current moment; EndDate
            // keeps the time of day from DateTime.Now.
            StartDate = new DateTime(DateTime.Now.Year, 1, 1);
            EndDate = DateTime.Now;
            
            _inspectorateListCollectionView.CommitNew();
        }


        /// <summary>
        /// This constructor leaves StartDate and EndDate at the default DateTime value.
        /// </summary>
        public SpecialDocumentInspectorateDataViewModel(DataFormExecuteType executeType, IDataView<Platform.Core.Data.SpecialDocument> view, long inspectorate_Id)
            : base(executeType, view)
        {
            _inspectorateListCollectionView.CommitNew();;
        }

        public ListCollectionView SpecialDocumentListCollectionView
        {
            get
            {
                return _specialDocumentListCollectionView;
            }
            set
            {
                _specialDocumentListCollectionView = value;
            }
        }

        public RangeListCollectionView WaybillItemViewListCollectionView
        {
            get
            {
                return _waybillItemViewListCollectiobView;
            }
            set
            {
                _waybillItemViewListCollectiobView = value;
            }
        }

        public ListCollectionView InspectorateListCollectionView
        {
            get
            {
                return _inspectorateListCollectionView;
            }
            set
            {
                _inspectorateListCollectionView = value;
            }
        }
        public void RefreshSpecialDocumentListCollectionView()
        {
            // Needs an Inspectorate as the current item; with no current item, reading Id throws
            // NullReferenceException.
            ListCollectionView specialDocumentList = new ListCollectionView(Client.GetByInspectorateId(((Inspectorate)InspectorateListCollectionView.CurrentItem).Id));

            if (specialDocumentList != null)
            {
                // Removes rows one at a time from the front until the view is empty, then appends
                // each fetched document.
                while (SpecialDocumentListCollectionView.Count > 0) 
                {
                    SpecialDocumentListCollectionView.RemoveAt(0);
                }
                
                foreach(var item in specialDocumentList)
                {
                    SpecialDocumentListCollectionView.AddNewItem(item);
                }
                // Ends the add transaction left open by the last AddNewItem call.
                SpecialDocumentListCollectionView.CommitNew();
            }
        }
    }
    
}
