/*
 * Add form for SpecialDocumentBlock items. It only derives from
 * AbstractEditWinForm<SpecialDocumentBlock> and adds no members of its own.
 */
using IS.DaldeNia.BLL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.UI.Common.WinForms;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Форма добавления бланков специального документа
    /// </summary> 
    public class FakeSpecialDocumentBlockEditWinForm : AbstractEditWinForm<SpecialDocumentBlock>
    {
        /// <summary>
        /// Only calls the parameterless base constructor.
        /// </summary>
        public FakeSpecialDocumentBlockEditWinForm()
            : base()
        { }
    }
}
