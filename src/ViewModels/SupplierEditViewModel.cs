using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    /// <summary>
    /// Модель представления формы редактора Поставщиков
    /// </summary>
    public class SupplierEditViewModel : AbstractEditViewModel<Platform.Core.Data.Supplier, SupplierDAO, IEditView>
    {
        /// <summary>
        /// Конструктор класса SupplierEditViewModel
        /// </summary>
        public SupplierEditViewModel(ExecuteType executeType, Platform.Core.Data.Supplier item, IEditView view)
            : base(executeType, item, view)
        {
        }
    }
}
