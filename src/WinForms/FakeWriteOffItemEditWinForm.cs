using IS.DaldeNia.BLL.SpecialDocument;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.UI.Common.ControlWrappers;
using IS.DaldeNia.UI.Common.WinForms;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Форма добавления/редактирования бланков в "Акты на списание спец. бланков"
    /// </summary> 
    public class FakeWriteOffItemEditWinForm : AbstractEditWinForm<WriteOffItem>
    {
        #region Конструктор
        /// <summary>
        /// Edits a single WriteOffItem; the constructor only forwards to the base.
        /// </summary>
        public FakeWriteOffItemEditWinForm()
            : base()
        { }

        #endregion
    }
}
