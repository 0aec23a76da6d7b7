using IS.DaldeNia.Core.Data;
using IS.DaldeNia.UI.Common.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.Views
{
    /// <summary>
    /// Таблица спецпродукции заявки, открывающая форму строки заявки (EditForm).
    /// </summary>
    public interface ISpecialProductionRequestBlockDataView : IDataView<SpecialProductionRequestBlock>
    {
    }
}
