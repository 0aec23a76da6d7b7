// Простая замена формы другого модуля (реестр утрат и хищений, IS.DaldeNia.UI.Stealing): только то, что вызывает этот модуль.
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Stealing;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;

namespace IS.DaldeNia.UI.Stealing.ViewModels
{
    /// <summary>
    /// Модель формы записи реестра утраченной или похищенной спецпродукции.
    /// </summary>
    public class StealingSpecialDocumentEditViewModel : AbstractEditViewModel<StealingSpecialDocument, StealingSpecialDocumentDAO, IEditView>
    {
        /// <summary>Открывает запись; несохранённая запись (Id 0) правится как новая, заполненная вызывающим.</summary>
        public StealingSpecialDocumentEditViewModel(ExecuteType executeType, StealingSpecialDocument item, IEditView view)
            : base(executeType, item, view)
        {
        }

        /// <inheritdoc />
        protected override void ReloadAndFill(StealingSpecialDocument item)
        {
            if (item.Id == 0)
            {
                Model = _context.Add(item);
            }
            else
            {
                base.ReloadAndFill(item);
            }
        }

        /// <summary>Нужны подтип и номера, начало не больше конца.</summary>
        protected override bool IsValidate()
        {
            if (Model.Subtype == null || Model.StartNumber == null || Model.EndNumber == null || Model.StartNumber > Model.EndNumber)
            {
                _view.ShowMessage("Укажите тип спецпродукции и диапазон номеров (начальный номер не больше конечного).");
                return false;
            }
            return base.IsValidate();
        }
    }
}
