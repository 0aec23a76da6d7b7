/*
 * Builds one fixed report history in a fresh store and report folder, signs in a chosen inspector
 * and reads printed output back. Build empties a per-process temp folder and points
 * DALDENIA_REPORTS and the client options file at it. It then fills signatory options and adds
 * inspectorate 2 plus the receipt, issues, state changes and acts through local helpers. One
 * SaveChanges stores it all. Cells and CellsOf read the newest tab-separated sheet file for a
 * template, and Word reads the lines of a text document.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.View;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Consts;
using IS.DaldeNia.Platform.DAL.Common;
using O = IS.DaldeNia.UI.Common.ClientOptionManager;

namespace IS.DaldeNia.Tests
{
    /// <summary>
    /// История для отчётов (2024): 10.01 приход на склад региона АА 1-10 (5 руб.) и ВВ 1-4 (100 руб.);
    /// 05.02 выдача АА 3-7 и ВВ 1-3 в инспекцию № 1, 06.02 АА 8-9 в инспекцию № 2; 10.02 АА 4 и ВВ 1 выданы,
    /// АА 5 испорчен; 20.02 акт № 1 инспекции № 1 списал АА 5-6 и ВВ 2; 21.02 регион списал АА 10;
    /// 25.02 акт № 3 списал сданные ГРЗ ВВ 11 и АВ 12; 05.03 инспекция № 2 вернула АА 8 и АА 9 (акт «Возврат»).
    /// Отчёты каждого теста пишутся в опустошённую папку; Cells читает ячейки из файла заглушки Excel.
    /// </summary>
    internal sealed class ReportJobData
    {
        /// <summary>
        /// Window limits passed to most report calls.
        /// </summary>
        public static readonly DateTime Feb1 = new DateTime(2024, 2, 1), Feb29 = new DateTime(2024, 2, 29);
        /// <summary>
        /// Set by Build; Cells, CellsOf and Word read only from this folder.
        /// </summary>
        public string Folder;

        /// <summary>Строит историю и входит инспектором signIn (2 — регион, 1 — инспекция № 1, 3 — инспекция № 2).</summary>
        public static ReportJobData Build(long signIn = 2)
        {
            // The process id in the name keeps separate test processes apart. The folder is
            // emptied so only this test's output is found.
            var data = new ReportJobData { Folder = Path.Combine(Path.GetTempPath(), "DaldeNiaReportJobs" + System.Diagnostics.Process.GetCurrentProcess().Id) };
            if (Directory.Exists(data.Folder))
            {
                Directory.Delete(data.Folder, true);
            }
            Directory.CreateDirectory(data.Folder);
            // Set to the folder that Cells and Word read, so output written to this path lands
            // where the tests look.
            Environment.SetEnvironmentVariable("DALDENIA_REPORTS", data.Folder);
            // The options file sits inside the folder, so each Build starts with no saved options.
            // The values below are then assigned on top.
            O.FilePath = Path.Combine(data.Folder, "options.xml");
            O.ComissionChiefPost = "Председатель";
            O.ComissionChiefName = "Сидоров С.С.";
            O.ComissionFirstMemberPost = "Член комиссии";
            O.ComissionEstablismentOrderNumber = "12";
            O.InspectorateDirector = "Начальник";
            O.LastWorkingDay = Feb29;
            O.RequestedName = "Запросил";
            TestStore.Fresh();
            var uow = new UnitOfWork();
            // Inspector 2 is the region and inspector 1 belongs to inspectorate 1, both taken from
            // the seeded store.
            Inspector Find(long id) => uow.Set<Inspector>().Single(x => x.Id == id);
            var region = Find(2);
            var first = Find(1);
            // Inspectorate 2 and its inspector are added here with their own INN and KPP.
            var second = uow.Add(new Inspector
            {
                FullName = "Сидоров Сидор Сидорович", Post = "Старший инспектор",
                Inspectorate = uow.Add(new Inspectorate { Code = 2, Name = "Инспекция № 2", LongPrintName = "Инспекция Гостехнадзора № 2", INN = "3800000003", KPP = "380201001", RegionCode = 38 })
            });
            // Talons cost 5 and plates 100, so the receipt totals 10 × 5 + 4 × 100 = 450.
            var talon = new SpecialDocumentBlock { Serie = "АА", StartNumber = 1, EndNumber = 10, Price = 5, Subtype_Id = 1 };
            var grz = new SpecialDocumentBlock { Serie = "ВВ", StartNumber = 1, EndNumber = 4, Price = 100, Subtype_Id = 2 };
            var waybill = uow.Add(new RegionReceiptInvoiceWaybill { Number = "1", DocumentDate = new DateTime(2024, 1, 9), OperationDate = new DateTime(2024, 1, 10), Inspector = region, Supplier_Id = 1, CoveringDocument = "Счёт № 7" });
            waybill.SpecialDocumentBlock.Add(talon);
            waybill.SpecialDocumentBlock.Add(grz);
            // Adds one state per number from from to to, inclusive. A form is created only the
            // first time its number is seen in the block, so later calls extend its history
            // instead of duplicating it.
            void State(SpecialDocumentBlock block, int from, int to, long type, DateTime date, Inspector inspector)
            {
                for (var n = from; n <= to; n++)
                {
                    var doc = block.SpecialDocument.SingleOrDefault(x => x.Number == n);
                    if (doc == null)
                    {
                        block.SpecialDocument.Add(doc = new Platform.Core.Data.SpecialDocument { Number = n });
                    }
                    doc.SpecialDocumentState.Add(new SpecialDocumentState { SpecialDocument = doc, ChangeDate = date, SpecialDocumentStateType_Id = type, Inspector = inspector });
                }
            }
            // Creates a waybill from the region to the target inspector. Each line becomes an
            // issued range, and its numbers get state 2 dated on the issue.
            void Issue(string number, DateTime date, Inspector to, params (SpecialDocumentBlock Block, int From, int To)[] lines)
            {
                var issue = uow.Add(new InspectorateReceiptInvoiceWaybill { Number = number, DocumentDate = date, OperationDate = date, Inspector = to, IssueInspector = region });
                foreach (var line in lines)
                {
                    issue.InspectorateSpecialDocumentBlock.Add(new InspectorateSpecialDocumentBlock { StartNumber = line.From, EndNumber = line.To, SpecialDocumentBlock = line.Block });
                    State(line.Block, line.From, line.To, 2, date, to);
                }
            }
            // Creates an act of the given write-off type, with RegionInspector_Id set to 2 only
            // for type 3. Every item range gets the given state on the act date.
            void Act(long number, DateTime date, Inspector inspector, long type, long state, params (SpecialDocumentBlock Block, int From, int To)[] items)
            {
                var act = uow.Add(new WriteOffAct { Number = number, DocumentDate = date, OperationDate = date, Inspector = inspector, WriteOffType_Id = type, RegionInspector_Id = type == 3 ? (long?)2 : null });
                foreach (var item in items)
                {
                    act.WriteOffItem.Add(new WriteOffItem(item.From, item.To, null, act, item.Block));
                    State(item.Block, item.From, item.To, state, date, inspector);
                }
            }
            // Every form starts in state 1 under the region.
            State(talon, 1, 10, 1, new DateTime(2024, 1, 10), region);
            State(grz, 1, 4, 1, new DateTime(2024, 1, 10), region);
            Issue("5", new DateTime(2024, 2, 5), first, (talon, 3, 7), (grz, 1, 3));
            Issue("6", new DateTime(2024, 2, 6), second, (talon, 8, 9));
            // In inspectorate 1, АА 4 and ВВ 1 move to state 3 and АА 5 to state 5.
            State(talon, 4, 4, 3, new DateTime(2024, 2, 10), first);
            State(talon, 5, 5, 5, new DateTime(2024, 2, 10), first);
            State(grz, 1, 1, 3, new DateTime(2024, 2, 10), first);
            // Act number 1 is used by both inspectorates; the tests tell the two apart by type and
            // inspector.
            Act(1, new DateTime(2024, 2, 20), first, 5, 6, (talon, 5, 6), (grz, 2, 2));
            Act(2, new DateTime(2024, 2, 21), region, 5, 6, (talon, 10, 10));
            // The return act is type 3 with state 7 and has one item per form.
            Act(1, new DateTime(2024, 3, 5), second, 3, 7, (talon, 8, 8), (talon, 9, 9));
            // Plate 11 has subtype 2 while plate 12 has none, which the printed rows show as a
            // full name versus a short one.
            var grzAct = uow.Add(new SurrenderedGrzWriteOffAct { Number = 3, WriteOffDate = new DateTime(2024, 2, 25), Inspector = first });
            uow.Add(new SurrenderedGrz { Serie = "ВВ", Number = 11, Subtype_Id = 2, SpecialDocumentType_Id = PlatformSpecialDocumentTypeConsts.Grz, SurrenderDate = new DateTime(2024, 2, 15), Inspector = first, WriteOffAct = grzAct });
            uow.Add(new SurrenderedGrz { Serie = "АВ", Number = 12, SpecialDocumentType_Id = PlatformSpecialDocumentTypeConsts.Grz, SurrenderDate = new DateTime(2024, 2, 16), Inspector = first, WriteOffAct = grzAct });
            // One SaveChanges stores the whole graph built above.
            uow.SaveChanges();
            // Signing in after the save lets Current see the stored inspector and inspectorate.
            Current.SignIn(signIn);
            return data;
        }

        /// <summary>
        /// Single fails unless exactly one inspectorate has the code.
        /// </summary>
        public static Inspectorate InspectorateOf(int code) => new UnitOfWork(false).Set<Inspectorate>().Single(x => x.Code == code);

        /// <summary>Значения ячеек строки row (через «|»); дробные числа без лишних нулей и с точкой.</summary>
        public string Cells(string template, int row, params int[] columns) => CellsOf(template, "Лист1", row, columns);

        /// <summary>
        /// Files must be named template, digits, underscore, sheet, .tsv. The newest by write time
        /// wins, so a second print in one test is the one read. No match throws
        /// FileNotFoundException carrying the template.
        /// </summary>
        public string CellsOf(string template, string sheet, int row, params int[] columns)
        {
            var file = new DirectoryInfo(Folder).GetFiles("*.tsv").Where(f => Regex.IsMatch(f.Name, "^" + template + @"\d+_" + sheet + @"\.tsv$"))
                .OrderBy(f => f.LastWriteTimeUtc).LastOrDefault() ?? throw new FileNotFoundException(template);
            var line = File.ReadAllLines(file.FullName).ElementAtOrDefault(row)?.Split('\t') ?? new string[0];
            return string.Join("|", columns.Select(c => Number((line.ElementAtOrDefault(c - 1) ?? "").Trim())));
        }

        /// <summary>
        /// Only plain decimals change: "50,00" gives 50 and "9,50" gives 9.5, while whole numbers
        /// and text pass through unchanged.
        /// </summary>
        private static string Number(string cell) => Regex.IsMatch(cell, @"^-?\d+[.,]\d+$")
            ? decimal.Parse(cell.Replace(',', '.'), CultureInfo.InvariantCulture).ToString("0.##", CultureInfo.InvariantCulture) : cell;

        /// <summary>Строки документа заглушки Word без заголовка.</summary>
        public string[] Word(string template) => File.ReadAllLines(Directory.GetFiles(Folder, template + "*.txt").Single()).Skip(1).ToArray();
    }
}
