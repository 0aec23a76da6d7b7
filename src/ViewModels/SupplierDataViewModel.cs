using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    /// <summary>
    /// Модель представления списока Поставщиков
    /// </summary>
    public class SupplierDataViewModel : AbstractDataViewModel<Platform.Core.Data.Supplier, SupplierDAO, IDataView<Platform.Core.Data.Supplier>>
    {
        /// <summary>
        /// Конструктор класса SupplierDataViewModel
        /// </summary>
        public SupplierDataViewModel(DataFormExecuteType executeType, IDataView<Platform.Core.Data.Supplier> view) :
        base(executeType, view)
        {
        }
    }
}
