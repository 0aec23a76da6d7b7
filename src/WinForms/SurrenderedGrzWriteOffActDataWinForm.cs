/*
 * Lists write-off acts for surrendered plates, with number, write-off date and employee. New and
 * changed entries open a SurrenderedGrzWriteOffActEditWinForm.
 */
using System.Drawing;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Список актов списания сданных ГРЗ.
    /// </summary>
    public class SurrenderedGrzWriteOffActDataWinForm : AbstractDataWinForm<SurrenderedGrzWriteOffAct>
    {
        public SurrenderedGrzWriteOffActDataWinForm()
        {
            Text = "Акты списания сданных ГРЗ";
            Size = new Size(700, 450);
            DataGrid.SetColumns("Number", "Номер", "WriteOffDate", "Дата списания", "Inspector.FullName", "Сотрудник");
        }

        /// <summary>Форма акта.</summary>
        public override IExecutableForm<SurrenderedGrzWriteOffAct> EditForm => new SurrenderedGrzWriteOffActEditWinForm();

        protected override object CreateDataViewModel(DataFormExecuteType executeType, object[] properties)
        {
            // The form title is also passed to the view model. The properties argument is not
            // used.
            return new SurrenderedGrzWriteOffActDataViewModel(executeType, this, Text);
        }
    }
}
