/*
 * Lets the user decide, row by row, how each surrendered special production item is written off.
 * The constructor turns the list from the passed argument into write-off rows. Saving walks those
 * rows inside one unit of work. Destroyed items are added through the surrendered DAO. Lost or
 * stolen ones each open a stealing-document add form prefilled from the row. After the loop it
 * commits once and raises the finished event.
 */
using System;
using System.Collections.Generic;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Domain.SpecialDocument;
using IS.DaldeNia.Core.Data.Domain.SpecialDocument.Arguments;
using IS.DaldeNia.Core.Data.Enums;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.DAL.Stealing;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Stealing.WinForms;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public class SpecialProductionWritingOffViewModel : AbstractEditViewModel<SurrenderedGrz, SurrenderedGrzDAO, IEditView>
    {
        public SpecialProductionWritingOffViewModel(Platform.Core.Data.Enum.ExecuteType executeType,
            SurrenderedGrz item, IEditView view, object[] properties)
            : base(executeType, item, view)
        {
            // properties[0] must hold a SpecialProductionWriteOffArgument, and its
            // SpecialProduction list is the source of every row shown and saved.
            var arg = properties[0] as SpecialProductionWriteOffArgument;
            Production = SpecialProductionWriteOff.ConvertFromSurrenderedGrzList(arg.SpecialProduction);
            // Every value of WriteOffActionType, in declaration order, is exposed so a row's
            // action can be chosen from the full set.
            WriteOffActionTypes = Enum.GetValues(typeof(WriteOffActionType)) as WriteOffActionType[];
        }

        public List<SpecialProductionWriteOff> Production { get; private set; }

        public WriteOffActionType[] WriteOffActionTypes { get; private set; }

        protected override void SaveAndExit()
        {
            using (var unitOfWork = new UnitOfWork(false))
            {
                var surrenderedDao = new SurrenderedGrzDAO(unitOfWork);
                var stealingDao = new StealingSpecialDocumentDAO(unitOfWork);
                // Rows are handled in list order, and a row whose WriteOffType matches none of the
                // three cases is left untouched.
                Production.ForEach(x =>
                {
                    switch (x.WriteOffType)
                    {
                        // Lost and Stolen differ only in the IsLost flag handed to the conversion:
                        // true here, false for Stolen.
                        case WriteOffActionType.Lost:
                            OpenStealingForm(ConvertSurrenderedToStealing(x, true));
                            break;
                        case WriteOffActionType.Destroy:
                            // The four references are cleared on the row's own Production object
                            // before it is added, while Operation_Id and the other scalar fields
                            // stay as they are.
                            x.Production.SpecialDocumentType = null;
                            x.Production.Subtype = null;
                            x.Production.Inspector = null;
                            x.Production.Operation = null;
                            surrenderedDao.AddWithCheck(x.Production);
                            break;
                        case WriteOffActionType.Stolen:
                            OpenStealingForm(ConvertSurrenderedToStealing(x, false));
                            break;
                    }
                });
                // One commit covers all Destroy additions made in the loop; the stealing forms
                // were already opened during the loop, each with its own document.
                unitOfWork.SaveChanges();
                RaiseExecutionFinishedEvent(Model);
            }
        }

        private static StealingSpecialDocument ConvertSurrenderedToStealing(SpecialProductionWriteOff production, bool isLost)
        {
            // A single surrendered item becomes a one-number range: for Number 123 both
            // StartNumber and EndNumber are 123.
            var result = new StealingSpecialDocument
            {
                IsLost = isLost,
                Subtype = production.Production.Subtype,
                Serie = production.Production.Serie,
                StartNumber = production.Production.Number,
                EndNumber = production.Production.Number,
                Inspectorate = production.Production.Inspector?.Inspectorate,
                Region = production.Production.Inspector?.Inspectorate?.RegionCode?.ToString(),
                Operation_Id = production.Production.Operation_Id,
            };
            return result;
        }

        private static void OpenStealingForm(StealingSpecialDocument production)
        {
            // A fresh form is created for each document and run in Add mode with no callback, with
            // the document passed both as the item and as the extra properties.
            new StealingSpecialDocumentEditWinForm().Execute(Platform.Core.Data.Enum.ExecuteType.Add, production, null, production);
        }
    }
}
