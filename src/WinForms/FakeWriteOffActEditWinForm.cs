/*
 * Edit form for a WriteOffAct. As an IDataView<WriteOffItem>, it also supplies
 * WriteOffItemEditWinForm as the editor for the act's WriteOffItem entries, so the act editor and
 * the item editor work as a pair.
 */
using IS.DaldeNia.BLL.SpecialDocument;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL.Security;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.UI.Common.ControlWrappers;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinForms;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Форма редактирования "Акты на списание спец. бланков"
    /// </summary>  
    public class FakeWriteOffActEditWinForm : AbstractEditWinForm<WriteOffAct>, IDataView<WriteOffItem>
    {
        #region Конструктор

        public FakeWriteOffActEditWinForm()
            : base()
        { }

        #endregion

        #region IDataView<WriteOffItem> Members

        /// <summary>
        /// Explicit implementation: the property is visible only through
        /// IDataView&lt;WriteOffItem&gt;, unlike the public EditForm in
        /// FakeWriteOffActPersonEditWinForm.
        /// </summary>
        IExecutableForm<WriteOffItem> IDataView<WriteOffItem>.EditForm
        {
            get
            {
                // Returns a new item editor on each read.
                return new WriteOffItemEditWinForm();
            }
        }

        #endregion
    }
}
