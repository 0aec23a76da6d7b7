/*
 * Edits one status entry in a special document's history. The constructor loads all status types
 * for selection and gives new entries the current time. SaveAndExit refuses to save without a
 * chosen status type. For new entries it checks that the date is later than the document's current
 * state and that types 3 and 4 follow type 2, then links the document and an inspector before
 * saving. The caller must set SpecilaDocument_Id before a new entry is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Security;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;
using IS.DaldeNia.UI.Common.Views;

using IS.DaldeNia.Platform.DAL.Common;
using System.Windows;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public class SpecialDocumentStateHistoryEditViewModel : AbstractEditViewModel
        <SpecialDocumentState, SpecialDocumentStateDAO, IEditView>
    {
        public SpecialDocumentStateHistoryEditViewModel(Platform.Core.Data.Enum.ExecuteType executeType, SpecialDocumentState item, IEditView view)
            : base(executeType, item, view)
        {
            // All status types are read once, through the form's own context.
            listState = new SpecialDocumentStateTypeDAO(_context).GetAll();
            if (_executeType == IS.DaldeNia.Platform.Core.Data.Enum.ExecuteType.ExecuteForCreate)
                Model.ChangeDate = DateTime.Now;
        }        

        public List<SpecialDocumentStateType> listState { get; set; }       

        /// <summary>
        /// Set by the caller and not here; the create path looks the document up by this id.
        /// </summary>
        public long SpecilaDocument_Id
        {
            get;
            set;
        }

        protected override void SaveAndExit()
        {
            // Without a chosen type nothing is saved and the user only gets a message.
            if (Model.SpecialDocumentStateType_Id != null)
            {
                // Only new entries are checked and linked; edits of existing entries go straight
                // to Save.
                if (_executeType == IS.DaldeNia.Platform.Core.Data.Enum.ExecuteType.ExecuteForCreate)
                {
                    Platform.Core.Data.SpecialDocument specilaDocument = new SpecialDocumentDAO(_context).GetById(SpecilaDocument_Id);

                    // A form with no status history yet has no date to be later than, so its first
                    // entry is saved as well.
                    if (specilaDocument.SpecialDocumentState.Count > 0)
                    {
                        // The new date must be strictly later: a current state at 10:00 rejects a
                        // new entry at 10:00 as well as one at 9:59.
                        if (specilaDocument.CurrentState.ChangeDate >= Model.ChangeDate)
                        {                            
                            throw new ApplicationException(string.Format("Дата последнего статуса спецпродукции не может быть большей или равной дате выдачи спецпродукции! Дата выдачи спецпродукции должна быть позже {0:dd.MM.yyyy H:mm:ss}.", specilaDocument.CurrentState.ChangeDate));
                        }
                    }
                    if ((Model.SpecialDocumentStateType_Id == 4L) || (Model.SpecialDocumentStateType_Id == 3L))
                    {
                        // With no current state the null-conditional yields null, which is not 2,
                        // so types 3 and 4 are rejected on a document without history.
                        if (specilaDocument.CurrentState?.SpecialDocumentStateType_Id != 2L)
                            throw new ApplicationException(string.Format("Спецпродукция {0} находится в неверном статусе. Выдача спецпродукции доступна только из статуса Получена!", specilaDocument.SerieNumber));
                    }

                    Model.SpecialDocument = GetDAO<SpecialDocumentDAO>().GetById(SpecilaDocument_Id);
                    if (Model.SpecialDocumentStateType_Id == 1L)
                        Model.Inspector = GetDAO<InspectorDAO>().GetByInspectorateCode(0).First(x => !x.IsUserDeleted);
                    else
                        Model.Inspector = GetDAO<InspectorDAO>().GetById(IS.DaldeNia.Platform.DAL.Common.Current.Inspector_Id);
                    base.Save(true);
                }
                else
                    base.Save(true);
            }
            else
                _view.ShowMessage("Выберите статус спецпродукции", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }
}
