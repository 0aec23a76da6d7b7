/*
 * Display form for Platform.Core.Data.SpecialDocument records. The type is fully qualified because
 * a bare SpecialDocument here resolves to the IS.DaldeNia.UI.SpecialDocument namespace.
 */
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.UI.Common.WinForms;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    public class FakeSpecialDocumentInspectorateDataWinForm : AbstractDataWinForm<IS.DaldeNia.Platform.Core.Data.SpecialDocument>
    {
        public FakeSpecialDocumentInspectorateDataWinForm()
            : base()
        { }
    }
}
