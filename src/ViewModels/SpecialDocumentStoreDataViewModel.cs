/*
 * Runs the special document store screen. It loads block remains for the region and for
 * inspectorates, loads the individual documents of one inspectorate, searches documents across
 * inspectorates, and runs status actions on the selected rows. Client and DAO queries run either
 * on a pool thread started by RefreshCollection or on the thread that changes a selection. The
 * loaded lists reach the RangeListCollectionView properties through the Dispatcher. The
 * _initialization flag stays false for the whole constructor, so the selection setters load
 * nothing until setup ends. The list tab and the search tab each have their own toolbar, handlers,
 * picked-row scan and grid events, and they share one password check per instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;
using IS.DaldeNia.UI.SpecialDocument.Views;
using IS.DaldeNia.UI.Stealing.Infrastructure;
using IS.DaldeNia.UI.Stealing.Infrastructure.Search;
using IS.DaldeNia.UI.Stealing.ViewModels;

using System.Windows.Threading;
using IS.DaldeNia.UI.Common;
using System.Windows.Forms;
using IS.DaldeNia.Platform.Encryption;
using IS.DaldeNia.UI.SpecialDocument.Infrastructure.NoUsmtReleFolder;
using IS.DaldeNia.UI.SpecialDocument.Infrastructure.SpoiledReleFolder;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    /// <summary>
    /// The third generic argument is the view interface; ShowMessage, PasswordForm, the history
    /// form and the waybill forms are all reached through _view.
    /// </summary>
    public class SpecialDocumentStoreDataViewModel : AbstractDataViewModel
            <Platform.Core.Data.SpecialDocument, SpecialDocumentDAO, ISpecialDocumentStore>
    {
        /// <summary>
        /// Holds the list tab's toolbar models. The metadata default is null, so the constructor
        /// must assign a collection before CreateToolBarSpecialDocument calls Add on it.
        /// </summary>
        public static readonly DependencyProperty BarSpecialDocumentProperty = 
            DependencyProperty.Register("BarSpecialDocument", typeof (ObservableCollection<BarModel>), 
            typeof (SpecialDocumentStoreDataViewModel), new PropertyMetadata(null));
        public ObservableCollection<BarModel> BarSpecialDocument
        {
            get { return (ObservableCollection<BarModel>) GetValue(BarSpecialDocumentProperty); }
            set { SetValue(BarSpecialDocumentProperty, value); }
        }

        /// <summary>
        /// Search tab toolbar models, filled by CreateToolBarSearchSpecialDocument after the
        /// constructor assigns an empty collection.
        /// </summary>
        public static readonly DependencyProperty BarSearchSpecialDocumentProperty =
            DependencyProperty.Register("BarSearchSpecialDocument", typeof(ObservableCollection<BarModel>),
            typeof(SpecialDocumentStoreDataViewModel), new PropertyMetadata(null));
        public ObservableCollection<BarModel> BarSearchSpecialDocument
        {
            get { return (ObservableCollection<BarModel>)GetValue(BarSearchSpecialDocumentProperty); }
            set { SetValue(BarSearchSpecialDocumentProperty, value); }
        }
        /// <summary>
        /// _startDate and _endDate bound the document list and remains queries and the row re-reads
        /// done by History and UndoIssue.
        /// </summary>
        private DateTime _endDate;
        /// <summary>
        /// Stays false until the constructor has set the dates, views and selections. The selection
        /// setters, RefreshAllSpecialDocumentListCollectionView and RefreshCollection all load
        /// nothing while it is false.
        /// </summary>
        private bool _initialization;      
        /// <summary>
        /// Inspectorate whose documents fill SpecialDocumentListCollectionView; its setter reloads
        /// that list.
        /// </summary>
        private Inspectorate _selectedInspectorateBlanks;
        /// <summary>
        /// Inspectorate whose block remains are shown. Null means region-level remains plus remains
        /// of all inspectorates.
        /// </summary>
        private Inspectorate _selectedInspectorateRemiens;
        private DateTime _startDate;
        /// <summary>
        /// _startDateSearch and _endDateSearch limit only the search tab and its row re-reads,
        /// never the list or remains loads.
        /// </summary>
        private DateTime _startDateSearch;
        private DateTime _endDateSearch;
        private String _searchSpecialDocumentName;
        private String _searchSpecialDocumentSerie;
        private String _searchSpecialDocumentNumber;
        /// <summary>
        /// When null, no state filter is applied: the search passes null instead of the state's
        /// Name.
        /// </summary>
        private SpecialDocumentStateType _searchSpecialDocumentStateType;
        private String _searchSpecialDocumentWaybillNumber;
        private String _searchSpecialDocumentRegionWaybillNumber;
        /// <summary>
        /// When null, the search queries every inspectorate in
        /// InspectorateSearchResultListCollectionView in turn.
        /// </summary>
        private Inspectorate _searchSpecialDocumentInspectorate;
        /// <summary>
        /// Set after the support password is accepted. It is never reset, so the prompt appears at
        /// most once for this instance, whichever tab asks first.
        /// </summary>
        private bool isAdminOperationsAllowed;


        /// <summary>
        /// Each search filter below only stores its value and raises a change notice. The values
        /// are read when StartSearch runs, not when they change.
        /// </summary>
        public Inspectorate SearchSpecialDocumentInspectorate
        {
            get { return _searchSpecialDocumentInspectorate; }
            set
            {
                _searchSpecialDocumentInspectorate = value; OnPropertyChanged(() => SearchSpecialDocumentInspectorate);
            }
        }

        public String SearchSpecialDocumentName
        {
            get { return _searchSpecialDocumentName; }
            set
            {
                _searchSpecialDocumentName = value; OnPropertyChanged(() => SearchSpecialDocumentName);
            }
        }

        public String SearchSpecialDocumentSerie
        {
            get { return _searchSpecialDocumentSerie; }
            set
            {
                _searchSpecialDocumentSerie = value; OnPropertyChanged(() => SearchSpecialDocumentSerie);
            }
        }

        public String SearchSpecialDocumentNumber
        {
            get { return _searchSpecialDocumentNumber; }
            set
            {
                _searchSpecialDocumentNumber = value; OnPropertyChanged(() => SearchSpecialDocumentNumber);
            }
        }

        public SpecialDocumentStateType SearchSpecialDocumentStateType
        {
            get { return _searchSpecialDocumentStateType; }
            set
            {
                _searchSpecialDocumentStateType = value; OnPropertyChanged(() => SearchSpecialDocumentStateType);
            }
        }

        public String SearchSpecialDocumentWaybillNumber
        {
            get { return _searchSpecialDocumentWaybillNumber; }
            set
            {
                _searchSpecialDocumentWaybillNumber = value; OnPropertyChanged(() => SearchSpecialDocumentWaybillNumber);
            }
        }

        public String SearchSpecialDocumentRegionWaybillNumber
        {
            get { return _searchSpecialDocumentRegionWaybillNumber; }
            set
            {
                _searchSpecialDocumentRegionWaybillNumber = value; OnPropertyChanged(() => SearchSpecialDocumentRegionWaybillNumber);
            }
        }

        public DateTime StartDateSearch
        {
            get { return _startDateSearch; }
            set
            {
                // The start is clamped to midnight and the end to the last moment of its day, so a
                // range covers whole days. For example, picking 5 March to 7 March gives 05.03
                // 00:00 through 07.03 23:59:59.9999999.
                DateTime newValue = new DateTime(value.Year, value.Month, value.Day, 0, 0, 0);
                _startDateSearch = newValue; OnPropertyChanged(() => StartDateSearch);
            }
        }

        public DateTime EndDateSearch
        {
            get { return _endDateSearch; }
            set
            {
                // AddTicks(-1) keeps the end inside the chosen day, so the value never reaches the
                // next day's midnight.
                DateTime newValue = new DateTime(value.Year, value.Month, value.Day).AddDays(1).AddTicks(-1);
                _endDateSearch = newValue; OnPropertyChanged(() => EndDateSearch);
            }
        }
        /// <summary>
        /// isRegion decides whether the remains tab starts region-wide. The order of steps matters.
        /// The dates, views and sort orders are set before the selected inspectorates, and
        /// _initialization is set only after that. As a result the selection setters run with the
        /// flag false, and the first load happens once, through RefreshCollection.
        /// </summary>
        public SpecialDocumentStoreDataViewModel(Platform.Core.Data.Enum.DataFormExecuteType executeType, ISpecialDocumentStore view,bool isRegion) 
            : base(executeType, view)
        { 
            // Default list range is 1 January of the current year to the end of today. For a run
            // on 15 June this gives 01.01 00:00 to 15.06 23:59:59.9999999, because the EndDate
            // setter extends Now to the end of its day.
            StartDate = new DateTime(DateTime.Now.Year, 1, 1, 0, 0, 0);
            EndDate = DateTime.Now;

            // The search range gets the same default. Both values pass through the clamping
            // setters, which also raise change notices.
            StartDateSearch = new DateTime(DateTime.Now.Year, 1, 1, 0, 0, 0);  
            EndDateSearch = DateTime.Now;
            
            IsRegion = isRegion;
            // The document-list and search selectors get every inspectorate from GetAll, while the
            // remains selector is built from GetAllWithoutZeroInspectorate.
            InspectorateBlanksListCollectionView = new RangeListCollectionView(GetDAO<InspectorateDAO>().GetAll());
            InspectorateSearchResultListCollectionView = new RangeListCollectionView(GetDAO<InspectorateDAO>().GetAll());
            // The document and remains views start empty and are filled only by the loads started
            // later.
            SpecialDocumentBlockListCollectionView = new RangeListCollectionView(new List<Core.Data.StorageRemainsView>());
            SpecialDocumentBlockOnInspectionsListCollectionView = new RangeListCollectionView(new List<Core.Data.StorageRemainsView>());
            SpecialDocumentListCollectionView = new RangeListCollectionView(new List<Core.Data.SpecialDocumentView>());
            SpecialDocumentSearchResultListCollectionView = new RangeListCollectionView(new List<Core.Data.SpecialDocumentView>());
            SpecialDocumentStateTypeListCollectionView = new RangeListCollectionView(GetDAO<SpecialDocumentStateTypeDAO>().GetAll());
            InspectorateRemiensListCollectionView = new RangeListCollectionView(GetDAO<InspectorateDAO>().GetAllWithoutZeroInspectorate());

            // Documents are ordered by name, serie, number and then inspectorate code. The two
            // remains views below sort by block start and end number instead of a single number.
            SpecialDocumentListCollectionView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            SpecialDocumentListCollectionView.SortDescriptions.Add(new SortDescription("Serie", ListSortDirection.Ascending));
            SpecialDocumentListCollectionView.SortDescriptions.Add(new SortDescription("Number", ListSortDirection.Ascending));
            SpecialDocumentListCollectionView.SortDescriptions.Add(new SortDescription("InspectorateCode", ListSortDirection.Ascending));

            SpecialDocumentBlockListCollectionView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            SpecialDocumentBlockListCollectionView.SortDescriptions.Add(new SortDescription("Serie", ListSortDirection.Ascending));
            SpecialDocumentBlockListCollectionView.SortDescriptions.Add(new SortDescription("StartNumber", ListSortDirection.Ascending));
            SpecialDocumentBlockListCollectionView.SortDescriptions.Add(new SortDescription("EndNumber", ListSortDirection.Ascending));
            SpecialDocumentBlockListCollectionView.SortDescriptions.Add(new SortDescription("CodeInspectionName", ListSortDirection.Ascending));

            SpecialDocumentBlockOnInspectionsListCollectionView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            SpecialDocumentBlockOnInspectionsListCollectionView.SortDescriptions.Add(new SortDescription("Serie", ListSortDirection.Ascending));
            SpecialDocumentBlockOnInspectionsListCollectionView.SortDescriptions.Add(new SortDescription("StartNumber", ListSortDirection.Ascending));
            SpecialDocumentBlockOnInspectionsListCollectionView.SortDescriptions.Add(new SortDescription("EndNumber", ListSortDirection.Ascending));
            SpecialDocumentBlockOnInspectionsListCollectionView.SortDescriptions.Add(new SortDescription("CodeInspectionName", ListSortDirection.Ascending));

            SpecialDocumentSearchResultListCollectionView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            SpecialDocumentSearchResultListCollectionView.SortDescriptions.Add(new SortDescription("Serie", ListSortDirection.Ascending));
            SpecialDocumentSearchResultListCollectionView.SortDescriptions.Add(new SortDescription("Number", ListSortDirection.Ascending));
            SpecialDocumentSearchResultListCollectionView.SortDescriptions.Add(new SortDescription("InspectorateCode", ListSortDirection.Ascending));

            // Picks the user's own inspectorate (Current.Inspectorate_Id) for the document list. A
            // region user gets a null remains selection, which loads region and all-inspectorate
            // remains; any other user gets the same inspectorate. If no entry matches, both
            // selections stay null: the document list loads nothing and the remains load
            // region-wide.
            foreach (Inspectorate inspectorate in InspectorateBlanksListCollectionView)
            {
                if (inspectorate.Id == Current.Inspectorate_Id)
                {
                    SelectedInspectorateBlanks = inspectorate;
                    if (IsRegion)
                    {
                        SelectedInspectorateRemiens = null;
                    }
                    else
                    {
                       SelectedInspectorateRemiens = inspectorate;
                    }
                    
                }
            }

            // The toolbar collections are assigned before the builders run, because the builders
            // add to them.
            BarSpecialDocument = new ObservableCollection<BarModel>();
            CreateToolBarSpecialDocument();

            BarSearchSpecialDocument = new ObservableCollection<BarModel>();
            CreateToolBarSearchSpecialDocument();

            // The flag is set only here, so the constructor loads data only through the call
            // below.
            _initialization = true;
            RefreshCollection();
        }

        public RangeListCollectionView InspectorateBlanksListCollectionView { get; set; }
        public RangeListCollectionView InspectorateRemiensListCollectionView { get; set; }
        public RangeListCollectionView InspectorateSearchResultListCollectionView { get; set; }
        public RangeListCollectionView SpecialDocumentStateTypeListCollectionView { get; set; }

        /// <summary>
        /// Reads region option 27 on each access, with no caching. The result is true only when its
        /// ValueData is exactly "1".
        /// </summary>
        public Boolean IsCentralStore
        {
            get {
                return GetDAO<RegionOptionDAO>().Get(27).ValueData == "1" ? true : false;
            }
        }

        /// <summary>
        /// Assigned from the constructor argument before the inspectorate loop reads it.
        /// </summary>
        public Boolean IsRegion { get; set; }

        /// <summary>
        /// Setting it after initialization reloads the document list on the setting thread. The
        /// Client query runs there, and only the grid update is queued to the Dispatcher.
        /// </summary>
        public Inspectorate SelectedInspectorateBlanks
        {
            get
            {
                return _selectedInspectorateBlanks;
            }
            set
            {
                _selectedInspectorateBlanks = value;
                if(_initialization)
                RefreshSpecialDocumentListCollectionView(null);
            }
        }

        /// <summary>
        /// Setting it after initialization reloads the remains. Null switches to region-wide data;
        /// any other value loads that inspectorate only.
        /// </summary>
        public Inspectorate SelectedInspectorateRemiens
        {
            get
            {
                return _selectedInspectorateRemiens;
            }
            set
            {
                _selectedInspectorateRemiens = value;
                if (_initialization)
                RefreshAllSpecialDocumentListCollectionView();
            }
        }

        /// <summary>
        /// Refilled from GetStorageRemainsRegion only when no remains inspectorate is selected;
        /// otherwise it keeps its last contents.
        /// </summary>
        public RangeListCollectionView SpecialDocumentBlockListCollectionView { get; set; }

        /// <summary>
        /// Refilled either with the remains of all inspectorates or with those of
        /// SelectedInspectorateRemiens.
        /// </summary>
        public RangeListCollectionView SpecialDocumentBlockOnInspectionsListCollectionView { get; set; }

        /// <summary>
        /// Documents of SelectedInspectorateBlanks. History, UndoIssue, Spoiled and NoUSMT_DO work
        /// on its CurrentItem or on its rows with Pick set.
        /// </summary>
        public RangeListCollectionView SpecialDocumentListCollectionView { get; set; }

        /// <summary>
        /// Filled only by RefreshSpecialDocumentSearchResultListCollectionView; the ss handlers
        /// work on its CurrentItem and Pick flags.
        /// </summary>
        public RangeListCollectionView SpecialDocumentSearchResultListCollectionView { get; set; }

        /// <summary>
        /// The setter keeps the date and drops the time. Unlike the search dates, no change notice
        /// is raised here.
        /// </summary>
        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                DateTime newValue = new DateTime(value.Year, value.Month, value.Day,0,0,0);
                
                _startDate = newValue;
            }
        }

        /// <summary>
        /// The value is clamped to the last tick of the given day, the same way as EndDateSearch.
        /// </summary>
        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                DateTime newValue = new DateTime(value.Year, value.Month, value.Day).AddDays(1).AddTicks(-1);
                _endDate = newValue;
            }
        }

        #region CommandToolbar
        /// <summary>
        /// Each get builds a new command object; the toolbar keeps the instance that was created
        /// when it was built.
        /// </summary>
        private MyParentCommand HistoryCommand
        {
            get
            {
                return new MyParentCommand(MyParentCommandType.None, History)
                {
                    Caption = "История статусов",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/history_32.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/history_16.png")
                };
            }
        }

        /// <summary>
        /// Passes UserHasRights("UP") as the third argument, as UndoIssue and NoUsmt do. History
        /// and CheckAll are built without it.
        /// </summary>
        private MyParentCommand SpoiledCommand
        {
            get
            {
                return new MyParentCommand(MyParentCommandType.None, Spoiled,UserHasRights("UP"))
                {
                    Caption = "В статус \"Испорчен\"/Откат статуса \"Испорчен\"",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/document_error_32.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/document_error_16.png")
                };
            }
        }

        private MyParentCommand UndoIssueCommand
        {
            get
            {
                return new MyParentCommand(MyParentCommandType.None, UndoIssue, UserHasRights("UP"))
                {
                    Caption = "Откат выдачи",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/undo_32.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons32/undo_32.png")
                };
            }
        }

        private MyParentCommand NoUsmtCommand
        {
            get
            {
                return new MyParentCommand(MyParentCommandType.None, NoUSMT_DO, UserHasRights("UP"))
                {
                    Caption = "Изменить статус - \"Передавать в УСМТ\" на противоположный",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/data_ok_32.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/data_ok_16.png")
                };
            }
        }

        private MyParentCommand CheckAllCommand
        {
            get
            {
                return new MyParentCommand(MyParentCommandType.None, CheckAll)
                {
                    Caption = "Выбрать все видимые\\убрать выбор с видимых",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/checks_32.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/checks_16.png")
                };
            }
        }

        /// <summary>
        /// Only raises EventToSelectVisible. Setting the Pick flags of the visible rows is left to
        /// the subscriber, and nothing happens if there is no subscriber.
        /// </summary>
        private void CheckAll()
        {
            if (EventToSelectVisible != null)
            {
                EventToSelectVisible();
            }
        }
        /// <summary>
        /// Both events are raised by this class and handled by the list tab's grid; the search tab
        /// has its own pair.
        /// </summary>
        public event Action EventToSelectVisible;
        public event Action EventToRefreshGrid;

        #endregion
        /// <summary>
        /// For a document of the user's own inspectorate, opens the status history with
        /// DataFormExecuteType.None and then re-reads that row into the list. For another
        /// inspectorate's document, opens the form with Clone and re-reads nothing. With no current
        /// row, only a message is shown.
        /// </summary>
        public void History()
        {
            if (((CollectionView)SpecialDocumentListCollectionView).CurrentItem != null)
                {
                if (((Core.Data.SpecialDocumentView)((CollectionView)SpecialDocumentListCollectionView).CurrentItem).Inspectorate_Id == Current.Inspectorate_Id)
                {
                    // Only NotImplementedException is caught and shown as a message; any other
                    // exception leaves the method.
                    try
                    {
                        Core.Data.SpecialDocumentView newitem;
                        Core.Data.SpecialDocumentView item = (Core.Data.SpecialDocumentView)((CollectionView)SpecialDocumentListCollectionView).CurrentItem;
                        Core.Data.SpecialDocumentView item2 = (Core.Data.SpecialDocumentView)((CollectionView)SpecialDocumentListCollectionView).CurrentItem;
                        _view.SpecialDocumentStateHistory.Execute(DataFormExecuteType.None, null, item2.Id);
                        // Main users re-read the row across the whole region, others within
                        // SelectedInspectorateBlanks. Both use the StartDate to EndDate range.
                        if (Current.IsMain)
                        {
                            newitem = GetDAO<SpecialDocumentDAO>().GetSpecialDocumentViewRegion(StartDate, EndDate, item2.Id);
                        }
                        else
                        {
                            newitem = GetDAO<SpecialDocumentDAO>().GetSpecialDocumentView(SelectedInspectorateBlanks.Id, StartDate, EndDate, item2.Id);
                        }
                        // A null result means the document no longer falls in the list's range or
                        // inspectorate, so the row is removed instead of updated.
                        if (newitem != null)
                        {
                            CollectionHelper.RefreshItem(SpecialDocumentListCollectionView, newitem);
                        }
                        else
                        {
                            SpecialDocumentListCollectionView.Remove(item);
                        }
                        OnPropertyChanged(() => SpecialDocumentListCollectionView);
                    }
                    catch (NotImplementedException ex)
                    {
                        _view.ShowMessage(ex.Message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    Core.Data.SpecialDocumentView item = (Core.Data.SpecialDocumentView)((CollectionView)SpecialDocumentListCollectionView).CurrentItem;
                    // For another inspectorate's row the history form is opened in Clone mode, and
                    // the row in the list is left unchanged.
                    _view.SpecialDocumentStateHistory.Execute(DataFormExecuteType.Clone, null, item.Id);
                    return;
                }
            }
            else
            {
                _view.ShowMessage("Не выбрана запись", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Opens the inspectorate waybill of the current remains row in Edit or Read mode. Main
        /// users may edit only when dopRight is set, the block is not marked as created, and
        /// GetBusy returns false; a busy waybill is refused. Other users may edit only their own
        /// inspectorate's waybill, with dopRight unset and the block marked as created. Every other
        /// case opens the waybill read-only. Each form's callback reloads all collections through
        /// RefreshCollection.
        /// </summary>
        public void OpenWayBillInspectorateStore()
        {
            if (((CollectionView)SpecialDocumentBlockOnInspectionsListCollectionView).CurrentItem != null)
            {
                var current = ((CollectionView)SpecialDocumentBlockOnInspectionsListCollectionView).CurrentItem as Core.Data.StorageRemainsView;

                // dopRight is true only when region option 27 equals "1". This is the same test as
                // IsCentralStore, but it is read through a new UnitOfWork.
                var dopRight = new RegionOptionDAO(new UnitOfWork(false)).Get(27).ValueData == "1";

                // SpecialDocumentBlockId and WayBill_Id are read with .Value, so the current row
                // must carry both.
                var isCreated =
                    GetDAO<SpecialDocumentBlockDAO>()
                        .GetIsCreatedInspectorate(current.SpecialDocumentBlockId.Value);

                // Tells the waybill form which type to use: Created when GetIsCreatedInspectorate
                // returned true, GetFromRegion otherwise.
                object[] args = new object[] { isCreated ? Core.Data.Enum.ReceiptInvoiceWayBillType.Created : Core.Data.Enum.ReceiptInvoiceWayBillType.GetFromRegion };

                // Example: a main user with option 27 = "1" and a block that is not marked as
                // created gets the warning and the Edit form, provided the waybill is not busy.
                // The same user with option 27 = "0" gets Read.
                if (Current.IsMain)
                {
                    if (dopRight && !isCreated)
                    {
                        // When GetBusy returns false, the warning is shown first and then the Edit
                        // form opens. When it returns true, only the refusal message is shown.
                        if (
                            !GetDAO<InspectorateReceiptInvoiceWayBillDAO>().GetBusy(
                                current.WayBill_Id.Value))
                        {
                            _view.ShowMessage(
                                "ВНИМАНИЕ!!!\nОшибочное изменение данного документа можен привести к нарушение отчетности!!!",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                            _view.InspectorateWayBillEditForm.Execute(ExecuteType.Edit,
                                new InspectorateReceiptInvoiceWaybill { Id = current.WayBill_Id.Value },
                                (InspectorateReceiptInvoiceWaybill item) =>
                                {
                                    RefreshCollection();
                                }
                                , args);
                        }
                        else
                            _view.ShowMessage(
                                "ВНИМАНИЕ!!!\nИз данной накладной уже выданы,списаны или испорчены бланки.Изменение запрещено!!!",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                        _view.InspectorateWayBillEditForm.Execute(ExecuteType.Read,
                            new InspectorateReceiptInvoiceWaybill { Id = current.WayBill_Id.Value },
                            (InspectorateReceiptInvoiceWaybill item) => { RefreshCollection(); }, args);
                }
                else
                {
                    // Example: a non-main user on a row of their own inspectorate, with option 27
                    // unset and a block marked as created, gets Edit. A row of another
                    // inspectorate always opens in Read mode.
                    if (current.Inspectorate_Id == Current.Inspectorate_Id && !dopRight && isCreated)
                    {
                        _view.ShowMessage(
                            "ВНИМАНИЕ!!!\nОшибочное изменение данного документа можен привести к нарушение отчетности!!!",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        _view.InspectorateWayBillEditForm.Execute(ExecuteType.Edit,
                            new InspectorateReceiptInvoiceWaybill { Id = current.WayBill_Id.Value }, 
                            (InspectorateReceiptInvoiceWaybill item) => { RefreshCollection(); }, args);
                    }
                    else
                        _view.InspectorateWayBillEditForm.Execute(ExecuteType.Read,
                            new InspectorateReceiptInvoiceWaybill { Id = current.WayBill_Id.Value },
                            (InspectorateReceiptInvoiceWaybill item) => { RefreshCollection(); }, args);
                }   
            }
        }

        /// <summary>
        /// Opens the regional waybill of the current region remains row for editing. If
        /// GetChildWayBill reports child waybills, only a message is shown and no form opens. This
        /// method has no read-only path.
        /// </summary>
        public void OpenWayBillRegionStore()
        {
            // Does nothing when no row is current.
            if (((CollectionView)SpecialDocumentBlockListCollectionView).CurrentItem != null)
            {
                var current = ((CollectionView)SpecialDocumentBlockListCollectionView).CurrentItem as Core.Data.StorageRemainsView;
                
                if (GetDAO<RegionReceiptInvoiceWaybillDAO>().GetChildWayBill(current.WayBill_Id.Value))
                {
                    _view.ShowMessage("Невозможно изменить,так как блоки из этой накладной\nвыданы в инспекции!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    _view.RegionWayBillEditForm.Execute(Platform.Core.Data.Enum.ExecuteType.Edit,
                        new RegionReceiptInvoiceWaybill { Id = current.WayBill_Id.Value },
                        (RegionReceiptInvoiceWaybill item) => { RefreshCollection(); });
                }
            }
        }

        /// <summary>
        /// Applies the same rule as OpenWayBillInspectorateStore to a single document row. Main
        /// users get one extra case: a document with no inspectorate waybill is handled through its
        /// regional waybill.
        /// </summary>
        public void OpenWayBillSpecialDocumentStore()
        {
            
            if (((CollectionView) SpecialDocumentListCollectionView).CurrentItem != null)
            {
                var current = ((CollectionView)SpecialDocumentListCollectionView).CurrentItem as Core.Data.SpecialDocumentView;
                
                var dopRight = new RegionOptionDAO(new UnitOfWork(false)).Get(27).ValueData == "1";

                // With no WayBill_Id, isCreated is false without any DAO call. In the main-user
                // branch below, !isCreated therefore always holds, and dopRight alone decides.
                var isCreated = current.WayBill_Id.HasValue
                                    ? GetDAO<SpecialDocumentBlockDAO>().GetIsCreatedInspectorate(
                                        current.SpecialDocumentBlockId.Value)
                                    : false;

                object[] args = new object[] { isCreated?Core.Data.Enum.ReceiptInvoiceWayBillType.Created
                    :Core.Data.Enum.ReceiptInvoiceWayBillType.GetFromRegion  };

                if (Current.IsMain)
                {
                    // No inspectorate waybill: main users may edit the regional waybill only with
                    // dopRight and only when it has no child waybills. Without dopRight, a message
                    // refuses the change.
                    if (!current.WayBill_Id.HasValue)
                    {
                        if (!isCreated && dopRight)
                        {
                            if (
                                GetDAO<RegionReceiptInvoiceWaybillDAO>()
                                    .GetChildWayBill(current.RegionWayBill_Id.Value))
                            {
                                _view.ShowMessage(
                                    "Невозможно изменить,так как блоки из этой накладной\nвыданы в инспекции!",
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                return;
                            }
                            // RegionWayBill_Id is read with .Value here, so this path needs it
                            // set.
                            _view.RegionWayBillEditForm.Execute(Platform.Core.Data.Enum.ExecuteType.Edit,
                            new RegionReceiptInvoiceWaybill { Id = current.RegionWayBill_Id.Value },
                            (RegionReceiptInvoiceWaybill item) => { RefreshCollection(); });
                        }
                        else
                        {
                            _view.ShowMessage("Изменение областных накладных мозможно только при централизованном учете спецпродукции!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                    }
                    else
                    {
                        // With an inspectorate waybill, the same Edit, refuse and Read rule
                        // applies as on the inspectorate remains tab.
                        if (dopRight && !isCreated)
                        {
                            if (!GetDAO<InspectorateReceiptInvoiceWayBillDAO>().GetBusy(current.WayBill_Id.Value))
                            {
                                _view.ShowMessage(
                                    "ВНИМАНИЕ!!!\nОшибочное изменение данного документа можен привести к нарушение отчетности!!!",
                                    MessageBoxButton.OK, MessageBoxImage.Error);
                                _view.InspectorateWayBillEditForm.Execute(ExecuteType.Edit,
                                new InspectorateReceiptInvoiceWaybill { Id = current.WayBill_Id.Value },
                                (InspectorateReceiptInvoiceWaybill item) => { RefreshCollection(); }, args);
                            }
                            else
                                _view.ShowMessage(
                                    "ВНИМАНИЕ!!!\nИз данной накладной уже выданы,списаны или испорчены бланки.Изменение запрещено!!!",
                                    MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        else
                            _view.InspectorateWayBillEditForm.Execute(ExecuteType.Read,
                                    new InspectorateReceiptInvoiceWaybill { Id = current.WayBill_Id.Value },
                                    (InspectorateReceiptInvoiceWaybill item) => { RefreshCollection(); }, args);
                    }
                    
                }
                else
                {
                    // Non-main users: Edit only for their own inspectorate's row, with dopRight
                    // unset and the block marked as created; otherwise Read.
                    if (current.Inspectorate_Id == Current.Inspectorate_Id && !dopRight && isCreated)
                    {
                        _view.ShowMessage(
                            "ВНИМАНИЕ!!!\nОшибочное изменение данного документа можен привести к нарушение отчетности!!!",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        _view.InspectorateWayBillEditForm.Execute(ExecuteType.Edit,
                            new InspectorateReceiptInvoiceWaybill { Id = current.WayBill_Id.Value},
                            (InspectorateReceiptInvoiceWaybill item) => { RefreshCollection(); }, args);
                    }
                    else
                        _view.InspectorateWayBillEditForm.Execute(ExecuteType.Read,
                            new InspectorateReceiptInvoiceWaybill { Id = current.WayBill_Id.Value},
                            (InspectorateReceiptInvoiceWaybill item) => { RefreshCollection(); }, args);
                }      
            }
            
        }

        /// <summary>
        /// Left empty; the two toolbars are built by CreateToolBarSpecialDocument and
        /// CreateToolBarSearchSpecialDocument, which the constructor calls after assigning their
        /// collections.
        /// </summary>
        protected override void CreateToolBar()
        {
        }

        /// <summary>
        /// Builds one BarModel for the list tab. Commands appear in the order they are added:
        /// Spoiled, UndoIssue, History, NoUsmt, CheckAll.
        /// </summary>
        protected void CreateToolBarSpecialDocument()
        {
            var barSpecialDocument = new BarModel();
            BarSpecialDocument.Add(barSpecialDocument);
            barSpecialDocument.Commands.Add(SpoiledCommand);
            barSpecialDocument.Commands.Add(UndoIssueCommand);
            barSpecialDocument.Commands.Add(HistoryCommand);
            barSpecialDocument.Commands.Add(NoUsmtCommand);
            barSpecialDocument.Commands.Add(CheckAllCommand);
        }

        /// <summary>
        /// Same layout as the list toolbar, but with the ss commands, which act on the search
        /// results view and on the search dates.
        /// </summary>
        protected void CreateToolBarSearchSpecialDocument()
        {
            var barSearchSpecialDocument = new BarModel();
            BarSearchSpecialDocument.Add(barSearchSpecialDocument);
            barSearchSpecialDocument.Commands.Add(ssSpoiledCommand);
            barSearchSpecialDocument.Commands.Add(ssUndoIssueCommand);
            barSearchSpecialDocument.Commands.Add(ssHistoryCommand);
            barSearchSpecialDocument.Commands.Add(ssNoUsmtCommand);
            barSearchSpecialDocument.Commands.Add(ssCheckAllCommand);
        }

        /// <summary>
        /// Runs on a pool thread when started by RefreshCollection, and on the caller's thread when
        /// the remains selection changes. Client queries run on that thread. Only the collection
        /// updates and the HasItems notice are queued through the Dispatcher, because the views
        /// belong to the UI thread.
        /// </summary>
        public void RefreshAllSpecialDocumentListCollectionView()
        {
            if (_initialization)
            {
                if (SelectedInspectorateRemiens == null)
                {
                    // With no remains inspectorate, the region-level and all-inspectorate remains
                    // are both loaded for StartDate to EndDate.
                    var listStorageRemainsRegion = Client.GetStorageRemainsRegion(StartDate, EndDate);
                    var listStorageRemainsAllInspectorate =
                        Client.GetStorageRemainsAllInspectorate(StartDate, EndDate);

                    // Both lists are captured and applied in one dispatcher call, so the two grids
                    // change in the same UI step.
                    Dispatcher.BeginInvoke(new ThreadStart(delegate
                    {
                        CollectionHelper.Refresh(SpecialDocumentBlockListCollectionView, listStorageRemainsRegion);
                        CollectionHelper.Refresh(SpecialDocumentBlockOnInspectionsListCollectionView, listStorageRemainsAllInspectorate);
                        OnPropertyChanged(()=>HasItems);
                    }));
                    
                }
                else
                {
                    // With one inspectorate selected, only the inspectorate remains view is
                    // refilled; the region view keeps what it held.
                    var listStorageRemainsInspectorate =
                        Client.GetStorageRemainsInspectorate(SelectedInspectorateRemiens.Id, StartDate, EndDate);
                    
                        Dispatcher.BeginInvoke(new ThreadStart(delegate
                        {
                            CollectionHelper.Refresh(SpecialDocumentBlockOnInspectionsListCollectionView, listStorageRemainsInspectorate);
                            OnPropertyChanged(() => HasItems);
                        }));
                    

                }
            }
        }

        /// <summary>
        /// Delegate types used only to start the two loads asynchronously through BeginInvoke.
        /// </summary>
        public delegate void MyRangeListCollectionDelegate();

        public delegate void MyRangeListCollectionDelegateSD(Core.Data.SpecialDocumentView item);

        /// <summary>
        /// Kept in fields so that each callback calls EndInvoke on the same delegate instance that
        /// began the call.
        /// </summary>
        private MyRangeListCollectionDelegate _myAsyncRangeListCollectionDelegate;

        private MyRangeListCollectionDelegateSD _myAsyncRangeListCollectionDelegateSD;

        /// <summary>
        /// Starts both loads at once on pool threads: the document list with a null item, and the
        /// remains. Each load has its own callback and error message, so a failure in one does not
        /// affect the other.
        /// </summary>
        protected override void RefreshCollection(Platform.Core.Data.SpecialDocument item)
        {
            if (_initialization)
            {

                _myAsyncRangeListCollectionDelegateSD = RefreshSpecialDocumentListCollectionView;
                _myAsyncRangeListCollectionDelegate = RefreshAllSpecialDocumentListCollectionView;
                // BeginInvoke on a delegate runs the method on a thread-pool thread and calls the
                // callback on that thread when it ends.
                _myAsyncRangeListCollectionDelegateSD.BeginInvoke(null, CallbackMyAsyncRangeListCollectionSD, null);
                _myAsyncRangeListCollectionDelegate.BeginInvoke( CallbackMyAsyncRangeListCollection, null);
            }
        }

        /// <summary>
        /// EndInvoke rethrows any exception from the background load. That exception is shown
        /// through the UI dispatcher, and a failed load leaves the grid as it was.
        /// </summary>
        private void CallbackMyAsyncRangeListCollection(IAsyncResult result)
        {
            try
            {
                _myAsyncRangeListCollectionDelegate.EndInvoke(result);
            }
            catch (Exception ex)
            {
                Dispatcher.BeginInvoke(new ThreadStart(delegate
                {
                    _view.ShowMessage("Ошибка загрузки остатков спецпродукции. " + ExceptionHelper.GetFullMessage(ex), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }));
            }
        }

        /// <summary>
        /// Callback for the document list load. EndInvoke rethrows any exception from that load,
        /// and it is shown through the Dispatcher with its own message prefix.
        /// </summary>
        public void CallbackMyAsyncRangeListCollectionSD(IAsyncResult result)
        {
            try
            {
                _myAsyncRangeListCollectionDelegateSD.EndInvoke(result);
                
            }
            catch (Exception ex)
            {
                Dispatcher.BeginInvoke(new ThreadStart(delegate
                {
                    _view.ShowMessage("Ошибка загрузки списка бланков. " + ExceptionHelper.GetFullMessage(ex), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }));
            }
        }

        /// <summary>
        /// The item is passed to CollectionHelper.Refresh together with the new list. An
        /// inspectorate with Code 0 uses a different Client overload that takes the dates first and
        /// the user's own Current.Inspectorate_Id, not the selected Id. With no selection, nothing
        /// is loaded.
        /// </summary>
        public void RefreshSpecialDocumentListCollectionView(Core.Data.SpecialDocumentView item)
        {
            if (SelectedInspectorateBlanks != null)
            {
                 if(SelectedInspectorateBlanks.Code == 0)
                 {
                     var listSpecialDocument = Client.GetSpecialDocumentView(StartDate, EndDate, Current.Inspectorate_Id);
                     Dispatcher.BeginInvoke(new ThreadStart(delegate
                    {
                        CollectionHelper.Refresh(SpecialDocumentListCollectionView, listSpecialDocument, item);
                        OnPropertyChanged(() => HasItems);
                    }));
                 }
                else
                 {
                     // Any other inspectorate is queried by its own Id over StartDate to EndDate.
                     var listSpecialDocument = Client.GetSpecialDocumentView(SelectedInspectorateBlanks.Id, StartDate, EndDate);
                     Dispatcher.BeginInvoke(new ThreadStart(delegate
                     {
                         CollectionHelper.Refresh(SpecialDocumentListCollectionView, listSpecialDocument, item);
                         OnPropertyChanged(() => HasItems);
                     }));
                 }
            }
        }

        /// <summary>
        /// Runs on the calling thread and queries each inspectorate in turn, appending the results.
        /// With no inspectorate filter, every inspectorate is queried, so the time grows with their
        /// number. The loading form is hidden even when a query throws.
        /// </summary>
        public void RefreshSpecialDocumentSearchResultListCollectionView()
        {
           
            _view.VisibleLoadForm(true);
           try
           {
               // Clears first, then appends each inspectorate's results with AddRangeWithoutClear,
               // so results from earlier passes of the loop are kept.
               SpecialDocumentSearchResultListCollectionView.Clear();
               foreach (Inspectorate item in InspectorateSearchResultListCollectionView)
               {
                   // A null filter matches every item; otherwise only the item with the same Id is
                   // queried. For example, with 20 inspectorates and a filter set, one query runs
                   // instead of 20.
                   if (SearchSpecialDocumentInspectorate == null || item.Id == SearchSpecialDocumentInspectorate.Id)
                   {
                       _view.SetLoadText(string.Format("Поиск в инспекции № {0:00}",item.CodeString));

                       // Text filters are passed as they are, and a null Code becomes 0 through
                       // GetValueOrDefault. The state goes as its Name, or null when none is
                       // chosen. The last argument is the document Id that ssUndoIssue and
                       // ssHistory set to fetch one row; it is null here, so every match returns.
                       SpecialDocumentSearchResultListCollectionView.AddRangeWithoutClear(
                        Client.GetSpecialDocumentView(item.Id,
                                                      item.Code.GetValueOrDefault(),
                                                      StartDateSearch,
                                                      EndDateSearch,
                                                      SearchSpecialDocumentName,
                                                      SearchSpecialDocumentSerie,
                                                      SearchSpecialDocumentNumber,
                                                      SearchSpecialDocumentStateType == null ? null : SearchSpecialDocumentStateType.Name,
                                                      SearchSpecialDocumentRegionWaybillNumber,
                                                      SearchSpecialDocumentWaybillNumber,
                                                      null));

                   }

               }
           }
           finally
           {
               _view.VisibleLoadForm(false);
           }
            
        }

        protected override void Show()
        {
        }

        #region GeneralCode
        /// <summary>
        /// Undoes the issue of the current document, recording Current.Inspector_Id, then re-reads
        /// the row and replaces it in the list. Works only on a row of the user's own inspectorate.
        /// Rows of other inspectorates, and an empty selection, get only a message. Only the
        /// current row is used; Pick flags are not read.
        /// </summary>
        private void UndoIssue()
        {
            if (((CollectionView)SpecialDocumentListCollectionView).CurrentItem != null)
            {
                if (((Core.Data.SpecialDocumentView)((CollectionView)SpecialDocumentListCollectionView).CurrentItem).Inspectorate_Id == Current.Inspectorate_Id)
                {
                    try
                    {
                        int position = ((CollectionView)SpecialDocumentListCollectionView).CurrentPosition;
                        Core.Data.SpecialDocumentView item = (Core.Data.SpecialDocumentView)((CollectionView)SpecialDocumentListCollectionView).CurrentItem;
                        GetDAO<SpecialDocumentDAO>().UndoGaveSpecialDocument(item.Id, Current.Inspector_Id);
                        Core.Data.SpecialDocumentView newitem = null;
                        // The re-read scope is the same as in History: the whole region for main
                        // users, SelectedInspectorateBlanks otherwise.
                        if (Current.IsMain)
                        {
                            newitem = GetDAO<SpecialDocumentDAO>().GetSpecialDocumentViewRegion(StartDate, EndDate, item.Id);
                        }
                        else
                        {
                            newitem = GetDAO<SpecialDocumentDAO>().GetSpecialDocumentView(SelectedInspectorateBlanks.Id, StartDate, EndDate, item.Id);
                        }
                        CollectionHelper.RefreshItem(SpecialDocumentListCollectionView, newitem);
                        OnPropertyChanged(() => SpecialDocumentListCollectionView);
                    }
                    catch (NotImplementedException ex)
                    {
                        _view.ShowMessage(ex.Message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    
                }
                else
                {
                    _view.ShowMessage("Запрещено изменять статусы спецпродукции из другой инспекции!", MessageBoxButton.OK,
                                     MessageBoxImage.Asterisk);
                    return;
                }
                
            }
            else
            {
                _view.ShowMessage("Не выбрана запись", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Needs the support password once per view model instance. Checked rows take priority.
        /// With none checked, the current row alone is used. With no current row either, an empty
        /// list is passed, and NoUsmtRele reports that nothing is selected.
        /// </summary>
        public void NoUSMT_DO()
        {
            // A false result covers both a cancelled dialog and a wrong password; in either case
            // nothing is changed.
            if (!checkAdminAllowance())
            {
                return;
            }
            // EventToRefreshGrid is raised before the Pick flags are read and again after the
            // status change.
            RefreshGrid();
            List<Core.Data.SpecialDocumentView> allSelected = GetAllSelectedSpecialDocumentRow();
            if (allSelected.Count == 0)
            {
                Core.Data.SpecialDocumentView item = (Core.Data.SpecialDocumentView)((CollectionView)SpecialDocumentListCollectionView).CurrentItem;
                NoUsmtRele nus = new NoUsmtRele(item == null ? new List<Core.Data.SpecialDocumentView>() : new List<Core.Data.SpecialDocumentView>() { item });
                nus.AskAndChangeNoUsmtStatus();
            }
            else
            {
                NoUsmtRele nus = new NoUsmtRele(allSelected);
                nus.AskAndChangeNoUsmtStatus();
            }
            RefreshGrid();
        }

        private void RefreshGrid()
        {
            if(EventToRefreshGrid!=null)
            {
                EventToRefreshGrid();
            }
        }

        /// <summary>
        /// Walks the view by index, so it sees only the rows the view holds, in sorted order. The
        /// result is an empty list, never null, when no row has Pick set.
        /// </summary>
        private List<Core.Data.SpecialDocumentView> GetAllSelectedSpecialDocumentRow()
        {
            List<Core.Data.SpecialDocumentView> listResult = new List<Core.Data.SpecialDocumentView>();
            for (int i = 0; i < SpecialDocumentListCollectionView.Count; i++)
            {
                Core.Data.SpecialDocumentView item = (Core.Data.SpecialDocumentView)SpecialDocumentListCollectionView.GetItemAt(i);
                if (item.Pick)
                {
                    listResult.Add(item);
                }
            }
            return listResult;
        }

        /// <summary>
        /// Changes the spoiled status through SpoiledRele, using the checked rows or, when none are
        /// checked, the current row. SpoiledRele receives the list view, StartDate, EndDate and
        /// SelectedInspectorateBlanks along with the rows. The grid refresh event is raised before
        /// the picks are read.
        /// </summary>
        private void Spoiled()
        {
            RefreshGrid();
            List<Core.Data.SpecialDocumentView> allSelected = GetAllSelectedSpecialDocumentRow();
            if (allSelected.Count == 0)
            {
                Core.Data.SpecialDocumentView item = (Core.Data.SpecialDocumentView)((CollectionView)SpecialDocumentListCollectionView).CurrentItem;
                // With nothing checked, the current row alone is wrapped in a one-item list.
                SpoiledRele sr = new SpoiledRele(new List<Core.Data.SpecialDocumentView>() { item }, StartDate, EndDate, SelectedInspectorateBlanks, SpecialDocumentListCollectionView);
                sr.ChangeStatusAllSelected();
            }
            else
            {
                SpoiledRele sr = new SpoiledRele(allSelected, StartDate, EndDate, SelectedInspectorateBlanks, SpecialDocumentListCollectionView);
                sr.ChangeStatusAllSelected();
            }
            OnPropertyChanged(() => SpecialDocumentListCollectionView);
            SpoiledCommand.Caption = "";
        }
        #endregion GeneralCode

        #region SearchCode
        /// <summary>
        /// Runs the whole search synchronously on the calling thread. The list and remains loads
        /// are different: RefreshCollection starts them on pool threads.
        /// </summary>
        public void StartSearch()
        {
            RefreshSpecialDocumentSearchResultListCollectionView();
        }

        /// <summary>
        /// Returns true at once if a password was already accepted in this instance. Otherwise it
        /// shows _view.PasswordForm and compares the entered text with KeyDecoder.MakeUsmtPassword
        /// for the current time. A cancelled dialog returns false without a message; a mismatch
        /// shows a message and then returns false.
        /// </summary>
        private Boolean checkAdminAllowance()
        {
            if (isAdminOperationsAllowed)
            {
                return true;
            }

            // PasswordForm is a Windows Forms dialog; only DialogResult.OK lets the check
            // continue.
            var passwordForm = _view.PasswordForm;
            if (passwordForm.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            string password = passwordForm.Value;

            // The expected value is computed from DateTime.Now at the moment of comparison, not
            // when the dialog opened.
            if (KeyDecoder.MakeUsmtPassword(DateTime.Now) != password)
            {
                MdiManager.ShowMessage("Неверный пароль. Для ввода пароля обратитесь в службу технической поддержки.");
                return false;
            }
            // Storing success here makes both tabs' NoUsmt commands skip the prompt from now on.
            isAdminOperationsAllowed = true;
            return true;
        }

        /// <summary>
        /// Search tab counterpart of SpoiledCommand, bound to ssSpoiled.
        /// </summary>
        private MyParentCommand ssSpoiledCommand
        {
            get
            {
                return new MyParentCommand(MyParentCommandType.None, ssSpoiled, UserHasRights("UP"))
                {
                    Caption = "В статус \"Испорчен\"/Откат статуса \"Испорчен\"",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/document_error_32.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/document_error_16.png")
                };
            }
        }

        /// <summary>
        /// Works like Spoiled, but on the search results. SpoiledRele receives the rows,
        /// StartDateSearch, EndDateSearch and Current.Inspectorate, and
        /// ChangeStatusAllSelectedSearchTab is called instead of ChangeStatusAllSelected.
        /// </summary>
        private void ssSpoiled()
        {
            ssRefreshGrid();
            List<Core.Data.SpecialDocumentView> allSelected = ssGetAllSelectedSpecialDocumentRow();
            if (allSelected.Count == 0)
            {
                Core.Data.SpecialDocumentView item = (Core.Data.SpecialDocumentView)((CollectionView)SpecialDocumentSearchResultListCollectionView).CurrentItem;
                SpoiledRele sr = new SpoiledRele(new List<Core.Data.SpecialDocumentView>() { item }, StartDateSearch, EndDateSearch, Current.Inspectorate, SpecialDocumentSearchResultListCollectionView);
                sr.ChangeStatusAllSelectedSearchTab();
            }
            else
            {
                SpoiledRele sr = new SpoiledRele(allSelected, StartDateSearch, EndDateSearch, Current.Inspectorate, SpecialDocumentSearchResultListCollectionView);
                sr.ChangeStatusAllSelectedSearchTab();
            }
            OnPropertyChanged(() => SpecialDocumentSearchResultListCollectionView);
            ssSpoiledCommand.Caption = "";
        }

        /// <summary>
        /// Raises ssEventToRefreshGrid if anything is subscribed; it is separate from the list
        /// tab's EventToRefreshGrid.
        /// </summary>
        private void ssRefreshGrid()
        {
            if (ssEventToRefreshGrid != null)
            {
                ssEventToRefreshGrid();
            }
        }

        /// <summary>
        /// Kept apart from the list tab's events so that each tab's handlers receive only their own
        /// tab's notices.
        /// </summary>
        public event Action ssEventToSelectVisible;

        public event Action ssEventToRefreshGrid;

        /// <summary>
        /// Performs the same Pick scan as GetAllSelectedSpecialDocumentRow, but over the search
        /// results view.
        /// </summary>
        private List<Core.Data.SpecialDocumentView> ssGetAllSelectedSpecialDocumentRow()
        {
            List<Core.Data.SpecialDocumentView> listResult = new List<Core.Data.SpecialDocumentView>();
            for (int i = 0; i < SpecialDocumentSearchResultListCollectionView.Count; i++)
            {
                Core.Data.SpecialDocumentView item = (Core.Data.SpecialDocumentView)SpecialDocumentSearchResultListCollectionView.GetItemAt(i);
                if (item.Pick)
                {
                    listResult.Add(item);
                }
            }
            return listResult;
        }

        private MyParentCommand ssUndoIssueCommand
        {
            get
            {
                return new MyParentCommand(MyParentCommandType.None, ssUndoIssue, UserHasRights("UP"))
                {
                    Caption = "Откат выдачи",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/undo_32.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons32/undo_32.png")
                };
            }
        }

        /// <summary>
        /// Undoes the issue of the current search row, only for the user's own inspectorate. The
        /// row is re-read using its own inspectorate and code, the search dates, no text filters
        /// and its Id. SingleOrDefault yields null when nothing matches and throws when more than
        /// one row comes back.
        /// </summary>
        private void ssUndoIssue()
        {
            if (((CollectionView)SpecialDocumentSearchResultListCollectionView).CurrentItem != null)
            {
                if (((Core.Data.SpecialDocumentView)((CollectionView)SpecialDocumentSearchResultListCollectionView).CurrentItem).Inspectorate_Id == Current.Inspectorate_Id)
                {
                    try
                    {
                        int position = ((CollectionView)SpecialDocumentSearchResultListCollectionView).CurrentPosition;
                        Core.Data.SpecialDocumentView item = (Core.Data.SpecialDocumentView)((CollectionView)SpecialDocumentSearchResultListCollectionView).CurrentItem;
                        GetDAO<SpecialDocumentDAO>().UndoGaveSpecialDocument(item.Id, Current.Inspector_Id);
                        Core.Data.SpecialDocumentView newitem = null;
                        newitem = GetDAO<SpecialDocumentDAO>().GetSpecialDocumentView(item.Inspectorate_Id,
                            item.InspectorateCode.GetValueOrDefault(), StartDateSearch, EndDateSearch, null, null, null, null, null, null, item.Id).SingleOrDefault();
                        CollectionHelper.RefreshItem(SpecialDocumentSearchResultListCollectionView, newitem);
                        OnPropertyChanged(() => SpecialDocumentSearchResultListCollectionView);
                    }
                    catch (NotImplementedException ex)
                    {
                        _view.ShowMessage(ex.Message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                }
                else
                {
                    _view.ShowMessage("Запрещено изменять статусы спецпродукции из другой инспекции!", MessageBoxButton.OK,
                                     MessageBoxImage.Asterisk);
                    return;
                }

            }
            else
            {
                _view.ShowMessage("Не выбрана запись", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private MyParentCommand ssHistoryCommand
        {
            get
            {
                return new MyParentCommand(MyParentCommandType.None, ssHistory)
                {
                    Caption = "История статусов",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/history_32.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/history_16.png")
                };
            }
        }

        /// <summary>
        /// Works like History on the search tab. The re-read uses the row's own inspectorate rather
        /// than a selection, so main and other users are handled alike, and a row that no longer
        /// matches the search dates is removed.
        /// </summary>
        public void ssHistory()
        {
            if (((CollectionView)SpecialDocumentSearchResultListCollectionView).CurrentItem != null)
            {
                if (((Core.Data.SpecialDocumentView)((CollectionView)SpecialDocumentSearchResultListCollectionView).CurrentItem).Inspectorate_Id == Current.Inspectorate_Id)
                {
                    try
                    {
                        Core.Data.SpecialDocumentView item = (Core.Data.SpecialDocumentView)((CollectionView)SpecialDocumentSearchResultListCollectionView).CurrentItem;
                        Core.Data.SpecialDocumentView item2 = (Core.Data.SpecialDocumentView)((CollectionView)SpecialDocumentSearchResultListCollectionView).CurrentItem;
                        // The history form opens first; the row is re-read only after Execute
                        // returns.
                        _view.SpecialDocumentStateHistory.Execute(DataFormExecuteType.None, null, item2.Id);
                        Core.Data.SpecialDocumentView newitem = null;
                        newitem = GetDAO<SpecialDocumentDAO>().GetSpecialDocumentView(item.Inspectorate_Id,
                            item.InspectorateCode.GetValueOrDefault(), StartDateSearch, EndDateSearch, null, null, null, null, null, null, item2.Id).SingleOrDefault();

                        if (newitem != null)
                        {
                            CollectionHelper.RefreshItem(SpecialDocumentSearchResultListCollectionView, newitem);
                        }
                        else
                        {
                            SpecialDocumentSearchResultListCollectionView.Remove(item);
                        }
                        OnPropertyChanged(() => SpecialDocumentSearchResultListCollectionView);
                    }
                    catch (NotImplementedException ex)
                    {
                        _view.ShowMessage(ex.Message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                }
                else
                {
                    Core.Data.SpecialDocumentView item = (Core.Data.SpecialDocumentView)((CollectionView)SpecialDocumentSearchResultListCollectionView).CurrentItem;
                    // Another inspectorate's row opens in Clone mode and is left as it is in the
                    // results.
                    _view.SpecialDocumentStateHistory.Execute(DataFormExecuteType.Clone, null, item.Id);
                    return;
                }

            }
            else
            {
                _view.ShowMessage("Не выбрана запись", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private MyParentCommand ssNoUsmtCommand
        {
            get
            {
                return new MyParentCommand(MyParentCommandType.None, ssNoUSMT_DO, UserHasRights("UP"))
                {
                    Caption = "Изменить статус - \"Передавать в УСМТ\" на противоположный",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/data_ok_32.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/data_ok_16.png")
                };
            }
        }

        /// <summary>
        /// Search tab counterpart of NoUSMT_DO with ownership checks. With nothing checked and no
        /// current row, only a message is shown. A single current row must belong to
        /// Current.Inspectorate_Id. A checked set is refused when
        /// SpoiledRele.IsOtherInspectorateDocument returns true.
        /// </summary>
        public void ssNoUSMT_DO()
        {
            if (!checkAdminAllowance())
            {
                return;
            }
            ssRefreshGrid();
            List<Core.Data.SpecialDocumentView> allSelected = ssGetAllSelectedSpecialDocumentRow();
            // Unlike NoUSMT_DO, the empty case is stopped here with a message, and NoUsmtRele is
            // never given an empty list.
            if (allSelected.Count == 0 && ((CollectionView)SpecialDocumentSearchResultListCollectionView).CurrentItem == null)
            {
                _view.ShowMessage("Не выбрано ни одной записи", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                if (allSelected.Count == 0)
                {
                    Core.Data.SpecialDocumentView item = (Core.Data.SpecialDocumentView)((CollectionView)SpecialDocumentSearchResultListCollectionView).CurrentItem;
                    // The ownership check applies to the single current row before NoUsmtRele is
                    // created.
                    if (item.Inspectorate_Id == Current.Inspectorate_Id)
                    {
                        NoUsmtRele nus = new NoUsmtRele(new List<Core.Data.SpecialDocumentView>() { item });
                        nus.AskAndChangeNoUsmtStatus();
                    }
                    else
                    {
                        _view.ShowMessage("Запрещено редактировать данные из другой инспекции!", MessageBoxButton.OK,
                                         MessageBoxImage.Asterisk);
                    }

                }
                else
                {
                    // For checked rows, IsOtherInspectorateDocument decides for the whole set; a
                    // true result blocks the change for every row.
                    if (!SpoiledRele.IsOtherInspectorateDocument(allSelected))
                    {
                        NoUsmtRele nus = new NoUsmtRele(allSelected);
                        nus.AskAndChangeNoUsmtStatus();
                    }
                    else
                    {
                        _view.ShowMessage("Запрещено редактировать данные из другой инспекции!", MessageBoxButton.OK,
                                         MessageBoxImage.Asterisk);
                    }

                }
                // The grid is refreshed again only when something was selected; the empty case
                // returns after its message.
                ssRefreshGrid();
            }
        }
        /// <summary>
        /// Raises ssEventToSelectVisible only; with no subscriber, nothing happens.
        /// </summary>
        private void ssCheckAll()
        {
            if (ssEventToSelectVisible != null)
            {
                ssEventToSelectVisible();
            }
        }
        private MyParentCommand ssCheckAllCommand
        {
            get
            {
                return new MyParentCommand(MyParentCommandType.None, ssCheckAll)
                {
                    Caption = "Выбрать все видимые\\убрать выбор с видимых",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/checks_32.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/checks_16.png")
                };
            }
        }
        #endregion SearchCode
    }
}
