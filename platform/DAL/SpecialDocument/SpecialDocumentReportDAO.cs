/*
 * Builds read-only report data for blanks from their status history. Steps loads the reference
 * tables into dictionaries and turns each blank's dated statuses into a chain of steps, each
 * recording the holder before (From) and after (To). StateAt, HeldAt and StepsIn filter that chain
 * by moment or period, and Ranges and RangeText fold the chosen steps into number runs. A holder
 * is an inspectorate id, and any inspectorate whose code is 0 becomes RegionStore. Key,
 * InspectorateOf and Subtypes call Steps first so the dictionaries are filled; once built, the
 * chain is returned unchanged on later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.View;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using Blank = IS.DaldeNia.Platform.Core.Data.SpecialDocument;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    /// <summary>
    /// Запросы отчётов по спецпродукции (только чтение). Всё считается по истории статусов бланков:
    /// держатель бланка (склад региона или инспекция) на дату и переходы между держателями за период.
    /// </summary>
    public partial class SpecialDocumentReportDAO
    {
        /// <summary>Держатель «склад региона» (инспекция с кодом 0).</summary>
        private const long RegionStore = 0;

        private readonly UnitOfWork _context;
        /// <summary>
        /// The step chain for every blank, kept in chronological order within each blank; it stays
        /// null until Steps first runs.
        /// </summary>
        private List<Step> _steps;
        private Dictionary<long, Inspectorate> _inspectorates;
        private Dictionary<long, Inspector> _inspectors;
        private Dictionary<long, Subtype> _subtypes;
        private Dictionary<long, SpecialDocumentStateType> _stateTypes;
        private Dictionary<long, SpecialDocumentBlock> _blocks;
        /// <summary>
        /// Write-off act lines grouped by block id, loaded by WriteOffItemOf the first time it is
        /// called.
        /// </summary>
        private ILookup<long?, WriteOffItem> _writeOffItems;

        public SpecialDocumentReportDAO(UnitOfWork uow)
        {
            _context = uow;
        }

        /// <summary>Статус бланка в хронологии: держатель до (From) и после (To); null — бланк ни у кого.</summary>
        private sealed class Step
        {
            public Blank Doc;
            public SpecialDocumentBlock Block;
            public SpecialDocumentState State;
            /// <summary>
            /// The earlier step of the same blank; null for the blank's first status.
            /// </summary>
            public Step Previous;
            public DateTime Date;
            public long Type;
            public long? From;
            public long? To;
            /// <summary>
            /// A blank without a number counts as number 0, and a block without a subtype counts as
            /// subtype 0.
            /// </summary>
            public int Number => Doc.Number ?? 0;
            public long SubtypeId => Block.Subtype_Id ?? 0;
        }

        private static bool IsIssue(long type) => type == 3 || type == 4;

        private static bool IsWriteOff(long type) => type == BlankStates.WrittenOff || type == BlankStates.Returned;

        /// <summary>Все статусы всех бланков по порядку (дата, уровень типа, Id), с держателями.</summary>
        private List<Step> Steps()
        {
            // Later calls return the cached chain and do not reload the reference tables.
            if (_steps != null)
            {
                return _steps;
            }
            _inspectorates = _context.Set<Inspectorate>().ToDictionary(x => x.Id);
            _inspectors = _context.Set<Inspector>().ToDictionary(x => x.Id);
            _subtypes = _context.Set<Subtype>().ToDictionary(x => x.Id);
            _stateTypes = _context.Set<SpecialDocumentStateType>().ToDictionary(x => x.Id);
            _blocks = _context.Set<SpecialDocumentBlock>().ToDictionary(x => x.Id);
            // Statuses are keyed by blank id, taken from the foreign key or, when that is unset,
            // from the navigation property.
            var states = _context.Set<SpecialDocumentState>().ToLookup(x => x.SpecialDocument_Id ?? x.SpecialDocument?.Id);
            _steps = new List<Step>();
            foreach (var doc in _context.Set<Blank>())
            {
                // A blank whose block (by key, by navigation, else 0) is not among the loaded
                // blocks is skipped and appears in no report.
                if (!_blocks.TryGetValue(doc.SpecialDocumentBlock_Id ?? doc.SpecialDocumentBlock?.Id ?? 0, out var block))
                {
                    continue;
                }
                Step previous = null;
                // Statuses without a change date are dropped; ties on the same date are broken by
                // the state type's Level and then by Id, so the order is repeatable.
                var ordered = states[doc.Id].Where(x => x.ChangeDate.HasValue).OrderBy(x => x.ChangeDate)
                    .ThenBy(x => Level(x.SpecialDocumentStateType_Id)).ThenBy(x => x.Id);
                foreach (var state in ordered)
                {
                    // From is the previous step's To, so a blank's first step always has From
                    // null.
                    var step = new Step { Doc = doc, Block = block, State = state, Previous = previous, Date = state.ChangeDate.Value,
                        Type = state.SpecialDocumentStateType_Id ?? 0, From = previous?.To };
                    // Only Received, InspectorateReceived and Spoiled give the blank a holder,
                    // found through the status's inspector; every other status sets To to null,
                    // meaning no one holds the blank.
                    step.To = step.Type == BlankStates.Received || step.Type == BlankStates.InspectorateReceived || step.Type == BlankStates.Spoiled ? HolderOf(InspectorId(state)) : (long?)null;
                    _steps.Add(step);
                    previous = step;
                }
            }
            return _steps;
        }

        /// <summary>
        /// A missing or unknown state type sorts as level 0.
        /// </summary>
        private int Level(long? typeId) => typeId.HasValue && _stateTypes.TryGetValue(typeId.Value, out var t) ? t.Level : 0;

        private static long? InspectorId(SpecialDocumentState state) => state.Inspector_Id ?? state.Inspector?.Id;

        private Inspector InspectorOf(long? inspectorId) => inspectorId.HasValue && _inspectors.TryGetValue(inspectorId.Value, out var i) ? i : null;

        /// <summary>Держатель по сотруднику: его инспекция, склад региона для кода 0 или без сотрудника.</summary>
        private long HolderOf(long? inspectorId)
        {
            // A missing inspector, an unknown inspector or one without an inspectorate all resolve
            // to RegionStore.
            var inspectorateId = InspectorOf(inspectorId)?.Inspectorate_Id;
            // Example: an inspector in inspectorate 12 whose code is 5 gives holder 12; if
            // inspectorate 12 has code 0, the holder is RegionStore.
            return inspectorateId.HasValue ? Key(inspectorateId.Value) : RegionStore;
        }

        /// <summary>Держатель по инспекции: инспекция с кодом 0 — склад региона.</summary>
        private long Key(long inspectorateId)
        {
            Steps();
            // An id not found in the dictionary is returned unchanged as its own holder.
            return _inspectorates.TryGetValue(inspectorateId, out var i) && i.Code.GetValueOrDefault() == 0 ? RegionStore : inspectorateId;
        }

        /// <summary>Инспекция держателя; для склада региона — нулевая инспекция.</summary>
        private Inspectorate InspectorateOf(long? holder)
        {
            Steps();
            if (holder == RegionStore)
            {
                // With several code-0 inspectorates the one with the smallest Id is used; with
                // none, the result is null.
                return _inspectorates.Values.Where(x => x.Code.GetValueOrDefault() == 0).OrderBy(x => x.Id).FirstOrDefault();
            }
            return holder.HasValue && _inspectorates.TryGetValue(holder.Value, out var i) ? i : null;
        }

        private string SubtypeName(long subtypeId) => _subtypes.TryGetValue(subtypeId, out var s) ? s.Name : null;

        /// <summary>Подтипы в едином порядке для всех инспекций.</summary>
        private List<Subtype> Subtypes()
        {
            Steps();
            // Id breaks ties between equal names, so every inspectorate gets the same column
            // order.
            return _subtypes.Values.OrderBy(x => x.Name).ThenBy(x => x.Id).ToList();
        }

        /// <summary>Последний статус каждого бланка до момента (держатель бланка на этот момент — To).</summary>
        private List<Step> StateAt(DateTime moment)
        {
            // The comparison is strict, so a status dated exactly at the moment is not counted.
            // Grouping keeps chain order, so Last is the latest status. Blanks with no status
            // before the moment are absent.
            return Steps().Where(x => x.Date < moment).GroupBy(x => x.Doc).Select(g => g.Last()).ToList();
        }

        /// <summary>Бланки держателя на момент.</summary>
        private List<Step> HeldAt(long holder, DateTime moment) => StateAt(moment).Where(x => x.To == holder).ToList();

        /// <summary>Статусы, проставленные за период [from, to).</summary>
        private List<Step> StepsIn(DateTime from, DateTime to) => Steps().Where(x => x.Date >= from && x.Date < to).ToList();

        /// <summary>
        /// Диапазоны бланков: группы по подтипу, серии, (цене) и ключу операции, разбитые на непрерывные отрезки.
        /// operation = true: строки операций (дата, сотрудник, тип статуса и списанные берутся из статуса).
        /// </summary>
        private List<SpecialDocumentReportView> Ranges(IEnumerable<Step> steps, int? inspectorateCode, bool byPrice = false,
            bool operation = false, Func<Step, object> key = null)
        {
            // Price joins the grouping key only when byPrice is set, and key adds the caller's
            // operation key; each group is then split by BlankStates.Runs on Number.
            return steps.GroupBy(x => new { x.SubtypeId, x.Block.Serie, Price = byPrice ? x.Block.Price : null, Key = key?.Invoke(x) })
                .SelectMany(g => BlankStates.Runs(g, x => x.Number)).Select(run =>
                {
                    // The view's Number comes from the run's first step and EndNumber from its
                    // last.
                    var first = run[0];
                    // Price is filled only when every blank in the run shares one price; Sum
                    // counts a missing price as 0. Example: prices 10, 10 and 12 give Price null
                    // and Sum 32.
                    var prices = run.Select(x => x.Block.Price).Distinct().ToList();
                    return new SpecialDocumentReportView
                    {
                        Subtype_Id = first.SubtypeId,
                        SubType = SubtypeName(first.SubtypeId),
                        Serie = first.Block.Serie,
                        Number = first.Number,
                        EndNumber = run[run.Count - 1].Number,
                        StartNumberBlock = run.Min(x => x.Block.StartNumber),
                        EndNumberBlock = run.Max(x => x.Block.EndNumber),
                        Count = run.Count,
                        Price = prices.Count == 1 ? prices[0] : null,
                        Sum = run.Sum(x => x.Block.Price ?? 0),
                        WriteOff = operation ? run.Count(x => IsWriteOff(x.Type)) : 0,
                        StateTypeId = operation ? first.Type : (long?)null,
                        InspectorName = operation ? InspectorOf(InspectorId(first.State))?.FullName : null,
                        WayBillOperationDate = operation ? first.Date : (DateTime?)null,
                        InspectorateCode = inspectorateCode
                    };
                })
                .OrderBy(x => x.SubType).ThenBy(x => x.Serie).ThenBy(x => x.Number).ToList();
        }

        /// <summary>Номера отрезка текстом: «000001» или «000001-000010».</summary>
        private static string RangeText(List<Step> run)
        {
            // Both ends are masked with the first step's subtype; a run of one blank yields just
            // the start number.
            var start = ModelFormat.Mask(run[0].Number, run[0].SubtypeId);
            var end = ModelFormat.Mask(run[run.Count - 1].Number, run[0].SubtypeId);
            return run.Count == 1 ? start : start + "-" + end;
        }

        /// <summary>Акт и строка акта, по которым бланк списан этим статусом.</summary>
        private WriteOffItem WriteOffItemOf(Step step)
        {
            _writeOffItems = _writeOffItems ?? _context.Set<WriteOffItem>().ToLookup(x => x.SpecialDocumentBlock_Id ?? x.SpecialDocumentBlock?.Id);
            // Act lines covering the blank's number are ranked: those whose act date is at most
            // one second after the status date come first (an undated act counts as MinValue),
            // then the latest date. Example: with a status at 10:00 and acts at 09:00 and 11:00,
            // the 09:00 act wins; if only 11:00 exists, it is still returned.
            return _writeOffItems[step.Block.Id].Where(x => x.StartNumber <= step.Number && x.EndNumber >= step.Number)
                .OrderBy(x => (x.WriteOffAct?.OperationDate ?? DateTime.MinValue) <= step.Date.AddSeconds(1) ? 0 : 1)
                .ThenByDescending(x => x.WriteOffAct?.OperationDate).FirstOrDefault();
        }

        private string Reason(Step step)
        {
            var item = WriteOffItemOf(step);
            // The reason falls back from the act's write-off type name to the line's note, and
            // then to the status type name.
            return item?.WriteOffAct?.WriteOffType?.Name ?? item?.Note ?? StateName(step.Type);
        }

        private string StateName(long type) => _stateTypes.TryGetValue(type, out var t) ? t.Name : null;

        /// <summary>Начало и конец (исключительно) периода по датам включительно.</summary>
        private static (DateTime From, DateTime To) Period(DateTime start, DateTime end) => (start.Date, end.Date.AddDays(1));
    }
}
