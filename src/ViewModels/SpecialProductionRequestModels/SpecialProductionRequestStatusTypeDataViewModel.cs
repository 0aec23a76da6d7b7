/*
 * Lists special-production request status types, read once through Client in the constructor, with
 * a toolbar that has only show and refresh commands.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels.SpecialProductionRequestModels
{
    public class SpecialProductionRequestStatusTypeDataViewModel : AbstractDataViewModel<SpecialProductionRequestStatusType, SpecialProductionRequestStatusTypeDAO, IDataView<SpecialProductionRequestStatusType>>
    {
        public SpecialProductionRequestStatusTypeDataViewModel(IDataView<SpecialProductionRequestStatusType> view, PersonView personForOperation)
        : base(view, personForOperation)
        {
            var specialProductionRequestStatusType = Client.GetAll();

            DataCollection = new RangeListCollectionView(specialProductionRequestStatusType);
            CreateToolBar();
        }

        protected override void CreateToolBar()
        {
            // Clearing first keeps a repeated call from adding a second bar.
            Bars.Clear();

            var barActions = new BarModel();
            Bars.Add(barActions);

            barActions.Commands.Add(ShowCommand);
            barActions.Commands.Add(RefreshCommand);

            // Raised after the commands are added, so handlers see the finished toolbar.
            OnToolbarCreated();
        }
    }
}
