/*
 * Edit form for a WriteOffAct, matching FakeWriteOffActEditWinForm. The difference is that its
 * IDataView<WriteOffItem>.EditForm is implemented publicly, so code can read the item editor
 * straight from this form type.
 */
using IS.DaldeNia.BLL.SpecialDocument;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL.Reports;
using IS.DaldeNia.Platform.BLL.Security;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.UI.Common.ControlWrappers;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinForms;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Форма редактирования "Акты на списание спец бланков"
    /// </summary> 
    public class FakeWriteOffActPersonEditWinForm : AbstractEditWinForm<WriteOffAct>, IDataView<WriteOffItem>
    {
        #region Конструктор

        public FakeWriteOffActPersonEditWinForm()
            : base()
        { }

        #endregion

        #region IDataView<WriteOffItem> Members

        /// <summary>
        /// Implicit public implementation: it satisfies IDataView&lt;WriteOffItem&gt; and can also
        /// be called without casting to that interface.
        /// </summary>
        public IExecutableForm<WriteOffItem> EditForm 
        {
            get 
            {
                // Every read creates a separate WriteOffItemEditWinForm.
                return new WriteOffItemEditWinForm();
            }
        }

        #endregion
    }
}
