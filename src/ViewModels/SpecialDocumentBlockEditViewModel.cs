/*
 * Edits one block of special documents (series, price, number range, subtype, note) that belongs
 * to a receipt waybill. The constructor adds the model to the waybill's block collection and, for
 * update or view, snapshots the current values. It also sets the taxi and PSM flags from the
 * subtype id and subscribes to model changes so that the flags follow the subtype. Save passes
 * through two BLL validation gates. It then either creates documents for the number range or
 * checks the edit against the snapshot, and it stops at the first failed result or rejected
 * question. Cancel either removes a new model locally or restores the snapshot; both Cancel and a
 * successful exiting Save raise the finished event.
 */
using System;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using System.Diagnostics;
using IS.DaldeNia.DAL.SpecialDocument;
using System.Linq;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using System.Windows.Input;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.BLL.SpecialDocument;
using System.ComponentModel;
using System.Windows.Data;
using System.Linq.Expressions;
using IS.DaldeNia.Platform.BLL.Param;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public class SpecialDocumentBlockEditViewModel : AbstractEditViewModel<Platform.Core.Data.SpecialDocumentBlock, SpecialDocumentBlockDAO, IEditView>
    {
        /// <summary>
        /// Overwritten from properties[2] in the constructor, then passed to validation and to
        /// document creation in Save.
        /// </summary>
        private bool _isRegion = true;
        private SpecialDocumentBlockBLL specialDocumentBlockBLL;
        private SpecialDocumentBlockParamValidate specialDocumentBlockParamValidate;
        /// <summary>
        /// Set only for update and view; Cancel restores from it and the edit check in Save
        /// compares against it.
        /// </summary>
        private SpecialDocumentBlock oldBlock;
        public static readonly long blockLengthWarningLimit = 2000;

        private SpecialDocumentStateType _receiptState;
        private SpecialDocumentStateType _receiptToCentralStoreState;

        /// <summary>
        /// The waybill that the model is added to; it is also handed to the validation parameters.
        /// </summary>
        private RegionReceiptInvoiceWaybill _receiptInvoiceWaybill;

        public SpecialDocumentBlockEditViewModel(ExecuteType executeType, SpecialDocumentBlock item, Platform.Core.Data.RegionReceiptInvoiceWaybill receiptInvoiceWayBill, IEditView view, ValidationViewModel viewModel, object[] properties)
            : base(executeType, item, view, viewModel)
        {
            // Requires properties to have at least three elements with a bool third; otherwise
            // indexing or unboxing throws.
            _isRegion = (bool)properties[2];

            _receiptState = GetDAO<Platform.DAL.Common.SpecialDocumentStateTypeDAO>().GetByIdWithoutItems(2);
            _receiptToCentralStoreState = GetDAO<Platform.DAL.Common.SpecialDocumentStateTypeDAO>().GetByIdWithoutItems(1);

            // IsEdit is true for update and view and false for create.
            if (executeType == ExecuteType.eUpdate || executeType == ExecuteType.eView)
            {
                IsEdit = true;
            }
            else
            {
                IsEdit = false;
            }
            if (executeType == ExecuteType.eUpdate || executeType == ExecuteType.eView)
            {
                // Snapshot of the block before editing or viewing; Cancel restores from it and the
                // update check compares against it. Price, StartNumber and EndNumber must be set,
                // or .Value throws here.
                oldBlock = new SpecialDocumentBlock(item.Serie, item.Note, item.Price.Value, item.StartNumber.Value, item.EndNumber.Value, item.IsCreatedInInspectorate, item.Subtype.Id, item.Subtype, item.ReceiptInvoiceWaybill);
            }

            // Initial flags from Subtype_Id: 53 sets only IsTaxiType, leaving IsPsmEAC at its
            // default false; 59 sets IsPsmEAC; any other id clears both flags.
            if (Model.Subtype_Id == 53)
            {
                IsTaxiType = true;
            }
            else
            {
                if (Model.Subtype_Id == 59)
                {
                    IsPsmEAC = true;
                }
                else
                {
                    IsPsmEAC = false;
                }
                IsTaxiType = false;
            }

            // The model joins the waybill's block collection here, before any save; on create,
            // Cancel calls DeleteFromLocal for it.
            receiptInvoiceWayBill.SpecialDocumentBlock.Add(Model);
            _receiptInvoiceWaybill = receiptInvoiceWayBill;

            // Removed again on an exiting Save and on Cancel for update or view.
            Model.PropertyChanged += Model_PropertyChanged;

            // The BLL works on the parent view model's context, the same one the edited model is
            // tracked in.
            specialDocumentBlockBLL = new SpecialDocumentBlockBLL(Platform.DAL.Common.Current.UserRights, _parentViewModel._context);
            specialDocumentBlockParamValidate = new SpecialDocumentBlockParamValidate()
                {
                    IsRegion = _isRegion,
                    ReceiptInvoiceWaybill = _receiptInvoiceWaybill
                };
        }

        /// <summary>
        /// Reacts only to Subtype changes, so setting StartNumber or EndNumber below does not
        /// re-enter this branch. Switching to 53 keeps the number range. Any other subtype clears
        /// the range and sets IsPsmEAC only for 59; for example, 53 to 59 clears both numbers, sets
        /// IsPsmEAC and clears IsTaxiType.
        /// </summary>
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == GetPropertyName<Subtype>(x => x.Subtype))
            {
                if (Model.Subtype != null)
                {
                    Model.Subtype_Id = Model.Subtype.Id;
                }

                // The taxi branch is also taken when Subtype is null but Subtype_Id is still 53.
                if (Model.Subtype != null && Model.Subtype.Id == 53 || Model.Subtype_Id == 53)
                {
                    IsTaxiType = true;
                    IsPsmEAC = false;
                    return;
                }
                else if (Model.Subtype != null && Model.Subtype_Id == 59)
                {
                    IsPsmEAC = true;
                }
                else
                {
                    IsPsmEAC = false;
                }

                // Every subtype change to a non-53 value clears the range, so a range typed before
                // the change is lost.
                Model.StartNumber = null;
                Model.EndNumber = null;

                IsTaxiType = false;
            }
        }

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
        private bool _isTaxiType;

        // Тип - Бланк ПСМ ЕАЭС
        public bool IsPsmEAC
        {
            get
            {
                return _isPsmEAC;
            }
            set
            {
                _isPsmEAC = value;
                OnPropertyChanged(() => IsPsmEAC);
            }
        }
        private bool _isPsmEAC;

        public ListCollectionView SubTypeCollection
        {
            get
            {
                // Queries all subtypes and builds a new view on every read, sorted by name;
                // nothing is cached.
                var collection = GetDAO<SubtypeDAO>().GetAll().OrderBy(x => x.Name).ToList();

                return new ListCollectionView(collection);
            }
        }

        public bool IsEdit { get; set; }

        protected override void ReloadAndFill(SpecialDocumentBlock item)
        {
            Trace.Assert(item != null, "На сервере не найдена запрошенная запись.");
            // An Id of 0 marks an unsaved block, which is used as passed; otherwise it is reloaded
            // from the server. A null item fails the assert.
            if (item.Id != 0)
            {
                Model = Client.GetById(item.Id);
            }
            else
            {
                Model = item;
            }
        }

        /// <summary>
        /// Команда закрытия (отмены) клиентского документа.
        /// </summary>
        /// <returns>Команда закрытия (отмены) клиентского документа.</returns>
        public override ICommand CancelCommand
        {
            get
            {
                // Returns a new command on each read, bound to this class's Cancel.
                return new RelayCommand(new Action(Cancel));
            }
        }

        protected override bool Save(bool exit)
        {
            // Each gate passes its result to HandleValidateResult first, then returns false if it
            // is invalid or has a rejected question; the finished event is then not raised.
            ValidateResult result = specialDocumentBlockBLL.IsValidate(Model, specialDocumentBlockParamValidate);
            HandleValidateResult(result);

            if (!result.IsValidate || BaseParamValidateHandler.IsExistsRejectedQuestion(result.Questions))
            {
                return false;
            }

            result = specialDocumentBlockBLL.IsExistOtherReceiptInvoiceWaybill(Model, specialDocumentBlockParamValidate);
            HandleValidateResult(result);

            if (!result.IsValidate || BaseParamValidateHandler.IsExistsRejectedQuestion(result.Questions))
            {
                return false;
            }

            if (_executeType == ExecuteType.eCreate)
            {
                // On create, StartNumber and EndNumber must have values, or .Value throws.
                specialDocumentBlockBLL.AddSpecialDocument(Model, Model.StartNumber.Value, Model.EndNumber.Value, _isRegion);
            }
            else
            {
                // Gives the BLL the pre-edit snapshot so it can compare the old and new block.
                specialDocumentBlockParamValidate.OldBlockState = oldBlock;

                result = specialDocumentBlockBLL.CheckEditAndAddStatus(Model, specialDocumentBlockParamValidate);
                HandleValidateResult(result);

                if (!result.IsValidate || BaseParamValidateHandler.IsExistsRejectedQuestion(result.Questions))
                {
                    return false;
                }
            }

            // With exit false the form stays open, the handler stays attached and no finished
            // event is raised.
            if (exit)
            {
                Model.PropertyChanged -= Model_PropertyChanged;

                RaiseExecutionFinishedEvent(Model);
            }

            return true;
        }

        private void AddSpecialDocument(int begin, int end)
        {
            SpecialDocumentDAO specialDocumentDAO = GetDAO<SpecialDocumentDAO>();
            _parentViewModel._context.TrackerEnabled(false);
            for (int number = begin; number <= end; number++)
            {
                var doc = specialDocumentDAO.Create();
                doc.Number = number;
                doc.NoUsmt = false;

                var state = new SpecialDocumentState(DateTime.Now, 1, null, _receiptToCentralStoreState, null);
                doc.SpecialDocumentState = new System.Collections.ObjectModel.Collection<SpecialDocumentState>();
                doc.SpecialDocumentState.Add(state);

                if (!_isRegion)
                {
                    state = new SpecialDocumentState(DateTime.Now, 2, null, _receiptState, null);
                    doc.SpecialDocumentState.Add(state);
                }

                Model.SpecialDocument.Add(doc);
            }
            _parentViewModel._context.TrackerEnabled(true);
        }

        private void Cancel()
        {
            if (_executeType == ExecuteType.eCreate)
            {
                Client.DeleteFromLocal(Model);
            }
            else
            {
                // The handler is detached first; otherwise restoring Subtype below would fire it
                // and, for any subtype other than 53, null the StartNumber and EndNumber that were
                // just restored.
                Model.PropertyChanged -= Model_PropertyChanged;
                Model.Serie = oldBlock.Serie;
                Model.Price = oldBlock.Price;
                Model.StartNumber = oldBlock.StartNumber;
                Model.EndNumber = oldBlock.EndNumber;
                Model.Note = oldBlock.Note;
                Model.Subtype = oldBlock.Subtype;
                Model.Subtype_Id = oldBlock.Subtype_Id;
            }
            // Passes null, unlike Save, so the caller receives no model.
            RaiseExecutionFinishedEvent(null);
        }

        #region Вспомогательные методы
        /// <summary>
        /// Counts the numbers in an inclusive range; for example, start 1001 and end 1500 give 1500
        /// - 1001 + 1 = 500.
        /// </summary>
        public static long getNewBlockLength(long start, long end)
        {
            return end - start + 1;
        }
        #endregion
    }
}
