/*
 * Lists surrendered licence plates (ГРЗ), with subtype, series, number, surrender date, employee
 * and write-off act. A write-off act opens it with a date, which is stored at construction. The
 * date is handed to the view model as WriteOffDateForSelect, so the view model can choose plates
 * for that write-off.
 */
using System;
using System.Drawing;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Сданные ГРЗ; открывается актом списания для выбора ГРЗ на дату списания.
    /// </summary>
    public class SurrenderedGrzDataWinForm : AbstractDataWinForm<SurrenderedGrz>
    {
        /// <summary>
        /// Fixed for the lifetime of the form. Each view model created later gets the same date.
        /// </summary>
        private readonly DateTime _writeOffDate;

        public SurrenderedGrzDataWinForm(DateTime writeOffDate)
        {
            _writeOffDate = writeOffDate;
            Text = "Сданные ГРЗ";
            Size = new Size(700, 450);
            DataGrid.SetColumns("Subtype.Name", "Тип", "Serie", "Серия", "NumberWithMask", "Номер", "SurrenderDate", "Дата сдачи",
                "Inspector.FullName", "Сотрудник", "WriteOffAct.Number", "Акт списания");
        }

        /// <summary>Форма сданного ГРЗ.</summary>
        public override IExecutableForm<SurrenderedGrz> EditForm => new SurrenderedGrzEditWinForm();

        protected override object CreateDataViewModel(DataFormExecuteType executeType, object[] properties)
        {
            // The form title is also passed to the view model.
            return new SurrenderedGrzDataViewModel(executeType, this, Text) { WriteOffDateForSelect = _writeOffDate };
        }
    }
}
