/*
 * Reads and changes blanks through their state histories: which blanks of a block are busy, list
 * rows and number-range remains as of a period end, and status changes such as spoiling,
 * restoring, undoing an issue and undoing a write-off. Most read queries run inside Fresh, which
 * serializes access to the shared context and reloads the waybill, block, blank and state sets
 * when the data file's write time differs from the one last seen for this unit of work. Rows
 * builds list rows, and Remains folds blank numbers into ranges through Runs. Mutating methods
 * call SaveChanges themselves, except UndoIssueBeforeState and ChangeStateToLast with commit
 * false, which leave saving to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Domain.SpecialDocument.Views;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using static IS.DaldeNia.DAL.SpecialDocument.BlankStates;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    /// <summary>
    /// DAO бланков: занятость, списки и остатки по истории статусов, смена статусов.
    /// </summary>
    public class SpecialDocumentDAO : BaseDAO<Platform.Core.Data.SpecialDocument>
    {
        /// <summary>
        /// Holds, per unit of work, the data-file write time seen at the last reload in Fresh.
        /// ConditionalWeakTable lets an entry be collected together with its unit of work, and
        /// StrongBox lets Fresh update the stored time in place without replacing the entry.
        /// </summary>
        private static readonly ConditionalWeakTable<UnitOfWork, StrongBox<DateTime>> _readAt = new ConditionalWeakTable<UnitOfWork, StrongBox<DateTime>>();

        public SpecialDocumentDAO(UnitOfWork uow) : base(uow)
        {
        }

        /// <summary>
        /// Бланки блока (в пределах start..end), ушедшие дальше приёма: для инспекции — дальше статуса 2,
        /// для склада региона — дальше статуса 1. Несохранённый блок проверяется по localBlock.
        /// </summary>
        public List<Platform.Core.Data.SpecialDocument> GetBusy(long blockId, long inspectorateId, bool blockNotStored, bool inspectorateLevel,
            int? startNumber = null, int? endNumber = null, SpecialDocumentBlock localBlock = null)
        {
            // An unsaved block has no database row yet, so localBlock is used instead. A null
            // block (not found, or localBlock omitted) yields an empty list rather than an
            // exception.
            var block = blockNotStored ? localBlock : Context.Set<SpecialDocumentBlock>().FirstOrDefault(x => x.Id == blockId);
            // A missing bound widens to int.MinValue or int.MaxValue, so startNumber 10 with no
            // endNumber keeps every number from 10 upward. The busy test runs in memory on the
            // block's blank collection, and this method does not go through Fresh.
            return (block?.SpecialDocument ?? new List<Platform.Core.Data.SpecialDocument>())
                .Where(x => x.Number >= (startNumber ?? int.MinValue) && x.Number <= (endNumber ?? int.MaxValue))
                .Where(x => inspectorateLevel ? BusyInInspectorate(x) : BusyInRegion(x)).OrderBy(x => x.Number).ToList();
        }

        /// <summary>Выданные или списанные бланки всех блоков накладной прихода в регион.</summary>
        public List<Platform.Core.Data.SpecialDocument> GetBusyReceptWayBill(long regionWaybillId) => Fresh(() =>
            Context.Set<SpecialDocumentBlock>().Where(b => b.ReceiptInvoiceWaybill?.Id == regionWaybillId)
                .SelectMany(b => b.SpecialDocument).Where(BusyInRegion).OrderBy(x => x.Number).ToList());

        /// <summary>
        /// Filters Items by block id, and blanks without a block never match. ChangeStateToLast
        /// uses it outside Fresh, so it sees whatever the context currently holds.
        /// </summary>
        public List<Platform.Core.Data.SpecialDocument> GetByBlock(long blockId) => Items.Where(x => x.SpecialDocumentBlock?.Id == blockId).ToList();

        /// <summary>Бланки, текущий статус которых записан сотрудником инспекции.</summary>
        public List<Platform.Core.Data.SpecialDocument> GetByInspectorateId(long inspectorateId) =>
            Items.Where(x => Owner(x.CurrentState) == inspectorateId).OrderBy(x => x.Number).ToList();

        /// <summary>Бланки склада региона (статус без инспекции — за регионом) за период.</summary>
        public List<SpecialDocumentView> GetSpecialDocumentView(DateTime start, DateTime end, long userInspectorateId) =>
            Fresh(() => Rows(start, end, s => (Owner(s) ?? userInspectorateId) == userInspectorateId, userInspectorateId, null).ToList());

        /// <summary>Бланки инспекции за период.</summary>
        public List<SpecialDocumentView> GetSpecialDocumentView(long inspectorateId, DateTime start, DateTime end) =>
            Fresh(() => Rows(start, end, s => Owner(s) == inspectorateId, inspectorateId, null).ToList());

        /// <summary>Строка бланка инспекции; null, если бланк больше не подходит.</summary>
        public SpecialDocumentView GetSpecialDocumentView(long inspectorateId, DateTime start, DateTime end, long specialDocumentId) =>
            Fresh(() => Rows(start, end, s => Owner(s) == inspectorateId, inspectorateId, specialDocumentId).FirstOrDefault());

        /// <summary>Поиск бланков инспекции (код 0 — склад региона); пустой фильтр не ограничивает.</summary>
        public List<SpecialDocumentView> GetSpecialDocumentView(long inspectorateId, int inspectorateCode, DateTime start, DateTime end, string name, string serie,
            string number, string stateName, string regionWaybillNumber, string waybillNumber, long? specialDocumentId) => Fresh(() =>
        {
            // The waybill sets are taken once, outside the row filter, so each row's number lookup
            // by RegionWayBill_Id and WayBill_Id reuses them.
            var regionWaybills = Context.Set<RegionReceiptInvoiceWaybill>();
            var waybills = Context.Set<InspectorateReceiptInvoiceWaybill>();
            // With code 0, a state without an owner counts as belonging to inspectorateId (the
            // region store). Otherwise the owner must equal inspectorateId exactly. Text filters
            // go through Like: an empty filter passes, else a case-insensitive substring match, so
            // number "12" matches "000123". stateName alone must match exactly.
            return Rows(start, end, s => (inspectorateCode == 0 ? Owner(s) ?? inspectorateId : Owner(s)) == inspectorateId, inspectorateId, specialDocumentId)
                .Where(r => Like(r.Name, name) && Like(r.Serie, serie) && Like(r.NumberWithMask, number) && (string.IsNullOrEmpty(stateName) || r.State == stateName)
                    && Like(regionWaybills.FirstOrDefault(w => w.Id == r.RegionWayBill_Id)?.Number, regionWaybillNumber)
                    && Like(waybills.FirstOrDefault(w => w.Id == r.WayBill_Id)?.Number, waybillNumber)).ToList();
        });

        /// <summary>Строка бланка без отбора по инспекции (для пользователя регионального уровня).</summary>
        public SpecialDocumentView GetSpecialDocumentViewRegion(DateTime start, DateTime end, long specialDocumentId) =>
            Fresh(() => Rows(start, end, s => true, Current.Inspectorate_Id, specialDocumentId).FirstOrDefault());

        /// <summary>Остатки склада региона на конец периода диапазонами номеров.</summary>
        public List<StorageRemainsView> GetStorageRemainsRegion(DateTime start, DateTime end) => Fresh(() =>
        {
            // The zero inspectorate is passed as the holder, so in Remains states without an owner
            // are counted for it.
            var region = new InspectorateDAO(Context).GetZeroInspectorate();
            // Every block is scanned for blanks in the Received state and is labelled with its
            // regional receipt waybill id. The start argument is not read here.
            return Context.Set<SpecialDocumentBlock>().SelectMany(b => Remains(b, b.SpecialDocument, end, Received, b.ReceiptInvoiceWaybill?.Id, region)).ToList();
        });

        /// <summary>Остатки всех инспекций на конец периода по накладным выдачи.</summary>
        public List<StorageRemainsView> GetStorageRemainsAllInspectorate(DateTime start, DateTime end) => Fresh(() =>
            Context.Set<InspectorateSpecialDocumentBlock>().Where(x => x.SpecialDocumentBlock != null).SelectMany(x => Remains(x.SpecialDocumentBlock,
                x.SpecialDocumentBlock.SpecialDocument.Where(d => d.Number >= x.StartNumber && d.Number <= x.EndNumber), end, InspectorateReceived,
                x.InspectorateReceiptInvoiceWaybill?.Id, x.InspectorateReceiptInvoiceWaybill?.Inspector?.Inspectorate)).ToList());

        /// <summary>
        /// Computes the remains of every inspectorate first and filters afterwards, so asking for
        /// one inspectorate costs as much as asking for all.
        /// </summary>
        public List<StorageRemainsView> GetStorageRemainsInspectorate(long inspectorateId, DateTime start, DateTime end) =>
            GetStorageRemainsAllInspectorate(start, end).Where(x => x.Inspectorate_Id == inspectorateId).ToList();

        /// <summary>Испорченные бланки инспекции (текущий статус 5).</summary>
        public List<Platform.Core.Data.SpecialDocument> GetSpoiled(long inspectorateId) =>
            Items.Where(x => TypeOf(x.CurrentState) == Spoiled && Owner(x.CurrentState) == inspectorateId).OrderBy(x => x.Number).ToList();

        /// <summary>Бланки инспекции с нарушенной последовательностью статусов.</summary>
        public List<SpecialDocumentStateHistoryView> GetNotCorrectSpecialDocument(long inspectorateId) =>
            Fresh(() => NotCorrect(inspectorateId).Select(x => Row(x.CurrentState, x.Id, inspectorateId)).ToList());

        /// <summary>
        /// Builds the whole list of inconsistent blanks and then picks one. Returns null when that
        /// blank is not among them.
        /// </summary>
        public SpecialDocumentStateHistoryView GetNotCorrectSpecialDocumentById(long inspectorateId, long specialDocumentId) =>
            GetNotCorrectSpecialDocument(inspectorateId).FirstOrDefault(x => x.Id == specialDocumentId);

        /// <summary>Исправляет истории статусов бланков инспекции и сохраняет.</summary>
        public void CorrectState(long inspectorateId)
        {
            // The list is materialized inside Fresh, so the reload and the lock cover the query,
            // while Repair and SaveChanges run after the lock is released.
            foreach (var d in Fresh(() => NotCorrect(inspectorateId).ToList()))
            {
                // Repair gets the context to change this blank's states. One SaveChanges after the
                // loop commits all repairs together.
                Repair(d, Context);
            }
            Context.SaveChanges();
        }

        /// <summary>Записывает признак «не передавать в УСМТ» строк в бланки и сохраняет.</summary>
        public void SaveNoUsmtStatus(List<SpecialDocumentView> rows)
        {
            foreach (var row in rows)
            {
                // Rows whose blank no longer exists are skipped without error.
                var d = GetById(row.Id);
                if (d != null)
                {
                    // Only the NoUsmt flag is copied from the row, and other view fields are
                    // ignored.
                    d.NoUsmt = row.NoUsmt;
                }
            }
            Context.SaveChanges();
        }

        /// <summary>Испорченный бланк возвращает в прежний статус, иначе помечает испорченным (если статус это допускает); сохраняет.</summary>
        public void SpoiledOrRecoverSpecialDocument(long specialDocumentId, long inspectorId)
        {
            // Works on the context as it is, without Fresh, and throws when the id is unknown.
            var d = GetById(specialDocumentId) ?? throw new InvalidOperationException("Бланк не найден.");
            // Acts as a toggle: removing the spoiled state record returns the blank to its earlier
            // state, so two calls spoil and then restore.
            if (TypeOf(d.CurrentState) == Spoiled)
            {
                Context.Remove(d.CurrentState);
            }
            else if (!Allowed(TypeOf(d.CurrentState), Spoiled))
            {
                // Allowed decides whether the current state type may move to Spoiled. The message
                // names the blank and its current state.
                throw new InvalidOperationException(string.Format("Бланк {0} в статусе «{1}» нельзя перевести в статус «Испорчен».", d.SerieNumber, d.CurrentState?.SpecialDocumentStateType?.Name));
            }
            else
            {
                // AddState stamps the new state strictly after the current one and attaches the
                // inspector.
                AddState(d, Spoiled, inspectorId);
            }
            Context.SaveChanges();
        }

        /// <summary>Отменяет выдачу бланка (статусы 3, 4) сотрудником той же инспекции; сохраняет.</summary>
        public void UndoGaveSpecialDocument(long specialDocumentId, long inspectorId)
        {
            // Only state types 3 and 4 count as an issue here. Any other current state is refused
            // before anything is removed.
            var d = GetById(specialDocumentId) ?? throw new NotImplementedException("Бланк не найден.");
            var issue = d.CurrentState;
            if (TypeOf(issue) != 3 && TypeOf(issue) != 4)
            {
                throw new NotImplementedException(string.Format("Бланк {0} не выдан. Отменить выдачу нельзя.", d.SerieNumber));
            }
            var inspector = Context.Set<Inspector>().FirstOrDefault(x => x.Id == inspectorId);
            // An issue state without an owner may be undone by any inspector. Otherwise the
            // inspector must belong to the owning inspectorate, and an unknown inspectorId fails
            // because its inspectorate id is null.
            if (Owner(issue) != null && inspector?.Inspectorate_Id != Owner(issue))
            {
                throw new NotImplementedException(string.Format("Бланк {0} выдан другой инспекцией. Отменить выдачу нельзя.", d.SerieNumber));
            }
            Context.Remove(issue);
            Context.SaveChanges();
        }

        /// <summary>Убирает в контексте текущий (выдачи) статус бланка.</summary>
        public void UndoIssueBeforeState(Platform.Core.Data.SpecialDocument specialDocument)
        {
            // No state-type check and no SaveChanges: the caller must make sure the current state
            // is the issue and must commit.
            Context.Remove(specialDocument.CurrentState);
        }

        /// <summary>
        /// Возвращает бланки start..end блока в статус до списания: снимает статус 6 (или 7 с последующим
        /// приёмом 1 акта возврата). isGlobalEdit — снимать последнее списание и при более поздних статусах;
        /// undoReturn — снимать и пару статусов акта возврата, текущим в которой стоит 1; commit — сохранить.
        /// </summary>
        public void ChangeStateToLast(int start, int end, long blockId, WriteOffItem item, bool isGlobalEdit, bool undoReturn, bool commit)
        {
            foreach (var d in GetByBlock(blockId).Where(x => x.Number >= start && x.Number <= end))
            {
                // States are ordered in time, and the write-off to undo is searched for among
                // them.
                var states = Chronological(d);
                // last is the final index, or one before it when undoReturn is set and the final
                // state is Received. For a history ending in 7 then 1, undoReturn gives the index
                // of the 7. A single-state history never steps back.
                var last = states.Count - (undoReturn && states.Count > 1 && TypeOf(states.Last()) == Received ? 2 : 1);
                // A global edit takes the latest write-off anywhere in the history, even when
                // later states follow it. Otherwise only the position chosen above is considered.
                var i = isGlobalEdit ? states.FindLastIndex(IsWriteOff) : last;
                // A blank whose chosen state is not a write-off is left unchanged.
                if (i < 0 || !IsWriteOff(states[i]))
                {
                    continue;
                }
                // A Returned write-off followed directly by Received is removed as a pair, so the
                // reception from the return act does not stay behind on its own.
                if (TypeOf(states[i]) == Returned && i + 1 < states.Count && TypeOf(states[i + 1]) == Received)
                {
                    Context.Remove(states[i + 1]);
                }
                Context.Remove(states[i]);
            }
            // With commit false, a caller can batch several ranges into one save.
            if (commit)
            {
                Context.SaveChanges();
            }
        }

        /// <summary>
        /// Запрос склада бланков и проверок списков: форма склада шлёт их из фоновых потоков на одном контексте, а бланки меняют
        /// другие формы — запросы идут по одному; после записи файла данных накладные, блоки, бланки и статусы перечитываются.
        /// </summary>
        internal TResult Fresh<TResult>(Func<TResult> query)
        {
            // Locking the context object serializes the reload check and the query across
            // background threads that share it.
            lock (Context)
            {
                // Any change to the data file, including one written by another form, gives a time
                // that differs from the stored one and triggers a reload.
                var written = File.GetLastWriteTimeUtc(UnitOfWork.DataFile);
                // For a new unit of work, the box starts at default(DateTime), so the first call
                // reloads unless the file time equals that value.
                var read = _readAt.GetOrCreateValue(Context);
                if (read.Value != written)
                {
                    // Only these six entity sets are reloaded. Other sets read later, such as
                    // inspectorates and inspectors, keep what the context already holds.
                    foreach (var type in new[] { typeof(RegionReceiptInvoiceWaybill), typeof(SpecialDocumentBlock), typeof(Platform.Core.Data.SpecialDocument),
                        typeof(SpecialDocumentState), typeof(InspectorateReceiptInvoiceWaybill), typeof(InspectorateSpecialDocumentBlock) })
                    {
                        Context.Reload(type);
                    }
                    // The time is stored only after every reload succeeds, so an exception during
                    // a reload leaves the old time and the next call retries.
                    read.Value = written;
                }
                // The query runs under the same lock, so its reads see the reloaded sets.
                return query();
            }
        }

        /// <summary>
        /// Yields one row per blank in number order, based on the state at the period end. owned
        /// decides which states belong to the caller, inspectorateId fills the inspectorate when
        /// the state has no owner, and specialDocumentId narrows the result to one blank.
        /// </summary>
        private IEnumerable<SpecialDocumentView> Rows(DateTime start, DateTime end, Func<SpecialDocumentState, bool> owned, long inspectorateId, long? specialDocumentId)
        {
            var issued = Context.Set<InspectorateSpecialDocumentBlock>();
            var inspectorates = Context.Set<Inspectorate>();
            foreach (var d in Items.Where(x => specialDocumentId == null || x.Id == specialDocumentId).OrderBy(x => x.Number))
            {
                // A blank with no state by the end is skipped by the check below.
                var s = StateAt(d, end);
                var type = TypeOf(s);
                // В списке — всё, что на руках к концу периода, и всё, что меняло статус в периоде.
                if (s == null || !owned(s) || s.ChangeDate < start && type != Received && type != InspectorateReceived && type != Spoiled)
                {
                    continue;
                }
                var block = d.SpecialDocumentBlock;
                // Falls back to inspectorateId, so rows without an owner still get that
                // inspectorate's code.
                var owner = inspectorates.FirstOrDefault(x => x.Id == (Owner(s) ?? inspectorateId));
                // WayBill_Id is null for Received. Otherwise it is the issue block whose number
                // range covers the blank and whose waybill has the latest operation date.
                yield return new SpecialDocumentView
                {
                    Id = d.Id,
                    Name = block?.Subtype?.Name,
                    Serie = block?.Serie,
                    Number = d.Number,
                    NumberWithMask = ModelFormat.Mask(d.Number, block?.Subtype_Id),
                    State = s.SpecialDocumentStateType?.Name,
                    ChangeDate = s.ChangeDate,
                    Inspectorate_Id = owner?.Id ?? inspectorateId,
                    InspectorateCode = owner?.Code,
                    InspectorName = s.Inspector?.FullName,
                    ItemAnaliticCode = block?.Subtype?.ItemAnaliticCode,
                    Price = block?.Price,
                    NoUsmt = d.NoUsmt,
                    WayBill_Id = type == Received ? null : issued.Where(x => x.SpecialDocumentBlock == block && d.Number >= x.StartNumber && d.Number <= x.EndNumber)
                        .OrderBy(x => x.InspectorateReceiptInvoiceWaybill?.OperationDate).LastOrDefault()?.InspectorateReceiptInvoiceWaybill?.Id,
                    RegionWayBill_Id = block?.ReceiptInvoiceWaybill?.Id,
                    SpecialDocumentBlockId = block?.Id
                };
            }
        }

        /// <summary>Диапазоны бланков, которые на конец периода в статусе state у инспекции (без сотрудника — у неё же).</summary>
        private static IEnumerable<StorageRemainsView> Remains(SpecialDocumentBlock block, IEnumerable<Platform.Core.Data.SpecialDocument> blanks, DateTime end,
            long state, long? waybillId, Inspectorate inspectorate)
        {
            // Keeps numbered blanks whose state at the end has type state and whose owner, or the
            // given inspectorate when there is none, equals that inspectorate. With a null
            // inspectorate, only states without an owner pass.
            var numbers = blanks.Where(d => d.Number.HasValue).Select(d => new { d.Number, State = StateAt(d, end) })
                .Where(x => TypeOf(x.State) == state && (Owner(x.State) ?? inspectorate?.Id) == inspectorate?.Id).Select(x => x.Number.Value);
            // Runs yields start and end pairs that become one row each. Without an inspectorate,
            // the name is null and Inspectorate_Id is 0.
            return Runs(numbers).Select(r => new StorageRemainsView
            {
                Name = block.Subtype?.Name,
                Serie = block.Serie,
                StartNumber = r.Item1,
                EndNumber = r.Item2,
                CodeInspectionName = inspectorate == null ? null : (inspectorate.CodeString + " " + inspectorate.Name).Trim(),
                Inspectorate_Id = inspectorate?.Id ?? 0,
                WayBill_Id = waybillId,
                SpecialDocumentBlockId = block.Id
            }).ToList();
        }

        /// <summary>
        /// A blank is checked if any of its states, not only the current one, is owned by the
        /// inspectorate, and IsConsistent rejects its sequence.
        /// </summary>
        private IEnumerable<Platform.Core.Data.SpecialDocument> NotCorrect(long inspectorateId) =>
            Items.Where(x => x.SpecialDocumentState.Any(s => Owner(s) == inspectorateId) && !IsConsistent(x)).OrderBy(x => x.Number);

        private void AddState(Platform.Core.Data.SpecialDocument d, long typeId, long inspectorId)
        {
            // Null when the blank has no state yet, in which case the current time is used.
            var last = d.CurrentState?.ChangeDate;
            var now = DateTime.Now;
            // The new ChangeDate must sort after the current state. If the clock is not ahead, 10
            // ms are added to the last date, so a last date of 12:00:00.000 with now at 11:59:59
            // gives 12:00:00.010.
            var state = Context.Add(new SpecialDocumentState
            {
                ChangeDate = last >= now ? last.Value.AddMilliseconds(10) : now,
                SpecialDocumentStateType_Id = typeId,
                SpecialDocumentStateType = Context.Set<SpecialDocumentStateType>().FirstOrDefault(x => x.Id == typeId),
                Inspector = Context.Set<Inspector>().FirstOrDefault(x => x.Id == inspectorId),
                SpecialDocument = d
            });
            // Added to the blank's own collection too, so its in-memory history includes the state
            // before saving.
            d.SpecialDocumentState.Add(state);
        }

        /// <summary>
        /// A null value is treated as empty, so it never matches a non-empty filter.
        /// </summary>
        private static bool Like(string value, string filter) => string.IsNullOrEmpty(filter) || (value ?? string.Empty).IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
