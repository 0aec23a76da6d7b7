/*
 * Drives the edit form for one InspectorateSpecialDocumentBlock, a numbered range of special
 * documents taken from a block and tied to a receipt invoice waybill. Picking a subtype refreshes
 * the list of blocks for that subtype, and picking a block writes it into Model. The _inicialize
 * flag keeps the constructor's own selections from clearing the numbers. When the parent view
 * model counts documents, changes to the start or end number recompute how many of the selected
 * subtype are still needed and raise AmountChanged. Save runs three BLL validations in order
 * before adding the block, while Cancel either discards a new block or restores the snapshot taken
 * at construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using IS.DaldeNia.BLL.SpecialDocument;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common.Infrastructure.Count;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Count;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    using SpecialDocument = IS.DaldeNia.Platform.Core.Data.SpecialDocument;

    public class IssueSpecialDocumentBlockEditViewModel : AbstractEditViewModel<InspectorateSpecialDocumentBlock, InspectorateSpecialDocumentBlockDAO, IEditView>
    {
        /// <summary>
        /// Snapshot of the block's numbers, note and links, built only in Edit and LinkedEdit
        /// modes. Cancel restores from it, and Save hands it to validation as OldBlockState.
        /// </summary>
        InspectorateSpecialDocumentBlock oldBlock;
        /// <summary>
        /// Stays false while the constructor runs, so the selection handlers and setters it
        /// triggers neither clear StartNumber/EndNumber nor overwrite Model.SpecialDocumentBlock.
        /// It is set to true only after setup.
        /// </summary>
        bool _inicialize;
        private IssueSpecialDocumentBlockBLL issueSpecialDocumentBlockBLL;
        private IssueSpecialDocumentBlockParamValidate issueSpecialDocumentBlockParamValidate;
        private InspectorateReceiptInvoiceWaybill _receiptInvoiceWaybill;
        /// <summary>
        /// True when the selected subtype, or the block's subtype, has Id 53.
        /// </summary>
        private bool _isTaxiType;
        public bool IsTaxiType
        {
            get
            {
                return _isTaxiType;
            }
            set
            {
                _isTaxiType = value;
                OnPropertyChanged(() => IsTaxiType);
            }
        }

        public IssueSpecialDocumentBlockEditViewModel(ExecuteType executeType,
                                                      InspectorateSpecialDocumentBlock item,
                                                      InspectorateReceiptInvoiceWaybill receiptInvoiceWayBill,
                                                      IEditView view,
                                                      ValidationViewModel viewModel)
            : base(executeType, item, view, viewModel)
        {
            if (executeType == ExecuteType.Edit || executeType == ExecuteType.LinkedEdit)
            {
                IsEdit = true;
            }
            else
            {
                IsEdit = false;
            }
            // Starts empty. SelectSybType fills it with the blocks of whichever subtype becomes
            // current.
            SpecilaDocumentBlockCollection = new RangeListCollectionView(new List<SpecialDocumentBlock>());
            Subtypes = GetDAO<SubtypeDAO>().GetAll().OrderBy(x=>x.Name).ToList();

            SubTypeCollection = new RangeListCollectionView(Subtypes);
            SubTypeCollection.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            SubTypeCollection.CurrentChanged += SelectSybType;
            // Clears the selection so no subtype is chosen at first. SelectSybType ignores a null
            // current item, so no blocks load yet.
            SubTypeCollection.MoveCurrentTo(null);
            // Reorders the field by Id after the view was built from the name-ordered list.
            // GetNextNeeded looks subtypes up in this field.
            this.Subtypes = this.Subtypes.OrderBy(x => x.Id).ToList();
            SpecilaDocumentBlockCollection.CurrentChanged += SelectSpecialDocumentBlock;
            if (executeType == ExecuteType.Edit || executeType == ExecuteType.LinkedEdit)
            {
                GetDAO<SubtypeDAO>().GetById(item.SpecialDocumentBlock.Subtype.Id);
                oldBlock = new InspectorateSpecialDocumentBlock(item.StartNumber.Value, item.EndNumber.Value, item.Note,
                                                                item.InspectorateReceiptInvoiceWaybill_Id ?? receiptInvoiceWayBill.Id, item.SpecialDocumentBlock_Id ?? item.SpecialDocumentBlock.Id,
                                                                item.InspectorateReceiptInvoiceWaybill, item.SpecialDocumentBlock);
                // Assigning SelectedSubType next moves the subtype view's current item, which
                // fires SelectSybType and loads this block's region list before
                // SelectedSpecialDocumentBlock tries to select the block in it.
                Model = item;
                SelectedSubType = Model.SpecialDocumentBlock.Subtype;
                SelectedSpecialDocumentBlock = Model.SpecialDocumentBlock;

            }
            // In New mode the block may still be unset, so this check guards against null.
            if (Model.SpecialDocumentBlock != null && Model.SpecialDocumentBlock.Subtype_Id==53)
            {
                IsTaxiType = true;

            }
            else
            {
                IsTaxiType = false;
            }
            _receiptInvoiceWaybill = receiptInvoiceWayBill;
            Model.InspectorateReceiptInvoiceWaybill = receiptInvoiceWayBill;
            _inicialize = true;

            // Needed-amount tracking only switches on when the parent is a counting view model
            // with data. Otherwise NeededTypes stays null and HasNeeded is false.
            var el = viewModel as ICountingViewModel;
            if (el?.DataSource != null)
            {
                // Keeps only the types whose Count is still below Total, ordered by Id, so
                // GetNextNeeded can step through them in ascending order.
                NeededTypes =
                    el.DataSource.Where(x => x.Count < x.Total)
                      .OrderBy(x => x.Id)
                      .ToList();

                Model.PropertyChanged += Model_PropertyChanged;
            }

            issueSpecialDocumentBlockBLL = new IssueSpecialDocumentBlockBLL(Current.UserRights, _parentViewModel._context);

            issueSpecialDocumentBlockParamValidate = new IssueSpecialDocumentBlockParamValidate()
            {
                ExecuteType = executeType,
                ReceiptInvoiceWaybill = _receiptInvoiceWaybill
            };
        }
       
        /// <summary>
        /// Recomputes the needed amount whenever StartNumber or EndNumber changes. This is
        /// subscribed only when NeededTypes was built.
        /// </summary>
        void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (Model == null)
            {
                return;
            }

            if (e.PropertyName.Equals(GetPropertyName<int?>(x => x.EndNumber)) ||
                e.PropertyName.Equals(GetPropertyName<int?>(x => x.StartNumber)))
            {
                FindNeededAmount();
            }
        }


        private List<Subtype> Subtypes;
        public Subtype SelectedSubType
        {
            get
            {
                // In New mode the selection lives in the collection view. In edit modes the getter
                // always reports the model block's subtype.
                if (!IsEdit) return (Subtype)SubTypeCollection.CurrentItem;
                return Model.SpecialDocumentBlock.Subtype;
            }
            set
            {
                SubTypeCollection.MoveCurrentTo(value);
                // A non-53 subtype clears the range only after construction, so loading an
                // existing block keeps its numbers.
                if (value.Id == 53)
                {
                    IsTaxiType = true;
                }
                else if (_inicialize)
                {
                    Model.StartNumber = null;
                    Model.EndNumber = null;
                    IsTaxiType = false;
                }
                FindNeededAmount();
            }
        }

        public SpecialDocumentBlock SelectedSpecialDocumentBlock
        {
            get
            {
                return Model.SpecialDocumentBlock;
            }
            set
            {
                // Moving the view's current item fires SelectSpecialDocumentBlock. The model is
                // then assigned the passed value itself, even when no Id matched.
                foreach (SpecialDocumentBlock _specialDocumentBlock in SpecilaDocumentBlockCollection)
                {
                    if (_specialDocumentBlock.Id == value.Id)
                    {
                        SpecilaDocumentBlockCollection.MoveCurrentTo(_specialDocumentBlock);
                    }
                }
                Model.SpecialDocumentBlock = value;
                OnPropertyChanged(() => SelectedSpecialDocumentBlock);
            }
        }

        public RangeListCollectionView SubTypeCollection { get; set; }
        public RangeListCollectionView SpecilaDocumentBlockCollection { get; set; }
        public bool IsEdit { get; set; }
        private List<TotalCountable> NeededTypes { get; set; }

        public bool HasNeeded
        {
            get
            {
                return NeededTypes != null && NeededTypes.Any();
            }
        }

        public long? NeededAmount { get; set; }

        private void SelectSpecialDocumentBlock(object sender, EventArgs e)
        {
            // Ignored during construction, so SelectedSpecialDocumentBlock decides the initial
            // block.
            if (!_inicialize) return;
            if (SpecilaDocumentBlockCollection.CurrentItem != null) Model.SpecialDocumentBlock = (SpecialDocumentBlock)SpecilaDocumentBlockCollection.CurrentItem;
        }

        private void SelectSybType(object sender, EventArgs e)
        {
            if (SubTypeCollection.CurrentItem != null)
            {
                // Only plain Edit passes the current block Id to GetRegionBlock. New and
                // LinkedEdit pass null.
                if (Model.SpecialDocumentBlock != null && _executeType == ExecuteType.Edit)
                {
                    SpecilaDocumentBlockCollection.Refresh(this.GetDAO<SpecialDocumentBlockDAO>().GetRegionBlock(((Subtype)SubTypeCollection.CurrentItem).Id, Model.SpecialDocumentBlock.Id));
                }
                else
                {
                    SpecilaDocumentBlockCollection.Refresh(this.GetDAO<SpecialDocumentBlockDAO>().GetRegionBlock(((Subtype)SubTypeCollection.CurrentItem).Id, null));
                }
                // A new block loses its numbers on every subtype change. In the other modes the
                // model's block is reselected in the refreshed list instead.
                if (_executeType == ExecuteType.New)
                {
                    Model.StartNumber = null;
                    Model.EndNumber = null;
                }
                else
                {
                    foreach (SpecialDocumentBlock _SpecialDocumentBlock in SpecilaDocumentBlockCollection)
                    {
                        if (_SpecialDocumentBlock.Id == Model.SpecialDocumentBlock.Id)
                        {
                            SpecilaDocumentBlockCollection.MoveCurrentTo(_SpecialDocumentBlock);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the block's documents whose latest state, ordered by ChangeDate and then by
        /// state-type Level, has state type 1. It then checks each number from begin to end.
        /// Returns true when any number is missing, having shown a message; returns false after
        /// adding a state of type 2 to every document in the range, or when no block is set.
        /// Example: begin 10, end 15 with 12 and 14 missing gives a message spanning 12 to 14.
        /// SingleOrDefault throws if two documents share a number.
        /// </summary>
        private bool AddSpecialDocument(int begin, int end)
        {
            bool result = false;
            if (Model.SpecialDocumentBlock != null)
            {
                var allSpecialDocumentBlock =
                    this.GetDAO<SpecialDocumentBlockDAO>().GetById(Model.SpecialDocumentBlock.Id).SpecialDocument.ToList().Where(x => x.SpecialDocumentState.Any(e => e.SpecialDocumentStateType_Id == 1 && e.Id == x.SpecialDocumentState.OrderByDescending(u => u.ChangeDate).ThenByDescending(a => a.SpecialDocumentStateType.Level).FirstOrDefault().Id)).ToList();
                var listSpecialDocument = new List<SpecialDocument>();
                var minMaxNumber = new List<int>(2);
                minMaxNumber.AddRange(new[] { -1, -1 });
                for (var i = begin; i <= end; i++)
                {
                    var document = allSpecialDocumentBlock.SingleOrDefault(x => x.Number == i);
                    if (document != null)
                    {
                        listSpecialDocument.Add(document);
                    }
                    else
                    {
                        if (minMaxNumber[0] < 0)
                        {
                            minMaxNumber[0] = i;
                        }
                        minMaxNumber[1] = i;
                        result = true;
                    }
                }
                if (result)
                {
                    _view.ShowMessage(string.Format("Бланки из диапазона с {0} до {1}  уже выданы,списаны или испорчены!", minMaxNumber[0], minMaxNumber[1])
                                              , MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                if (!result)
                {
                    var stype = GetDAO<SpecialDocumentStateTypeDAO>().GetById(2);
                    var dao = this.GetDAO<SpecialDocumentStateDAO>();
                    // Change tracking is off while the new states are attached and is switched
                    // back on afterwards.
                    _parentViewModel._context.TrackerEnabled(false);
                    foreach (var item in listSpecialDocument)
                    {
                        var state = dao.Create();
                        state.ChangeDate = DateTime.Now;
                        state.SpecialDocumentStateType_Id = 2;
                        state.SpecialDocumentStateType = stype;
                        item.SpecialDocumentState.Add(state);
                    }
                    _parentViewModel._context.TrackerEnabled(true);
                }
                return result;
            }
            _view.ShowMessage("На складе отсутствуют бланки данного типа", MessageBoxButton.OK, MessageBoxImage.Hand);
            return false;
        }

        /// <summary>
        /// Refuses and returns true if any document's current state type is not 2, naming that
        /// document's number in the message. Otherwise it returns false after undoing each current
        /// state. A saved state (Id not 0) goes through UndoIssueBeforeState. An unsaved one is
        /// found through the model's block and deleted locally.
        /// </summary>
        private bool DeleteFromModel(List<SpecialDocument> listSpecialDocument)
        {
            var hasIssue = listSpecialDocument.FirstOrDefault(x => x.CurrentState.SpecialDocumentStateType_Id != 2);
            _parentViewModel._context.TrackerEnabled(false);
            bool result = false;
            if (hasIssue == null)
            {
                foreach (SpecialDocument sp in listSpecialDocument)
                {
                    if (sp.CurrentState != null && sp.CurrentState.Id != 0)
                    {
                        SpecialDocumentState state = sp.CurrentState;
                        GetDAO<SpecialDocumentDAO>().UndoIssueBeforeState(sp);
                        sp.SpecialDocumentState.Remove(state);
                    }
                    else if (sp.CurrentState != null)
                    {
                        SpecialDocument spec = Model.SpecialDocumentBlock.SpecialDocument.Single(x => x.Id == sp.Id);
                        SpecialDocumentState state = spec.CurrentState;
                        GetDAO<SpecialDocumentStateDAO>().DeleteFromLocal(state);
                        spec.SpecialDocumentState.Remove(state);
                    }
                }
            }
            else
            {
                _view.ShowMessage(string.Format("Запрещено удалять бланки.Бланк №{0} выдан или списан", hasIssue.Number), MessageBoxButton.OK, MessageBoxImage.Hand);
                result= true;
            }
            _parentViewModel._context.TrackerEnabled(true);
            return result;
        }
        public override ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(Cancel);
            }
        }
        protected override void Cancel()
        {
            // A new block is dropped from the local client and from the waybill's list. An
            // existing one gets back only its start, end and note from oldBlock.
            if (_executeType == ExecuteType.New)
            {
                Client.DeleteFromLocal(Model);
                _receiptInvoiceWaybill.InspectorateSpecialDocumentBlock.Remove(Model);
            }
            else
            {
                Model.StartNumber = oldBlock.StartNumber;
                Model.EndNumber = oldBlock.EndNumber;
                Model.Note = oldBlock.Note;
            }
            RaiseExecutionFinishedEvent(null);
        }

        public void GetNextNeeded()
        {
            // Picks the first needed type with an Id above the current subtype, wrapping to the
            // lowest. Example: needed Ids 3, 7, 12; current 7 gives 12, current 12 gives 3, and no
            // selection gives 3. Requires NeededTypes to be non-empty, as HasNeeded reports.
            var nextTypeId = NeededTypes.FirstOrDefault(y => y.Id > (SelectedSubType?.Id ?? 0))?.Id
                             ?? NeededTypes.FirstOrDefault().Id;

            SelectedSubType = Subtypes.FirstOrDefault(x => x.Id == nextTypeId);
        }

        public event EventHandler<AmountEventArgs> AmountChanged;

        private void OnAmountChanged(long? amount)
        {
            var eventArgs = new AmountEventArgs
            {
                Amount = amount
            };

            // Raised with a null sender. Handlers get only the amount.
            AmountChanged?.Invoke(null, eventArgs);
        }

        private void FindNeededAmount()
        {
            if (!HasNeeded)
            {
                return;
            }

            var elem =
                NeededTypes.FirstOrDefault(x => x.Id == (SelectedSubType?.Id ?? -1));

            // A non-positive Model.Count counts as zero.
            var lostTotal = Model.Count <= 0 ? 0 : Model.Count;

            // Lifted arithmetic gives null when the selected subtype is not a needed type.
            // Example: Total 100, Count 40 and Model.Count 25 give 35; with Model.Count 70 it is
            // -10, which becomes null below. AmountChanged is raised even when the result is null.
            NeededAmount =
                elem?.Total - elem?.Count - lostTotal;

            if (NeededAmount <= 0)
            {
                NeededAmount = null;
            }

            OnAmountChanged(NeededAmount);
        }

        protected override void ReloadAndFill(InspectorateSpecialDocumentBlock item)
        {
            Trace.Assert(item != null, "На сервере не найдена запрошенная запись.");
            // Only saved items are reloaded from the client. A new item keeps its in-memory model.
            if (item.Id != 0)
            {
                Model = Client.GetById(item.Id);
            }
        }
        protected override bool Save(bool exit)
        { 
            ValidateResult _validateResult;
            // Must be set before the first validation so the checks compare against the block as
            // it was when the form opened.
            issueSpecialDocumentBlockParamValidate.OldBlockState = oldBlock;
            _validateResult = issueSpecialDocumentBlockBLL.IsValidate(Model, issueSpecialDocumentBlockParamValidate);
            // Each result is handled before it is checked, so its messages and questions reach the
            // user even when Save stops there.
            HandleValidateResult(_validateResult, false);

            if (!_validateResult.IsValidate)
            {
                return false;
            }

            _validateResult = issueSpecialDocumentBlockBLL.IsExistOtherReceiptInvoiceWaybill(Model, issueSpecialDocumentBlockParamValidate);

            HandleValidateResult(_validateResult, false);

            // This step also stops when the user rejected any question the validation raised.
            if (!_validateResult.IsValidate || BaseParamValidateHandler.IsExistsRejectedQuestion(_validateResult.Questions))
            {
                return false;
            }

            _validateResult = issueSpecialDocumentBlockBLL.IsPossibleEdit(Model, issueSpecialDocumentBlockParamValidate);
            HandleValidateResult(_validateResult, false);

            if (!_validateResult.IsValidate)
            {
                return false;
            }
            
            // Reached only after all three validations pass. The finished event then carries
            // Model, while Cancel passes null.
            issueSpecialDocumentBlockBLL.AddSpecialDocumentBlock(Model, issueSpecialDocumentBlockParamValidate);
            

            RaiseExecutionFinishedEvent(Model);
            return true;
        }

        /// <summary>
        /// Carries the amount still needed for the selected subtype. It is null when nothing
        /// remains or the subtype is not a needed type.
        /// </summary>
        public class AmountEventArgs : EventArgs
        {
            public long? Amount { get; set; }
        }
    }
}
