/*
 * Lists suppliers by name and code. New and changed entries open a SupplierEditWinForm, and the
 * base class calls CreateDataViewModel for its view model.
 */
using System.Drawing;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Список поставщиков.
    /// </summary>
    public class SupplierDataWinForm : AbstractDataWinForm<Supplier>
    {
        public SupplierDataWinForm()
        {
            Text = "Поставщики";
            Size = new Size(600, 400);
            DataGrid.SetColumns("Name", "Наименование", "Code", "Код");
        }

        /// <summary>Форма поставщика.</summary>
        public override IExecutableForm<Supplier> EditForm => new SupplierEditWinForm();

        protected override object CreateDataViewModel(DataFormExecuteType executeType, object[] properties)
        {
            // The properties argument is not passed on here.
            return new SupplierDataViewModel(executeType, this);
        }
    }
}
