/*
 * Lists inspectorate receipt invoice waybills of one waybill type, chosen when the view model is
 * built, and drives adding, deleting, editing and viewing them. The constructor fixes the type,
 * may turn off editing for outgoing waybills outside the main office, loads the list and then
 * builds the toolbar, whose commands depend on that editing choice. Delete keeps a business object
 * in a field while it exchanges questions with the server, and HandleBehavior reads that field to
 * list busy special documents. Edit and Delete reload the list afterwards, and Edit passes the
 * edited item to the reload.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using IS.DaldeNia.BLL.SpecialDocument;
using IS.DaldeNia.Core.Data.Enum;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.BLL.Validate;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;
using ExecuteType = IS.DaldeNia.Platform.Core.Data.Enum.ExecuteType;
using DataFormExecuteType = IS.DaldeNia.Platform.Core.Data.Enum.DataFormExecuteType;
using QuestionMessage = IS.DaldeNia.Platform.BLL.Common.QuestionMessage;
using ResultSave = IS.DaldeNia.Platform.BLL.ResultSave;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public class InspectorateReceiptInvoiceWaybillDataViewModel :
        AbstractDataViewModel
            <InspectorateReceiptInvoiceWaybill, InspectorateReceiptInvoiceWayBillDAO, IDataView<InspectorateReceiptInvoiceWaybill>>
    {
        /// <summary>
        /// Guards RefreshCollection: until the constructor has set _type and then this flag, a
        /// refresh leaves DataCollection untouched.
        /// </summary>
        private bool _initialization;
        private ReceiptInvoiceWayBillType _type;
        /// <summary>
        /// Set only inside Delete's unit of work and cleared before it ends, so HandleBehavior can
        /// use it only during a delete.
        /// </summary>
        private InspectorateReceiptInvoiceWayBillBLL inspectorateReceiptInvoiceWayBillCRUDBLL;

        /// <summary>
        /// The edit form receives the waybill type as its only extra argument.
        /// </summary>
        protected override object[] EditFormProperties
        {
            get { return new object[] {_type}; }
        }

        public InspectorateReceiptInvoiceWaybillDataViewModel(DataFormExecuteType executeType,
            IDataView<InspectorateReceiptInvoiceWaybill> view, ReceiptInvoiceWayBillType type)
            : base(executeType, view)
        {
            _receiptInvoiceWaybillListCollectionView = new ListCollectionView(new List<RegionReceiptInvoiceWaybill>());
            _type = type;
            // Must run before CreateToolBar, because the toolbar reads IsEditing to decide whether
            // add, delete and edit appear.
            if (_type == ReceiptInvoiceWayBillType.Outgoing && !Current.IsMain)
            {
                IsEditing = false;
            }
            _initialization = true;
            RefreshCollection();
            CreateToolBar();
        }

        private ListCollectionView _receiptInvoiceWaybillListCollectionView;

        #region Обработчики

        protected override void Delete()
        {
            if (SelectedItem == null)
                return;
            ResultSave resultSave = null;
            using (var uow = new UnitOfWork(false))
            {
                inspectorateReceiptInvoiceWayBillCRUDBLL =
                    new InspectorateReceiptInvoiceWayBillBLL(Current.UserRights, uow,
                        new InspectorateReceiptInvoiceWaybillValidateRightItem(
                            new RegionOptionBLL(Current.UserRights, uow),
                            27L));
                var validate = new SpecialProductionRequestParamValidate
                    {
                        Type = _type
                    };
                // Each pass sends the answers the server returned on the last pass. The loop ends
                // when no questions come back, a question is rejected or an error is returned.
                do
                {
                    resultSave = inspectorateReceiptInvoiceWayBillCRUDBLL.DeleteItem(SelectedItem.Id,
                        validate, new
                            QueryParamDeserialize(""));
                    HandleResultSave(resultSave, true);
                    //проверка происходит два раза - вначале на клиенте а затем - на сервере. Если клиент сам знает , что нужно
                    //то нет смысла делать второй вызов
                    if (BaseParamValidateHandler.IsExistsRejectedQuestion(resultSave.Questions) ||
                        resultSave.MessageType == MessageType.Error)
                        break;
                    validate.Questions = resultSave.Questions;
                } while (resultSave.Questions != null);
                inspectorateReceiptInvoiceWayBillCRUDBLL = null;
            }
            // The loop always runs at least once, so resultSave is set here; the list reloads only
            // when the delete succeeded.
            if (resultSave.IsSaved)
            {
                RefreshCollection(null);
            }
        }

        protected override void HandleBehavior(QuestionMessage qm)
        {
            // OK counts as a yes and Cancel as a no.
            qm.QuestionResult = _view.ShowMessage(qm.Message,
                                                  MessageBoxButton.OKCancel,
                                                  qm.
                                                      MessageTypeIcon) ==
                                MessageBoxResult.OK;
            // For this behaviour, a confirmed question also lists the special documents that are
            // keeping the selected waybill busy. It relies on the business object that Delete is
            // holding.
            if (qm.QuestionResult && qm.BehaviorType == "ShowSpecialDocumentList")
            {
                _view.ShowMessage(
                    inspectorateReceiptInvoiceWayBillCRUDBLL.
                        GetSpecialDocumentBusyList(SelectedItem.Id),
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// The main office may edit any waybill. Other offices may edit only waybills whose
        /// inspector belongs to the current inspectorate, and for any other waybill nothing
        /// happens. Both paths warn before opening the form and reload with the edited item.
        /// </summary>
        protected override void Edit()
        {
            if (SelectedItem != null)
            {
                if (Current.IsMain)
                {
                    _view.ShowMessage("ВНИМАНИЕ!\nОшибочное изменение данного документа может привести к нарушению отчётности!",
                                      MessageBoxButton.OK, MessageBoxImage.Hand);
                    _view.EditForm.Execute(ExecuteType.Edit, SelectedItem,
                                           item => RefreshCollection(item), EditFormProperties);
                }
                else if (
                    SelectedItem.Inspector.Inspectorate_Id ==
                    Current.Inspectorate_Id)
                {
                    _view.ShowMessage("ВНИМАНИЕ!\nОшибочное изменение данного документа может привести к нарушению отчётности!",
                                      MessageBoxButton.OK, MessageBoxImage.Hand);
                    _view.EditForm.Execute(ExecuteType.Edit, SelectedItem,
                                           item => RefreshCollection(item), EditFormProperties);
                }
            }
        }

        protected override void Show()
        {
            // Passes a new object carrying only the selected Id and no callback, so the list is
            // not reloaded after viewing.
            _view.EditForm.Execute(ExecuteType.Show,
                                   new InspectorateReceiptInvoiceWaybill
                                       {
                                           Id = SelectedItem.Id
                                       }, null, EditFormProperties);
        }

        protected override void CreateToolBar()
        {
            // Clears and rebuilds the bar, so calling this again reflects the current IsEditing.
            // Show and Refresh are always added; ExportCommand is not added here.
            Bars.Clear();
            var bar = new BarModel();
            Bars.Add(bar);
            if (IsEditing)
            {
                bar.Commands.Add(AddCommand);
                bar.Commands.Add(DeleteCommand);
                bar.Commands.Add(EditCommand);
            }
            bar.Commands.Add(ShowCommand);
            bar.Commands.Add(RefreshCommand);
        }

        protected override void RefreshCollection(InspectorateReceiptInvoiceWaybill item)
        {
            if (_initialization)
            {
                // Outgoing waybills come from the region-wide list. Every other type comes from
                // the list for the current inspectorate.
                if (_type == ReceiptInvoiceWayBillType.Outgoing)
                {
                    CollectionHelper.Refresh
                        (DataCollection, Client.GetAllForRegion(), item, true);
                }
                else
                {
                    CollectionHelper.Refresh
                        (DataCollection, Client.
                                             GetAllWitoutCentralControl(
                                                 Current.Inspectorate_Id), item, true);
                }
            }
        }
        #endregion
        #region Team
        private IS.DaldeNia.UI.Common.ViewModels.MyCommand _exportCommand;
        /// <summary>
        /// Created on first read and cached in _exportCommand, so every later read returns the same
        /// command.
        /// </summary>
        private MyCommand ExportCommand
        {
            get
            {
                return _exportCommand ?? (_exportCommand = new MyCommand(Export, true)
                {
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/export_32.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons32/export_32.png"),
                    Caption = "Экспорт в 1С"
                });
            }
        }
        private void Export()
        { }

        #endregion

    }
}
