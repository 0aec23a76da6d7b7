/*
 * Drives a list of special production requests. It loads requests filtered by the current
 * inspectorate and builds a toolbar whose commands depend on Current.IsMain. Each command routes
 * to a form exposed by the view. When IsMain is false the user gets add, edit and delete; when it
 * is true the user gets invoice creation and status change instead. Show, refresh, the color
 * legend and status history appear in both cases. Editing is allowed only while the last status is
 * "Принято", an invoice needs "Утверждено", and a linked waybill blocks status changes.
 */
#region Using
using System;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;
using IS.DaldeNia.UI.SpecialDocument.Views;
using IS.DaldeNia.UI.SpecialDocument.WinForms.SpecialProductionRequestForms;

#endregion

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    /// <summary>
    /// The generic arguments bind the list to SpecialProductionRequest items, the
    /// SpecialProductionRequestDAO data access type and an ISpecialProductionDataView that supplies
    /// the message box and the edit, waybill and status forms.
    /// </summary>
    public class SpecialProductionRequestDataViewModel : AbstractDataViewModel<SpecialProductionRequest, SpecialProductionRequestDAO, ISpecialProductionDataView>
    {
        #region Конструторы
        public SpecialProductionRequestDataViewModel(DataFormExecuteType executeType, ISpecialProductionDataView view) : base(executeType, view)
        {
            // Both group commands must exist before CreateToolBar runs, because it clears and
            // fills their Commands lists and would otherwise dereference null.
            StatusGroupCommand = new MyGroupCommand { Caption = "Статус", ShowCaption = true, LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/certificate_32.png"), SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons32/certificate_32.png") };
            ColorGroupCommand = new MyGroupCommand { Caption = "", LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/palette_32.png"), SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons32/palette_32.png") };
            CreateToolBar();
        }
        #endregion

        #region Поля
        /// <summary>
        /// Cache for the DAO, filled on first read of RequestDao.
        /// </summary>
        private SpecialProductionRequestDAO _requestDao;
        /// <summary>
        /// Command caches below are filled on first access of their matching properties, so each
        /// command object is built once per view model.
        /// </summary>
        private MyCommand _specProductionCreateCommand;
        private MyCommand _statusChangeCommand;
        private MyCommand _statusHistoryCommand;
        #endregion

        #region Свойства
        private SpecialProductionRequestDAO RequestDao
        {
            // GetDAO is called only once; later refreshes and deletes reuse the same DAO instance.
            get { return _requestDao ?? (_requestDao = GetDAO<SpecialProductionRequestDAO>()); }
        }

        /// <summary>
        /// Holds status history for every user, plus status change when IsMain is true; its caption
        /// is shown.
        /// </summary>
        private MyGroupCommand StatusGroupCommand;

        /// <summary>
        /// Has an empty caption and only groups the four color legend entries.
        /// </summary>
        private MyGroupCommand ColorGroupCommand;
        #endregion

        #region Методы



        protected override void RefreshCollection(SpecialProductionRequest item)
        {
            // When IsMain is true the DAO receives null instead of an inspectorate id; otherwise
            // it receives the user's own Inspectorate_Id.
            Int64? inspectorateId = IS.DaldeNia.Platform.DAL.Common.Current.IsMain ? (Int64?)null : IS.DaldeNia.Platform.DAL.Common.Current.Inspectorate_Id;
            var list = RequestDao.GetByInspectorateId(inspectorateId);
            // The fresh list and the passed item go to CollectionHelper.Refresh, which updates
            // DataCollection.
            CollectionHelper.Refresh(DataCollection, list, item);
        }

        #region Тулбар
        protected override void CreateToolBar()
        {
            // Clearing Bars and both group lists first lets the toolbar be rebuilt repeatedly
            // without duplicate buttons.
            Bars.Clear();
            StatusGroupCommand.Commands.Clear();
            BarModel bar1 = new BarModel();
            Bars.Add(bar1);
            ColorGroupCommand.Commands.Clear();

            // History is added first, so for main users the group lists history before status
            // change.
            StatusGroupCommand.Commands.Add(StatusHistoryCommand);
            // Add, edit and delete appear only when IsMain is false; main users get invoice
            // creation and status change in their place.
            if (!IS.DaldeNia.Platform.DAL.Common.Current.IsMain)
            {
                bar1.Commands.Add(AddCommand);
                bar1.Commands.Add(EditCommand);
                bar1.Commands.Add(DeleteCommand);
            }
            else
            {
                bar1.Commands.Add(SpecProductionCreateCommand);
                StatusGroupCommand.Commands.Add(StatusChangeCommand);
            }
            bar1.Commands.Add(ShowCommand);
            
            bar1.Commands.Add(RefreshCommand);
            bar1.Commands.Add(ColorGroupCommand);

            // Each property read creates a new color command, so every rebuild adds fresh objects.
            ColorGroupCommand.Commands.Add(LightBlueColorCommand);
            ColorGroupCommand.Commands.Add(GreenColorCommand);
            ColorGroupCommand.Commands.Add(BlueColorCommand);
            ColorGroupCommand.Commands.Add(RedColorCommand);

            bar1.Commands.Add(StatusGroupCommand);
            // Visibility is adjusted after all commands are placed, then listeners are notified
            // that the toolbar exists.
            ChangeToolbarVisibility();
            OnToolbarCreated();
        }

        protected override void Show()
        {
            if (SelectedItem == null) return;
            // Opens the request edit form in read mode, so showing never changes data.
            _view.RequestEditForm.Execute(ExecuteType.Read, SelectedItem);
        }

        protected override bool CheckCanEdit(DomainObject obj)
        {
            // A null object or one of another type yields null here and passes with true, skipping
            // the base check.
            var request = obj as SpecialProductionRequest;
            if (request == null) return true;
            // A request with no status yet counts as not "Принято" and is refused.
            if (request.LastStatus == null || request.LastStatus.SpecialProductionRequestStatusType_Id != (long)SpecialProductionRequestStatusType.Принято)
            {
                _view.ShowMessage("Допустимо редактирование и удаление заявки только со статусом \"Принято\"",
                      System.Windows.MessageBoxButton.OK,
                      System.Windows.MessageBoxImage.Asterisk);
                return false;
            }
            // Only a request whose last status is "Принято" reaches the base rules.
            return base.CheckCanEdit(request);
        }

        protected override void Delete()
        {
            if (SelectedItem == null) return;
            try
            {
                // Refresh sits inside the try after the delete, so a failed delete leaves the list
                // untouched and only shows the exception message.
                RequestDao.DeleteAndCommit(SelectedItem.Id);
                RefreshCollection();
            }
            catch (Exception e)
            {
                _view.ShowMessage(e.Message,
                                 System.Windows.MessageBoxButton.OK,
                                 System.Windows.MessageBoxImage.Exclamation);
            }
        }
        #endregion

        #region Команда Создать накладную

        protected MyCommand SpecProductionCreateCommand
        {
            get { return _specProductionCreateCommand ?? (_specProductionCreateCommand = CreateSpecProductionCreateCommand(CreateSpecProductionInvoice, true)); }
        }

        protected virtual MyCommand CreateSpecProductionCreateCommand(Action action, Boolean withCaption)
        {
            // The flag only toggles the caption; both variants use the 32px large and 16px small
            // note icons.
            if (withCaption)
            {
                return new MyCommand(action, true)
                {
                    Caption = "Создать накладную",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/note_new.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/note_new_16.png")
                };
            }
            else
            {
                return
                    new MyCommand(action, true)
                    {
                        LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/note_new.png"),
                        SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/note_new_16.png")
                    };
            }
        }

        protected void CreateSpecProductionInvoice()
        {
            if (SelectedItem == null) return;

            // The request is reloaded by id so the checks below use stored state rather than the
            // row held in the list.
            var actualRequest = Client.GetById(SelectedItem.Id);

            // If a waybill is already linked, the user may open it read-only; either answer
            // returns, so this path never links a second waybill.
            if (actualRequest.InspectorateReceiptInvoiceWaybill_Id.HasValue)
            {
                if (_view.ShowMessage("По заявке уже создана накладная. Открыть накладную?",
                            System.Windows.MessageBoxButton.OKCancel,
                            System.Windows.MessageBoxImage.Asterisk) == System.Windows.MessageBoxResult.OK)
                {
                    var dao = GetDAO<InspectorateReceiptInvoiceWayBillDAO>();
                    var waybill = dao.GetById(actualRequest.InspectorateReceiptInvoiceWaybill_Id.Value);
                    // The empty callback is enough because a read-only form saves nothing to react
                    // to.
                    _view.WaybillEditForm.Execute(ExecuteType.Read, waybill, item => { }, IS.DaldeNia.Core.Data.Enum.ReceiptInvoiceWayBillType.SpecProp);
                }
                return;
            }

            // Example: a request whose last status is "Принято" stops here with a message; only
            // "Утверждено" continues.
            if (actualRequest.LastStatus == null || actualRequest.LastStatus.SpecialProductionRequestStatusType_Id != (Int64)SpecialProductionRequestStatusType.Утверждено)
            {
                _view.ShowMessage("Заявка должна быть со статусом \"Утверждено\".",
                      System.Windows.MessageBoxButton.OK,
                      System.Windows.MessageBoxImage.Asterisk);
                return;
            }
            
            // The waybill form opens in add mode with the request id; its callback gets the saved
            // waybill.
            _view.WaybillEditForm.Execute(ExecuteType.Add, null, item =>
            {
                // The link is written through a separate unit of work and new DAO, keyed by the
                // captured actualRequest.Id, so changing the selection while the form is open does
                // not matter.
                using (var unitOfWork = new UnitOfWork(false))
                {
                    var requestDao = new SpecialProductionRequestDAO(unitOfWork);
                    requestDao.GetById(actualRequest.Id).InspectorateReceiptInvoiceWaybill_Id = item.Id;
                    unitOfWork.SaveChanges();
                }
                // The list is refreshed after SaveChanges so the row shows its new waybill link.
                RefreshCollection();
            }, IS.DaldeNia.Core.Data.Enum.ReceiptInvoiceWayBillType.SpecProp, actualRequest.Id);
        }
        #endregion

        #region Команда Смена статуса
        protected MyCommand StatusChangeCommand
        {
            get { return _statusChangeCommand ?? (_statusChangeCommand = CreateStatusChangeCommand(ChangeStatus, true)); }
        }

        protected virtual MyCommand CreateStatusChangeCommand(Action action, Boolean withCaption)
        {
            // Only the caption differs between the two variants; both glyphs use the same 16px
            // icon.
            if (withCaption)
            {
                return new MyCommand(action, true)
                {
                    Caption = "Смена статуса",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons16/certificate_add_16.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/certificate_add_16.png")
                };
            }
            return new MyCommand(action, true)
            {
                LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons16/certificate_add_16.png"),
                SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/certificate_add_16.png")
            };
        }

        protected void ChangeStatus()
        {
            if (SelectedItem == null) return;
            // Unlike invoice creation, this check reads the list row as loaded, not a freshly
            // fetched request.
            if (SelectedItem.InspectorateReceiptInvoiceWaybill_Id.HasValue)
            {
                _view.ShowMessage("По заявке уже создана накладная, редактирование статуса запрещено.",
                      System.Windows.MessageBoxButton.OK,
                      System.Windows.MessageBoxImage.Asterisk);
                return;
            }

            var arg = new SpecialProductionRequestStatusChangeArgument
            {
                RequestId = SelectedItem.Id
            };
            // The callback refreshes the list around SelectedItem as it is when the form reports
            // back.
            _view.StatusChangeWinForm.Execute(ExecuteType.Add, null, item => RefreshCollection(SelectedItem), arg);
        }
        #endregion

        #region Команда История статусов
        protected MyCommand StatusHistoryCommand
        {
            get { return _statusHistoryCommand ?? (_statusHistoryCommand = CreateStatusShowCommand(ShowStatuses, true)); }
        }

        protected virtual MyCommand CreateStatusShowCommand(Action action, Boolean withCaption)
        {
            // Same pattern as the other factories: the caption is the only difference.
            if (withCaption)
            {
                return new MyCommand(action, true)
                {
                    Caption = "История статусов",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons16/certificate_view_16.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/certificate_view_16.png")
                };
            }
            return new MyCommand(action, true)
            {
                LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons16/certificate_view_16.png"),
                SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/certificate_view_16.png")
            };
        }

        protected void ShowStatuses()
        {
            if (SelectedItem == null) return;
            var arg = new SpecialProductionRequestStatusHistoryArgument
            {
                Statuses = SelectedItem.SpecialProductionRequestStatus.OrderByDescending(x => x.ChangeDate).ToList()
            };
            // The history form opens read-only with no edited item; all data travels in the
            // argument.
            _view.StatusHistoryForm.Execute(DataFormExecuteType.Read, null, arg);
        }
        #endregion

        private MyParentCommand LightBlueColorCommand
        {
            // The legend captions name the statuses; the second constructor argument is passed as
            // null for every color.
            get { return new MyParentCommand(MyParentCommandType.Color, null, System.Drawing.Color.LightBlue) { Caption = "- Принято" }; }
        }
        private MyParentCommand GreenColorCommand
        {
            get { return new MyParentCommand(MyParentCommandType.Color, null, System.Drawing.Color.LightGreen) { Caption = "- Утверждено" }; }
        }
        private MyParentCommand BlueColorCommand
        {
            get { return new MyParentCommand(MyParentCommandType.Color, null, System.Drawing.Color.CadetBlue) { Caption = "- Выполнено" }; }
        }
        private MyParentCommand RedColorCommand
        {
            get { return new MyParentCommand(MyParentCommandType.Color, null, System.Drawing.Color.Red) { Caption = "- Удалить" }; }
        }

        private void OnStatusChanged(SpecialProductionRequestStatus item)
        {
            // Reloads the list while passing the current selection, the same step ChangeStatus's
            // callback performs.
            RefreshCollection(SelectedItem);
        }

        #endregion
    }
}
