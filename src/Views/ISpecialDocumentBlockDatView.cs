using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.UI.Common.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.Views
{
    /// <summary>
    /// Представление накладной прихода, открывающее форму блока бланков (EditForm).
    /// </summary>
    public interface ISpecialDocumentBlockDatView : IDataView<SpecialDocumentBlock>
    {
    }
}
