/*
 * Builds report datasets on blank movement for inspectorates and the region store: movement by
 * subtype and block, remains, receipt and issue journals, transfers between employees, write-offs,
 * issued blanks, inventory and a monthly destruction list. Most reports turn the dates into a
 * window through Period. They then work on the steps from StepsIn (state changes, each with From
 * and To holders, type, block, subtype and previous step) and on the holdings from HeldAt or
 * StateAt at the window edges. Holders are keys from Key, where RegionStore marks the region
 * store. Ranges and BlankStates.Runs group blank numbers into consecutive runs, and names come
 * from the class's lookup helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.Core.Data.View;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    public partial class SpecialDocumentReportDAO
    {
        /// <summary>Движение блоков инспекции по подтипам (null — инспекция пользователя). reserved не используется.</summary>
        public List<TableForReportMoving> ReportSpecialDocumentBlockByInspectorate(long? inspectorateId, DateTime start, DateTime end, bool reserved = false, bool groupByPrice = false)
        {
            // Null falls back to the current user's inspectorate. Key turns the id into a holder
            // key, which can be RegionStore, as the journal report below tests.
            return Moving(Key(inspectorateId ?? Current.Inspectorate_Id), start, end, groupByPrice);
        }

        /// <summary>Движение блоков склада региона по подтипам.</summary>
        public List<TableForReportMoving> ReportSpecialDocumentBlockByRegion(DateTime start, DateTime end) => Moving(RegionStore, start, end, true);

        /// <summary>Поступление бланков в инспекцию за период.</summary>
        public List<TableForReportMoving> ReportReceiptSpecialDocument(long? inspectorateId, DateTime start, DateTime end)
        {
            // Returns the same movement table as ReportSpecialDocumentBlockByInspectorate with
            // default grouping, not a receipt-only list.
            return ReportSpecialDocumentBlockByInspectorate(inspectorateId, start, end);
        }

        /// <summary>Поступление бланков на склад региона за период.</summary>
        public List<TableForReportMoving> ReportReceiptSpecialDocumentRegion(DateTime start, DateTime end) => Moving(RegionStore, start, end, false);

        /// <summary>Движение по подтипам в инспекции: количества и суммы.</summary>
        public List<MovingOnType> ReportMovingOnType(long inspectorateId, DateTime start, DateTime end) => OnType(Key(inspectorateId), start, end);

        /// <summary>Движение по подтипам на складе региона.</summary>
        public List<MovingOnType> ReportMovingOnTypeRegion(DateTime start, DateTime end) => OnType(RegionStore, start, end);

        /// <summary>Движение по блокам в инспекции: остаток на начало, выдано, остаток на конец.</summary>
        public List<ReportSubtypeBlocks<ReportMovingBlockItem>> ReportMovingBlock(long inspectorateId, DateTime start, DateTime end)
        {
            var holder = Key(inspectorateId);
            var (from, to) = Period(start, end);
            var atStart = HeldAt(holder, from);
            var atEnd = HeldAt(holder, to);
            // Keeps only steps that cross the holder's boundary: the != test drops a step with
            // both ends at the holder (a move inside it) or with neither end there.
            var moves = StepsIn(from, to).Where(x => (x.From == holder) != (x.To == holder)).ToList();
            // Only outgoing steps are counted as given. Incoming ones show up only through the
            // remains.
            var gave = moves.Where(x => x.From == holder).ToList();
            // A block is listed if it was held at either edge or moved in the window. Distinct
            // uses the blocks' default equality.
            var blocks = atStart.Concat(atEnd).Concat(moves).Select(x => x.Block).Distinct().ToList();
            // Subtypes with none of these blocks are left out. Inside a subtype, blocks sort by
            // serie, then by start number.
            return Subtypes().Where(s => blocks.Any(b => b.Subtype_Id == s.Id)).Select(s => new ReportSubtypeBlocks<ReportMovingBlockItem>
            {
                Subtype = s.Name,
                blockList = blocks.Where(b => b.Subtype_Id == s.Id).OrderBy(b => b.Serie).ThenBy(b => b.StartNumber).Select(b => new ReportMovingBlockItem
                {
                    Block = new SpecialDocumentReportView
                    {
                        Subtype_Id = s.Id, SubType = s.Name, Serie = b.Serie, Number = b.StartNumber, EndNumber = b.EndNumber,
                        StartNumberBlock = b.StartNumber, EndNumberBlock = b.EndNumber, Count = b.Count, Price = b.Price, Sum = b.Count * (b.Price ?? 0)
                    },
                    RemainsOnStartDay = atStart.Count(x => x.Block == b),
                    GaveSpecialDocumentBlock = gave.Count(x => x.Block == b),
                    RemainsOnEndDay = atEnd.Count(x => x.Block == b)
                }).ToList()
            }).ToList();
        }

        /// <summary>По блокам региона: остатки в регионе и в инспекциях на конец, выдано и списано за период.</summary>
        public List<ReportSubtypeBlocks<ReportRegionRemains>> ReportRemiansOnBlockRegion(DateTime start, DateTime end)
        {
            // Grouping keeps the order from RegionRemains, which is already sorted by subtype,
            // serie and start number.
            return RegionRemains(start, end).GroupBy(x => x.Subtype)
                .Select(g => new ReportSubtypeBlocks<ReportRegionRemains> { Subtype = g.Key, blockList = g.ToList() }).ToList();
        }

        /// <summary>То же по подтипам.</summary>
        public List<ReportRegionRemains> ReportRemiansOnTypeRegion(DateTime start, DateTime end)
        {
            // Sums the block rows per subtype. Count is the sum of the blocks' sizes, not a number
            // of blanks moved.
            return RegionRemains(start, end).GroupBy(x => x.Subtype).Select(g => new ReportRegionRemains
            {
                Subtype = g.Key,
                Count = g.Sum(x => x.Count),
                RemainsInRegion = g.Sum(x => x.RemainsInRegion),
                GaveToTrandingOrganization = g.Sum(x => x.GaveToTrandingOrganization),
                RemainsInAllInspectorates = g.Sum(x => x.RemainsInAllInspectorates),
                GaveInAllInspectorates = g.Sum(x => x.GaveInAllInspectorates),
                WriteOff = g.Sum(x => x.WriteOff)
            }).ToList();
        }

        /// <summary>Остатки на дату по инспекциям и выдаваемым подтипам.</summary>
        public List<ReportRemainsRow> ReportAllRemiansOnInspectorates(DateTime end) => Remains(null, end);

        /// <summary>Остатки на начало и конец, получено и расход по инспекциям и выдаваемым подтипам.</summary>
        public List<ReportRemainsRow> ReportAllFullRemiansOnInspectorates(DateTime start, DateTime end) => Remains(start, end);

        /// <summary>Журнал поступления бланков в инспекцию.</summary>
        public List<GaveReceiptSpecialDocumentView> ReportGaveReceiptSpecialDocumentJournal(long inspectorateId, DateTime start, DateTime end)
        {
            // For the region store, the journal lists receipts into the region. Otherwise, issue
            // rows are kept by the inspectorate of each waybill's inspector.
            return Key(inspectorateId) == RegionStore ? RegionReceipts(start, end) : Issues(start, end).Where(x => x.Inspectorate_Id == inspectorateId).ToList();
        }

        /// <summary>Журнал региона: [0] поступление на склад региона, [1] выдача в инспекции.</summary>
        public List<List<GaveReceiptSpecialDocumentView>> ReportGaveReceiptSpecialDocumentJournalRegion(DateTime start, DateTime end)
        {
            // Keeps issues of blocks not created in an inspectorate and whose receiving
            // inspectorate is not the region store. A row with no inspectorate id is tested as
            // Key(0).
            var issues = Issues(start, end).Where(x => x.IsCreatedInInspectorate == false && Key(x.Inspectorate_Id ?? 0) != RegionStore).ToList();
            // Index 0 holds receipts and index 1 holds issues, and callers rely on this order.
            return new List<List<GaveReceiptSpecialDocumentView>> { RegionReceipts(start, end), issues };
        }

        /// <summary>Передача бланков между сотрудниками с участием инспекции.</summary>
        public List<TransferSpecialDocumentView> ReportSpecialDocumentTransfer(long inspectorateId, DateTime start, DateTime end) => Transfers(Key(inspectorateId), start, end);

        /// <summary>Передача бланков между сотрудниками по всем инспекциям.</summary>
        public List<TransferSpecialDocumentView> ReportSpecialDocumentTransferRegion(DateTime start, DateTime end) => Transfers(null, start, end);

        /// <summary>Списание бланков инспекции за период.</summary>
        public List<WriteOffSpecialDocumentView> ReportWriteOffSpecialDocument(long inspectorateId, DateTime start, DateTime end) => WriteOffs(Key(inspectorateId), start, end);

        /// <summary>Списание бланков по всем инспекциям за период.</summary>
        public List<WriteOffSpecialDocumentView> ReportWriteOffSpecialDocumentRegion(DateTime start, DateTime end) => WriteOffs(null, start, end);

        /// <summary>Бланки, выданные инспекциями на сторону за период (null — все инспекции, все подтипы).</summary>
        public List<SpecialDocumentView> ReportMovingSpecialDocument(long? inspectorateId, DateTime start, DateTime end, long? subtypeId)
        {
            // With fromRegion false, only issues whose From holder is not the region store are
            // kept.
            return Issued(false, inspectorateId, start, end, subtypeId);
        }

        /// <summary>Бланки, выданные со склада региона изготовителям и торговым организациям.</summary>
        public List<SpecialDocumentView> ReportMovingSpecialDocumentGiven(long? inspectorateId, DateTime start, DateTime end, long? subtypeId)
        {
            return Issued(true, inspectorateId, start, end, subtypeId);
        }

        /// <summary>Инвентаризация: непрерывные диапазоны бланков инспекции на конец дня.</summary>
        public List<SpecialDocumentReportView> GetInventory(long inspectorateId, DateTime end)
        {
            var holder = Key(inspectorateId);
            // Takes the holdings at the upper bound of the one-day window and prints them as
            // ranges labelled with the holder's inspectorate code.
            return Ranges(HeldAt(holder, Period(end, end).To), InspectorateOf(holder)?.Code, true);
        }

        /// <summary>Уничтоженные (списанные) бланки за месяц, по инспекциям. month — номер или название месяца.</summary>
        public List<ReportWriteOffRow> ReportWriteOff(string month, int year)
        {
            // MonthOf accepts 1 to 12 or a Russian month name. The window runs from the first of
            // that month to the first of the next.
            var from = new DateTime(year, MonthOf(month), 1);
            // Only the WrittenOff type counts here, unlike WriteOffs, which takes every IsWriteOff
            // type. The inspectorate is the From holder or, when that is null, the holder of the
            // step's inspector.
            return StepsIn(from, from.AddMonths(1)).Where(x => x.Type == BlankStates.WrittenOff)
                .GroupBy(x => new { Inspectorate = InspectorateOf(x.From ?? HolderOf(InspectorId(x.State)))?.Name, x.SubtypeId, x.Block.Serie, x.Block.Price, Reason = Reason(x) })
                .SelectMany(g => BlankStates.Runs(g, x => x.Number).Select(run => new ReportWriteOffRow
                {
                    InspectorateName = g.Key.Inspectorate, SubtypeName = SubtypeName(g.Key.SubtypeId), Serie = g.Key.Serie,
                    StartNumber = run[0].Number, EndNumber = run[run.Count - 1].Number, PriceOfOne = g.Key.Price, Reason = g.Key.Reason
                }))
                .OrderBy(x => x.InspectorateName).ThenBy(x => x.SubtypeName).ThenBy(x => x.Serie).ThenBy(x => x.StartNumber).ToList();
        }

        /// <summary>
        /// Builds, for each subtype, range lists for the remains at both edges and for what was
        /// received, given and spoiled in the window. Every subtype from Subtypes gets a row, even
        /// when all of its lists are empty.
        /// </summary>
        private List<TableForReportMoving> Moving(long holder, DateTime start, DateTime end, bool byPrice)
        {
            var (from, to) = Period(start, end);
            var inspectorate = InspectorateOf(holder);
            var code = inspectorate?.Code;
            var moves = StepsIn(from, to);
            var atStart = HeldAt(holder, from).ToLookup(x => x.SubtypeId);
            var atEnd = HeldAt(holder, to).ToLookup(x => x.SubtypeId);
            // Received means steps into the holder from elsewhere, and gave means steps out to
            // elsewhere. Moves inside the holder fall in neither list.
            var received = moves.Where(x => x.To == holder && x.From != holder).ToLookup(x => x.SubtypeId);
            var gave = moves.Where(x => x.From == holder && x.To != holder).ToLookup(x => x.SubtypeId);
            // Spoiled counts steps to Spoiled at the holder, whatever holder they came from.
            var spoiled = moves.Where(x => x.To == holder && x.Type == BlankStates.Spoiled).ToLookup(x => x.SubtypeId);
            return Subtypes().Select(s =>
            {
                // Given ranges are also split by step type, and their WriteOff values add up to
                // RemainsOnEndDayWriteOff.
                var given = Ranges(gave[s.Id], code, byPrice, true, x => x.Type);
                return new TableForReportMoving
                {
                    SubtypeId = s.Id,
                    SubtypeName = s.Name,
                    ItemAnaliticCode = s.ItemAnaliticCode,
                    InspectorateId = inspectorate?.Id,
                    RemainsOnStartDay = Ranges(atStart[s.Id], code, byPrice),
                    ReceptSpecialDocumentBlock = Ranges(received[s.Id], code, byPrice, true, x => new { x.Date.Date, Inspector = InspectorId(x.State) }),
                    GaveSpecialDocumentBlock = given,
                    SpoiledSpecialDocumentBlock = Ranges(spoiled[s.Id], code, byPrice, true, x => x.Date.Date),
                    RemainsOnEndDay = Ranges(atEnd[s.Id], code, byPrice),
                    RemainsOnEndDayWriteOff = given.Sum(x => x.WriteOff)
                };
            }).ToList();
        }

        private List<MovingOnType> OnType(long holder, DateTime start, DateTime end)
        {
            // Collapses the Moving ranges into counts and sums per subtype, without splitting by
            // price.
            return Moving(holder, start, end, false).Select(t => new MovingOnType
            {
                SubtypeName = t.SubtypeName,
                RemainsOnStartDay = t.RemainsOnStartDay.Sum(x => x.Count),
                RemainsOnStartDayPrice = t.RemainsOnStartDay.Sum(x => x.Sum),
                ReceptSpecialDocumentBlock = t.ReceptSpecialDocumentBlock.Sum(x => x.Count),
                ReceptSpecialDocumentBlockPrice = t.ReceptSpecialDocumentBlock.Sum(x => x.Sum),
                GaveSpecialDocumentBlock = t.GaveSpecialDocumentBlock.Sum(x => x.Count),
                GaveSpecialDocumentBlockPrice = t.GaveSpecialDocumentBlock.Sum(x => x.Sum),
                RemainsOnEndDay = t.RemainsOnEndDay.Sum(x => x.Count),
                RemainsOnEndDayPrice = t.RemainsOnEndDay.Sum(x => x.Sum)
            }).ToList();
        }

        /// <summary>Строки по каждому блоку, у которого есть остаток на конец или движение за период.</summary>
        private List<ReportRegionRemains> RegionRemains(DateTime start, DateTime end)
        {
            var (from, to) = Period(start, end);
            // Only states with a holder count as remains, so each such blank is either in the
            // region store or in some inspectorate at the end.
            var atEnd = StateAt(to).Where(x => x.To.HasValue).ToLookup(x => x.Block);
            var moves = StepsIn(from, to).ToLookup(x => x.Block);
            // Every block that ever had a step is a candidate. Blocks with no remains and no
            // movement are dropped by the Where below.
            return Steps().Select(x => x.Block).Distinct().Select(b => new ReportRegionRemains
            {
                Subtype = SubtypeName(b.Subtype_Id ?? 0),
                Serie = b.Serie,
                StartNamberBlock = b.StartNumber,
                EndNumberBlock = b.EndNumber,
                Count = b.Count,
                RemainsInRegion = atEnd[b].Count(x => x.To == RegionStore),
                RemainsInAllInspectorates = atEnd[b].Count(x => x.To != RegionStore),
                GaveToTrandingOrganization = moves[b].Count(x => IsIssue(x.Type) && x.From == RegionStore),
                GaveInAllInspectorates = moves[b].Count(x => IsIssue(x.Type) && x.From != RegionStore),
                WriteOff = moves[b].Count(x => IsWriteOff(x.Type))
            })
            .Where(x => x.RemainsInRegion + x.RemainsInAllInspectorates + x.GaveToTrandingOrganization + x.GaveInAllInspectorates + x.WriteOff > 0)
            .OrderBy(x => x.Subtype).ThenBy(x => x.Serie).ThenBy(x => x.StartNamberBlock).ToList();
        }

        /// <summary>Без начала периода — только остатки на конец (начало совпадает с концом).</summary>
        private List<ReportRemainsRow> Remains(DateTime? start, DateTime end)
        {
            var (from, to) = Period(start ?? end.AddDays(1), end);
            // Holdings are keyed by holder and subtype and are later looked up with the raw
            // inspectorate id cast to long?.
            var atStart = StateAt(from).ToLookup(x => (x.To, x.SubtypeId));
            var atEnd = StateAt(to).ToLookup(x => (x.To, x.SubtypeId));
            // Steps that stay with the same holder are dropped, so transfers between employees
            // inside one inspectorate do not count as received or given.
            var moves = StepsIn(from, to).Where(x => x.From != x.To).ToList();
            var received = moves.ToLookup(x => (x.To, x.SubtypeId));
            var gave = moves.ToLookup(x => (x.From, x.SubtypeId));
            // Only subtypes allowed for issue get columns.
            var subtypes = Subtypes().Where(x => x.IsAllowedIssue).ToList();
            // One row per inspectorate except the region store, ordered by code and then name.
            // Each row holds an item for every issuable subtype, even when its counts are zero.
            return _inspectorates.Values.Where(x => Key(x.Id) != RegionStore).OrderBy(x => x.Code).ThenBy(x => x.Name).Select(i => new ReportRemainsRow
            {
                Name = i.Name,
                Subtype = subtypes.Select(s => new ReportRemainsItem
                {
                    Subtype = s.Name,
                    countStartDate = atStart[((long?)i.Id, s.Id)].Count(),
                    countReceipt = received[((long?)i.Id, s.Id)].Count(),
                    countGave = gave[((long?)i.Id, s.Id)].Count(),
                    count = atEnd[((long?)i.Id, s.Id)].Count()
                }).ToList()
            }).ToList();
        }

        /// <summary>Строки журнала: блоки накладных прихода на склад региона за период.</summary>
        private List<GaveReceiptSpecialDocumentView> RegionReceipts(DateTime start, DateTime end)
        {
            var (from, to) = Period(start, end);
            // The window includes from and excludes to. Blocks created in an inspectorate are
            // skipped, and each remaining block gives one row over its full number range.
            return _context.Set<RegionReceiptInvoiceWaybill>().Where(w => w.OperationDate >= from && w.OperationDate < to)
                .SelectMany(w => w.SpecialDocumentBlock.Where(b => !b.IsCreatedInInspectorate)
                    .Select(b => JournalRow(w.OperationDate, w.Number, b, b.StartNumber, b.EndNumber, w.Inspector_Id)))
                .OrderBy(x => x.OperationDate).ThenBy(x => x.WayBillNumber).ToList();
        }

        /// <summary>Строки журнала: части блоков накладных выдачи в инспекции за период.</summary>
        private List<GaveReceiptSpecialDocumentView> Issues(DateTime start, DateTime end)
        {
            var (from, to) = Period(start, end);
            // Steps() is called and its result discarded just before _blocks is indexed below.
            // Keep this order.
            Steps();
            return _context.Set<InspectorateReceiptInvoiceWaybill>().Where(w => w.OperationDate >= from && w.OperationDate < to)
                .SelectMany(w => w.InspectorateSpecialDocumentBlock.Select(b => JournalRow(w.OperationDate, w.Number,
                    _blocks[b.SpecialDocumentBlock_Id ?? b.SpecialDocumentBlock.Id], b.StartNumber, b.EndNumber, w.Inspector_Id ?? w.Inspector?.Id)))
                .OrderBy(x => x.OperationDate).ThenBy(x => x.WayBillNumber).ToList();
        }

        private GaveReceiptSpecialDocumentView JournalRow(DateTime? date, string number, SpecialDocumentBlock block, int? startNumber, int? endNumber, long? inspectorId)
        {
            // A block without a subtype masks its numbers with subtype 0.
            var subtypeId = block.Subtype_Id ?? 0;
            return new GaveReceiptSpecialDocumentView
            {
                OperationDate = date,
                WayBillNumber = number,
                SdCount = ModelFormat.RangeCount(startNumber, endNumber),
                SerieNumberRange = string.Format("{0} {1}-{2}", block.Serie, ModelFormat.Mask(startNumber, subtypeId), ModelFormat.Mask(endNumber, subtypeId)).Trim(),
                Inspector_Id = inspectorId,
                Inspectorate_Id = InspectorOf(inspectorId)?.Inspectorate_Id,
                IsCreatedInInspectorate = block.IsCreatedInInspectorate
            };
        }

        /// <summary>
        /// Передачи: бланк остаётся у держателя (или переходит в другую инспекцию), но меняется сотрудник.
        /// Выдача со склада региона в инспекцию передачей не считается.
        /// </summary>
        private List<TransferSpecialDocumentView> Transfers(long? holder, DateTime start, DateTime end)
        {
            var (from, to) = Period(start, end);
            // Keeps steps with both holders known that are not a spoiling and where the employee
            // changed from the previous step. A step out of the region store counts only if it
            // goes back to the region store.
            return StepsIn(from, to)
                .Where(x => x.From.HasValue && x.To.HasValue && x.Type != BlankStates.Spoiled && (x.From != RegionStore || x.To == RegionStore)
                    && InspectorId(x.State) != InspectorId(x.Previous.State) && (holder == null || x.From == holder || x.To == holder))
                .GroupBy(x => new { x.Date, FromId = InspectorId(x.Previous.State), ToId = InspectorId(x.State), x.From, x.To, x.SubtypeId, x.Block.Serie })
                .SelectMany(g => BlankStates.Runs(g, x => x.Number).Select(run => new TransferSpecialDocumentView
                {
                    OperationDate = g.Key.Date,
                    IssueInspectorateCode = InspectorateOf(g.Key.From)?.Code,
                    IssueInspectorName = InspectorOf(g.Key.FromId)?.FullName,
                    InspectorateCode = InspectorateOf(g.Key.To)?.Code,
                    InspectorName = InspectorOf(g.Key.ToId)?.FullName,
                    Name = SubtypeName(g.Key.SubtypeId),
                    Serie = g.Key.Serie,
                    Number = RangeText(run),
                    SdCount = run.Count
                }))
                .OrderBy(x => x.OperationDate).ThenBy(x => x.Name).ThenBy(x => x.Serie).ThenBy(x => x.Number).ToList();
        }

        /// <summary>Списания (статусы 6 и 7) за период у держателя (null — у всех), по актам.</summary>
        private List<WriteOffSpecialDocumentView> WriteOffs(long? holder, DateTime start, DateTime end)
        {
            var (from, to) = Period(start, end);
            // Keeps every write-off type, and a holder filter matches only the From side.
            return StepsIn(from, to).Where(x => IsWriteOff(x.Type) && (holder == null || x.From == holder))
                .GroupBy(x => new { Act = WriteOffItemOf(x)?.WriteOffAct_Id, x.Date.Date, Inspector = InspectorId(x.State), x.From, Reason = Reason(x), x.SubtypeId, x.Block.Serie })
                .SelectMany(g => BlankStates.Runs(g, x => x.Number).Select(run => new WriteOffSpecialDocumentView
                {
                    OperationDate = run[0].Date,
                    InspectorName = InspectorOf(g.Key.Inspector)?.FullName,
                    InspectorateCode = InspectorateOf(g.Key.From)?.Code,
                    Name = SubtypeName(g.Key.SubtypeId),
                    Serie = g.Key.Serie,
                    Number = RangeText(run),
                    SdCount = run.Count,
                    Reason = g.Key.Reason
                }))
                .OrderBy(x => x.OperationDate).ThenBy(x => x.Name).ThenBy(x => x.Serie).ThenBy(x => x.Number).ToList();
        }

        /// <summary>Выданные бланки (статусы 3, 4): со склада региона (fromRegion) или из инспекций.</summary>
        private List<SpecialDocumentView> Issued(bool fromRegion, long? inspectorateId, DateTime start, DateTime end, long? subtypeId)
        {
            var (from, to) = Period(start, end);
            // Key turns the id into holder form before it is compared with From.
            long? holder = inspectorateId.HasValue ? Key(inspectorateId.Value) : (long?)null;
            return StepsIn(from, to)
                .Where(x => IsIssue(x.Type) && x.From.HasValue && (x.From == RegionStore) == fromRegion && (holder == null || x.From == holder)
                    && (subtypeId == null || x.SubtypeId == subtypeId))
                .Select(x => new SpecialDocumentView
                {
                    Id = x.Doc.Id,
                    ChangeDate = x.Date,
                    Name = SubtypeName(x.SubtypeId),
                    Serie = x.Block.Serie,
                    Number = x.Doc.Number,
                    NumberWithMask = ModelFormat.Mask(x.Doc.Number, x.SubtypeId),
                    ItemAnaliticCode = _subtypes[x.SubtypeId].ItemAnaliticCode,
                    Price = x.Block.Price,
                    State = StateName(x.Type),
                    OrganizationType = StateName(x.Type),
                    Inspectorate_Id = InspectorateOf(x.From)?.Id ?? 0,
                    InspectorateCode = InspectorateOf(x.From)?.Code,
                    InspectorName = InspectorOf(InspectorId(x.State))?.FullName,
                    SpecialDocumentBlockId = x.Block.Id,
                    RegionWayBill_Id = x.Block.ReceiptInvoiceWaybill_Id
                })
                .OrderBy(x => x.ChangeDate).ThenBy(x => x.Name).ThenBy(x => x.Serie).ThenBy(x => x.Number).ToList();
        }

        /// <summary>
        /// Prefixes are tried in order with StartsWith, so "ма" must stay after "мар". "марта"
        /// matches "мар" first (index 2, month 3), while "май" and "мая" reach "ма" (month 5).
        /// </summary>
        private static readonly string[] _monthPrefixes = { "янв", "фев", "мар", "апр", "ма", "июн", "июл", "авг", "сен", "окт", "ноя", "дек" };

        /// <summary>Номер месяца по числу или русскому названию («март», «марта»).</summary>
        private static int MonthOf(string month)
        {
            // Trimming and lower-casing let " Марта " match.
            var text = (month ?? string.Empty).Trim().ToLowerInvariant();
            // A number outside 1 to 12 falls through to name matching, finds no prefix and ends in
            // the exception below.
            if (int.TryParse(text, out var number) && number >= 1 && number <= 12)
            {
                return number;
            }
            var index = Array.FindIndex(_monthPrefixes, x => text.StartsWith(x));
            if (index < 0)
            {
                throw new ArgumentException(string.Format("Неизвестный месяц: {0}", month));
            }
            return index + 1;
        }
    }
}
