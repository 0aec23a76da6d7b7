/*
 * Display form for WriteOffAct records. It plugs into IDataView<WriteOffAct>: opening an act for
 * editing uses a new WriteOffActEditWinForm, and SaveSettings persists the form's settings through
 * its ISaveForm implementation.
 */
using IS.DaldeNia.BLL.SpecialDocument;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL.Reports;
using IS.DaldeNia.Platform.BLL.Security;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.UI.Common.ControlWrappers;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Форма просмотра "Акты на списание спец. бланков"
    /// </summary>
    public class FakeWriteOffActDataWinForm : AbstractDataWinForm<WriteOffAct>, IDataView<WriteOffAct>
    {
        #region Конструктор
        public FakeWriteOffActDataWinForm() : base()
        { }

        #endregion

        #region IDataView<WriteOffAct> Members

        /// <summary>
        /// Explicit interface implementation, reachable only through an
        /// IDataView&lt;WriteOffAct&gt; reference.
        /// </summary>
        IExecutableForm<WriteOffAct> IDataView<WriteOffAct>.EditForm
        {
            get
            {
                // A new editor is created on every read, so each edit gets its own form.
                return new WriteOffActEditWinForm();
            }
        }

        #endregion

        /// <summary>
        /// Throws InvalidCastException if the form does not implement ISaveForm; the interface cast
        /// also reaches an explicit SaveForm.
        /// </summary>
        public void SaveSettings()
        {
                ((ISaveForm)this).SaveForm();
        }
    }
}
