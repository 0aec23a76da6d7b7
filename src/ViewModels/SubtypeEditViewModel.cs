/*
 * Edits one subtype, keeping a flag from the caller and offering only the Checkup and Grz special
 * document types, sorted by name, as choices for the model's type.
 */
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Consts;
using IS.DaldeNia.UI.Common.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public class SubtypeEditViewModel : AbstractEditViewModel<Subtype, SubtypeDAO, IEditView>
    {
        public SubtypeEditViewModel(Platform.Core.Data.Enum.ExecuteType executeType, Subtype item, IEditView view, bool isEditMainFields)
            : base(executeType, item, view)
        {
            this.IsEditMainFields = isEditMainFields;
            // All types are fetched and then filtered in memory to the two constants, so a
            // Certificate type on the model is not among the choices.
            this.ListSpecialDocumentType = this.GetDAO<SpecialDocumentTypeDAO>().GetAll()
                 .Where(x => x.Id == PlatformSpecialDocumentTypeConsts.Checkup || x.Id == PlatformSpecialDocumentTypeConsts.Grz).OrderBy(x => x.Name).ToList();
        }

        public List<SpecialDocumentType> ListSpecialDocumentType { get; set; }

        /// <summary>
        /// Reads and writes Model.SpecialDocumentType directly and keeps no state of its own.
        /// </summary>
        public SpecialDocumentType SelectedArticleViolations
        {
            get
            {
                return this.Model.SpecialDocumentType;
            }
            set
            {
                this.Model.SpecialDocumentType = value;
            }
        }

        public bool IsEditMainFields { get; set; }
    }
}
