/*
 * Edits a regional receipt invoice waybill together with its special document blocks. The
 * constructor sets display flags and, in Create mode, swaps the passed item for a freshly created
 * model. It then builds the block toolbar, loads the inspector and supplier lookup lists, and
 * fills the block grid from Model.SpecialDocumentBlock. Adding and editing blocks go through the
 * injected block view's edit form, whose callback refreshes the grid from a list snapshot of the
 * model's blocks. Deletion refuses when GetBusy reports documents for the block, and otherwise
 * removes the block's documents and the block locally. Save stamps each block and its type-1
 * states from the waybill, then validates the dates and requires at least one block before
 * persisting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;
using IS.DaldeNia.UI.SpecialDocument.Views;
using SpecialDocumentBlock = IS.DaldeNia.Platform.Core.Data.SpecialDocumentBlock;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    /// <summary>
    /// Region invoice waybill.
    /// </summary>
    public class RegionReceiptInvoiceWaybillEditViewModel
        : AbstractEditViewModel<RegionReceiptInvoiceWaybill, RegionReceiptInvoiceWaybillDAO, IEditView>
    {
        #region Fields

        /// <summary>
        /// View.
        /// </summary>
        private ISpecialDocumentBlockDatView _specialDocumentBlockView;


        /// <summary>
        /// Region waybill type.
        /// </summary>
        private ReceiptInvoiceWayBillType _typeReceiptInvoiceWayBill;
        #endregion

        #region Properties

        /// <summary>
        /// Selected item.
        /// </summary>
        protected virtual SpecialDocumentBlock SelectedItem
        {
            get
            {
                if (this.SpecialDocumentBlockDataCollection.CurrentItem != null)
                {
                    var entity = this.SpecialDocumentBlockDataCollection.CurrentItem as SpecialDocumentBlock;
                    // When CurrentItem is not a SpecialDocumentBlock, the assertion reports it,
                    // and because the `as` cast yields null the getter then returns null just as
                    // if nothing were selected.
                    System.Diagnostics.Trace.Assert(entity != null, "Объект коллекции имеет неверный тип.");
                    return entity;
                }
                return null;
            }
        }
        /// <summary>
        /// At construction and after each add, edit or delete, this view is passed to
        /// CollectionHelper.Refresh with a ToList snapshot of Model.SpecialDocumentBlock, so model
        /// changes show here only after such a refresh.
        /// </summary>
        public RangeListCollectionView SpecialDocumentBlockDataCollection
        {
            get; protected set;
        }

        /// <summary>
        /// Props.
        /// </summary>
        protected object[] EditFormPropertiesSpecialDocumentBlockView
        {
            get
            {
                // A new array is built on every read: the current model, this view model and the
                // literal true, handed as extra properties to the block edit form.
                return new object[]
                           {
                                   Model, this, true
                           };
            }
        }

        /// <summary>
        /// Refresh collection.
        /// </summary>
        /// <param name="item"></param>
        protected void RefreshSpecialDocumentBlockCollection(SpecialDocumentBlock item)
        {
            // The item argument is handed on to CollectionHelper.Refresh; both the constructor and
            // DeleteBlock pass null.
            if (Model != null)
                CollectionHelper.Refresh(SpecialDocumentBlockDataCollection, Model.SpecialDocumentBlock.ToList(), item);
        }
        #endregion

        #region Method toolbar
        /// <summary>
        /// Add block.
        /// </summary>
        private void AddBlock()
        {
            // Create mode gets no item; the callback receives an item from the edit form and
            // refreshes the grid with the model's current block list.
            _specialDocumentBlockView.EditForm.Execute(ExecuteType.Create, null, item =>
            {
                CollectionHelper.Refresh(SpecialDocumentBlockDataCollection, Model.SpecialDocumentBlock.ToList(),
                    item);
            }, EditFormPropertiesSpecialDocumentBlockView);
        }

        /// <summary>
        /// Edit block.
        /// </summary>
        private void EditBlock()
        {
            // SelectedItem is re-evaluated on every read, so the block passed to the form is
            // whatever the grid's current item is at that moment.
            if (SelectedItem != null)
            {
                _specialDocumentBlockView.EditForm.Execute(ExecuteType.Edit, SelectedItem, item =>
                {
                    CollectionHelper.Refresh(SpecialDocumentBlockDataCollection, Model.SpecialDocumentBlock.ToList(),
                        item);
                }, EditFormPropertiesSpecialDocumentBlockView);

            }
            else
            {
                _view.ShowMessage("Не выбран блок спецпродукции", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Delete Block.
        /// </summary>
        private void DeleteBlock()
        {
            // Change tracking is switched off for the whole deletion and switched back on at the
            // end of the method.
            _context.TrackerEnabled(false);

            if (SelectedItem != null)
            {
                // The id is captured before any removal so GetBusy queries the block as it was
                // selected.
                var idSpecialDocumentBlock = SelectedItem.Id;
                var flagDelete = true;
                // Only for the Waybill type is an extra OK/Cancel warning shown, saying that a
                // mistaken deletion can break reporting; choosing Cancel skips deletion, but the
                // grid is still refreshed below.
                if (_typeReceiptInvoiceWayBill == ReceiptInvoiceWayBillType.Waybill)
                    if (_view.ShowMessage("ВНИМАНИЕ!!!\nОшибочное удаление данного документа может привести к нарушению отчётности!!!", MessageBoxButton.OKCancel, MessageBoxImage.Hand) == MessageBoxResult.Cancel)
                        flagDelete = false;
                if (flagDelete)
                {
                    var dao = GetDAO<SpecialDocumentBlockDAO>();
                    var specDocDao = GetDAO<SpecialDocumentDAO>();
                    try
                    {
                        // Returns documents of this block for the current inspectorate; any result
                        // at all blocks the deletion and is offered to the user as a list of blank
                        // numbers.
                        var specialDocuments = ((SpecialDocumentDAO)GetDAO<SpecialDocumentDAO>()).GetBusy(
                            idSpecialDocumentBlock,
                            Current.Inspectorate_Id,
                            false,
                            false);

                        if (specialDocuments.Count == 0)
                        {

                            // Both branches delete the documents and the block through the DAOs;
                            // only the branch for a block with Id 0 also removes it from
                            // Model.SpecialDocumentBlock.
                            if (SelectedItem.Id != 0)
                            {
                                // The count is taken first and First() is read on each pass,
                                // because removing from a collection while enumerating it would
                                // throw; with 3 documents, three passes each delete and remove the
                                // current first one.
                                var count = SelectedItem.SpecialDocument.Count();
                                for (var index = 0; index < count; index++)
                                {
                                    var t = SelectedItem.SpecialDocument.First();
                                    specDocDao.DeleteFromLocal(t);
                                    SelectedItem.SpecialDocument.Remove(t);
                                }
                                dao.DeleteFromLocal(SelectedItem);
                            }
                            else
                            {
                                // Same drain loop as above, using the Count property instead of
                                // the Count() extension.
                                var count = SelectedItem.SpecialDocument.Count;
                                for (var index = 0; index < count; index++)
                                {
                                    var t = SelectedItem.SpecialDocument.First();
                                    specDocDao.DeleteFromLocal(t);
                                    SelectedItem.SpecialDocument.Remove(t);
                                }
                                dao.DeleteFromLocal(SelectedItem);
                                // Removing the block from the model's collection is what makes it
                                // disappear from the next grid refresh.
                                Model.SpecialDocumentBlock.Remove(SelectedItem);
                            }
                        }
                        else
                        {
                            if (_view.ShowMessage(
                                "Невозможно удалить,так как из этого блока спецпродукции бланки выданы или списаны.\nПросмотреть номера бланков?",
                                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                            {
                                // Starting from null is harmless because concatenating null with a
                                // string gives the string; documents numbered 15 and 16 produce "№
                                // 15\n№ 16\n", and the list is never empty in this branch.
                                string printNumericBlank = null;
                                foreach (var document in specialDocuments)
                                {
                                    printNumericBlank += "№ " + document.Number + "\n";
                                }
                                _view.ShowMessage(printNumericBlank, MessageBoxButton.OK,
                                    MessageBoxImage.Information);
                            }
                        }
                    }

                    catch (InvalidOperationException ex)
                    {
                        // Only InvalidOperationException is caught here; its message is appended
                        // to the error text shown to the user.
                        _view.ShowMessage("Ошибка при удалении блока спецпродукции. " + ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                // The grid is refreshed whether the block was deleted, the user cancelled or
                // deletion was refused.
                RefreshSpecialDocumentBlockCollection(null);
            }

            else
            {
                _view.ShowMessage("Не выбран блок спецпродукции", MessageBoxButton.OK,
                       MessageBoxImage.Information);
            }
            // Restores the tracking switched off at the start of the method.
            _context.TrackerEnabled(true);
        }
        #endregion

        #region Method toolbar Command
        /// <summary>
        /// Add View Model to toolbar command.
        /// </summary>
        private MyParentCommand AddBlockCommand
        {
            get
            {
                // Every read of this property builds a new command object with its caption and 32-
                // and 16-pixel icons; the edit and delete commands below follow the same pattern.
                return new MyParentCommand(MyParentCommandType.Undefined, AddBlock)
                {
                    Caption = "Добавить",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/add2_32.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/add2_16.png")
                };

            }
        }
        /// <summary>
        /// Edit Block View Model to toolbar command.
        /// </summary>
        private MyParentCommand EditBlockCommand
        {
            get
            {
                return new MyParentCommand(MyParentCommandType.Undefined, EditBlock)
                {
                    Caption = "Редактировать",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/replace2_32.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/replace2_16.png")
                };

            }
        }

        /// <summary>
        /// Delete Block View Model to toolbar command.
        /// </summary>
        private MyParentCommand DeleteBlockCommand
        {
            get
            {
                return new MyParentCommand(MyParentCommandType.Undefined, DeleteBlock)
                {
                    Caption = "Удалить",
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/delete2_32.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/delete2_16.png")
                };
            }
        }
        #endregion

        #region Logic ToolBar Block

        /// <summary>
        /// The default value is null, so the constructor must assign a collection before
        /// CreateToolBarSpecialDocumentBlock adds to it.
        /// </summary>
        public static readonly DependencyProperty BarSpecialDocumentBlockProperty = DependencyProperty.Register(
            "BarSpecialDocumentBlock", typeof(ObservableCollection<BarModel>), typeof(RegionReceiptInvoiceWaybillEditViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the toolbar.
        /// </summary>
        public ObservableCollection<BarModel> BarSpecialDocumentBlock
        {
            get { return (ObservableCollection<BarModel>)GetValue(BarSpecialDocumentBlockProperty); }
            set { SetValue(BarSpecialDocumentBlockProperty, value); }
        }

        /// <summary>
        /// Create ToolBar.
        /// </summary>
        protected void CreateToolBarSpecialDocumentBlock()
        {
            var bar = new BarModel();
            // Exactly one bar is added; in View mode it stays empty, so no add, edit or delete
            // commands are offered.
            BarSpecialDocumentBlock.Add(bar);
            
            if (_executeType != ExecuteType.View)
            {

                bar.Commands.Add(AddBlockCommand);
                bar.Commands.Add(EditBlockCommand);
                bar.Commands.Add(DeleteBlockCommand);
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="executeType">Execute type.</param>
        /// <param name="item">Domain object.</param>
        /// <param name="view">View.</param>
        /// <param name="view2">View.</param>
        public RegionReceiptInvoiceWaybillEditViewModel(ExecuteType executeType, RegionReceiptInvoiceWaybill item, ISpecialDocumentBlockDatView view, IEditView view2)
            : base(executeType, item, view2)
        {
            // IsVisiblyPrintWayBillButton is set twice and ends up true; IsRegion is the only
            // other flag set to true.
            IsVisiblyPrintWayBillButton = false;
            IsIssueTradingOrganization = false;
            IsRegion = true;
            IsIssueInspectorText = false;

            IsVisiblyPrintWayBillButton = true;

            // In Create mode the item passed in is removed from the local client context and
            // replaced by a DAO-created waybill, with both dates set to now and the current
            // inspector assigned.
            if (executeType == ExecuteType.Create)
            {
                Client.DeleteFromLocal(Model);
                Model = GetDAO<RegionReceiptInvoiceWaybillDAO>().Create();                
                Model.DocumentDate = DateTime.Now;
                Model.OperationDate = DateTime.Now;
                Model.Inspector = GetDAO<InspectorDAO>().GetById(Current.Inspector_Id);
            }
            // This must precede CreateToolBarSpecialDocumentBlock, which calls Add on this
            // collection.
            BarSpecialDocumentBlock = new ObservableCollection<BarModel>();
            CreateToolBarSpecialDocumentBlock();
            // The grid starts empty and is filled by the refresh at the end of the constructor,
            // once the model is final.
            SpecialDocumentBlockDataCollection = new RangeListCollectionView(new List<SpecialDocumentBlock>());
            _specialDocumentBlockView = view;
            // The issue-inspector and inspector lists load the inspectorate's inspectors
            // separately, sorted by full name, so each combo keeps its own current item.
            IssueInspectorListCollectionView = new ListCollectionView(GetDAO<InspectorDAO>().GetByInspectorateId(Current.Inspectorate_Id).OrderBy(x => x.FullName).ToList());
            InspectorListCollectionView = new ListCollectionView(GetDAO<InspectorDAO>().GetByInspectorateId(Current.Inspectorate_Id).OrderBy(x => x.FullName).ToList());
            // All suppliers, sorted by name.
            SupplierListCollectionView = new ListCollectionView(GetDAO<SupplierDAO>().GetAll().OrderBy(x => x.Name).ToList());
            RefreshSpecialDocumentBlockCollection(null);
        }
        #endregion

        /// <summary>
        /// Inspecter List.
        /// </summary>
        public ListCollectionView InspectorListCollectionView { get; set; }

        /// <summary>
        /// Issue Inspector List.
        /// </summary>
        public ListCollectionView IssueInspectorListCollectionView { get; set; }

        /// <summary>
        /// Supplier list.
        /// </summary>
        public ListCollectionView SupplierListCollectionView { get; set; }

        /// <summary>
        /// Traiding Organization List.
        /// </summary>
        public ListCollectionView TraidingOrganizationListCollectionView { get; set; }

        /// <summary>
        /// Вывод список получателя приемо-сдаточного акта
        /// </summary>
        public string LabelInspectoreRole { get; set; }

        /// <summary>
        /// Gets or sets region waybill.
        /// </summary>
        public bool IsRegion { get; set; }

        /// <summary>
        /// Gets or sets give waybill.
        /// </summary>
        public bool IsGive { get; set; }

        /// <summary>
        /// Gets or sets issue inspector.
        /// </summary>
        public bool IsIssueInspectorText { get; set; }

        /// <summary>
        /// Gets or sets edit mode.
        /// </summary>
        public bool IsEdit { get; set; }
        /// <summary>
        /// Gets or sets issue trading organization.
        /// </summary>
        public bool IsIssueTradingOrganization { get; set; }

        /// <summary>
        /// Gets or sets print waybill button visibility.
        /// </summary>
        public bool IsVisiblyPrintWayBillButton { get; set; }

        /// <summary>
        /// Input validation.
        /// </summary>
        /// <returns></returns>
        protected override bool IsValidate()
        {
            // Each date must fall between 18 April 1958 and the moment of validation, bounds
            // included; the same message text is shown whether the operation date or the document
            // date fails.
            if (Model.OperationDate < new DateTime(1958, 04, 18) || Model.OperationDate > DateTime.Now)
            {
                _view.ShowMessage("Дата прихода не должна быть меньше 18.04.1958 или большей текущей даты.", "Ошибка.", MessageBoxButton.OK, MessageBoxImage.Stop);
                return false;
            }
            if (Model.DocumentDate < new DateTime(1958, 04, 18) || Model.DocumentDate > DateTime.Now)
            {
                _view.ShowMessage("Дата прихода не должна быть меньше 18.04.1958 или большей текущей даты.", "Ошибка.", MessageBoxButton.OK, MessageBoxImage.Stop);
                return false;
            }
            // Base validation runs only after both date checks pass.
            return base.IsValidate();
        }

        /// <summary>
        /// Save RegionReceiptInvoiceWaybill.
        /// </summary>
        protected override bool Save(bool exit)
        {
            GetDAO<SpecialDocumentStateTypeDAO>().GetAll();
            // This stamping runs before validation, so the model's blocks and states are changed
            // even when the save is later rejected.
            foreach (var specialDocumentBlock in Model.SpecialDocumentBlock)
            {
                specialDocumentBlock.ReceiptInvoiceWaybill = Model;
                foreach (var specialDocument in specialDocumentBlock.SpecialDocument)
                {
                    // Only states with type id 1 take the waybill's inspector and operation date;
                    // other states are left unchanged.
                    foreach (var st in specialDocument.SpecialDocumentState.Where(st => st.SpecialDocumentStateType_Id == 1L))
                    {
                        st.Inspector = Model.Inspector;
                        st.ChangeDate = Model.OperationDate;
                    }
                }
            }
            if (IsValidate())
            {
                // A waybill without blocks is not saved; the user only gets a warning.
                if (Model.SpecialDocumentBlock.Count > 0)
                {
                    try
                    {
                        SaveChanges();
                        // The finished event with the model is raised only after SaveChanges
                        // returns and only when exit is requested.
                        if (exit) RaiseExecutionFinishedEvent(Model);
                    }
                    catch (ApplicationException e)
                    {
                        // The messages of the whole inner-exception chain are joined by new lines,
                        // e.g. an outer "A" wrapping "B" gives "A" + newline + "B".
                        string message = e.Message;
                        for (var ex = e.InnerException; ex != null; ex = ex.InnerException)
                            message += Environment.NewLine + ex.Message;
                        _view.ShowMessage(
                            "Невозможно сохранить запись: " + message,
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    _view.ShowMessage(
                    "Отсуствуют блоки спецпродукции",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            // True is returned on every path, including failed validation, no blocks, or a caught
            // ApplicationException.
            return true;
        }

        /// <summary>
        /// PrintReferenceWaybill.
        /// </summary>
        public void PrintWaybillReference()
        {
            // The report receives the model, the inspectorate's long print name and the template
            // type from client options; PrintWayBill below passes the same three values.
            SpecialDocumentReportManager.PrintRegionWaybillReference(Model, Current.Inspectorate.LongPrintName, ClientOptionManager.TemplatesType);
        }

        /// <summary>
        /// Print waybill.
        /// </summary>
        public void PrintWayBill()
        {
            SpecialDocumentReportManager.PrintRegionWayBill(Model, Current.Inspectorate.LongPrintName, ClientOptionManager.TemplatesType);
        }
    }
}
