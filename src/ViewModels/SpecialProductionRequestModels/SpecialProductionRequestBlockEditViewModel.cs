/*
 * Edits one block of a special-production request, with the subtype chosen from a list of all
 * subtypes sorted by name. A new block starts with the first subtype and an amount of 1. An edited
 * or templated block has its subtype replaced by the matching list entry, so the selection points
 * at an object in the list. Save does not call the base save: it only copies the chosen subtype's
 * id and hands the model to the finished event.
 */
using System.Linq;
using System.Windows.Data;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels.SpecialProductionRequestModels
{
    public class SpecialProductionRequestBlockEditViewModel : AbstractEditViewModel<SpecialProductionRequestBlock, SpecialProductionRequestBlockDAO, IEditView>
    {
        public SpecialProductionRequestBlockEditViewModel(ExecuteType executeType, SpecialProductionRequestBlock item, IEditView view) : base(executeType, item, view)
        {
            var subtypes = GetDAO<SubtypeDAO>().GetAll().OrderBy(x => x.Name).ToList();
            SubtypeCollection = new ListCollectionView(subtypes);
            if (executeType == ExecuteType.Create)
            {
                Model.Subtype = subtypes.FirstOrDefault();
                Model.Amount = 1;
            }

            if ((executeType == ExecuteType.Edit) || (executeType == ExecuteType.CreateByTemplate))
                Model.Subtype = subtypes.FirstOrDefault(x => x.Id == (item.Subtype?.Id ?? item.Subtype_Id));
        }

        public ListCollectionView SubtypeCollection { get; set; }

        protected override void ReloadAndFill(SpecialProductionRequestBlock item)
        {
            // Edits go to this copy, not to the item object passed in.
            var model = new SpecialProductionRequestBlock()
            {
                Id = item.Id,
                Amount = item.Amount,
                SpecialProductionRequest = item.SpecialProductionRequest,
                SpecialProductionRequest_Id = item.SpecialProductionRequest_Id,
                Subtype = item.Subtype,
                Subtype_Id = item.Subtype_Id,
                TempId = item.TempId
            };
            Model = model;
        }

        protected override bool Save(bool exit)
        {
            Model.Subtype_Id = Model.Subtype?.Id;

            RaiseExecutionFinishedEvent(Model);

            return true;
        }
    }
}
