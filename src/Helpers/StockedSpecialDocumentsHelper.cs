/*
 * Supports deleting an operation that involved special production. PerformProductionRetrieve works
 * in one unit of work: it asks whether stolen or spoiled ranges linked to the operation should be
 * deleted or only unlinked, then gathers the surrendered plates for the operation. When some of
 * those plates were already written off, it warns the user and, depending on a region option,
 * refuses by throwing. The two message builders format these lists, sharing one opening text.
 * OpenProductionWriteOffForm opens a write-off form only when another region option, read once by
 * the static constructor, enables it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Domain.SpecialDocument.Arguments;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.DAL.Stealing;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.Helpers
{
    public static class StockedSpecialDocumentsHelper
    {
        /// <summary>
        /// Shared opening of both deletion messages; it is assigned only in the static constructor.
        /// </summary>
        private static String _messageStartString;

        /// <summary>
        /// Gate for OpenProductionWriteOffForm, fixed after the static constructor runs because
        /// nothing else in the class sets it.
        /// </summary>
        private static Boolean IsEnabled { get; set; }

        /// <summary>
        /// Runs once, on first use of the class, and reads region option 268 through its own unit
        /// of work; if that read throws, the type fails to initialise and later calls to the class
        /// throw as well.
        /// </summary>
        static StockedSpecialDocumentsHelper()
        {
            _messageStartString = "При удалении операции ";
            using (UnitOfWork unitOfWork = new UnitOfWork(false))
            {
                RegionOptionDAO regionOptionDao = DaoFactory.GetDAO<RegionOptionDAO>(unitOfWork);
                RegionOption regionOption = regionOptionDao.Get(268L);
                // Only the exact value "1" enables the form; a missing option or a null value
                // gives false.
                IsEnabled = regionOption?.ValueData?.Equals("1") ?? false;
            }
        }

        /// <summary>
        /// Returns an empty string for an empty list; otherwise it gives the opening line, then one
        /// line per plate with its series, masked number, and the number and date of its write-off
        /// act.
        /// </summary>
        public static string GetWrittenOffProductionMessage(List<SurrenderedGrz> production)
        {
            if (production.Count == 0)
            {
                return string.Empty;
            }

            var message = new StringBuilder(_messageStartString + Environment.NewLine);
            foreach (var item in production)
            {
                message.Append(string.Format("Бланк СП {0} {1} не был удалён из реестра сданных Бланков СП, поскольку уже был списан по акту № {2} от {3}{4}",
                    item.Serie, item.NumberWithMask, item.WriteOffAct.Number.Value,
                    item.WriteOffAct.WriteOffDate.Value.ToShortDateString(), Environment.NewLine));
            }

            return message.ToString();
        }

        /// <summary>
        /// For two ranges the result is the opening line, two lines of series plus start-end masked
        /// numbers, then the closing sentence with no trailing line break; an empty list gives an
        /// empty string.
        /// </summary>
        public static string GetStolenProductionMessage(List<StealingSpecialDocument> production)
        {
            if (production.Count == 0)
            {
                return string.Empty;
            }

            var message = new StringBuilder(_messageStartString + "бланки СП" + Environment.NewLine);
            foreach (var document in production)
            {
                message.Append(document.Serie + " " + document.StartNumberWithMask + "-" + document.EndNumberWithMask + Environment.NewLine);
            }

            message.Append("Будут удалены из реестра похищенной и испорченной спецпродукции");
            return message.ToString();
        }

        /// <summary>
        /// Opens the write-off form in view mode, passing the plates as its argument, and does
        /// nothing while the region option is off.
        /// </summary>
        public static void OpenProductionWriteOffForm(ISpecialProductionWriteOffable view, List<SurrenderedGrz> production)
        {
            if (!IsEnabled)
            {
                return;
            }

            // Null entries are dropped first, so a list made only of nulls counts as empty and
            // returns; a null list stays null and is passed on, because the empty check only
            // matches a non-null list.
            production = production != null ? production.Where(x => x != null).ToList() : null;
            if (production?.Count == 0)
            {
                return;
            }

            var argument = new SpecialProductionWriteOffArgument
            {
                SpecialProduction = production
            };

            // A null view skips the call, and the form's result is not used.
            view?.GetWriteOffForm().Execute(ExecuteType.View, null, null, argument);
        }

        /// <summary>
        /// Returns true, or throws DocumentsWrittenOffException when written-off plates exist and
        /// region option 252 protects them; every step uses the one unit of work opened here.
        /// </summary>
        public static Boolean PerformProductionRetrieve(Int64 operationId, IView view)
        {
            using (UnitOfWork unitOfWork = new UnitOfWork(false))
            {
                StealingSpecialDocumentDAO dao = new StealingSpecialDocumentDAO(unitOfWork);
                List<StealingSpecialDocument> stolenProduction = dao.GetProductionForOperation(operationId);
                if (stolenProduction.Count > 0)
                {
                    String message = GetStolenProductionMessage(stolenProduction) + Environment.NewLine + "Продолжить?";
                    // On OK the stolen records are only marked deleted in this unit of work. They
                    // are committed with the plates below, and nothing is saved when the
                    // written-off check refuses the deletion.
                    if (view.ShowMessage(message, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                    {
                        stolenProduction.ForEach(dao.DeleteFromLocal);
                    }
                    else
                    {
                        // On Cancel the records are only unlinked from the operation, committed
                        // the same way, and the deletion still goes on.
                        dao.ClearOperation(stolenProduction);
                    }
                }

                // Both DAOs share the unit of work above, so their work belongs with the changes
                // made to the stolen records.
                SurrenderedGrzDAO grzdao = new SurrenderedGrzDAO(unitOfWork);
                RegionOptionDAO regionOptionDao = new RegionOptionDAO(unitOfWork);
                RegionOption regionOption = regionOptionDao.Get(252L);
                // Unlike option 268, a missing option or value defaults to true, so deletion is
                // protected unless the option is stored with a value other than "1".
                Boolean productionProtectedFromDeleting = regionOption?.ValueData?.Equals("1") ?? true;

                // The protection flag goes to the DAO; the message built from the returned plates
                // reads each plate's act number and date.
                List<SurrenderedGrz> writtenOffProduction = grzdao.RetrieveDocumentsByOperation(operationId, productionProtectedFromDeleting);
                if (writtenOffProduction.Count > 0)
                {
                    String message = GetWrittenOffProductionMessage(writtenOffProduction);
                    // The warning is shown in both settings; when deletion is not protected the
                    // method goes on to return true.
                    view.ShowMessage(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    if (productionProtectedFromDeleting)
                    {
                        // The exception leaves the using block, so the caller gets it instead of a
                        // result.
                        throw new DocumentsWrittenOffException("Имеются списанные документы. Удаление операции запрещено областной опцией.");
                    }
                }

                return true;
            }
        }
    }
}
