/*
 * Toggles the USMT flag of a fixed selection of documents and saves it. The constructor splits the
 * selection once: documents whose NoUsmt is null or false go to one list, those with true to the
 * other. AskAndChangeNoUsmtStatus picks the path by count: nothing selected shows a message, and
 * one document is changed at once. Several are changed only after a Yes answer. The change sets
 * every document in the first list to true and every one in the second to false, clears Pick on
 * all of them, and then saves the whole selection in one unit of work.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;

namespace IS.DaldeNia.UI.SpecialDocument.Infrastructure.NoUsmtReleFolder
{
    public class NoUsmtRele
    {
        /// <summary>
        /// Shared by the whole instance; the two lists below are built from it in the constructor
        /// and hold the same document objects.
        /// </summary>
        private List<SpecialDocumentView> listAllSelected;
        private List<SpecialDocumentView> UseToBeNoNoUsmtList;
        private List<SpecialDocumentView> UseToBeWithNoUsmtList;
        public NoUsmtRele(List<SpecialDocumentView> listAllSelected)
        {
            this.listAllSelected = listAllSelected;
            UseToBeNoNoUsmtList = GetUseToBeNoNoUSMT();
            UseToBeWithNoUsmtList = GetUseToBeWithNoUSMT();
        }
        public void AskAndChangeNoUsmtStatus()
        {
            // The three checks are separate ifs, but the counts 0, 1 and more than 1 exclude each
            // other, so exactly one branch acts.
            if (listAllSelected.Count == 0)
            {
                ShowMessageIfSelectNothin();
            }
            if (listAllSelected.Count == 1)
            {
                ChangeNoUsmtStatus();
            }
            if (listAllSelected.Count > 1 && ShowMessageIfSelectAnyRow())
            {
                ChangeNoUsmtStatus();
            }
        }

        private void ChangeNoUsmtStatus()
        {
            // Both lists were fixed before any change, so a document set to true by the first loop
            // is not picked up and flipped back by the second.
            ChangeListUseToBeNoUSMT();
            ChangeListUseToBeWithUSMT();
            using (UnitOfWork uow = new UnitOfWork(false))
            {
                SpecialDocumentDAO dao = new SpecialDocumentDAO(uow);
                // Passes the full selection, both groups together, to SaveNoUsmtStatus.
                dao.SaveNoUsmtStatus(listAllSelected);
            }
        }
        private static void ShowMessageIfSelectNothin()
        {
            MdiManager.ShowMessage(string.Format("Выбрано 0 бланков." + Environment.NewLine + "Выберите хотябы один бланк."));
        }

        private bool ShowMessageIfSelectAnyRow()
        {
            // The counts come from the constructor's lists: with three selected, two null or false
            // and one true, the prompt shows 2 for the first status and 1 for the second; Yes then
            // makes those two true and that one false.
            return MdiManager.ShowMessage(string.Format("Выбрано элементов со статусом:  {0}передавать в УСМТ: {1}{2}не передавать в УСМТ: {3}{4}Изменить статус УСМТ у выбранных бланков?",
                Environment.NewLine, UseToBeNoNoUsmtList.Count,
                Environment.NewLine, UseToBeWithNoUsmtList.Count,
                Environment.NewLine), "Изменить статус УСМТ?",
                MessageBoxButton.YesNo, MessageBoxImage.Question)
                == MessageBoxResult.Yes;
        }

        private List<SpecialDocumentView> GetUseToBeNoNoUSMT()
        {
            List<SpecialDocumentView> result = new List<SpecialDocumentView>();
            foreach (var document in listAllSelected)
            {
                var noUsmt = document.NoUsmt;
                // A null NoUsmt counts as false here, so on change it becomes true.
                if (noUsmt == null || noUsmt == false)
                {                    
                    result.Add(document);
                }
            }
            return result;
        }

        private List<SpecialDocumentView> GetUseToBeWithNoUSMT()
        {
            List<SpecialDocumentView> result = new List<SpecialDocumentView>();
            foreach (var document in listAllSelected)
            {
                var noUsmt = document.NoUsmt;
                if (noUsmt == true)
                {
                    result.Add(document);
                }
            }
            return result;
        }
        private void ChangeListUseToBeNoUSMT()
        {
            foreach (var document in UseToBeNoNoUsmtList)
            {
                document.NoUsmt = true;
                document.Pick = false;
            }
        }

        private void ChangeListUseToBeWithUSMT()
        {
            foreach (var document in UseToBeWithNoUsmtList)
            {
                document.NoUsmt = false;
                document.Pick = false;
            }
        }
    }
}
