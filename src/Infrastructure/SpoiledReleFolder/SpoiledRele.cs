/*
 * Switches the spoiled or recovered status of the selected documents in storage and refreshes each
 * changed row in the list view. Both public entry points run the same guards: there must be a
 * current item, and every document must belong to the current inspectorate. Several documents are
 * handled only when they share one State and the user answers Yes. The entry points differ only in
 * how a changed document is read back: ChangeStatusAllSelected chooses a region-wide or
 * inspectorate query by Current.IsMain, while the search-tab path always queries by the selected
 * inspectorate. All calls go through the one DAO built on the instance's unit of work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.UI.Common;
using System.Windows;

namespace IS.DaldeNia.UI.SpecialDocument.Infrastructure.SpoiledReleFolder
{
    public class SpoiledRele
    {
        private List<SpecialDocumentView> selectedDocument;
        private DateTime StartDate;
        private DateTime EndDate;
        private Inspectorate SelectedInspectorateBlanks;
        /// <summary>
        /// Its CurrentItem drives the no-selection guard, and it receives each re-read document
        /// through CollectionHelper.RefreshItem.
        /// </summary>
        private RangeListCollectionView SpecialDocumentListCollectionView;
        private SpecialDocumentDAO dao;
        private UnitOfWork uow;

        public SpoiledRele(List<SpecialDocumentView> selectedDocument, DateTime StartDate, DateTime EndDate, Inspectorate SelectedInspectorateBlanks, RangeListCollectionView SpecialDocumentListCollectionView)
        {
            this.selectedDocument = selectedDocument;
            this.StartDate = StartDate;
            this.EndDate = EndDate;
            this.SelectedInspectorateBlanks = SelectedInspectorateBlanks;
            this.SpecialDocumentListCollectionView = SpecialDocumentListCollectionView;
            // The unit of work is created once per instance, so every document in a batch goes
            // through the same DAO; the batch method disposes it when it ends.
            uow = new UnitOfWork(false);
            dao = new SpecialDocumentDAO(uow);

        }

        public void ChangeStatusAllSelected()
        {
            // The using declaration disposes the unit of work on every exit, including the guard
            // returns, so one instance serves one batch call.
            using var batchWork = uow;
            if (SpecialDocumentListCollectionView.CurrentItem == null)
            {
                MdiManager.ShowMessage("Не выбрана запись", "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (IsOtherInspectorateDocument(selectedDocument))
            {
                MdiManager.ShowMessage("Запрещено изменять статусы спецпродукции из другой инспекции!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // With zero documents neither branch runs; with one, no confirmation is asked.
            if (selectedDocument.Count == 1)
            {
                foreach (var doc in selectedDocument)
                {
                    ChangeStatusDocument(doc);
                }
            }
            if (selectedDocument.Count > 1 && ShowMessageIfSelectAnyRow())
            {
                foreach (var doc in selectedDocument)
                {
                    ChangeStatusDocument(doc);
                }
            }
        }
        private bool ShowMessageIfSelectAnyRow()
        {
            // Documents are grouped by State, and mixed states stop the batch. The message loop
            // below therefore only ever sees one group; for example, three documents in one state
            // give a single line with count 3.
            var groupedExpertise = selectedDocument.GroupBy(e => e.State);
            if (groupedExpertise.Count() > 1)
            {
                MdiManager.ShowMessage("Изменение статуса бланков спецпродукции можно произвести только для " +
                                       " бланков с одинаковым статусом.");
                return false;
            }

            string message = "Выбрано элементов со статусом: " + Environment.NewLine;
            foreach (var group in groupedExpertise)
            {
                message += group.Key + ": " + group.Count() + Environment.NewLine;
            }
            message += "изменить статусы?";

            var result = MdiManager.ShowMessage(message, "Изменить статусы?", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                return true;
            }
            return false;
        }

        private void ChangeStatusDocument(SpecialDocumentView doc)
        {
            // The status is changed first and the row read afterwards, so the refreshed row shows
            // the new status.
            dao.SpoiledOrRecoverSpecialDocument(doc.Id, Current.Inspector_Id);
            SpecialDocumentView firstDocument = null;
            // Main users re-read without an inspectorate filter; others re-read within
            // SelectedInspectorateBlanks, which must then be set.
            if (Current.IsMain)
            {
                firstDocument = dao.GetSpecialDocumentViewRegion(StartDate, EndDate, doc.Id);
            }
            else
            {
                firstDocument = dao.GetSpecialDocumentView(SelectedInspectorateBlanks.Id, StartDate, EndDate, doc.Id);
            }
            CollectionHelper.RefreshItem(SpecialDocumentListCollectionView, firstDocument);
        }

        /// <summary>
        /// Returns true when any document's Inspectorate_Id differs from the current one; an empty
        /// list gives false.
        /// </summary>
        public static bool IsOtherInspectorateDocument(List<SpecialDocumentView> selectedDocument)
        {
            if (selectedDocument.Any(e => e.Inspectorate_Id != Current.Inspectorate_Id))
            {
                return true;
            }
            return false;
        }

        public void ChangeStatusAllSelectedSearchTab()
        {
            using var batchWork = uow;
            if (SpecialDocumentListCollectionView.CurrentItem == null)
            {
                MdiManager.ShowMessage("Не выбрана запись", "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (IsOtherInspectorateDocument(selectedDocument))
            {
                MdiManager.ShowMessage("Запрещено изменять статусы спецпродукции из другой инспекции!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (selectedDocument.Count == 1)
            {
                foreach (var doc in selectedDocument)
                {
                    ChangeStatusDocumentSearchTab(doc);
                }
            }
            if (selectedDocument.Count > 1 && ShowMessageIfSelectAnyRow())
            {
                foreach (var doc in selectedDocument)
                {
                    ChangeStatusDocumentSearchTab(doc);
                }
            }
        }

        private void ChangeStatusDocumentSearchTab(SpecialDocumentView doc)
        {
            dao.SpoiledOrRecoverSpecialDocument(doc.Id, Current.Inspector_Id);
            // Always uses SelectedInspectorateBlanks, and a missing Code is passed as 0.
            // SingleOrDefault gives null when no row matches and throws when more than one does.
            var changedDocument = dao.GetSpecialDocumentView(SelectedInspectorateBlanks.Id, SelectedInspectorateBlanks.Code.GetValueOrDefault(), StartDate, EndDate, null, null, null, null, null, null, doc.Id).SingleOrDefault();
            CollectionHelper.RefreshItem(SpecialDocumentListCollectionView, changedDocument);
        }
    }
}
