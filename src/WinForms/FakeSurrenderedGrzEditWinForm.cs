/*
 * Edit form for SurrenderedGrz records. It only derives from AbstractEditWinForm<SurrenderedGrz>,
 * so all its behavior comes from that base.
 */
using IS.DaldeNia.BLL.Common;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.WinForms;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Создание формы редактирования сдачи ГРЗ
    /// </summary> 
    public class FakeSurrenderedGrzEditWinForm : AbstractEditWinForm<SurrenderedGrz>
    {
        /// <summary>
        /// Only calls the parameterless base constructor.
        /// </summary>
        public FakeSurrenderedGrzEditWinForm()
            : base()
        { }
    }
   
}
