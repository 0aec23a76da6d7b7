/*
 * Shows the WriteOffAct records of the current inspectorate in a data view. RefreshCollection
 * reloads all acts from Client.GetAll for Current.Inspectorate_Id and hands them to
 * CollectionHelper.Refresh along with the given item. CreateToolBar puts add, delete and edit on
 * the bar only while IsEditing is true; show and refresh are always present.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public class WriteOffActDataViewModel : AbstractDataViewModel<WriteOffAct, WriteOffActDAO, IDataView<WriteOffAct>>
    {
        #region Constructors

        public WriteOffActDataViewModel(DataFormExecuteType executeType, IDataView<WriteOffAct> view) : base(executeType, view)
        {
        }

        #endregion

        #region Overrides of AbstractDataViewModel<WriteOffAct,WriteOffActDAO,IDataView>
        /// <summary>
        ///     Обновление коллекции
        /// </summary>
        protected override void RefreshCollection(WriteOffAct item)
        {
            // The reload always fetches the full list for the inspectorate rather than just the
            // changed item.
            CollectionHelper.Refresh(DataCollection, Client.GetAll(Current.Inspectorate_Id), item, true);
        }
        #endregion

        #region ToolBar
        /// <summary>
        /// Rebuilds the bar from scratch each time, so the edit commands appear or disappear
        /// according to IsEditing at the moment of the call.
        /// </summary>
        protected override void CreateToolBar()
        {
            Bars.Clear();
            var barModel = new BarModel();
            Bars.Add(barModel);

            if (IsEditing)
            {
                barModel.Commands.Add(AddCommand);
                barModel.Commands.Add(DeleteCommand);
                barModel.Commands.Add(EditCommand);
            }

            barModel.Commands.Add(ShowCommand);
            barModel.Commands.Add(RefreshCommand);
        }
        #endregion
        #region Команды

        private MyCommand _exportCommand;
        private MyCommand ExportCommand
        {
            get
            {
                return _exportCommand ?? (_exportCommand = new MyCommand(Export, true)
                {
                    LargeGlyph = BarIconHelper.GetGlyph("/Images/Icons32/export_32.png"),
                    SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons32/export_32.png"),
                    Caption = "Экспорт в 1С"
                });
            }
        }
        private void Export()
        {
        }
        #endregion
    }
}
