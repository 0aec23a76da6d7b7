/*
 * Edits a request status type and refuses to save one with an empty title.
 */
using System.Windows;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels.SpecialProductionRequestModels
{
    public class SpecialProductionRequestStatusTypeEditViewModel : AbstractEditViewModel<SpecialProductionRequestStatusType, SpecialProductionRequestStatusTypeDAO, IEditView>
    {
        public SpecialProductionRequestStatusTypeEditViewModel(ExecuteType executeType, SpecialProductionRequestStatusType item, IEditView view)
            : base(executeType, item, view)
        {
        }

        protected override bool Save(bool exit)
        {
            // Only null or empty is rejected; a title of spaces passes on to the base save.
            if (string.IsNullOrEmpty(Model.Title))
            {
                _view.ShowMessage("Поле \"Название\" не может быть пустым.", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            return base.Save(exit);
        }
    }
}
