/*
 * Runs the edit form for a receipt invoice waybill that moves blocks of special documents, in one
 * of two modes fixed at construction: Inspectorate or Region. The constructor loads the inspector
 * lists, sets defaults for a new record and loads any linked special production request, then
 * builds the toolbar. Its add, edit and delete commands open block dialogs through the data view
 * and rebuild the block grid from Model. With a linked request, a tally of sent against requested
 * counts per block is kept in DataSource and raised through DataSourceUpdated. Save checks the
 * blocks, resets document state dates from the operation date and asks before saving a request
 * that is not fully met.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Enum;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.Infrastructure.Count;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;
using IS.DaldeNia.UI.Common.ViewModels.Count;
using IS.DaldeNia.UI.SpecialDocument.Views;

using IS.DaldeNia.Platform.Common;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public class InspectorateReceiptInvoiceWaybillEditViewModel : AbstractEditViewModel<InspectorateReceiptInvoiceWaybill, InspectorateReceiptInvoiceWayBillDAO, IInspectorateReceiptInvoiceWaybillDataView>, ICountingViewModel
    {
        #region Поля

        /// <summary>
        /// The same data view object the constructor receives; its block dialogs are opened from
        /// here.
        /// </summary>
        IInspectorateReceiptInvoiceWaybillDataView _specialDocumentBlockView;
        /// <summary>
        /// Chosen once in the constructor; it decides which dialog, which owner object and which
        /// save rules are used throughout.
        /// </summary>
        ReceiptInvoiceWayBillType _typeReceiptInvoiceWayBill;
        /// <summary>
        /// Set only in Region mode: a new record for ExecuteType.New, or one loaded through the
        /// first block's inner block Id. It stays null in Inspectorate mode and for an existing
        /// waybill with no blocks.
        /// </summary>
        RegionReceiptInvoiceWaybill _regionReceiptInvoiceWaybill;
        /// <summary>
        /// Linked request, or null; when null, the counting members return early and the request
        /// toolbar button is not added.
        /// </summary>
        SpecialProductionRequest _specialProductionRequest;

        #endregion Поля

        #region Свойства

        /// <summary>
        /// Current grid row cast to InspectorateSpecialDocumentBlock, or null when nothing is
        /// selected; a row of another type fails the assertion and then returns null.
        /// </summary>
        protected virtual InspectorateSpecialDocumentBlock SelectedItem
        {
            get
            {
                if (SpecialDocumentBlockDataCollection.CurrentItem != null)
                {
                    var item = SpecialDocumentBlockDataCollection.CurrentItem as InspectorateSpecialDocumentBlock;
                    Trace.Assert(item != null, "Объект коллекции имеет неверный тип.");

                    return item;
                }

                return null;
            }
        }

        /// <summary>
        /// Unwraps the selected row to its inner SpecialDocumentBlock, which is what the Region
        /// receipt dialog edits.
        /// </summary>
        protected virtual SpecialDocumentBlock SelectedSpecialDocumentBlockItem
        {
            get
            {
                if (SpecialDocumentBlockDataCollection.CurrentItem != null)
                {
                    var item = SpecialDocumentBlockDataCollection.CurrentItem as InspectorateSpecialDocumentBlock;
                    Trace.Assert(item != null, "Объект коллекции имеет неверный тип.");

                    return item.SpecialDocumentBlock;
                }

                return null;
            }
        }

        /// <summary>
        /// Inspectors from GetRegionInspector, loaded in every mode.
        /// </summary>
        public RangeListCollectionView RegionInspectorList;

        /// <summary>
        /// Source differs by mode: in Inspectorate mode, inspectors without a region; in Region
        /// mode, inspectors of the current inspectorate. The constructor looks up the request's
        /// inspector in this list.
        /// </summary>
        public RangeListCollectionView InspectorList;

        /// <summary>
        /// Grid view over Model.InspectorateSpecialDocumentBlock; each add, edit and delete
        /// rebuilds it from the model list, so the model list is the one to change.
        /// </summary>
        public RangeListCollectionView SpecialDocumentBlockDataCollection { get; protected set; }

        /// <summary>
        /// Built fresh on each read as arguments for the block dialogs: the owning document, chosen
        /// by mode, then this view model, then the flag explained below.
        /// </summary>
        protected object[] EditFormPropertiesSpecialDocumentBlockView
        {
            get
            {
                var editFormProperties = new object[3];   
                if (_typeReceiptInvoiceWayBill == ReceiptInvoiceWayBillType.Inspectorate)
                {
                    editFormProperties[0] = Model;
                }
                else
                {
                    editFormProperties[0] = _regionReceiptInvoiceWaybill;
                }

                editFormProperties[1] = this;
                editFormProperties[2] = false; // Не открывающийся в модальном режиме
                return editFormProperties;
            }
        }

        #endregion Свойства

        #region Выдача спецпродукции
        /// <summary>
        /// Skipped while Model is null; null as the argument passes no item on to
        /// CollectionHelper.Refresh.
        /// </summary>
        protected void RefreshSpecialDocumentBlockCollection(SpecialDocumentBlock item)
        {
            if (Model != null)
                CollectionHelper.Refresh(SpecialDocumentBlockDataCollection, Model.InspectorateSpecialDocumentBlock.ToList(), item);
        }

        /// <summary>
        /// In Inspectorate mode the IssueBlock dialog adds the block to Model itself, so the
        /// callback only refreshes and adds the block's count to the request tally. In Region mode
        /// the dialog returns a SpecialDocumentBlock, and the callback wraps it in an
        /// InspectorateSpecialDocumentBlock and adds that to Model.
        /// </summary>
        private void AddBlock()
        {
            if (_typeReceiptInvoiceWayBill == ReceiptInvoiceWayBillType.Inspectorate)
            {
                _specialDocumentBlockView.IssueBlock.Execute(ExecuteType.New, null,
                    item =>
                    {
                        CollectionHelper.Refresh(SpecialDocumentBlockDataCollection, Model.InspectorateSpecialDocumentBlock.ToList(), item);
                        OnSpecialBlocksChanged(item);
                    },
                    EditFormPropertiesSpecialDocumentBlockView);
            }
            else
            {
                _specialDocumentBlockView.ReceiptBlockInInspectorate.Execute(ExecuteType.New, null,
                    item =>
                    {
                        // StartNumber and EndNumber are read with .Value, so the dialog must
                        // return both numbers set; the wrapper keeps the inner block both by Id
                        // and by reference.
                        var specialBlock = new InspectorateSpecialDocumentBlock(
                            item.StartNumber.Value,
                            item.EndNumber.Value,
                            item.Note,
                            Model.Id,
                            item.Id,
                            Model,
                            item
                        );

                        Model.InspectorateSpecialDocumentBlock.Add(specialBlock);
                        item.IsCreatedInInspectorate = true;
                        CollectionHelper.Refresh(SpecialDocumentBlockDataCollection, Model.InspectorateSpecialDocumentBlock.ToList(), item);
                    }, EditFormPropertiesSpecialDocumentBlockView);
            }
        }

        /// <summary>
        /// Inspectorate mode edits the selected wrapper row and then rebuilds the whole request
        /// tally rather than adjusting one entry. Region mode edits the inner block and then copies
        /// its range and note back onto the wrapper.
        /// </summary>
        private void EditBlock()
        {
            if (SelectedItem != null)
            {
                if (_typeReceiptInvoiceWayBill == ReceiptInvoiceWayBillType.Inspectorate)
                {
                    _specialDocumentBlockView.IssueBlock.Execute(ExecuteType.Edit, SelectedItem,
                        item =>
                        {
                            CollectionHelper.Refresh(SpecialDocumentBlockDataCollection, Model.InspectorateSpecialDocumentBlock.ToList(), item);
                            CompileCountableCollection();
                        },
                        EditFormPropertiesSpecialDocumentBlockView);
                }
                else
                {
                    _specialDocumentBlockView.ReceiptBlockInInspectorate.Execute(ExecuteType.Edit, SelectedSpecialDocumentBlockItem,
                        item =>
                        {
                            // Single requires exactly one wrapper holding the selected inner
                            // block; zero or two matches throw.
                            var obb = Model.InspectorateSpecialDocumentBlock.Single(x => x.SpecialDocumentBlock == SelectedSpecialDocumentBlockItem);
                            obb.StartNumber = item.StartNumber;
                            obb.EndNumber = item.EndNumber;
                            obb.Note = item.Note;

                            CollectionHelper.Refresh(SpecialDocumentBlockDataCollection, Model.InspectorateSpecialDocumentBlock.ToList(), item);
                        }, EditFormPropertiesSpecialDocumentBlockView);
                }
            }
            else
                _view.ShowMessage("Не выбран блок спецпродукции", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Asks for confirmation, then refuses when any document in the block's number range comes
        /// back from GetBusy, and offers to list those numbers. Otherwise it updates the tally,
        /// deletes locally, removes the row from Model and, in Region mode, also deletes the inner
        /// block and its documents. The grid is rebuilt at the end whether the user confirmed or
        /// cancelled.
        /// </summary>
        private void DeleteBlock()
        {

            var item = SelectedItem;
            if (item != null)
            {
                var idHibernateBlock = item.SpecialDocumentBlock.Id;
                var isDelete = true;

                var messagResult = _view.ShowMessage(
                    string.Format("ВНИМАНИЕ!\nОшибочное удаление данного документа может привести к нарушению отчётности!"),
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Stop);

                if (messagResult != MessageBoxResult.OK)
                    isDelete = false;

                if (isDelete)
                {

                    var DAOSpecialDocumentBlock = GetDAO<SpecialDocumentBlockDAO>();
                    try
                    {
                        var list = new List<global::IS.DaldeNia.Platform.Core.Data.SpecialDocument>();
                        // Id 0 marks a row not yet saved; for it GetBusy is called with the first
                        // flag true and the block object itself, and for a saved row with false
                        // and null.
                        if (item.Id == 0)
                        {
                            list = GetDAO<SpecialDocumentDAO>().GetBusy(
                                idHibernateBlock,
                                IS.DaldeNia.Platform.DAL.Common.Current.Inspectorate_Id,
                                true, true, item.StartNumber, item.EndNumber, item.SpecialDocumentBlock);
                        }
                        else
                        {
                            list = GetDAO<SpecialDocumentDAO>().GetBusy(
                                idHibernateBlock,
                                IS.DaldeNia.Platform.DAL.Common.Current.Inspectorate_Id,
                                false, true, item.StartNumber, item.EndNumber, null);
                        }

                        if (list.Count == 0)
                        {
                            // Tracking stays off for the local deletions below and comes back on
                            // at the end of this branch.
                            _context.TrackerEnabled(false);

                            var specialDocumentBlock = item.SpecialDocumentBlock;

                            // Subtracts the block's count from its tally entry before the row is
                            // removed.
                            OnSpecialBlocksChanged(item, false);

                            if (item.Id != 0)
                            {
                                GetDAO<InspectorateSpecialDocumentBlockDAO>().DeleteBlockFromLocal(item, _typeReceiptInvoiceWayBill == ReceiptInvoiceWayBillType.Inspectorate, false);
                            }
                            else
                            {
                                GetDAO<InspectorateSpecialDocumentBlockDAO>().DeleteBlockFromLocal(item, _typeReceiptInvoiceWayBill == ReceiptInvoiceWayBillType.Inspectorate, false);
                            }

                            Model.InspectorateSpecialDocumentBlock.Remove(item);

                            var DAOSpecialDocument = GetDAO<SpecialDocumentDAO>();
                            if (_typeReceiptInvoiceWayBill == ReceiptInvoiceWayBillType.Region)
                            {
                               if (idHibernateBlock != 0)
                               {
                                   // The count is read once and the first document is removed on
                                   // each pass, so every document is handled. For example, with 3
                                   // documents the loop runs 3 times and leaves the collection
                                   // empty before the block itself is deleted.
                                   var countSpDoc = specialDocumentBlock.SpecialDocument.Count;
                                   for (int i = 0; i < countSpDoc; i++)
                                   {

                                       var sd = specialDocumentBlock.SpecialDocument.First();
                                       DAOSpecialDocument.DeleteFromLocal(sd);
                                       specialDocumentBlock.SpecialDocument.Remove(sd);
                                   }

                                   DAOSpecialDocumentBlock.DeleteFromLocal(specialDocumentBlock);
                               }
                               else
                               {
                                   var countSpDoc = specialDocumentBlock.SpecialDocument.Count;
                                   for (int i = 0; i < countSpDoc; i++)
                                   {
                                       var sd = specialDocumentBlock.SpecialDocument.First();
                                       DAOSpecialDocument.DeleteFromLocal(sd);
                                       specialDocumentBlock.SpecialDocument.Remove(sd);
                                   }

                                   DAOSpecialDocumentBlock.DeleteFromLocal(specialDocumentBlock);
                               }
                            }
                            _context.TrackerEnabled(true);
                        }
                        else
                        {
                            if (_view.ShowMessage("Невозможно удалить,так как из этого блока спецпродукции бланки выданы или списаны.\nПросмотреть номера бланков?", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                            {
                                string mesNumberSpDoc = null;

                                // Builds one line per busy document, for example "№ 12\n№ 13\n"
                                // for two documents.
                                foreach (var spDoc in list)
                                    mesNumberSpDoc += string.Format("№ {0}\n", spDoc.Number);
                                _view.ShowMessage(mesNumberSpDoc, MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in the checks or deletions is shown to the user with its
                        // full message instead of propagating.
                        _view.ShowMessage(
                            "Ошибка удаления блока!" + ExceptionHelper.GetFullMessage(ex),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    }
                }
                RefreshSpecialDocumentBlockCollection(null);

            }
            else
                _view.ShowMessage("Не выбран блок спецпродукции", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        #endregion Выдача спецпродукции

        #region Команды
        /// <summary>
        /// Each of these getters builds a new command object with its caption and 32 and 16 pixel
        /// icons every time it is read.
        /// </summary>
        MyParentCommand AddBlockCommand { get { return new MyParentCommand(MyParentCommandType.Bar, AddBlock) { Caption = "Добавить", LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/add2_32.png"), SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/add2_16.png") }; } }
        MyParentCommand EditBlockCommand { get { return new MyParentCommand(MyParentCommandType.Bar, EditBlock) { Caption = "Редактировать", LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/replace2_32.png"), SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/replace2_16.png") }; } }
        MyParentCommand DeleteBlockCommand { get { return new MyParentCommand(MyParentCommandType.Bar, DeleteBlock) { Caption = "Удалить", LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/delete2_32.png"), SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/delete2_16.png") }; } }
        MyParentCommand ShowRequestCommand { get { return new MyParentCommand(MyParentCommandType.Bar, ShowRequest) { Caption = "Открыть заявку", LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/view_32.png"), SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/view_16.png") }; } }

        #endregion Команды

        #region Обработчики команд
        /// <summary>
        /// Does nothing when no request is linked; otherwise it opens the request form read-only.
        /// </summary>
        private void ShowRequest()
        {
            if (_specialProductionRequest == null) return;

            _view.SpecialProductionRequestEditForm.Execute(ExecuteType.Show, _specialProductionRequest);
        }
        #endregion

        #region Панель навигации

        /// <summary>
        /// Toolbar models bound by the view for the block grid; the constructor assigns an empty
        /// collection before CreateToolBarSpecialDocumentBlock fills it.
        /// </summary>
        public ObservableCollection<BarModel> BarForSpecialDocumentBlock
        {
            get { return (ObservableCollection<BarModel>)GetValue(BarForSpecialDocumentBlockProperty); }
            set { SetValue(BarForSpecialDocumentBlockProperty, value); }
        }

        public static readonly DependencyProperty BarForSpecialDocumentBlockProperty =
                    DependencyProperty.Register("BarForSpecialDocumentBlock", typeof(ObservableCollection<BarModel>), typeof(RegionReceiptInvoiceWaybillEditViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Adds a single bar and fills it by execute type and by whether a request is linked.
        /// </summary>
        protected void CreateToolBarSpecialDocumentBlock()
        {
            var reoleBar1 = new BarModel();

            BarForSpecialDocumentBlock.Add(reoleBar1);

            // Add, edit and delete appear only outside Show mode. The request button appears when
            // a request is linked: the constructor calls this after loading it.
            if (_executeType != ExecuteType.Show)
            {
                reoleBar1.Commands.Add(AddBlockCommand);
                reoleBar1.Commands.Add(EditBlockCommand);
                reoleBar1.Commands.Add(DeleteBlockCommand);
            }

            if (_specialProductionRequest != null)
            {
                reoleBar1.Commands.Add(ShowRequestCommand);
            }         
        }
        #endregion Панель навигации

        #region Конструкторы
        /// <summary>
        /// Steps run in this order: region waybill and inspector lists, an empty grid view,
        /// defaults for a new record, the grid rebuild, loading the request, the toolbar, then the
        /// request's inspector, tally and status. The toolbar must follow the request lookup, and
        /// the tally needs the grid's model list.
        /// </summary>
        public InspectorateReceiptInvoiceWaybillEditViewModel(ExecuteType executeType, InspectorateReceiptInvoiceWaybill item, IInspectorateReceiptInvoiceWaybillDataView view, IEditView view2, ReceiptInvoiceWayBillType typeReceiptInvoiceWayBill, long? requestId)
            : base(executeType, item, view)
        {
            _typeReceiptInvoiceWayBill = typeReceiptInvoiceWayBill;

            if (_typeReceiptInvoiceWayBill == ReceiptInvoiceWayBillType.Region)
            {
                if (executeType == ExecuteType.New)
                {
                    // A new Region waybill gets a fresh region record whose header fields Save
                    // fills in from Model.
                    _regionReceiptInvoiceWaybill = GetDAO<RegionReceiptInvoiceWaybillDAO>().Create();
                }
                else if (Model != null && Model.InspectorateSpecialDocumentBlock != null && Model.InspectorateSpecialDocumentBlock.Count > 0 && Model.InspectorateSpecialDocumentBlock.First().SpecialDocumentBlock != null)
                {
                    _regionReceiptInvoiceWaybill = GetDAO<RegionReceiptInvoiceWaybillDAO>().GetByIdOnSpecBlock(Model.InspectorateSpecialDocumentBlock.First().SpecialDocumentBlock.Id);
                }
            }

            RegionInspectorList = new RangeListCollectionView(GetDAO<InspectorDAO>().GetRegionInspector());

            if (_typeReceiptInvoiceWayBill == ReceiptInvoiceWayBillType.Inspectorate)
            {
                InspectorList = new RangeListCollectionView(GetDAO<InspectorDAO>().GetWithoutRegionInspector());
            }
            else
            {
                // Current.Inspectorate_Id limits the choice to the inspectorate the user is
                // working in.
                InspectorList = new RangeListCollectionView(GetDAO<InspectorDAO>().GetByInspectorateId(IS.DaldeNia.Platform.DAL.Common.Current.Inspectorate_Id));
            }

            SpecialDocumentBlockDataCollection = new RangeListCollectionView(new List<InspectorateSpecialDocumentBlock>());
            _specialDocumentBlockView = view;

            if (executeType == ExecuteType.New)
            {
                // A new record starts with the current inspector as issuer and both dates set to
                // now; in Region mode the current inspector is also the receiver.
                Model.IssueInspector = GetDAO<InspectorDAO>().GetById(global::IS.DaldeNia.Platform.DAL.Common.Current.Inspector_Id);
                Model.DocumentDate = DateTime.Now;
                Model.OperationDate = DateTime.Now;

                if (_typeReceiptInvoiceWayBill == ReceiptInvoiceWayBillType.Region)
                {
                    Model.Inspector = GetDAO<InspectorDAO>().GetById(global::IS.DaldeNia.Platform.DAL.Common.Current.Inspector_Id);
                }

            }

            RefreshSpecialDocumentBlockCollection(null);

            // Finds a request already tied to this waybill; an explicit requestId passed in
            // replaces that lookup.
            _specialProductionRequest = GetDAO<SpecialProductionRequestDAO>().GetByInspectorateReceiptWayBillId(Model.Id);

            if (requestId != null)
            {
                _specialProductionRequest = GetDAO<SpecialProductionRequestDAO>().GetById((long)requestId);

            }

            BarForSpecialDocumentBlock = new ObservableCollection<BarModel>();
            CreateToolBarSpecialDocumentBlock();

            if (_specialProductionRequest != null)
            {

                // Takes the receiver from the request; it becomes null when the request's
                // inspector is missing from InspectorList.
                Model.Inspector =
                    InspectorList.SourceCollection.OfType<Inspector>().FirstOrDefault(x => x.Id ==
                        _specialProductionRequest.Inspector_Id);

                CompileCountableCollection();

                if (executeType == ExecuteType.New)
                {
                    // По-умолчанию запись принимает статус "выполнено"
                    var statusDone = GetDAO<SpecialProductionRequestStatusTypeDAO>().GetById(3L);
                    if (statusDone == null)
                    {
                        _view.ShowMessage("Не найден статус \"Выполнено\" для заявки на спецпродукцию.", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // Records a new status entry on the request, stamped now and by the current
                    // inspector; it is added to the request's status list.
                    var status = new SpecialProductionRequestStatus()
                    {
                        ChangeDate = DateTime.Now,
                        Inspector_Id = global::IS.DaldeNia.Platform.DAL.Common.Current.Inspector_Id,
                        SpecialProductionRequestStatusType_Id = statusDone.Id,
                        SpecialProductionRequest_Id = _specialProductionRequest.Id
                    };

                    _specialProductionRequest.SpecialProductionRequestStatus.Add(status);
                }
            }
        }
        #endregion Конструкторы
       
        #region Методы и функции
        /// <summary>
        /// Show mode loads the record through GetByIdForShow, other modes through GetById; item
        /// must not be null.
        /// </summary>
        protected override void ReloadAndFill(InspectorateReceiptInvoiceWaybill item)
        {
            Trace.Assert(item != null, "На сервере не найдена запрошенная запись.");

            if (_executeType == ExecuteType.Show)
            {
                Model = Client.GetByIdForShow(item.Id);
            }
            else
            {
                Model = Client.GetById(item.Id);
            }
        }

        /// <summary>
        /// True when the mode is Inspectorate.
        /// </summary>
        public bool IsRegion
        {
            get
            {
                return _typeReceiptInvoiceWayBill == ReceiptInvoiceWayBillType.Inspectorate;
            }

        }

        /// <summary>
        /// Both dates, when set, must lie between 18.04.1958 and now. For example, an OperationDate
        /// of 17.04.1958 or one an hour in the future fails with the message. A null date passes,
        /// and the base rules run last.
        /// </summary>
        protected override bool IsValidate()
        {
            if (Model.OperationDate != null && (Model.OperationDate < new DateTime(1958, 4, 18) || Model.OperationDate > DateTime.Now))
            {
                _view.ShowMessage("Дата выдачи не должна быть меньше 18.04.1958 или большей текущей даты.", "Ошибка.", MessageBoxButton.OK, MessageBoxImage.Stop);

                return false;
            }

            if (Model.DocumentDate != null && (Model.DocumentDate < new DateTime(1958, 4, 18) || Model.DocumentDate > DateTime.Now))
            {
                _view.ShowMessage("Дата выдачи не должна быть меньше 18.04.1958 или большей текущей даты.", "Ошибка.", MessageBoxButton.OK, MessageBoxImage.Stop);

                return false;
            }
          
            return base.IsValidate();

        }

        /// <summary>
        /// Rejects a waybill with no blocks, copies header fields to the region record in Region
        /// mode, then resets state dates for every document in each block's number range. A linked
        /// request that is not fully met needs the user's OK before base.Save runs.
        /// </summary>
        protected override bool Save(bool exit)
        {
            if (Model.InspectorateSpecialDocumentBlock.Count == 0)
            {
                _view.ShowMessage("В накладной должен быть хотя бы один блок!", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (_typeReceiptInvoiceWayBill == ReceiptInvoiceWayBillType.Region)
            {
                if (_regionReceiptInvoiceWaybill != null)
                {
                    _regionReceiptInvoiceWaybill.DocumentDate = Model.DocumentDate;
                    _regionReceiptInvoiceWaybill.Note = Model.Note;
                    _regionReceiptInvoiceWaybill.Inspector = Model.Inspector;
                    _regionReceiptInvoiceWaybill.Number = Model.Number;
                    _regionReceiptInvoiceWaybill.OperationDate = Model.OperationDate;
                }

                foreach (var blockInsp in Model.InspectorateSpecialDocumentBlock)
                {
                    foreach (var specDoc in blockInsp.SpecialDocumentBlock.SpecialDocument.Where(x => x.Number >= blockInsp.StartNumber && x.Number <= blockInsp.EndNumber))
                    {
                        // From states of type 2 or 1, takes the two newest, ties broken by higher
                        // Level. The type 2 state is set 10 ms after the operation date, so it
                        // sorts after the other. For example, an operation at 10:00:00.000 gives
                        // 10:00:00.010 for type 2 and 10:00:00.000 for the other state.
                        foreach (var specDocState in specDoc.SpecialDocumentState.Where(x => x.SpecialDocumentStateType.Id == 2L || x.SpecialDocumentStateType_Id == 1L).OrderByDescending(x => x.ChangeDate).ThenByDescending(y => y.SpecialDocumentStateType.Level).Take(2))
                        {
                            specDocState.ChangeDate = specDocState.SpecialDocumentStateType_Id == 2L ?
                                                            Model.OperationDate.Value.AddMilliseconds(10) : Model.OperationDate;
                            specDocState.Inspector = Model.Inspector;
                        }
                    }
                }
            }

            else
            {
                foreach (var blockInsp in Model.InspectorateSpecialDocumentBlock)
                {
                    foreach (var specDoc in blockInsp.SpecialDocumentBlock.SpecialDocument.Where(x => x.Number >= blockInsp.StartNumber && x.Number <= blockInsp.EndNumber))
                    {

                        // Takes the newest type 2 state of each document; the operation date must
                        // be later than the document's PreviousState date, or an exception with
                        // that message stops the save.
                        var specDocState = specDoc.SpecialDocumentState.Where(x => x.SpecialDocumentStateType.Id == 2L).OrderByDescending(x => x.ChangeDate).ThenByDescending(y => y.SpecialDocumentStateType.Level).FirstOrDefault();
                        if (specDoc.PreviousState != null)
                        {

                            if (specDoc.PreviousState.ChangeDate >= Model.OperationDate)
                            {
                                throw new NotImplementedException(string.Format("Дата накладной выдачи в инспекцию не может быть меньшей или равной дате последнего статуса! Дата накладной выдачи должна быть позже {0:dd.MM.yyyy H:mm:ss}", specDoc.PreviousState.ChangeDate));
                            }
                        }
                        specDocState.ChangeDate = Model.OperationDate;
                        specDocState.Inspector = Model.Inspector;
                    }
                }
            }

            // Fulfilment is read from the tally, so a partly met request prompts, and Cancel
            // returns false without saving.
            if (_specialProductionRequest != null && !IsRequestFulfilled)
            {
                if (_view.ShowMessage("Заявка заполнена не полностью!\r\nПродолжить?",
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Warning) != MessageBoxResult.OK)
                    return false;
            }

            return base.Save(exit);
        }


        /// <summary>
        /// Prints the waybill reference using the current inspectorate's long print name and the
        /// template type from client options.
        /// </summary>
        public void PrintWaybillReference()
        {
            SpecialDocumentReportManager.PrintInspectorateWaybillReference(
                Model, global::IS.DaldeNia.Platform.DAL.Common.Current.Inspectorate.LongPrintName,
                ClientOptionManager.TemplatesType
            );
        }

        public void PrintWayBill()
        {
            GetDAO<InspectorateDAO>().GetAll();

            SpecialDocumentReportManager.PrintInspectorateWayBill(
                            Model, global::IS.DaldeNia.Platform.DAL.Common.Current.Inspectorate.LongPrintName, ClientOptionManager.TemplatesType);
        }

        /// <summary>
        /// Opens the person edit form with the issuing and receiving inspectors first, then prints
        /// the requisition slip with the signer names and posts read from ClientOptionManager.
        /// </summary>
        public void PrintRequisitionSlip()
        {
            _view.WriteOffActPersonEdit.Execute(ExecuteType.New, null, null, Model.IssueInspector, Model.Inspector);
            GetDAO<InspectorateDAO>().GetAll();
            SpecialDocumentReportManager.PrintInspectorateRequisitionSlip(
                Model, global::IS.DaldeNia.Platform.DAL.Common.Current.Inspectorate.LongPrintName,
                ClientOptionManager.RequestedName, ClientOptionManager.RequestedPost, ClientOptionManager.PermittedPost, ClientOptionManager.PermittedName,
                ClientOptionManager.ReleasedPost, ClientOptionManager.ReleasedName, ClientOptionManager.ReceivedName,
                ClientOptionManager.ResponsiblePerformerPost, ClientOptionManager.ResponsiblePerformerName, ClientOptionManager.ReceivedPost,
                ClientOptionManager.TemplatesType);
        }

        #endregion Методы и функции


        /// <summary>
        /// Raised with the whole tally each time it is rebuilt or one entry changes.
        /// </summary>
        public event EventHandler<TotalCountableEventArgs> DataSourceUpdated;

        /// <summary>
        /// Wraps the current DataSource in event arguments and raises the event only when it has
        /// subscribers.
        /// </summary>
        void OnDataSourceUpdated()
        {
            var arg = new TotalCountableEventArgs();
            arg.TotalCountables = DataSource;
            if (DataSourceUpdated != null) DataSourceUpdated(this, arg);
        }

        public event EventHandler Closing;

        /// <summary>
        /// Backing list for DataSource; null until CompileCountableCollection runs, which happens
        /// only when a request is linked.
        /// </summary>
        List<TotalCountable> _countingDataSource; 

        public IEnumerable<TotalCountable> DataSource
        {
            get { return _countingDataSource; }
            // Copies the given sequence into a list, so later changes to the source do not affect
            // the tally.
            private set { _countingDataSource = value.ToList(); }
        }

        /// <summary>
        /// True when no tally entry has Count below Total; an empty tally counts as fulfilled.
        /// </summary>
        public bool IsRequestFulfilled
        {
            get
            {
                return !DataSource.Any(x => x.Count < x.Total);
            }
        }

        /// <summary>
        /// Builds one entry per request block: Total is that block's count and Count is the sum of
        /// the waybill blocks with the same Id. For example, a request block with Id 5 and count
        /// 100, with sent blocks of Id 5 counting 40 and 30, gives Count 70 and Total 100, so the
        /// request is not yet met.
        /// </summary>
        void CompileCountableCollection()
        {
            if (_specialProductionRequest == null) return;

            var list = new List<TotalCountable>();

            var blocks = _specialProductionRequest.SpecialProductionRequestBlocks.AsEnumerable<ICountable>()
                .ToList();

            var sentBlocks = Model.InspectorateSpecialDocumentBlock.AsEnumerable<ICountable>()
                .ToList();

            foreach (var block in blocks)
            {
                var totalBlock = sentBlocks.Where(x => x.Id == block.Id);
                var totalSent = totalBlock == null ? 0 : totalBlock.Sum(x => x.Count);

                var item = new TotalCountable() { Id = block.Id, Title = block.Title,
                                        Count = totalSent, Total = block.Count };
                list.Add(item);
            }

            DataSource = list;

            OnDataSourceUpdated();

        }

        /// <summary>
        /// Adjusts one entry in place instead of rebuilding: it adds the block's count on add and
        /// subtracts it on delete. For example, an entry with Count 70 becomes 40 after a block of
        /// 30 is deleted. Blocks whose Id has no entry are ignored.
        /// </summary>
        void OnSpecialBlocksChanged(ICountable block, bool isAdded = true)
        {
            if (_specialProductionRequest == null) return;

            var item = DataSource.FirstOrDefault(x => x.Id == block.Id);
            if (item == null) return;

            var count = isAdded ? block.Count : -block.Count;

            item.Count += count;

            OnDataSourceUpdated();
        }
    }
}
