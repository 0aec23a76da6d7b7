/*
 * Builds the Reports menu of the main window. Register adds one item per report, each with a
 * caption, a flag set naming the parameters the dialog asks for, and a print delegate. Choosing an
 * item opens that dialog and runs the delegate only on OK. The delegates pass on the chosen
 * inspectorate and period, client options and the current user. Some first build their data here:
 * written-off blanks taken from the state history and matched to write-off acts, runs of
 * consecutive written-off numbers, the commission list, and a trading-organization waybill built
 * from the period's latest issue waybill. Each helper and inline DAO call creates its own
 * UnitOfWork(false).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.Core.Data.Enums;
using IS.DaldeNia.Core.Data.View;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;
using IS.DaldeNia.UI.SpecialDocument.WinForms;
using M = IS.DaldeNia.UI.SpecialDocument.ViewModels.SpecialDocumentReportManager;
using O = IS.DaldeNia.UI.Common.ClientOptionManager;
using P = IS.DaldeNia.UI.SpecialDocument.WinForms.ReportParameters;

namespace IS.DaldeNia.UI.SpecialDocument
{
    /// <summary>
    /// Меню «Отчёты» главного окна: отчёты, которые вызывает только оболочка.
    /// </summary>
    public static class ReportsMenu
    {
        private const string Menu = "Отчёты";

        public static void Register()
        {
            // Delegates of reports given this pair read p.Inspectorate through ?., so a null
            // inspectorate is passed on to the print call rather than failing here.
            var all = P.Inspectorate | P.AllInspectorates;
            // Both trading-organization documents rebuild the same waybill through Trading, which
            // throws when the period has no issue waybill into the inspectorate; the
            // ThreadException handler set in Program then shows that message.
            Add("Счёт-фактура торговой организации", P.Period | P.Inspectorate, p => { var w = Trading(p.Inspectorate.Id, p.StartDate, p.EndDate); M.PrintInvoice(w, Person(w, p), Current.Inspector, O.TemplatesType); });
            Add("Накладная торговой организации", P.Period | P.Inspectorate, p => { var w = Trading(p.Inspectorate.Id, p.StartDate, p.EndDate); M.PrintTraidingOrganizationWayBill(w, Person(w, p), Current.Inspector, Current.Inspectorate.LongPrintName, O.TemplatesType); });
            Add("Заключение о выдаче бланков изготовителю", P.Period | P.Inspectorate, p => M.PrintConclusion(Trading(p.Inspectorate.Id, p.StartDate, p.EndDate), Current.RegionCode));
            Add("Акт уничтожения неиспользованных бланков за месяц", P.Month | P.Inspectorate, p => M.PrintWriteOff(p.Month, p.Year, p.Inspectorate));
            // This act and the two after it take the per-blank list from WrittenOff, while the
            // strict-reporting act uses the grouped ranges from WrittenOffRanges.
            Add("Акт об уничтожении документов", P.Period | P.Inspectorate, p => M.PrintIssuedWriteOff(p.Inspectorate.Id, p.StartDate, p.EndDate, O.TemplatesType, O.InspectorateDirector, O.WriteOffResponsiblePerson, O.ComissionChiefPost, O.ComissionChiefName, O.ComissionFirstMemberPost, O.ComissionFirstMemberName, O.ComissionSecondMemberPost, O.ComissionSecondMemberName, O.ComissionEstablismentOrderNumber, O.ComissionEstablismentOrderDate, O.LastWorkingDay, SpecialDocumentPrintReportEnum.WriteOff, WrittenOff(p.Inspectorate.Id, p.StartDate, p.EndDate)));
            Add("Акт об уничтожении документов (по диапазонам)", P.Period | P.Inspectorate, p => M.PrintIssuedWriteOffNew(p.Inspectorate, p.StartDate, p.EndDate, O.TemplatesType, O.InspectorateDirector, O.WriteOffResponsiblePerson, O.ComissionChiefPost, O.ComissionChiefName, O.ComissionFirstMemberPost, O.ComissionFirstMemberName, O.ComissionSecondMemberPost, O.ComissionSecondMemberName, O.ComissionEstablismentOrderNumber, O.ComissionEstablismentOrderDate, O.LastWorkingDay, WrittenOff(p.Inspectorate.Id, p.StartDate, p.EndDate)));
            Add("Перечень уничтоженных документов (форма 63)", P.Period | P.Inspectorate, p => M.PrintIssuedWriteOff63(p.Inspectorate.Id, p.Inspectorate.Name, Current.Inspector.Post + " " + Current.Inspector.InitialsName, p.StartDate, p.EndDate, WrittenOff(p.Inspectorate.Id, p.StartDate, p.EndDate), O.TemplatesType));
            // When the commission order date or the last working day option is null, the period's
            // end date takes its place.
            Add("Акт бланков строгой отчётности", P.Period | P.Inspectorate, p => M.PrintActBlankStrong(p.Inspectorate, O.TemplatesType, O.ComissionEstablismentOrderNumber, O.ComissionEstablismentOrderDate ?? p.EndDate, O.LastWorkingDay ?? p.EndDate, p.StartDate, p.EndDate, WrittenOffRanges(p.Inspectorate.Id, p.StartDate, p.EndDate), Commission()));
            Add("Движение бланков по блокам", P.Period | all, p => M.PrintReportSpecialDocumentBlockByInspectorate(p.Inspectorate, p.StartDate, p.EndDate, p.Inspectorate?.Name));
            Add("Движение бланков по блокам (регион)", P.Period, p => M.PrintReportSpecialDocumentBlockByRegion(p.StartDate, p.EndDate, O.TemplatesType, Region().Name));
            Add("Движение бланков по блокам (форма Ярославля)", P.Period | P.Inspectorate, p => M.PrintReportSpecialDocumentBlockByInspectorateYaroslavl(p.Inspectorate, Moving(p), p.StartDate, p.EndDate));
            Add("Движение бланков по блокам (форма Омска)", P.Period | P.Inspectorate, p => M.PrintReportSpecialDocumentByBlockOmsk(p.Inspectorate.Id, p.StartDate, p.EndDate, O.TemplatesType, p.Inspectorate.LongPrintName, Current.Inspector.Post, Current.Inspector.InitialsName));
            Add("Отчёт о движении спецпродукции", P.Period | P.Inspectorate, p => M.PrintReportSpecialDocumentTornenor(Moving(p), p.Inspectorate, p.StartDate, p.EndDate, new InspectorateDAO(new UnitOfWork(false)).GetZeroInspectorate().Name, new SubtypeDAO(new UnitOfWork(false)).GetAll(), O.TemplatesType, p.Inspectorate.Name));
            Add("Движение бланков по типам", P.Period | P.Inspectorate, p => M.PrintReportMovingOnTypeByInspectorate(p.Inspectorate, p.StartDate, p.EndDate));
            Add("Движение бланков по типам (регион)", P.Period, p => M.PrintReportMovingOnTypeByRegion(p.StartDate, p.EndDate, O.TemplatesType, Region().Name));
            Add("Движение бланков по блокам (краткое)", P.Period | P.Inspectorate, p => M.PrintReportMovingOnBlockByInspectorate(p.Inspectorate, p.StartDate, p.EndDate, O.TemplatesType));
            Add("Оборотно-сальдовая ведомость", P.Period | P.Inspectorate, p => M.PrintReportSpecialDocumentCircularSaldoSheet(p.Inspectorate, p.StartDate, p.EndDate, O.TemplatesType));
            Add("Оборотно-сальдовая ведомость с блоками", P.Period | P.Inspectorate, p => M.PrintReportSpecialDocumentCircularSaldoSheetWithBlocks(p.Inspectorate, p.StartDate, p.EndDate, O.TemplatesType));
            Add("Оборотно-сальдовая ведомость (регион)", P.Period, p => M.PrintReportSpecialDocumentCircularSaldoSheetRegion(p.StartDate, p.EndDate, O.TemplatesType, Current.RegionCode));
            Add("Оборотно-сальдовая ведомость с блоками (регион)", P.Period, p => M.PrintReportSpecialDocumentCircularSaldoSheetRegionWithBlocks(p.StartDate, p.EndDate, O.TemplatesType, Current.RegionCode));
            Add("Остатки по блокам (регион)", P.Period, p => M.PrintReportRemiansSpecialDocumentBlockByRegion(p.StartDate, p.EndDate, O.TemplatesType, Region().Name));
            Add("Остатки по типам (регион)", P.Period, p => M.PrintReportRemiansSpecialDocumentTypeByRegion(p.StartDate, p.EndDate, O.TemplatesType, Region().Name));
            Add("Остатки по подразделениям", P.EndDate, p => M.PrintReportAllRemians(p.EndDate));
            Add("Движение по подразделениям", P.Period, p => M.PrintReportAllFullRemians(p.StartDate, p.EndDate));
            Add("Инвентаризационная опись", P.EndDate | P.Inspectorate, p => M.PrintInventory(p.Inspectorate.Id, p.EndDate, p.Inspectorate.LongPrintName));
            Add("Поступление бланков", P.Period | all, p => M.PrintReportReceiptSpecialDocument(p.Inspectorate, p.StartDate, p.EndDate, O.TemplatesType, p.Inspectorate?.Name));
            Add("Журнал поступления и выдачи бланков", P.Period | P.Inspectorate, p => M.PrintReportReceiptGaveSpecialDocumentJournal(p.Inspectorate, p.StartDate, p.EndDate, new InspectorateDAO(new UnitOfWork(false)).GetZeroInspectorate()));
            Add("Журнал поступления и выдачи бланков (регион)", P.Period, p => M.PrintReportReceiptGaveSpecialDocumentJournalRegion(p.StartDate, p.EndDate, Region().LongPrintName));
            Add("Передача бланков", P.Period | all, p => M.PrintReportSpecialDocumentTransfer(p.Inspectorate, p.StartDate, p.EndDate, O.TemplatesType, p.Inspectorate?.Name));
            Add("Списание бланков", P.Period | all, p => M.PrintReportWriteOffSpecialDocument(p.Inspectorate, p.StartDate, p.EndDate, O.TemplatesType, p.Inspectorate?.Name));
            Add("Бланки, выданные на сторону", P.Period | all | P.Subtype, p => M.PrintReportMovingSpecialDocument(p.Inspectorate?.Id, p.StartDate, p.EndDate, p.SubtypeId, O.TemplatesType, Current.Inspector.Post, Current.Inspector.InitialsName));
            Add("Бланки, выданные изготовителям и торговым организациям", P.Period | all | P.Subtype, p => M.PrintReportMovingSpecialDocumentGiven(p.Inspectorate?.Id, p.StartDate, p.EndDate, p.SubtypeId, O.TemplatesType, Current.Inspector.Post, Current.Inspector.InitialsName));
        }

        /// <summary>
        /// The dialog is created on each click and disposed by using. print reads its values from
        /// the form after ShowDialog returns OK and before disposal; Cancel or closing the dialog
        /// runs nothing.
        /// </summary>
        private static void Add(string caption, P parameters, Action<ReportParametersForm> print)
        {
            MdiManager.AddMenuItem(Menu, caption, () =>
            {
                using (var form = new ReportParametersForm(caption, parameters))
                {
                    if (form.ShowDialog(MdiManager.MainForm) == DialogResult.OK)
                    {
                        print(form);
                    }
                }
            });
        }

        /// <summary>
        /// p.Inspectorate.Id is read without a null check, so only reports whose dialog asks for
        /// P.Inspectorate call this.
        /// </summary>
        private static List<TableForReportMoving> Moving(ReportParametersForm p)
        {
            return new SpecialDocumentReportDAO(new UnitOfWork(false)).ReportSpecialDocumentBlockByInspectorate(p.Inspectorate.Id, p.StartDate, p.EndDate);
        }

        /// <summary>Бланки подразделения, списанные за период: дата, сотрудник и причина — тип списания акта, списавшего бланк.</summary>
        public static List<IssuedWriteOff> WrittenOff(long inspectorateId, DateTime start, DateTime end)
        {
            return WrittenOffForms(inspectorateId, start, end).Select(x => x.Row).ToList();
        }

        /// <summary>Диапазоны, списанные за период: подряд идущие номера одного блока и одного акта, с количеством и суммой.</summary>
        public static List<IssuedWriteOff> WrittenOffRanges(long inspectorateId, DateTime start, DateTime end)
        {
            // Rows are grouped by block and act. Inside each group, consecutive numbers are found
            // by subtracting each row's position from its number: numbers 10, 11, 12, 15 at
            // positions 0 to 3 give keys 10, 10, 10, 12, which forms runs 10..12 and 15..15. This
            // relies on numbers arriving in ascending order, which WrittenOffForms' sort gives
            // because all rows of one act share that act's reason. Counter is the run length and
            // Amount sums the per-blank prices, so three blanks at 2.50 give 7.50. The other
            // fields come from the run's first row.
            return WrittenOffForms(inspectorateId, start, end).GroupBy(x => new { x.BlockId, x.ActId })
                .SelectMany(g => g.Select((x, i) => new { x.Row, Run = x.Row.Number - i }).GroupBy(x => x.Run, x => x.Row))
                .Select(run => new IssuedWriteOff { SubType = run.First().SubType, Serie = run.First().Serie, StartNumberBlock = run.First().Number, EndNumberBlock = run.Last().Number, Counter = run.Count(), Price = run.First().Price, Amount = run.Sum(x => x.Price), Reason = run.First().Reason })
                .ToList();
        }

        /// <summary>Списанные бланки по порядку подтипа, серии, блока, причины и номера, с блоком и актом списания.</summary>
        private static List<(IssuedWriteOff Row, long BlockId, long? ActId)> WrittenOffForms(long inspectorateId, DateTime start, DateTime end)
        {
            // All write-off items are loaded into memory once, so each written-off state below is
            // matched to its act without another query.
            var uow = new UnitOfWork(false);
            var items = uow.Set<WriteOffItem>().ToList();
            // Only states of type 6 count. Comparing against end plus one day keeps the whole end
            // day: with end 31.03 00:00, a state at 31.03 18:00 is kept and one at 01.04 00:00 is
            // not. The inspectorate is taken from the inspector recorded on the state.
            return uow.Set<SpecialDocumentState>()
                .Where(x => x.SpecialDocumentStateType_Id == 6 && x.ChangeDate >= start && x.ChangeDate < end.AddDays(1) && x.Inspector?.Inspectorate_Id == inspectorateId)
                .Select(x =>
                {
                    var block = x.SpecialDocument.SpecialDocumentBlock;
                    // A blank without a number is treated as 0 for both matching and sorting.
                    var number = x.SpecialDocument.Number ?? 0;
                    // The act is found through an item of this block whose range covers the number
                    // and whose act's operation date is at most one second after the state change.
                    // The latest such act wins; with no match, Reason and ActId stay null.
                    var act = items.Where(i => i.SpecialDocumentBlock_Id == block.Id && i.StartNumber <= number && i.EndNumber >= number && i.WriteOffAct?.OperationDate <= x.ChangeDate.Value.AddSeconds(1))
                        .OrderByDescending(i => i.WriteOffAct.OperationDate).FirstOrDefault()?.WriteOffAct;
                    // The full name is split on spaces into surname, first name and middle name,
                    // and missing parts become null, so a two-word name leaves the middle name
                    // null. A null FullName gives an empty surname.
                    var name = (x.Inspector.FullName ?? "").Split(' ');
                    return (Row: new IssuedWriteOff
                    {
                        SubType = block.Subtype.Name, Serie = block.Serie, Number = number, StartNumberBlock = block.StartNumber ?? 0, EndNumberBlock = block.EndNumber ?? 0,
                        Price = block.Price, Reason = act?.WriteOffType?.Name, ChangeDate = x.ChangeDate, InspectorSurname = name[0],
                        InspectorFirstname = name.ElementAtOrDefault(1), InspectorMiddlename = name.ElementAtOrDefault(2), InspectorateCode = x.Inspector.Inspectorate?.Code
                    }, BlockId: block.Id, ActId: act?.Id);
                })
                .OrderBy(x => x.Row.SubType).ThenBy(x => x.Row.Serie).ThenBy(x => x.Row.StartNumberBlock).ThenBy(x => x.Row.Reason).ThenBy(x => x.Row.Number)
                .ToList();
        }

        /// <summary>Управление региона (нулевая инспекция): им названы отчёты по региону.</summary>
        private static Inspectorate Region() => new InspectorateDAO(new UnitOfWork(false)).GetZeroInspectorate();

        /// <summary>
        /// The chief and the two members come from client options in that order; options that are
        /// not set still produce entries, with null values.
        /// </summary>
        private static List<PersonInfo> Commission()
        {
            return new List<PersonInfo>
            {
                new PersonInfo { Post = O.ComissionChiefPost, Name = O.ComissionChiefName },
                new PersonInfo { Post = O.ComissionFirstMemberPost, Name = O.ComissionFirstMemberName },
                new PersonInfo { Post = O.ComissionSecondMemberPost, Name = O.ComissionSecondMemberName }
            };
        }

        /// <summary>Последняя за период накладная выдачи в подразделение — как накладная торговой организации.</summary>
        public static TradingOrganizationIssueWaybill Trading(long inspectorateId, DateTime start, DateTime end)
        {
            // Of the issue waybills whose receiving inspector belongs to the inspectorate and
            // whose operation date falls in the period (end day included), the one with the latest
            // operation date is taken. With equal dates, the stable OrderBy keeps source order and
            // the last of them is taken.
            var waybill = new InspectorateReceiptInvoiceWayBillDAO(new UnitOfWork(false)).GetAll()
                .Where(x => x.Inspector?.Inspectorate_Id == inspectorateId && x.OperationDate >= start && x.OperationDate < end.AddDays(1))
                .OrderBy(x => x.OperationDate).LastOrDefault();
            if (waybill == null)
            {
                throw new InvalidOperationException("За период нет накладных выдачи в подразделение.");
            }
            // The issuing inspector falls back to the current user when the waybill has none, and
            // the receiving person is the waybill's own inspector.
            var result = new TradingOrganizationIssueWaybill { Number = waybill.Number, DocumentDate = waybill.DocumentDate, OperationDate = waybill.OperationDate, Inspector = waybill.IssueInspector ?? Current.Inspector, ReceivingPerson = waybill.Inspector?.FullName };
            // Each block part of the waybill becomes one trading row. The numbers come from the
            // part, while subtype, serie and price come from its parent block and are null when
            // that block is not loaded.
            foreach (var block in waybill.InspectorateSpecialDocumentBlock)
            {
                result.TradingSpecialDocumentBlock.Add(new TradingSpecialDocumentBlock { Subtype = block.SpecialDocumentBlock?.Subtype, Serie = block.SpecialDocumentBlock?.Serie, StartNumber = block.StartNumber, EndNumber = block.EndNumber, Price = block.SpecialDocumentBlock?.Price, Note = block.Note });
            }
            return result;
        }

        /// <summary>
        /// The buyer is the waybill's receiving person, paired with the INN of the inspectorate
        /// chosen in the dialog.
        /// </summary>
        private static Person Person(TradingOrganizationIssueWaybill waybill, ReportParametersForm p)
        {
            return new Person { Fullname = waybill.ReceivingPerson, Inn = p.Inspectorate.INN };
        }
    }
}
