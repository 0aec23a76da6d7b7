/*
 * View model for a list of region receipt waybills. It loads every region waybill through the DAO
 * into the shared DataCollection and builds a single toolbar. Delete and Edit first ask
 * Client.GetChildWayBill whether the selected waybill's blocks were already issued, and refuse
 * with a message if so. Delete also refuses when special documents from the waybill are busy, and
 * can then list their type, series and number. The list is reloaded after each delete attempt and
 * after each edit callback.
 */
using System.Collections.Generic;
using System.Windows;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.Platform.Core.Data;
using System.Windows.Data;
using IS.DaldeNia.UI.Common.ViewModels.Controls;
using MessageBoxButton=System.Windows.MessageBoxButton;
using MessageBoxResult=System.Windows.MessageBoxResult;
using MessageBoxImage=System.Windows.MessageBoxImage;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.UI.Common;


namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
   public class RegionReceiptInvoiceWaybillDataViewModel : AbstractDataViewModel<RegionReceiptInvoiceWaybill, RegionReceiptInvoiceWaybillDAO, IDataView<RegionReceiptInvoiceWaybill>>
    {
       /// <summary>
       /// Guards RefreshCollection(item): it is false until the constructor body runs, so any
       /// reload requested before that point is skipped.
       /// </summary>
       private bool _initialization;

       public RegionReceiptInvoiceWaybillDataViewModel(DataFormExecuteType executeType, IDataView<RegionReceiptInvoiceWaybill> view)
            : base(executeType, view)
       {
           _receiptInvoiceWaybillListCollectionView = new ListCollectionView(new List<RegionReceiptInvoiceWaybill>());
           // The flag must be set before the refresh below, or that refresh would load nothing.
           _initialization = true;
            RefreshCollection();
            CreateToolBar();

        }

       public bool SupliedVisible { get; set; }

       private ListCollectionView _receiptInvoiceWaybillListCollectionView;
       public ListCollectionView ReceiptInvoiceWaybillListCollectionView
       {
           get { return _receiptInvoiceWaybillListCollectionView; }
           set { _receiptInvoiceWaybillListCollectionView = value; }
       }

       protected override void RefreshCollection(RegionReceiptInvoiceWaybill item)
       {
           // While the flag is false the call does nothing and DataCollection keeps its current
           // contents.
           if (_initialization)
           {
               CollectionHelper.Refresh(this.DataCollection, GetDAO<RegionReceiptInvoiceWaybillDAO>().GetAllRegion(), item);
           }
       }

        /// <summary>
        /// The setter reloads the list first and then makes the given waybill current. If
        /// MoveCurrentTo finds no equal item, the view has no current item.
        /// </summary>
        public  RegionReceiptInvoiceWaybill CurrentReceiptInvoiceWaybill
        { private get
            {
                return (RegionReceiptInvoiceWaybill)DataCollection.CurrentItem; 
            }
            set {

                RefreshCollection(); 
                DataCollection.MoveCurrentTo(value); }
        }

       protected override void Delete()
       {
           if (SelectedItem!=null)
           {
               // A true result means blocks from this waybill were issued, so deletion is refused
               // outright.
               if (!Client.GetChildWayBill(SelectedItem.Id))
               {
                   SpecialDocumentBlockDAO specialDocumentBlockDao = GetDAO<SpecialDocumentBlockDAO>();

                   var specList = GetDAO<SpecialDocumentDAO>().GetBusyReceptWayBill(SelectedItem.Id);
                   // Deletion goes ahead only when no special document of this waybill is reported
                   // busy.
                   if (specList.Count == 0)
                   {
                       GetDAO<RegionReceiptInvoiceWaybillDAO>().DeleteAndCommit(SelectedItem);
                   }
                   else
                   {
                       if (_view.ShowMessage("Невозможно удалить,так как из этого блока спецпродукции бланки выданы или списаны.\nПросмотреть номера бланков?", MessageBoxButton.YesNo,
                                      MessageBoxImage.Question) == MessageBoxResult.Yes)
                       {
                           // Starting from null works because string concatenation treats null as
                           // empty, so the first += yields just the first line.
                           string messText = null;
                           foreach (var specialDocument in specList)
                           {
                               // Each busy document adds one line of the form type, series,
                               // number, ending with a newline.
                               messText += string.Format("Тип: {0}, Серия: {1}, №: {2}\n",
                                                        specialDocument.SpecialDocumentBlock.InternalSubtype.Name,
                                                        specialDocument.SpecialDocumentBlock.Serie,
                                                        specialDocument.Number);
                           }
                           _view.ShowMessage(messText, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                       }
                   }

               }
               else
               {
                   _view.ShowMessage("Невозможно удалить,так как блоки из этой накладной\nвыданы в инспекции!", MessageBoxButton.OK,
                                  MessageBoxImage.Exclamation);
               }
               // Runs on every path once an item is selected, whether or not the delete happened,
               // so the list reflects the database again.
               RefreshCollection(null);
           }
       }

       protected override void Edit()
       {
           if (SelectedItem!=null)
           {
               if (!Client.GetChildWayBill(SelectedItem.Id))
               {
                   // Opens the edit form in update mode. The callback reloads the list with the
                   // edited item once the form reports back.
                   _view.EditForm.Execute(ExecuteType.Update, SelectedItem,
                                          item =>
                                          {
                                              RefreshCollection(item);
                                          }, EditFormProperties);
               }
               else
               {
                   _view.ShowMessage("Невозможно изменить,так как блоки из этой накладной\nвыданы в инспекции!", MessageBoxButton.OK,
                                  MessageBoxImage.Exclamation);
               }
           }


       }

       protected override void Show()
       {
           // Only the Id is copied into a fresh object, so the form receives the key and not the
           // loaded instance.
           _view.EditForm.Execute(ExecuteType.View, new RegionReceiptInvoiceWaybill {Id = SelectedItem.Id}, null, EditFormProperties);
       }



       protected override void CreateToolBar()
       {
           // Clearing first keeps repeated calls from stacking duplicate bars.
           Bars.Clear();

           BarModel barTab1 = new BarModel();

           Bars.Add(barTab1);

            // Add, Delete and Edit appear only in editing mode, while Show and Refresh are always
            // present.
            if (IsEditing)
            {
                barTab1.Commands.Add(AddCommand);
                barTab1.Commands.Add(DeleteCommand);
                barTab1.Commands.Add(EditCommand);
            }

            barTab1.Commands.Add(ShowCommand);
            barTab1.Commands.Add(RefreshCommand);
       }

       private MyCommand _exportCommand;
       private MyCommand ExportCommand
       {
           // Created on first access and cached, so every later read returns the same command
           // instance.
           get { return _exportCommand ?? (_exportCommand = new MyCommand(Export, true) { LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/export_32.png"), SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons32/export_32.png"), Caption = "Экспорт в 1С" }); }
       }

       private void Export()
       {

       }

        private void cx(RegionReceiptInvoiceWaybill item)
        {
            RefreshCollection(item);
        }
    }
}
