/*
 * Add form for InspectorateSpecialDocumentBlock items. It only derives from
 * AbstractEditWinForm<InspectorateSpecialDocumentBlock>, and all its behavior comes from that
 * base.
 */
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.UI.Common.WinForms;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Форма добавления бланков специального документа
    /// </summary> 
    public class FakeIssueSpecialDocumentBlockEditWinForm : AbstractEditWinForm<InspectorateSpecialDocumentBlock>
    {
        /// <summary>
        /// Only calls the parameterless base constructor.
        /// </summary>
        public FakeIssueSpecialDocumentBlockEditWinForm()
            : base()
        { }
    }
}
