/*
 * Lists regional receipt waybills with supplier, receiving inspector and covering document for
 * each row. The view model takes nothing from the Execute arguments, so properties is not used.
 */
using System.Drawing;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Приходные накладные региона (поступление на склад региона).
    /// </summary>
    public class RegionReceiptInvoiceWaybillWinForm : FakeRegionReceiptInvoiceWaybillWinForm
    {
        public RegionReceiptInvoiceWaybillWinForm()
        {
            Text = "Приходные накладные региона";
            Size = new Size(900, 500);
            // Pairs of property path and header; nested paths such as Supplier.Name read a
            // property of the referenced object.
            DataGrid.SetColumns("Number", "Номер", "DocumentDate", "Дата документа", "OperationDate", "Дата операции",
                "Supplier.Name", "Поставщик", "Inspector.FullName", "Принял", "CoveringDocument", "Сопроводительный документ", "Note", "Примечание");
        }

        protected override object CreateDataViewModel(DataFormExecuteType executeType, object[] properties)
        {
            return new RegionReceiptInvoiceWaybillDataViewModel(executeType, this);
        }
    }
}
