/*
 * Validates a block of blanks on a receipt waybill and keeps the block's blank records in step
 * with its number range. IsValidate checks the fields and may attach a confirmation question when
 * a block is long. IsExistOtherReceiptInvoiceWaybill looks in the unit of work for another block
 * of the same subtype whose series and range overlap. AddSpecialDocument creates blanks together
 * with their statuses. For an edited block, CheckEditAndAddStatus refuses changes that would
 * affect blanks already past their last free status, then deletes the blanks whose numbers were
 * dropped and creates the missing ones. Nothing is saved here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Security;

namespace IS.DaldeNia.Platform.BLL.SpecialDocument
{
    /// <summary>
    /// Правила блока накладной прихода: реквизиты, пересечение с другими блоками, создание бланков.
    /// </summary>
    public class SpecialDocumentBlockBLL : BaseCRUDBLL<SpecialDocumentBlock, SpecialDocumentBlockDAO>
    {
        /// <summary>Длина блока, после которой сохранение переспрашивается.</summary>
        public const int BlockLengthWarningLimit = 2000;

        public SpecialDocumentBlockBLL(UserRights userRights, UnitOfWork uow) : base(userRights, uow)
        {
        }

        /// <summary>Подтип, серия, цена и диапазон заданы; номер не длиннее маски подтипа; длинный блок — вопрос.</summary>
        public ValidateResult IsValidate(SpecialDocumentBlock block, SpecialDocumentBlockParamValidate p)
        {
            // The subtype may be set only as the navigation object, for example on a block that
            // has not been saved yet.
            var subtypeId = block.Subtype_Id ?? block.Subtype?.Id;
            // The taxi subtype allows 7 digits and all others allow 6. With 6 digits the end
            // number may be at most 999999; 1000000 is rejected.
            var digits = subtypeId == ModelFormat.TaxiSubtypeId ? 7 : 6;
            // Checks run in order and the first one that fails supplies the message. A null
            // message means the block is valid.
            var result = ValidateResult.Of(subtypeId == null ? "Не выбран подтип бланка"
                : string.IsNullOrWhiteSpace(block.Serie) ? "Не указана серия"
                : block.Price == null || block.Price < 0 ? "Не указана цена бланка"
                : block.StartNumber == null || block.EndNumber == null ? "Не указан диапазон номеров"
                : block.StartNumber > block.EndNumber ? "Начальный номер больше конечного"
                : block.StartNumber < 0 || block.EndNumber >= Math.Pow(10, digits) ? string.Format("Номер бланка этого подтипа — не более {0} цифр", digits)
                : null);
            // The question is added only when the block is over the limit and is either new or has
            // a changed count. Re-saving an unchanged block of 2500 blanks is therefore not asked
            // about again.
            if (result.IsValidate && block.Count > BlockLengthWarningLimit && (p.OldBlockState == null || p.OldBlockState.Count != block.Count))
            {
                result.Questions = new List<QuestionMessage> { new QuestionMessage { Message = string.Format("В блоке {0} бланков. Сохранить блок?", block.Count) } };
            }
            return result;
        }

        /// <summary>Серия и диапазон не пересекаются с уже оприходованными блоками того же подтипа.</summary>
        public ValidateResult IsExistOtherReceiptInvoiceWaybill(SpecialDocumentBlock block, SpecialDocumentBlockParamValidate p)
        {
            var subtypeId = block.Subtype_Id ?? block.Subtype?.Id;
            // Two ranges overlap when each starts no later than the other ends: 100-200 and
            // 150-300 overlap, 100-200 and 201-300 do not. Series are compared trimmed and
            // case-insensitively. The block itself is excluded by reference.
            var other = Context.Set<SpecialDocumentBlock>().FirstOrDefault(x => !ReferenceEquals(x, block) && (x.Subtype_Id ?? x.Subtype?.Id) == subtypeId
                && string.Equals(x.Serie?.Trim(), block.Serie?.Trim(), StringComparison.OrdinalIgnoreCase) && x.StartNumber <= block.EndNumber && x.EndNumber >= block.StartNumber);
            var waybill = other?.ReceiptInvoiceWaybill;
            // An overlap inside the same waybill, matched by reference or saved Id, gets its own
            // message instead of the "already received" one.
            return ValidateResult.Of(other == null ? null
                : Same(waybill, p.ReceiptInvoiceWaybill) ? string.Format("Диапазон пересекается с блоком {0} этой накладной", other.SerieWithNumber)
                : string.Format("Бланки {0} уже оприходованы по накладной № {1} от {2:dd.MM.yyyy}", other.SerieWithNumber, waybill?.Number, waybill?.DocumentDate));
        }

        /// <summary>Создаёт в контексте бланки start..end со статусом 1, а при приходе в инспекцию — и 2.</summary>
        public void AddSpecialDocument(SpecialDocumentBlock block, int start, int end, bool isRegion)
        {
            var inspector = CurrentInspector;
            // All blanks and statuses created in this call share one timestamp.
            var now = DateTime.Now;
            var received = StateType(BlankStates.Received);
            // A region receipt gives only the Received status. An inspectorate receipt also adds
            // InspectorateReceived, which stays null and is skipped for a region.
            var inspectorateReceived = isRegion ? null : StateType(BlankStates.InspectorateReceived);
            // The range is inclusive; start greater than end creates nothing.
            for (var number = start; number <= end; number++)
            {
                var document = new Core.Data.SpecialDocument { Number = number, NoUsmt = false, SpecialDocumentBlock = block };
                AddState(document, received, now, inspector);
                if (inspectorateReceived != null)
                {
                    AddState(document, inspectorateReceived, now, inspector);
                }
                block.SpecialDocument.Add(document);
                // Each blank is linked to the block and also registered in the unit of work.
                Context.Add(document);
            }
        }

        /// <summary>
        /// Изменение блока: исключать можно только не тронутые бланки, серию и подтип — пока бланки не выданы;
        /// бланки добавленных номеров создаются, исключённых — удаляются.
        /// </summary>
        public ValidateResult CheckEditAndAddStatus(SpecialDocumentBlock block, SpecialDocumentBlockParamValidate p)
        {
            var old = p.OldBlockState;
            // Without a prior state there is nothing to compare, so the block passes unchanged.
            if (old == null)
            {
                return new ValidateResult();
            }
            // A blank counts as busy once any of its statuses comes after the last status it may
            // have at this stage: Received for a region, InspectorateReceived for an inspectorate.
            var lastFree = p.IsRegion ? BlankStates.Received : BlankStates.InspectorateReceived;
            bool Busy(Core.Data.SpecialDocument d) => d.SpecialDocumentState.Any(s => BlankStates.TypeOf(s) > lastFree);
            // Existing blanks whose numbers now fall outside the new StartNumber..EndNumber.
            var dropped = block.SpecialDocument.Where(d => d.Number < block.StartNumber || d.Number > block.EndNumber).ToList();
            var stuck = dropped.FirstOrDefault(Busy);
            if (stuck != null)
            {
                return ValidateResult.Of(string.Format("Бланк {0} уже выдан или списан: исключить его из блока нельзя", stuck.SerieNumber));
            }
            // The series is compared case-insensitively. The subtype is taken from the key or from
            // the navigation object, as above.
            var renamed = !string.Equals(old.Serie, block.Serie, StringComparison.OrdinalIgnoreCase) || (old.Subtype_Id ?? old.Subtype?.Id) != (block.Subtype_Id ?? block.Subtype?.Id);
            // A series or subtype change is refused if any blank in the block is busy, not only a
            // dropped one.
            if (renamed && block.SpecialDocument.Any(Busy))
            {
                return ValidateResult.Of("Бланки блока уже выданы или списаны: серию и подтип менять нельзя");
            }
            foreach (var d in dropped)
            {
                // The statuses of a dropped blank are removed together with it.
                d.SpecialDocumentState.ToList().ForEach(Context.Remove);
                Context.Remove(d);
                // Removing the blank from the collection keeps it out of the set of existing
                // numbers built next.
                block.SpecialDocument.Remove(d);
            }
            // Numbers that still have a blank after the removals.
            var have = new HashSet<int?>(block.SpecialDocument.Select(d => d.Number));
            // Candidates run from StartNumber for Count numbers, minus those already present. For
            // example, a block 1..10 with blanks 3..7 leaves 1, 2, 8, 9 and 10 to create. Each run
            // is passed to AddSpecialDocument as a start and end pair.
            foreach (var run in BlankStates.Runs(Enumerable.Range(block.StartNumber.Value, block.Count).Where(n => !have.Contains(n))).ToList())
            {
                AddSpecialDocument(block, run.Item1, run.Item2, p.IsRegion);
            }
            return new ValidateResult();
        }
    }
}
