using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.UI.Common.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels.SpecialProductionRequestModels
{
    /// <summary>
    /// История статусов заявки: только просмотр статусов, переданных в аргументе (новые сверху).
    /// </summary>
    public class SpecialProductionRequestStatusHistoryDataViewModel : AbstractDataViewModel<SpecialProductionRequestStatus, SpecialProductionRequestStatusDAO, IDataView<SpecialProductionRequestStatus>>
    {
        /// <summary>Создаёт модель над статусами аргумента.</summary>
        public SpecialProductionRequestStatusHistoryDataViewModel(IDataView<SpecialProductionRequestStatus> view, SpecialProductionRequestStatusHistoryArgument argument)
            : base(view, null)
        {
            DataCollection = new RangeCollectionView(argument.Statuses);
        }

        /// <summary>Команд нет: список только для просмотра.</summary>
        protected override void CreateToolBar()
        {
            Bars.Clear();
            OnToolbarCreated();
        }
    }
}
