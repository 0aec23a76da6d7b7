/*
 * Lists special-product subtypes with their print name, document type, analytics code and whether
 * issuing them is allowed. New and changed entries open a SubtypeEditWinForm. The base class gets
 * its view model from CreateDataViewModel.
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
    /// Список подтипов спецпродукции.
    /// </summary>
    public class SubtypeDataWinForm : AbstractDataWinForm<Subtype>
    {
        public SubtypeDataWinForm()
        {
            Text = "Подтипы спецпродукции";
            Size = new Size(900, 500);
            // The IsAllowedIssue column is bound straight to the subtype's property.
            DataGrid.SetColumns("Name", "Наименование", "NameForPrintFull", "Наименование для печати", "SpecialDocumentType.Name", "Тип",
                "ItemAnaliticCode", "Код аналитики", "IsAllowedIssue", "Разрешена выдача");
        }

        /// <summary>Форма подтипа.</summary>
        public override IExecutableForm<Subtype> EditForm => new SubtypeEditWinForm();

        protected override object CreateDataViewModel(DataFormExecuteType executeType, object[] properties)
        {
            // The properties argument is not passed on here.
            return new SubtypeDataViewModel(executeType, this);
        }
    }
}
