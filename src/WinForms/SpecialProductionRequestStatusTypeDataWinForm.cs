/*
 * Reference list of request status types with one "Наименование" column. New and changed entries
 * open a SpecialProductionRequestStatusTypeEditWinForm.
 */
using System.Drawing;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.SpecialDocument.ViewModels.SpecialProductionRequestModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Список типов статусов заявок.
    /// </summary>
    public class SpecialProductionRequestStatusTypeDataWinForm : AbstractDataWinForm<SpecialProductionRequestStatusType>
    {
        public SpecialProductionRequestStatusTypeDataWinForm()
        {
            Text = "Типы статусов заявок";
            Size = new Size(500, 350);
            DataGrid.SetColumns("Title", "Наименование");
        }

        /// <summary>Форма типа статуса.</summary>
        public override IExecutableForm<SpecialProductionRequestStatusType> EditForm => new SpecialProductionRequestStatusTypeEditWinForm();

        protected override object CreateDataViewModel(DataFormExecuteType executeType, object[] properties)
        {
            // Neither executeType nor properties are passed on. The second constructor argument is
            // always null.
            return new SpecialProductionRequestStatusTypeDataViewModel(this, null);
        }
    }
}
