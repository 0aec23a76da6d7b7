/*
 * Edits one write-off item, which is a range of special-document blank numbers inside a chosen
 * block of a chosen subtype, on behalf of a write-off act. The constructor loads the subtypes and,
 * when modifying or viewing, the blocks of the item's subtype. It also snapshots the original item
 * into oldBlock and preselects the subtype and block; later subtype changes go through
 * SelectSybType, which reloads the block list. Save checks the range against the selected block,
 * compares it with oldBlock to choose which numbers DeleteFromModel restores and which
 * AddSpecialDocument writes off, then hands the item to the act. AddSpecialDocument appends new
 * state records to each blank while the parent context's change tracking is switched off, and
 * Cancel either drops a newly created item or restores the snapshot.
 */
namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    using IS.DaldeNia.BLL.Common;
    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.DAL.Common;
    using IS.DaldeNia.DAL.SpecialDocument;
    using IS.DaldeNia.Platform.BLL;
    using IS.DaldeNia.Platform.Core.Data;
    using IS.DaldeNia.Platform.Core.Data.Enum;
    using IS.DaldeNia.Platform.DAL.Common;
    using IS.DaldeNia.UI.Common.ViewModels;
    using IS.DaldeNia.DAL.SMEV;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using IS.DaldeNia.DAL.Stealing;


    /// <summary>
    /// View model for one write-off item, bound to an IEditView and working with the parent view
    /// model's context and the client store of items.
    /// </summary>
    public class WriteOffItemEditViewModel : AbstractEditViewModel<WriteOffItem, WriteOffItemDAO, IEditView>
    {

        /// <summary>
        /// исходный и конечный номера блока спецпродукции
        /// </summary>
        private WriteOffItem oldBlock;

        /// <summary>
        /// является ли редактирование глобальным
        /// </summary>
        private bool _isGlodalEdit;

        /// <summary>
        /// ссылка на акт, в котором идет редактирование
        /// </summary>
        private WriteOffAct _writeOffAct;

        /// <summary>
        /// состояние спец. документа -  "списан"
        /// </summary>
        private SpecialDocumentStateType _writeOffState;

        /// <summary>
        /// False until the constructor finishes. While it is false, SelectSybType keeps the item's
        /// start and end numbers instead of clearing them.
        /// </summary>
        private bool inicialize;

        /// <summary>
        /// Backing field of IsTaxiType; it is set from the subtype, and a value of 53 makes it
        /// true.
        /// </summary>
        private bool _isTaxiType;

        /// <summary>
        /// возможность или добавления или изменения интервала
        /// </summary>
        public WriteOffItemEditViewModel(ExecuteType executeType, WriteOffItem item, WriteOffAct writeOffAct, IEditView view, ValidationViewModel viewModel, bool isGlodalEdit)
            : base(executeType, item, view, viewModel)
        {
            // Loaded once here so that every ordinary write-off state created in
            // AddSpecialDocument reuses this object instead of looking up state type 6 per blank.
            this._writeOffState = GetDAO<SpecialDocumentStateTypeDAO>().GetByIdWithoutItems(6);
            this._isGlodalEdit = isGlodalEdit;
            // Modify and View both count as editing; only Create leaves IsEdit false.
            if (executeType == ExecuteType.Modify || executeType == ExecuteType.View)
            {
                this.IsEdit = true;
            }
            else
            {
                this.IsEdit = false;
            }

            // Starts empty. On Create it stays empty until a subtype is chosen and SelectSybType
            // fills it.
            this.SpecilaDocumentBlockCollection = new RangeListCollectionView(new List<SpecialDocumentBlock>());

            // Subtypes are sorted by name. The handler is attached before the preselection below,
            // so moving the current subtype there runs SelectSybType while inicialize is still
            // false.
            this.SubTypeCollection = new RangeListCollectionView(this.GetDAO<SubtypeDAO>().GetAll().OrderBy(x => x.Name).ToList());
            this.SubTypeCollection.CurrentChanged += this.SelectSybType;

            if (executeType == ExecuteType.Modify || executeType == ExecuteType.View)
            {
                // The main office lists the subtype's blocks with no inspectorate filter; a branch
                // also passes its own inspectorate and the item's block id.
                if (Current.IsMain)
                {
                    // The item's block is required here: Subtype_Id.Value throws when the block
                    // has no subtype.
                    CollectionHelper.Refresh(this.SpecilaDocumentBlockCollection, this.GetDAO<SpecialDocumentBlockDAO>().GetRegionBlockForWriteOff(this.Model.SpecialDocumentBlock.Subtype_Id.Value, null), null);
                }
                else
                {
                    CollectionHelper.Refresh(this.SpecilaDocumentBlockCollection, this.GetDAO<SpecialDocumentBlockDAO>().GetRegionBlockForWriteOff(this.Model.SpecialDocumentBlock.Subtype_Id.Value, Current.Inspectorate_Id, this.Model.SpecialDocumentBlock.Id), null);
                }
            }

            if (executeType == ExecuteType.Modify || executeType == ExecuteType.View)
            {
                // Snapshot of the item before editing, used by Cancel to restore it, by Save to
                // work out which numbers changed, and by the client's IsThisBlock check. Both
                // numbers must be set, since .Value throws on a null nullable.
                this.oldBlock = new WriteOffItem(item.StartNumber.Value, item.EndNumber.Value, item.Note, item.WriteOffAct, item.SpecialDocumentBlock) { Id = item.Id };

                // oldBlock is set just before this loop, so the reload that SelectSybType runs
                // when the current subtype changes can pass the old block's id.
                foreach (Subtype d in this.SubTypeCollection)
                {
                    if (d.Id == this.Model.SpecialDocumentBlock.Subtype_Id)
                    {
                        this.SubTypeCollection.MoveCurrentTo(d);
                    }
                }

                // Picks the reloaded block whose id equals the item's block and whose range
                // contains the item's range. For example, item 120..130 matches block 100..199. No
                // match leaves it null, so Save refuses with a "block not chosen" message. More
                // than one match throws.
                this.SpecialDocumentBlockSelected = (from SpecialDocumentBlock x in this.SpecilaDocumentBlockCollection.SourceCollection
                                                     where x.Id == this.Model.SpecialDocumentBlock.Id && this.Model.StartNumber >= x.StartNumber && this.Model.EndNumber <= x.EndNumber
                                                     select x).SingleOrDefault();

                // The property is an auto-property with no notification of its own, so the view is
                // told here.
                this.OnPropertyChanged(() => this.SpecialDocumentBlockSelected);
            }

            // Kept for AddSpecialDocument, which reads the act's write-off type, and for Save,
            // which appends the item to the act.
            this._writeOffAct = writeOffAct;
            // On Create the item may have no block yet, hence the null check before reading its
            // subtype.
            if (this.Model.SpecialDocumentBlock!=null&&this.Model.SpecialDocumentBlock.Subtype_Id == 53)
            {
                this.IsTaxiType = true;
                
            }
            else
            {
                this.IsTaxiType = false;
            }
            // From here on, switching to any subtype other than 53 clears the entered numbers.
            this.inicialize = true;
        }

        /// <summary>
        /// Ограничиваем диапазон для типов продукции с таким типом
        /// </summary>
        public bool IsTaxiType
        {
            get { return this._isTaxiType; }
            // The setter notifies on every assignment, even when the value is unchanged.
            set
            {
                this._isTaxiType = value;
                this.OnPropertyChanged(() => this.IsTaxiType);
            }
        }

        /// <summary>
        /// выограть подтип
        /// </summary>
        private void SelectSybType(object sender, EventArgs e)
        {
            // With no current subtype, nothing is reloaded and the flags stay as they were.
            if (SubTypeCollection.CurrentItem != null)
            {
                if (Current.IsMain)
                {
                    // On Create oldBlock is null, so null is passed as the block id; when editing,
                    // the old block's id is passed.
                    CollectionHelper.Refresh(this.SpecilaDocumentBlockCollection, this.GetDAO<SpecialDocumentBlockDAO>().GetRegionBlockForWriteOff(((Subtype)this.SubTypeCollection.CurrentItem).Id, (this.oldBlock == null || this.oldBlock.SpecialDocumentBlock == null ? (long?)null : this.oldBlock.SpecialDocumentBlock.Id)), null);
                }
                else
                {
                    CollectionHelper.Refresh(this.SpecilaDocumentBlockCollection, this.GetDAO<SpecialDocumentBlockDAO>().GetRegionBlockForWriteOff(((Subtype)this.SubTypeCollection.CurrentItem).Id, Current.Inspectorate_Id, (this.oldBlock == null || this.oldBlock.SpecialDocumentBlock == null ? (long?)null : this.oldBlock.SpecialDocumentBlock.Id)), null);
                }

                // Subtype 53 keeps the current numbers. Any other subtype clears them once the
                // constructor has finished, and Save's range checks run only when both numbers are
                // set.
                if (((Subtype)this.SubTypeCollection.CurrentItem).Id == 53)
                {
                   this.IsTaxiType = true;
                }
                else
                {
                    if (this.inicialize)
                    {
                    this.Model.StartNumber = null;
                    this.Model.EndNumber = null;
                    }
                   this.IsTaxiType = false;
                }


                // The collection object itself is unchanged, only its contents, so the binding is
                // notified explicitly.
                this.OnPropertyChanged(() => this.SpecilaDocumentBlockCollection);
            }
        }

        /// <summary>
        /// Выбранный подтип
        /// </summary>
        public Subtype SelectedSubType
        {
            // Reads the model's block, not the list's current item, so it shows the block assigned
            // in Save rather than the one picked in the list.
            get
            {
                if (this.Model.SpecialDocumentBlock != null)
                {
                    return this.Model.SpecialDocumentBlock.Subtype;
                }

                return null;
            }

            // Moves the list to the subtype with the same id and also calls SelectSybType
            // directly, so the block list reloads even when that subtype was already current.
            set
            {
                foreach (Subtype d in this.SubTypeCollection)
                {
                    if (d.Id == value.Id)
                    {
                        this.SubTypeCollection.MoveCurrentTo(d);
                        this.SelectSybType(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Coллекция подтипов
        /// </summary>
        public RangeListCollectionView SubTypeCollection { get; set; }

        /// <summary>
        /// Выбранный в списке блок
        /// </summary>
        public SpecialDocumentBlock SpecialDocumentBlockSelected { get; set; }

        /// <summary>
        /// Коллекция блоков
        /// </summary>
        public RangeListCollectionView SpecilaDocumentBlockCollection { get; set; }

        /// <summary>
        /// для отключения компонента ввода типа спец. продукции при нередактировании
        /// </summary>
        public bool IsEdit { get; set; }

        /// <summary>
        /// Items the client does not hold locally are fetched again by id; local, not yet stored
        /// items are used as passed in.
        /// </summary>
        protected override void ReloadAndFill(WriteOffItem item)
        {
            Trace.Assert(item != null, "На сервере не найдена запрошенная запись.");

            if (!Client.IsLocal(item.Id))
            {
                this.Model = Client.GetById(item.Id);
                return;
            }

            this.Model = item;
        }

        /// <summary>
        /// добавить блок спецдокументов
        /// </summary>
        /// <param name="begin">начальный номер</param>
        /// <param name="end">конечный номер</param>
        /// <returns>не добавлено ли объекта добавляемых объектов</returns>
        private bool AddSpecialDocument(int begin, int end, bool CheckIsLastWriteOffAct = true)
        {
            // Inverted result: true means at least one number could not be written off and nothing
            // was changed, false means states were added.
            bool retbool = false;
          
            // Create calls this with the check on; the edit paths in Save pass false because the
            // item already belongs to the act.
            if ((this.Model.WriteOffAct != null) && CheckIsLastWriteOffAct )
            {
                if (!this.GetDAO<WriteOffActDAO>().IsLastWriteOffAct(this.Model.WriteOffAct.Id))
                {
                    throw new NotImplementedException("Нельзя вносить изменения в акт списания, т.к. имеются другие операции после него");
                }
            }

            // All blanks of the selected block are loaded once into memory; every per-number
            // lookup below searches this list.
            var specialDocuments = this.GetDAO<SpecialDocumentBlockDAO>().GetById(this.SpecialDocumentBlockSelected.Id).SpecialDocument.ToList();

            // Holds the first and last failing numbers, with -1 meaning none yet. For range
            // 100..105 where 102 fails and 103 is then found, the loop stops at 103 and the
            // message shows 102 to 102.
            List<int> errorBegintEndList = new List<int>(2) { -1, -1 };
            List<SpecialDocument> newSpecDocuments = new List<SpecialDocument>();

            // НЕ cостояние спец. документа - "Выдан филиалу" при Филиале
            long stateReceipt = Current.IsMain ? 1L : 2L;

            // Both ends are inclusive, so 100..105 checks six numbers.
            for (int i = begin; i <= end; i++)
            {
                try
                {
                    // Finds blank i whose latest state, ordered by ChangeDate and then by
                    // state-type Level, both descending, is of type stateReceipt or 5 and was set
                    // by an inspector of the current inspectorate.
                    SpecialDocument specialDocument = specialDocuments.FirstOrDefault(
                        x => x.Number == i && x.SpecialDocumentState.Where(y => y.Id == x.SpecialDocumentState.OrderByDescending(u => u.ChangeDate).ThenByDescending(a => a.SpecialDocumentStateType.Level).FirstOrDefault().Id && (y.SpecialDocumentStateType_Id == stateReceipt || y.SpecialDocumentStateType_Id == 5) && y.Inspector.Inspectorate_Id == Current.Inspectorate_Id).Count() > 0);
                    if (specialDocument != null)
                    {
                        newSpecDocuments.Add(specialDocument);

                        // Once an error has been recorded, the next blank that is found ends the
                        // loop, so later numbers are not checked.
                        if (errorBegintEndList[1] >= 0)
                        {
                            break;
                        }
                    }
                    else
                    {
                        // A number with no eligible blank is an error unless the client's
                        // IsThisBlock check holds for it against the old and current item.
                        if (!this.Client.IsThisBlock(this.oldBlock,this.Model, i))
                        {
                            errorBegintEndList[0] = errorBegintEndList[0] < 0 ? i : errorBegintEndList[0];
                            errorBegintEndList[1] = i;
                            retbool = true;
                        }
                        else
                        {
                            // Second lookup with only the inspectorate condition. A number
                            // accepted here is not added to newSpecDocuments, so it gets no new
                            // state.
                            SpecialDocument x = specialDocuments.FirstOrDefault(z => z.Number == i && z.SpecialDocumentState.Where(y => y.Id == z.SpecialDocumentState.OrderByDescending(u => u.ChangeDate).ThenByDescending(a => a.SpecialDocumentStateType.Level).FirstOrDefault().Id && y.Inspector.Inspectorate_Id == Current.Inspectorate_Id).Count() > 0);

                            // если бланк из филиала в ЦА списывается, а перед этим состоянием был - "Выдан филиалу", то ошибки нет
                            if (x == null || x.CurrentState.SpecialDocumentStateType_Id != stateReceipt)
                            {
                                errorBegintEndList[0] = errorBegintEndList[0] < 0 ? i : errorBegintEndList[0];
                                errorBegintEndList[1] = i;
                                retbool = true;
                            }
                        }

                    }

                }
                catch (InvalidOperationException)
                {
                    // An InvalidOperationException during the lookup of number i is handled like a
                    // blank that was not found.
                    if (!this.Client.IsThisBlock(this.oldBlock,this.Model, i))
                    {
                        errorBegintEndList[0] = errorBegintEndList[0] < 0 ? i : errorBegintEndList[0];
                        errorBegintEndList[1] = i;
                        retbool = true;
                    }
                }
            }

            if (retbool)
            {
                // Nothing is written when any number failed; the message gives the first and last
                // failing numbers.
                _view.ShowMessage(string.Format("Бланки из диапазона с {0} до {1}  уже списаны или выданы!", errorBegintEndList[0], errorBegintEndList[1]), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                var dao = this.GetDAO<SpecialDocumentStateDAO>();
                // Tracking is turned off while states are added in bulk and turned back on
                // afterwards. Any other exception thrown in the loop skips the re-enable.
                this._parentViewModel._context.TrackerEnabled(false);

                // Each blank that passed gets one new state, or two in the case handled at the end
                // of the loop body.
                foreach (SpecialDocument d in newSpecDocuments)
                {
                    RegionOption locoption;
                    // Region option 27 is read again for every blank, in its own unit of work that
                    // is disposed right after the read.
                    using (UnitOfWork ut = new UnitOfWork(false))
                    {
                        PlatformRegionOptionDAO valueOption = new RegionOptionDAO(ut);
                        locoption = valueOption.Get(27);
                    }

                    SpecialDocumentState item = dao.Create();
                    item.ChangeDate = DateTime.Now;

                    // State type 7 is used only when the act's write-off type is 3, the option's
                    // value is "1" and InspectorateCode is not 0; every other case uses the cached
                    // state type 6.
                    if (this._writeOffAct.WriteOffType.Id == 3 && locoption.ValueData =="1" && Current.InspectorateCode !=0)
                    {

                        item.SpecialDocumentStateType_Id = 7;
                        item.SpecialDocumentStateType = GetDAO<SpecialDocumentStateTypeDAO>().GetByIdWithoutItems(7);

                    }
                    else
                    {
                        item.SpecialDocumentStateType_Id = 6;
                        item.SpecialDocumentStateType = this._writeOffState;

                    }
                    
                    // The state is only attached to the blank's collection here; nothing in this
                    // method stores it.
                    d.SpecialDocumentState.Add(item);
                    
                    // This check runs after the new state was added to d, so the states added in
                    // this call up to d are taken back and tracking turned on before the error.
                    if (this._writeOffAct.WriteOffType.Id == 3 && locoption.ValueData == "1" && d.IsSpoiledPreviousStateByChangedate && Current.InspectorateCode != 0)
                    {
                        this.GetDAO<SpecialDocumentDAO>().ChangeStateToLast(begin, d.Number.Value, this.SpecialDocumentBlockSelected.Id, this.Model, false, true, false);
                        this._parentViewModel._context.TrackerEnabled(true);
                        // The exception is not caught in this file, so it leaves
                        // AddSpecialDocument and Save.
                        throw new NotImplementedException(String.Format(@"Бланк с номером {0} испорчен. Нельзя добавить его в акт списания с типом ""Возврат""", d.Number));
                    }

                    // The same three conditions as the state-7 branch decide whether a second
                    // state of type 1 follows it.
                    if (this._writeOffAct.WriteOffType.Id == 3 && locoption.ValueData == "1" && Current.InspectorateCode != 0)
                    {
                            // The 10 ms pause gives the type-1 state a later ChangeDate than the
                            // type-7 state just added. The latest-state ordering sorts by
                            // ChangeDate first, so the type-1 state ranks as the blank's latest.
                            System.Threading.Thread.Sleep(10);
                            item = dao.Create();
                            item.ChangeDate = DateTime.Now;
                            item.SpecialDocumentStateType_Id = 1;
                            item.SpecialDocumentStateType = GetDAO<SpecialDocumentStateTypeDAO>().GetByIdWithoutItems(1);
                            d.SpecialDocumentState.Add(item);
                    }
                }

                // Tracking comes back on only after every blank has its states.
                this._parentViewModel._context.TrackerEnabled(true);
            }

            return retbool;
        }

        /// <summary>
        /// удалить блок из ModelEdit
        /// </summary>
        /// <param name="startNumber">начальный номер</param>
        /// <param name="endNumber">конечный номер</param>
        private void DeleteFromModel(int startNumber, int endNumber)
        {
            // Puts each blank in the range back to its last state before this act, within the
            // item's block as it was before the edit.
            this.GetDAO<SpecialDocumentDAO>().ChangeStateToLast(startNumber, endNumber, this.oldBlock.SpecialDocumentBlock.Id, this.Model, this._isGlodalEdit, true, false);
        }

        /// <summary>
        /// команда отмены любых изменений данных и закрытия формы
        /// </summary>
        private void Cancel()
        {
            // A new item only exists in the client's local store, so it is removed there. An
            // edited item gets its numbers and note back from the snapshot, but states written by
            // an earlier Save are not undone here.
            if (this._executeType == ExecuteType.Create)
            {
                this.Client.DeleteFromLocal(this.Model);
            }
            else
            {
                this.Model.StartNumber = this.oldBlock.StartNumber;
                this.Model.EndNumber = this.oldBlock.EndNumber;
                this.Model.Note = this.oldBlock.Note;
            }

            // A null result tells the caller that no item came out of the form.
            this.RaiseExecutionFinishedEvent(null);
        }

        public override ICommand CancelCommand
        {
            // A new command is created on every read of the property.
            get { return new RelayCommand(this.Cancel); }
        }

        protected override bool Save(bool exit)
        {
            // This is the only path that returns false.
            if (this.SpecialDocumentBlockSelected == null)
            {
                this._view.ShowMessage("Не выбран блок спецпродукции!", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // The model takes the block freshly loaded by the selected id, while the block before
            // the edit remains in oldBlock.
            this.Model.SpecialDocumentBlock = this.GetDAO<SpecialDocumentBlockDAO>().GetById(this.SpecialDocumentBlockSelected.Id);

            // With either number missing, no checks or state changes run and Save still returns
            // true.
            if (this.Model.StartNumber != null && this.Model.EndNumber != null)
            {
                if (this.Model.SpecialDocumentBlock != null)
                {
                    int begin = 0;
                    int end = 0;

                    bool flagErrorBeginEnd = false;

                    try
                    {
                        begin = Convert.ToInt32(this.Model.StartNumber);
                        end = Convert.ToInt32(this.Model.EndNumber);

                        // Range checks run in order: start not greater than end, then start and
                        // end within the block. The main office compares with the block's own
                        // numbers, a branch with its inspectorate numbers. For example, in a
                        // branch with inspectorate range 150..199, entering 140..160 fails on the
                        // start and shows 150.
                        if (this.Model.StartNumber > this.Model.EndNumber)
                        {
                            this._view.ShowMessage("Ошибка начального или конечного номера бланков спецпродукции", MessageBoxButton.OK, MessageBoxImage.Error);
                            flagErrorBeginEnd = true;
                        }
                        else if (Current.IsMain && this.Model.StartNumber < this.SpecialDocumentBlockSelected.StartNumber ||
                                !Current.IsMain && this.Model.StartNumber < this.SpecialDocumentBlockSelected.InspectorateStartNumber)
                        {
                            this._view.ShowMessage(string.Format("Ошибка начального!В блоке начальный номер {0}. ", (Current.IsMain ? this.SpecialDocumentBlockSelected.StartNumber : this.SpecialDocumentBlockSelected.InspectorateStartNumber)), MessageBoxButton.OK, MessageBoxImage.Error);
                            flagErrorBeginEnd = true;
                        }
                        else if (Current.IsMain && this.Model.EndNumber > this.SpecialDocumentBlockSelected.EndNumber ||
                                (!Current.IsMain && this.Model.EndNumber > this.SpecialDocumentBlockSelected.InspectorateEndNumber))
                        {
                            this._view.ShowMessage(string.Format("Ошибка конечного!В блоке конечного номер {0}. ", (Current.IsMain ? this.SpecialDocumentBlockSelected.EndNumber : this.SpecialDocumentBlockSelected.InspectorateEndNumber)), MessageBoxButton.OK, MessageBoxImage.Error);
                            flagErrorBeginEnd = true;
                        }

                        
                    }
                    catch (FormatException)
                    {
                        // A number that cannot be converted is reported with the same message as a
                        // reversed range.
                        flagErrorBeginEnd = true;
                        this._view.ShowMessage("Ошибка начального или конечного номера бланков спецпродукции", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    if (!flagErrorBeginEnd)
                    {
                        // флаг присутствия ошибки или наложения блоков
                        bool isCompleteAG = false;
                        // A new item writes off its whole range with the last-act check on.
                        if (this._executeType == ExecuteType.Create)
                        {
                            // для новой записи
                            isCompleteAG = this.AddSpecialDocument(begin, end);
                        }
                        else
                        {
                            // Edited range lies in another block, or wholly before or wholly after
                            // the old one, with no overlap. E.g. old 100..110, new 200..210: every
                            // old blank is restored and every new one written off. The last-act
                            // check is skipped because the item already belongs to the act.
                            if (!isCompleteAG && (
                                oldBlock.SpecialDocumentBlock.Id != Model.SpecialDocumentBlock.Id
                                ||(
                                    oldBlock.StartNumber < Model.StartNumber 
                                    && oldBlock.EndNumber < Model.EndNumber
                                    && oldBlock.EndNumber < Model.StartNumber
                                    )
                                    ||(
                                    oldBlock.StartNumber > Model.StartNumber
                                     && oldBlock.EndNumber > Model.EndNumber
                                     && oldBlock.StartNumber > Model.EndNumber
                                    )
                                )
                                )
                            {
                                var dao = this.GetDAO<SpecialDocumentDAO>();
                                // The old range is restored before the new range is checked and
                                // written off.
                                this.DeleteFromModel(oldBlock.StartNumber.Value, oldBlock.EndNumber.Value);
                                isCompleteAG = AddSpecialDocument(Model.StartNumber.Value, Model.EndNumber.Value,false);
                            }
                            else
                            {


                                // блок изменился по начальному номер, причем сокращение интервала за счет начального номера
                                if (this.oldBlock.StartNumber != this.Model.StartNumber)
                                {
                                    var dao = this.GetDAO<SpecialDocumentDAO>();
                                    // Overlapping edits touch only the edges. Old 100..110 with
                                    // new 105..115 restores 100..104 here and writes off 111..115
                                    // below. Old 100..110 with new 95..108 writes off 95..99 here
                                    // and restores 109..110 below.
                                    if (this.oldBlock.StartNumber < this.Model.StartNumber)
                                    {
                                        this.DeleteFromModel(this.oldBlock.StartNumber.Value, this.Model.StartNumber.Value - 1);
                                    }
                                    else if (this.oldBlock.StartNumber > this.Model.StartNumber)
                                    {
                                        // Widening at the start writes off only the added numbers,
                                        // without the last-act check.
                                        isCompleteAG = this.AddSpecialDocument(this.Model.StartNumber.Value, this.oldBlock.StartNumber.Value - 1, false);
                                    }
                                }

                                // блок изменился по конечному номер, причем сокращение интервала за счет конечного номера
                                // A failure at the start edge leaves the end edge as it was, so the
                                // item is refused.
                                if (!isCompleteAG && this.oldBlock.EndNumber != this.Model.EndNumber)
                                {
                                    var dao = this.GetDAO<SpecialDocumentDAO>();
                                    if (this.oldBlock.EndNumber > Model.EndNumber)
                                    {
                                        // Narrowing at the end restores the numbers after the new
                                        // end.
                                        DeleteFromModel(Model.EndNumber.Value + 1, oldBlock.EndNumber.Value);
                                    }
                                    else if (this.oldBlock.EndNumber < this.Model.EndNumber)
                                    {
                                        // Widening at the end writes off only the numbers after
                                        // the old end.
                                        isCompleteAG = AddSpecialDocument(oldBlock.EndNumber.Value + 1, this.Model.EndNumber.Value, false);
                                    }
                                }
                            }
                        }

                        // на следующей стадии ошибок не было
                        if (!isCompleteAG)
                        {
                            if (this.Model.StartNumber != null && this.Model.EndNumber != null && this.Model.SpecialDocumentBlock != null)
                            {
                                // Only with exit set is the item added to the act's WriteOffItem
                                // collection and the form finished with it. Without exit, the
                                // state changes above stay in place.
                                if (exit)
                                {
                                    this._writeOffAct.WriteOffItem.Add(this.Model);
                                    this.RaiseExecutionFinishedEvent(this.Model);
                                }
                            }
                        }
                    }
                }
            }

            // Validation failures and refused ranges also reach this point. They are reported
            // through message boxes, not through the return value.
            return true;
        }

    }
}
