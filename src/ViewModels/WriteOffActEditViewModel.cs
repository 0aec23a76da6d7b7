/*
 * Edits one write-off act together with its list of items, where each item is a range of numbered
 * special-document blanks within one block. The constructor builds the toolbar and lookup lists,
 * fills the item grid and, for a new act, fills in default values. The item commands work through
 * the injected IDataView edit form and then refresh WriteOffItemDataCollection from
 * Model.WriteOffItem. Save goes through every blank covered by the items and rewrites its state
 * records, depending on whether the write-off type has changed since OldWriteOffType_Id was
 * captured and whether the type is 3. Only after that does it validate through WriteOffActEditBLL
 * and call SaveChanges. The print methods pass the model and option values to
 * SpecialDocumentReportManager.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.Services;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;
using IS.DaldeNia.UI.SpecialDocument.Properties;
using IS.DaldeNia.UI.SpecialDocument.Views;
using System;
using System.Windows.Data;
using IS.DaldeNia.BLL.SpecialDocument;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.BLL.Common;


namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    /// <summary>
    /// Members used here but not declared here (Model, _view, _context, _executeType, GetDAO,
    /// SaveChanges, Current, Client) come from AbstractEditViewModel or the imported helpers.
    /// </summary>
    public class WriteOffActEditViewModel : AbstractEditViewModel<Core.Data.WriteOffAct, WriteOffActDAO, IWriteOffActEditView>
    {
        /// <summary>
        /// Backs BarWriteOffItem, and is registered under that property's name rather than this
        /// field's name. The default value is null, so the collection has to be assigned before
        /// anything is added to it.
        /// </summary>
        public static readonly DependencyProperty BarSpecialDocumentBlockProperty = DependencyProperty.Register("BarWriteOffItem", typeof(ObservableCollection<BarModel>), typeof(RegionReceiptInvoiceWaybillEditViewModel), new PropertyMetadata(null));
        #region Fields
        /// <summary>
        /// Set from the constructor's view parameter. Its EditForm is the dialog that adds or edits
        /// a single WriteOffItem.
        /// </summary>
        private IDataView<WriteOffItem> _specialDocumentBlockView;
        /// <summary>
        /// Created at the end of the constructor once WriteOffItemDataCollection exists, because it
        /// is handed that collection. IsValidate relies on it.
        /// </summary>
        private WriteOffActEditBLL writeOffActEditBLL;
        #endregion

        #region Properties

        /// <summary>
        /// Returns the grid's current item, or null when no row is selected. If the current item is
        /// not a WriteOffItem, the assertion reports it and the failed cast returns null, so
        /// callers treat that case as no selection.
        /// </summary>
        protected virtual WriteOffItem SelectedItem
        {
            get
            {
                if (WriteOffItemDataCollection.CurrentItem != null)
                {
                    var writeItem = WriteOffItemDataCollection.CurrentItem as WriteOffItem;
                    System.Diagnostics.Trace.Assert(writeItem != null, "Объект коллекции имеет неверный тип.");
                    return writeItem;
                }
                return null;
            }
        }

        /// <summary>
        /// Starts over an empty list. The constructor and each block command pass
        /// CollectionHelper.Refresh a ToList() copy of Model.WriteOffItem to bring the grid back in
        /// line with the model.
        /// </summary>
        public RangeListCollectionView WriteOffItemDataCollection { get; protected set; }

        /// <summary>
        /// A new array is built on every read; EditBlock sets the edit-mode flag (index 2) on the
        /// array it passes to the form.
        /// </summary>
        protected object[] EditFormPropertiesSpecialDocumentBlockView
        {
            // The form reads these by position: index 0 is the act, index 1 is this view model,
            // index 2 is the flag.
            get { return new object[] {Model, this, false}; }
        }

        #endregion

        #region Methods

        #region Command implementations

        #region SpecialDocumentBlock

        /// <summary>
        /// Opens the item form in Add mode. Its callback refreshes the grid and passes along the
        /// newly created item together with the list.
        /// </summary>
        private void AddBlock()
        {
            // Moving the baseline here means that a type change made before adding a block is no
            // longer seen by Save as a type change.
            OldWriteOffType_Id = Model.WriteOffType.Id;
            _specialDocumentBlockView.EditForm.Execute(ExecuteType.Add, null, item =>
            {
                CollectionHelper.Refresh(WriteOffItemDataCollection, Model.WriteOffItem.ToList(), item);
            }, EditFormPropertiesSpecialDocumentBlockView);
        }

        private void EditBlock()
        {

            // Without a selected row there is nothing to pass to the form, so a warning is shown
            // instead.
            if (SelectedItem != null)
            {
                var properties = EditFormPropertiesSpecialDocumentBlockView;
                // The flag is raised only while the act itself is being edited, not while it is
                // being added. Because the property builds a fresh array on each read, changing
                // index 2 does not affect any other call.
                if (_executeType == ExecuteType.Edit)
                {
                    properties[2] = true;
                }

                _specialDocumentBlockView.EditForm.Execute(ExecuteType.Edit, SelectedItem, item =>
                    {
                        CollectionHelper.Refresh(WriteOffItemDataCollection, Model.WriteOffItem.ToList(), item);
                    }, properties);
            }
            else
            {
                _view.ShowMessage("Не выбран блок спецродукции", MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Asks for confirmation before deleting the selected item. In Edit mode it saves the act
        /// first, and if Save throws, the deletion is never reached.
        /// </summary>
        private void DeleteBlock()
        {
            if (SelectedItem != null)
            {
                if (_view.ShowMessage("Удалить блок списаной спецпродукции?", MessageBoxButton.YesNo,
                    MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    if (_executeType == ExecuteType.Edit)
                    {
                        // Save(false) runs the full state rewrite, validation and SaveChanges
                        // without raising the finished event, so the form stays open.
                        Save(false);
                    }

                    // Change tracking on _context is switched off for the removal and switched
                    // back on straight after it.
                    _context.TrackerEnabled(false);

                    // In Add mode the item is removed without a commit. In Edit mode the removal
                    // is committed immediately, after the Save above has stored the act's pending
                    // changes.
                    if (_executeType == ExecuteType.Add)
                    {
                        GetDAO<WriteOffItemDAO>().Delete(SelectedItem, false, false, false);
                    }
                    else
                    {
                        GetDAO<WriteOffItemDAO>().DeleteAndCommit(SelectedItem);
                    }
                    _context.TrackerEnabled(true);
                    // No item is passed here, because the one that was selected has just been
                    // removed.
                    CollectionHelper.Refresh(WriteOffItemDataCollection, Model.WriteOffItem.ToList());
                }
            }
            else
            {
                _view.ShowMessage("Не выбран блок спецродукции", MessageBoxButton.OK,
                    MessageBoxImage.Information);

            }
        }

        /// <summary>
        /// Fetches the blanks returned by GetSpoiled for the current inspectorate and adds a
        /// one-number item for each blank no existing item covers. For example, if an item covers
        /// block B from 100 to 150, spoiled blank 120 of B is skipped, while blank 151 of B gets a
        /// new item running from 151 to 151.
        /// </summary>
        private void AddAllSpoiledBlock()
        {
            List<Platform.Core.Data.SpecialDocument> listSpoiled = GetDAO<SpecialDocumentDAO>().GetSpoiled(Current.Inspectorate_Id);
            // Loaded once and reused for every new state record created in the loop.
            SpecialDocumentStateType spoiledState =
                GetDAO<SpecialDocumentStateTypeDAO>().GetById(6);
            SpecialDocumentStateDAO spStateDAO = GetDAO<SpecialDocumentStateDAO>();
            bool isAdded = false;
            foreach (Platform.Core.Data.SpecialDocument sd in listSpoiled)
            {
                // A blank counts as covered when an item from the same block has StartNumber ≤
                // Number ≤ EndNumber, with both ends included.
                if (Model.WriteOffItem.FirstOrDefault(x =>
                    ((x.StartNumber <= sd.Number) && (x.EndNumber >= sd.Number) &&
                     x.SpecialDocumentBlock.Id == sd.SpecialDocumentBlock.Id)) == null)
                {
                    // The new state is dated now and attached to the blank itself, in addition to
                    // the new item being added to the act.
                    SpecialDocumentState sState = spStateDAO.Create();
                    sState.ChangeDate = DateTime.Now;
                    sState.SpecialDocumentStateType_Id = 6;
                    sState.SpecialDocumentStateType = spoiledState;
                    sd.SpecialDocumentState.Add(sState);
                    // Start and end are both the blank's number, so each item covers exactly one
                    // blank.
                    Model.WriteOffItem.Add(new WriteOffItem(sd.Number.Value, sd.Number.Value, null, null,
                        sd.SpecialDocumentBlock));
                    isAdded = true;
                }
            }
            // isAdded also stays false when GetSpoiled returns nothing, so this message appears in
            // that case as well.
            if (!isAdded)
            {
                _view.ShowMessage("Все испорченные бланки уже добавлены!", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            // The grid is refreshed even when nothing was added.
            CollectionHelper.Refresh(WriteOffItemDataCollection, Model.WriteOffItem.ToList());
        }
        #endregion

        #endregion

        #region Commands

        /// <summary>
        /// This getter and the three below build a new command on every read.
        /// CreateToolBarSpecialDocumentBlock reads each one once, so the toolbar holds a single
        /// instance of each command.
        /// </summary>
        private MyParentCommand AddBlockCommand
        {
            get
            {
                return new MyParentCommand(MyParentCommandType.Добавить, AddBlock)
                {
                    Caption = "Добавить",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/add2_32.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/add2_16.png")
                };
            }
        }

        private MyParentCommand EditBlockCommand
        {
            get
            {
                return new MyParentCommand(MyParentCommandType.Добавить, EditBlock)
                {
                    Caption = "Редактировать",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/replace2_32.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/replace2_16.png")
                };
            }
        }

        private MyParentCommand DeleteBlockCommand
        {
            get
            {
                return new MyParentCommand(MyParentCommandType.Добавить, DeleteBlock)
                {
                    Caption = "Удалить",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/delete2_32.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/delete2_16.png")
                };
            }
        }

        private MyParentCommand AddAllSpoiledBlockCommand
        {
            get
            {
                return new MyParentCommand(MyParentCommandType.Добавить, AddAllSpoiledBlock)
                {
                    Caption = "Добавить все испорченные",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/document_error_32.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/document_error_16.png")
                };
            }
        }
        /// <summary>
        /// The toolbar models that the view binds to for the item grid. This class only ever adds
        /// one bar to it.
        /// </summary>
        public ObservableCollection<BarModel> BarWriteOffItem
        {
            get { return (ObservableCollection<BarModel>)GetValue(BarSpecialDocumentBlockProperty); }
            set { SetValue(BarSpecialDocumentBlockProperty, value); }
        }

        /// <summary>
        /// Adds one bar. It receives the four item commands only when the act is not opened for
        /// viewing, so a read-only act shows an empty bar.
        /// </summary>
        protected void CreateToolBarSpecialDocumentBlock()
        {
            BarModel barModel = new BarModel();
            BarWriteOffItem.Add(barModel);

            if (_executeType != ExecuteType.View)
            {
                barModel.Commands.Add(AddBlockCommand);
                barModel.Commands.Add(EditBlockCommand);
                barModel.Commands.Add(DeleteBlockCommand);
                barModel.Commands.Add(AddAllSpoiledBlockCommand);
            }
        }
        #endregion
        #endregion
        #region Constructors

        /// <summary>
        /// The order of steps matters: the bar collection before the toolbar, the item collection
        /// before it is refreshed and before it is handed to the BLL, and the Add-mode defaults
        /// before OldWriteOffType_Id is captured.
        /// </summary>
        public WriteOffActEditViewModel(ExecuteType executeType, Core.Data.WriteOffAct item, IDataView<WriteOffItem> view, IWriteOffActEditView view2)
            : base(executeType, item, view2)
        {
            // This must come before CreateToolBarSpecialDocumentBlock, which adds to the
            // collection, because the property's default value is null.
            BarWriteOffItem = new ObservableCollection<BarModel>();
            CreateToolBarSpecialDocumentBlock();
            
            WriteOffItemDataCollection = new RangeListCollectionView(new List<WriteOffItem>());
            _specialDocumentBlockView = view;

            // View mode loads every inspector, so an act from any inspectorate can display its
            // inspector. The other modes offer only inspectors of the current inspectorate.
            if (executeType == ExecuteType.View)
            {
                InspectorListCollectionView = new ListCollectionView(GetDAO<InspectorDAO>().GetAll().OrderBy(x => x.FullName).ToList());
            }
            else
            {
                InspectorListCollectionView = new ListCollectionView(GetDAO<InspectorDAO>().GetByInspectorateId(Current.Inspectorate_Id).OrderBy(x => x.FullName).ToList());
            }

            // The inspectors of the inspectorate with code 0. In Add mode the first of them
            // becomes the default, so the list must not be empty there.
            RegionInspectorListCollectionView = new ListCollectionView(GetDAO<InspectorDAO>().GetByInspectorateCode(0).ToList());

            // When the current inspectorate's code is 0 and the act can be changed, type 3 is left
            // out of the choices. In every other case all types are offered, sorted by name.
            if (Current.Inspectorate.Code == 0 && executeType != ExecuteType.View)
            {
                TypeOffWriteOffListCollectionView = new ListCollectionView(GetDAO<WriteOffTypeDAO>().GetAll().Where(x=>x.Id!=3).OrderBy(x => x.Name).ToList());
            }
            else
            {
                TypeOffWriteOffListCollectionView = new ListCollectionView(GetDAO<WriteOffTypeDAO>().GetAll().OrderBy(x => x.Name).ToList());
            }

            // In Add mode the grid stays empty, because the new act has no items yet.
            if (executeType == ExecuteType.Edit || executeType == ExecuteType.View)
            {
                CollectionHelper.Refresh(WriteOffItemDataCollection, Model.WriteOffItem.ToList(), item);
            }

            Model.PropertyChanged += Model_PropertyChanged;
            if (_executeType == ExecuteType.Add)
            {
                // A new act gets today's dates, the next number after
                // Client.GetMaxDocumentNumber(), the current user's inspector, type 5 and the
                // first region inspector.
                Model.DocumentDate = DateTime.Now;
                Model.OperationDate = DateTime.Now;
                Model.Number = Client.GetMaxDocumentNumber() + 1;
                Model.Inspector = GetDAO<InspectorDAO>().GetById(Current.Inspector_Id);
                Model.WriteOffType = GetDAO<WriteOffTypeDAO>().GetById(5);
                Model.RegionInspector_Id = ((Inspector)RegionInspectorListCollectionView.GetItemAt(0)).Id;
            }

            // Captured after the defaults are set, so for a new act the baseline is type 5.
            // Model.WriteOffType must not be null in Edit and View modes.
            OldWriteOffType_Id = Model.WriteOffType.Id;
            writeOffActEditBLL=new WriteOffActEditBLL(Current.UserRights,_context);
            writeOffActEditBLL.DataCollection = WriteOffItemDataCollection;
        }
        /// <summary>
        /// Holds the write-off type id taken in the constructor or in AddBlock, and is set nowhere
        /// else. Save compares it with the current type to decide whether the type has changed.
        /// </summary>
        long OldWriteOffType_Id;

        private void WriteOffType_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == GetPropertyName(x => x.OperationDate))
            {
            }
        }
        #region Navigation

        public ListCollectionView InspectorListCollectionView { get; set; }
        public ListCollectionView RegionInspectorListCollectionView { get; set; }
        public ListCollectionView TypeOffWriteOffListCollectionView { get; set; }

        public string LabelInspectoreRole { get; set; }
        public bool IsRegion { get; set; }
        public bool IsGive { get; set; }
        public bool IsIssueInspectorText { get; set; }
        public bool IsEdit { get; set; }
        public bool IsIssueTradingOrganization { get; set; }
        #endregion
        #endregion

        #region Commands
        /// <summary>
        /// Creates a new RelayCommand on every read, and each one runs PrintWriteOff.
        /// </summary>
        public virtual ICommand PrintWriteOffCommand
        {
            get { return new RelayCommand(PrintWriteOff); }
        }

        #endregion
        #region Methods

        /// <summary>
        /// A valid result that carries a message is a warning: answering anything other than Yes
        /// stops the save. An invalid result that carries a message is an error and stops the save.
        /// An invalid result with an empty message falls through to the base check.
        /// </summary>
        protected override bool IsValidate()
        {
            ValidateResult validate = writeOffActEditBLL.IsValidate(Model, new BaseParamValidate() { });

            if (validate.IsValidate && !String.IsNullOrEmpty(validate.Message))
            {
                if (_view.ShowMessage(validate.Message, "Ошибка", MessageBoxButton.YesNo, MessageBoxImage.Information) !=
                    MessageBoxResult.Yes)
                {
                    return false;
                }
            }
            if (!validate.IsValidate && !String.IsNullOrEmpty(validate.Message))
            {
                _view.ShowMessage(validate.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return base.IsValidate();
        }

        #region Data operations

        /// <summary>
        /// Rewrites the state records of every blank in every item first, and only then validates
        /// and saves. Any exception thrown during the rewrite leaves the save undone and propagates
        /// to the caller.
        /// </summary>
        protected override bool Save(bool exit)
        {
            // A missing region inspector is caught here, so the type-3 code further down can read
            // RegionInspector_Id.Value without the value being null.
            if (Model.WriteOffType.Id == 3)
            {
                if (Model.RegionInspector_Id == null)
                {
                    throw new NotImplementedException(
                        @"Для акта списания с типом ""Возврат"" необходимо выбрать областного инспектора");
                }
            }

            GetDAO<SpecialDocumentStateTypeDAO>().GetAll();
            foreach (WriteOffItem writeItem in Model.WriteOffItem)
            {
                #region Проверка на возможность изменения акта
                // Изменять можно только последний акт
                
                // Получили признак использования статусов возврата
                bool returnState = GetDAO<RegionOptionDAO>().Get(27).ValueData == "1";
                GetDAO<SpecialDocumentDAO>().GetByBlock(writeItem.SpecialDocumentBlock.Id);
                // The last-act check applies only when the type has changed, region option 27
                // equals "1", and the act already has an Id, meaning it has been stored.
                if (OldWriteOffType_Id != Model.WriteOffType.Id && returnState && Model.Id != 0)
                {
                    if (!GetDAO<WriteOffActDAO>().IsLastWriteOffAct(Model.Id))
                    {   
                        throw new NotImplementedException("Нельзя вносить изменения в акт списания, т.к. имеются другие операции после него");
                    }
                }
                #endregion
                // Selects the blanks of the item's block whose numbers fall within the item's
                // range, both ends included. For example, a range from 10 to 12 yields blanks 10,
                // 11 and 12.
                foreach (Platform.Core.Data.SpecialDocument specialDocument in writeItem.SpecialDocumentBlock.SpecialDocument.Where(x => x.Number >= writeItem.StartNumber && x.Number <= writeItem.EndNumber))
                {
                    #region Страная функция
                    // This branch runs only on a type change when option 27 equals "1". The branch
                    // for leaving type 3 and the branch for entering type 3 exclude each other,
                    // because the two ids differ here.
                    if ( OldWriteOffType_Id != Model.WriteOffType.Id && returnState )
                    {
                        if (OldWriteOffType_Id == 3)
                        {
                            // When leaving type 3, the blank's current state must be type 1, its
                            // ReturnStates[1] inspector must be empty or belong to this
                            // inspectorate, and its previous state must not be spoiled. Otherwise
                            // the type change is refused.
                            if (specialDocument.CurrentStateByChangedate.SpecialDocumentStateType_Id == 1 &&
                                (specialDocument.ReturnStates[1].Inspector == null ||
                                specialDocument.ReturnStates[1].Inspector.Inspectorate_Id == Current.Inspectorate_Id) &&
                                !specialDocument.IsSpoiledPreviousStateByChangedate)
                            {
                                // With no inspector, the state is removed locally and the matching
                                // entry in the blank's own state list is retyped to 6. With an
                                // inspector, the state goes through Delete by id and the entity
                                // fetched by that same id is retyped to 6.
                                if (specialDocument.CurrentStateByChangedate.Inspector == null)
                                {
                                    GetDAO<SpecialDocumentStateDAO>().DeleteFromLocal(specialDocument.CurrentStateByChangedate);
                                    specialDocument.SpecialDocumentState.Where
                                        (x => x.Id == specialDocument.CurrentStateByChangedate.Id).FirstOrDefault().
                                        SpecialDocumentStateType =
                                        GetDAO<SpecialDocumentStateTypeDAO>().GetById(6);
                                    
                                    specialDocument.SpecialDocumentState.Where
                                        (x => x.Id == specialDocument.CurrentStateByChangedate.Id).FirstOrDefault().
                                        SpecialDocumentStateType_Id = 6;
                                }
                                else
                                {
                                    GetDAO<SpecialDocumentStateDAO>().Delete(specialDocument.CurrentStateByChangedate.Id);

                                    SpecialDocumentState editSps =
                                        GetDAO<SpecialDocumentStateDAO>().GetById(specialDocument.CurrentStateByChangedate.Id);

                                    editSps.SpecialDocumentStateType =
                                        GetDAO<SpecialDocumentStateTypeDAO>().GetById(6);

                                    editSps.SpecialDocumentStateType_Id = 6;
                                }

                            }
                            else throw new NotImplementedException(string.Format("Бланк с номером {0} выдан или испорчен. Нельзя изменить тип акта списания", specialDocument.Number));
                        }
                        // When entering type 3, the current state must be type 6, belong to no
                        // inspector or to this inspectorate, and not follow a spoiled state. That
                        // state is retyped to 7, and a new type-1 state is added for the act's
                        // inspector.
                        if (Model.WriteOffType.Id == 3)
                        {
                            if (specialDocument.CurrentStateByChangedate.SpecialDocumentStateType_Id == 6 &&
                                (specialDocument.CurrentStateByChangedate.Inspector == null ||
                                specialDocument.CurrentStateByChangedate.Inspector.Inspectorate_Id == Current.Inspectorate_Id) &&
                                !specialDocument.IsSpoiledPreviousStateByChangedate)
                            {
                                if (specialDocument.CurrentStateByChangedate.Inspector != null)
                                {
                                    SpecialDocumentState editSps = GetDAO<SpecialDocumentStateDAO>().GetById(specialDocument.CurrentStateByChangedate.Id);
                                    editSps.SpecialDocumentStateType = GetDAO<SpecialDocumentStateTypeDAO>().GetById(7);
                                    editSps.SpecialDocumentStateType_Id = 7;
                                }
                                else
                                {
                                    specialDocument.SpecialDocumentState.Where
                                        (x => x.Id == specialDocument.CurrentStateByChangedate.Id).FirstOrDefault().
                                        SpecialDocumentStateType =
                                        GetDAO<SpecialDocumentStateTypeDAO>().GetById(7);
                                    specialDocument.SpecialDocumentState.Where
                                        (x => x.Id == specialDocument.CurrentStateByChangedate.Id).FirstOrDefault().
                                        SpecialDocumentStateType_Id = 7;
                                }
                                SpecialDocumentState spsNew = GetDAO<SpecialDocumentStateDAO>().Create();
                                spsNew.SpecialDocumentStateType= GetDAO<SpecialDocumentStateTypeDAO>().GetById(1);
                                spsNew.SpecialDocumentStateType_Id = 1;
                                spsNew.Inspector = Model.Inspector;
                                // The new state is dated 10 ms after the current one so that it
                                // sorts as the newest. For example, a current state at
                                // 12:00:00.000 gives 12:00:00.010.
                                spsNew.ChangeDate = specialDocument.CurrentStateByChangedate.ChangeDate.Value.AddMilliseconds(10);
                                writeItem.SpecialDocumentBlock.SpecialDocument.Where(
                                    x => x.Number == specialDocument.Number).FirstOrDefault().SpecialDocumentState.Add(spsNew);
                            }
                                else throw new NotImplementedException(string.Format("Бланк с номером {0} выдан или испорчен. Нельзя создать акт списания с типов \"Возврат\"", specialDocument.Number));
                        }                
                    }
                    #endregion
                    #region Проверка на "Возврат" изменение статуса, вывод ошибки в случае если сам блок был создан в Инспекции
                    // This check needs type 3, option 27 equal to "1" and a current inspectorate
                    // whose code is not 0. Blocks that were created in an inspectorate are refused
                    // outright.
                    if (Model.WriteOffType.Id == 3 && GetDAO<RegionOptionDAO>().Get(27).ValueData == "1" && Current.InspectorateCode != 0)
                    {
                        if (specialDocument.SpecialDocumentBlock.IsCreatedInInspectorate)
                        {
                            throw new Exception(String.Format(@"Нельзя создать акт списания с типом ""возврат"", т.к. накладная прихода на склад, {0} в которой содержится блок спецпродукции {1} {2}-{3}, была создана в инспекции.",Environment.NewLine, specialDocument.SpecialDocumentBlock.Serie,
                                specialDocument.SpecialDocumentBlock.StartNumber, specialDocument.SpecialDocumentBlock.EndNumber));
                        }
                        double counter = 0;
                        // Return states are restamped in descending Level order as OperationDate
                        // plus 0, 10, 20 ms, and so on. For example, three states on an act dated
                        // 09:00 get .000, .010 and .020. A type-1 state gets the region inspector,
                        // and every other state gets the act's inspector.
                        foreach (var returnStateItem in specialDocument.ReturnStates.OrderByDescending(x => x.SpecialDocumentStateType.Level))
                        {
                            // Takes the third-newest state by ChangeDate. It is recomputed on each
                            // pass, so it reflects the dates already restamped in earlier passes.
                            var lastState = specialDocument.SpecialDocumentState.OrderByDescending(x => x.ChangeDate)
                                                .Skip(2)
                                                .Take(1)
                                                .FirstOrDefault();
                            if (returnStateItem.SpecialDocumentStateType_Id == 1)
                            {
                                returnStateItem.Inspector =
                                    GetDAO<InspectorDAO>().GetById(Model.RegionInspector_Id.Value);
                            }
                            else
                            {
                                returnStateItem.Inspector = Model.Inspector;
                            }
                            var changeDatePrev = returnStateItem.ChangeDate;
                            returnStateItem.ChangeDate = Model.OperationDate.Value.AddMilliseconds(counter);
                            counter = counter + 10;
                            // If the assigned date would fall before that earlier state, the old
                            // date is put back before throwing, so this state is not left with the
                            // rejected value.
                            if (lastState != null && lastState.ChangeDate > returnStateItem.ChangeDate)
                            {
                                returnStateItem.ChangeDate = changeDatePrev;
                                throw new NotImplementedException(
                                    "К акту списания с типом \"Возврат\" нельзя добавить бланки спецпродукции, у которых дата последнего статуса больше, чем дата создания акта списания!");
                            }
                        }
                        // Skips the generic current-state update below for this blank, because its
                        // states have already been restamped.
                        continue;
                    } 
                    #endregion
                    // Only the current state is touched, and only when it is type 6. It takes the
                    // act's inspector and operation date, and the loop then stops.
                    foreach (SpecialDocumentState specialDocumentState in specialDocument.SpecialDocumentState)
                    {
                        if (specialDocumentState.Id == specialDocument.CurrentState.Id)
                        {
                            if (specialDocumentState.SpecialDocumentStateType_Id == 6)
                            {
                                // The second-newest state by date, with a higher Level winning
                                // ties. If that state falls after the act's operation date, the
                                // state's old date is restored and the save is refused.
                                SpecialDocumentState lastState = specialDocument.SpecialDocumentState.OrderByDescending(x => x.ChangeDate).ThenByDescending(x => x.SpecialDocumentStateType.Level)
                                    .Skip(1)
                                    .Take(1)
                                    .FirstOrDefault();
                                var changeDatePrev = specialDocumentState.ChangeDate;
                                specialDocumentState.Inspector = Model.Inspector;
                                specialDocumentState.ChangeDate = Model.OperationDate;
                                if (lastState != null && lastState.ChangeDate > specialDocumentState.ChangeDate)
                                {
                                    specialDocumentState.ChangeDate = changeDatePrev;
                                    throw new NotImplementedException(
                                        "К акту списания нельзя добавить бланки спецпродукции, у которых дата последнего статуса больше, чем дата создания акта списания!");
                                }
                                break;
                            }
                        }

                    }

                }
            }

            // If validation fails, nothing is written, but the in-memory state changes made above
            // remain on the model.
            if (IsValidate())
            {
                try
                {
                    SaveChanges();
                    if (exit)
                    {
                        RaiseExecutionFinishedEvent(Model);
                    }
                }
                catch (ApplicationException ex)
                {
                    string str = ex.Message;
                    Exception innerEx = ex.InnerException;
                    while (innerEx != null)
                    {
                        str += Environment.NewLine + innerEx.Message;
                        innerEx = innerEx.InnerException;
                    }
                    _view.ShowMessage("Невозможно сохранить запись: " + str, MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
            }
            // Returns true on every path that does not throw, including when validation fails or
            // the save shows a warning.
            return true;
        }
        #endregion
        #region Prints
        /// <summary>
        /// Prints the reference using the inspectorate's long print name and the configured
        /// template type.
        /// </summary>
        public void PrintWriteOffReference()
        {
            SpecialDocumentReportManager.PrintWriteOffReference(Model, Current.Inspectorate.LongPrintName, ClientOptionManager.TemplatesType);

        }
        /// <summary>
        /// Prints from the act and the configured template type only.
        /// </summary>
        public void PrintSpoil()
        {
            SpecialDocumentReportManager.PrintSpoil(Model, ClientOptionManager.TemplatesType);

        }
        /// <summary>
        /// Reads two option values for the current inspectorate, with ids 13 and 3, and passes them
        /// together with the commission, period and responsible-person settings from
        /// ClientOptionManager.
        /// </summary>
        public void PrintWriteOff()
        {
            var optionDAO = GetDAO<OptionDAO>();
            string chiefPost = optionDAO.Get(Current.Inspectorate_Id, 13L).ValueData;
            string director = optionDAO.Get(Current.Inspectorate_Id, 3L).ValueData;
            SpecialDocumentReportManager.PrintWriteOffAct(Model, Current.Inspectorate.LongPrintName, chiefPost, director
                , ClientOptionManager.TemplatesType
                , ClientOptionManager.ComissionChiefPost, ClientOptionManager.ComissionChiefName
                , ClientOptionManager.ComissionFirstMemberPost, ClientOptionManager.ComissionFirstMemberName
                , ClientOptionManager.ComissionSecondMemberPost, ClientOptionManager.ComissionSecondMemberName
                , ClientOptionManager.LastWorkingDay, ClientOptionManager.WriteOffStartDate
                , ClientOptionManager.WriteOffEndDate, ClientOptionManager.ComissionEstablismentOrderDate
                , ClientOptionManager.ComissionEstablismentOrderNumber, ClientOptionManager.InspectorateDirector, ClientOptionManager.WriteOffResponsiblePerson);
        }
        /// <summary>
        /// Prints with the inspectorate's long print name and the configured template type.
        /// </summary>
        public void PrintWriteOffSamara()
        {
            SpecialDocumentReportManager.PrintWriteOffActSamara(Model, Current.Inspectorate.LongPrintName, ClientOptionManager.TemplatesType);

        }

        /// <summary>
        /// Uses the same two option values as PrintWriteOff, but passes only the template type from
        /// ClientOptionManager.
        /// </summary>
        public void PrintWriteOffOrder52()
        {
            var optionDAO = GetDAO<OptionDAO>();
            string chiefPost = optionDAO.Get(Current.Inspectorate_Id, 13L).ValueData;
            string director = optionDAO.Get(Current.Inspectorate_Id, 3L).ValueData;
            SpecialDocumentReportManager.PrintWriteOffOrder52(Model, Current.Inspectorate.LongPrintName, chiefPost, director
                , ClientOptionManager.TemplatesType);

        }

        /// <summary>
        /// Opens the person form with the act's inspector and the Получатель list type, passing no
        /// callback, and then prints the per-person form straight after that call returns.
        /// </summary>
        public void PrintWriteOffPerPerson()
        {
            _view.WriteOffActPersonEdit.Execute(ExecuteType.Add, null, null, new object[] { Model.Inspector, PersonListFormType.Получатель });
                SpecialDocumentReportManager.PrintWriteOffPerPerson(Model, Current.Inspectorate.Code.ToString(), Current.Inspectorate.LongPrintName, ClientOptionManager.TemplatesType
                , ClientOptionManager.ComissionChiefPost, ClientOptionManager.ComissionChiefName
                , ClientOptionManager.ComissionFirstMemberPost, ClientOptionManager.ComissionFirstMemberName
                , ClientOptionManager.ComissionSecondMemberPost, ClientOptionManager.ComissionSecondMemberName
                , ClientOptionManager.LastWorkingDay, ClientOptionManager.WriteOffStartDate
                , ClientOptionManager.WriteOffEndDate, ClientOptionManager.ComissionEstablismentOrderDate
                , ClientOptionManager.ComissionEstablismentOrderNumber, ClientOptionManager.InspectorateDirector, ClientOptionManager.WriteOffResponsiblePerson);
            
        }

        /// <summary>
        /// All six act fields must be set and the type must be 3. The sender is the inspectorate of
        /// the act's inspector, and the receiver comes from GetZeroInspectorate. Each failing
        /// condition shows its own message.
        /// </summary>
        public void PrintRequisitionSlip()
        {
            if (Model.OperationDate!=null && Model.Number!=null && Model.Inspector != null && Model.DocumentDate!=null && Model.WriteOffType != null && Model.RegionInspector_Id != null)
            {
                if (Model.WriteOffType.Id == 3)
                {
                    var inspectorRegion = GetDAO<InspectorDAO>().GetById(Model.RegionInspector_Id.Value);
                    _view.WriteOffActPersonEdit.Execute(ExecuteType.Add, null, null, new object[] { Model.Inspector, inspectorRegion });

                    var senderInspectorate = GetDAO<InspectorateDAO>().GetById(Model.Inspector.Inspectorate_Id.Value).LongPrintName;
                    var receiverInspectorate = GetDAO<InspectorateDAO>().GetZeroInspectorate().LongPrintName;

                    SpecialDocumentReportManager.PrintWriteOffActRequisitionSlip(Model, Current.Inspectorate.LongPrintName, senderInspectorate, receiverInspectorate,inspectorRegion.InitialsName,
                    ClientOptionManager.RequestedName, ClientOptionManager.RequestedPost, ClientOptionManager.PermittedPost, ClientOptionManager.PermittedName,
                    ClientOptionManager.ReleasedPost, ClientOptionManager.ReleasedName, ClientOptionManager.ResponsiblePerformerPost,
                    ClientOptionManager.ResponsiblePerformerName, ClientOptionManager.ReceivedPost, ClientOptionManager.TemplatesType);
                }
                else
                {
                    _view.ShowMessage(@"Требование-накладную можно распечатать только для акта списания с типом ""Возврат""", MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }
            else
            {
                _view.ShowMessage(@"Требование-накладную можно распечатать только для акта списания с типом ""Возврат"", выбранным областным инспектором и при централизованном учете спецпродукции", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }
        #endregion
        #endregion
    }
}
