/*
 * Builds a circular balance sheet in Excel for one inspectorate over a date range, listing
 * blank-form number ranges for each subtype. It loads per-subtype report data and sorts the
 * opening balances, receipts, issues and closing balances into TableForReportMoving groups by
 * matching series and number ranges. Each view's IsAdd flag marks ranges already placed, so ranges
 * left unmatched get groups of their own. Line counts per allowed subtype then size an array with
 * two rows per line, a sum row followed by a count row, which is filled and written from sheet row
 * 9 and followed by a totals pair, merges, alignment and subtype labels. The Excel application's
 * reference style is saved before the template opens and restored before Excel is released.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.Core.Data.View;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public static partial class SpecialDocumentReportManager
    {
        #region Печати

        /// <summary>
        /// Only templatesType "2" is rejected; any other value, including the default "1", takes
        /// the Excel path. Nothing is returned, because the report exists only in the workbook
        /// built below.
        /// </summary>
        public static void PrintReportSpecialDocumentCircularSaldoSheetWithBlocks(Inspectorate inspectorate, DateTime startDate, DateTime endDate, string templatesType = "1")
        {
            if (templatesType == "2")
            {
                // The method shows the message and returns before any data is loaded or Excel is
                // opened.
                MdiManager.ShowMessage(PrintTypeConsts.UnsupportedOpenOffice, "Внимание!");
                return;
            }

            // Each returned item carries one subtype's four range lists (opening, receipts,
            // issues, closing), plus the subtype id, name and analytic code that are copied into
            // every group built from it.
            var remains = new SpecialDocumentReportDAO(new DAL.Common.UnitOfWork()).ReportSpecialDocumentBlockByInspectorate(inspectorate.Id, startDate, endDate);
            var result = new List<TableForReportMoving>();

            #region init arrays

            // Within each item, order matters. Opening ranges claim their matches first, then
            // leftover receipts, then leftover issues, then leftover closing ranges, and each
            // stage reads the IsAdd flags set by the stages before it.
            foreach (var remain in remains)
            {
                foreach (var RemainsOnStartDay in remain.RemainsOnStartDay)
                {
                    // Each opening range gets one group and is that group's only opening entry;
                    // the other three lists are replaced below by the matches found.
                    var tabelByHierarchies = new TableForReportMoving
                    {
                        RemainsOnStartDay =
                            new List<SpecialDocumentReportView>()
                            { RemainsOnStartDay },
                        RemainsOnEndDay = new List<SpecialDocumentReportView>(),
                        GaveSpecialDocumentBlock = new List<SpecialDocumentReportView>(),
                        ReceptSpecialDocumentBlock = new List<SpecialDocumentReportView>(),
                        SubtypeId = remain.SubtypeId,
                        SubtypeName = remain.SubtypeName,
                        ItemAnaliticCode = remain.ItemAnaliticCode
                    };

                    // A receipt joins when it has the same subtype and series and lies wholly
                    // inside the opening range. For example, opening 100–200 takes receipt 120–150
                    // but not 150–250. This filter does not test IsAdd, so a receipt joins every
                    // opening range that contains it.
                    var startBlocks =
                        remain.ReceptSpecialDocumentBlock.Where(
                            x =>
                                x.Subtype_Id == tabelByHierarchies.SubtypeId &&
                                x.Serie == RemainsOnStartDay.Serie &&
                                x.Number >= RemainsOnStartDay.Number &&
                                x.EndNumber <= RemainsOnStartDay.EndNumber).ToList();

                    tabelByHierarchies.ReceptSpecialDocumentBlock = startBlocks;
                    foreach (var startBlock in startBlocks)
                    {
                        // The flag keeps this receipt out of the leftover receipts handled after
                        // all opening ranges of the item.
                        startBlock.IsAdd = true;
                    }

                    // Issues use the same containment test as receipts, and the flags set below
                    // likewise keep matched issues out of the leftover-issue groups.
                    var endBlocks =
                        remain.GaveSpecialDocumentBlock.Where(
                            x =>
                                x.Subtype_Id == tabelByHierarchies.SubtypeId &&
                                x.Serie == RemainsOnStartDay.Serie &&
                                x.Number >= RemainsOnStartDay.Number &&
                                x.EndNumber <= RemainsOnStartDay.EndNumber).ToList();
                    tabelByHierarchies.GaveSpecialDocumentBlock = endBlocks;
                    foreach (var endBlock in endBlocks)
                    {
                        endBlock.IsAdd = true;
                    }

                    // This match is looser than for receipts and issues. A closing range also
                    // joins the group when it shares the opening range's start number or end
                    // number. For example, opening 100–200 takes closing 100–250, because both
                    // start at 100. A closing range already taken by an earlier group is skipped.
                    var endDayBlocks = remain.RemainsOnEndDay.Where(
                        x =>
                            !x.IsAdd &&
                            x.Subtype_Id == tabelByHierarchies.SubtypeId &&
                            x.Serie == RemainsOnStartDay.Serie &&
                            (x.Number >= RemainsOnStartDay.Number ||
                            x.EndNumber == RemainsOnStartDay.EndNumber) &&
                            (x.EndNumber <= RemainsOnStartDay.EndNumber ||
                            RemainsOnStartDay.Number == x.Number)).ToList();
                    tabelByHierarchies.RemainsOnEndDay = endDayBlocks;
                    foreach (var endDayBlock in endDayBlocks)
                    {
                        endDayBlock.IsAdd = true;
                    }
                    result.Add(tabelByHierarchies);
                }

                // Receipts that no opening range contained start their own groups, which have no
                // opening entry.
                var notAddReception =
                    remain.ReceptSpecialDocumentBlock.Where(
                        x =>
                            !x.IsAdd).ToList();
                foreach (var v in notAddReception)
                {
                    var tabelByHierarchies = new TableForReportMoving
                    {
                        RemainsOnStartDay = new List<SpecialDocumentReportView>(),
                        RemainsOnEndDay = new List<SpecialDocumentReportView>(),
                        GaveSpecialDocumentBlock = new List<SpecialDocumentReportView>(),
                        ReceptSpecialDocumentBlock = new List<SpecialDocumentReportView>(),
                        SubtypeId = remain.SubtypeId,
                        SubtypeName = remain.SubtypeName,
                        ItemAnaliticCode = remain.ItemAnaliticCode
                    };
                    tabelByHierarchies.ReceptSpecialDocumentBlock.Add(v);

                    // Issues and closing ranges join a leftover receipt by the same containment
                    // test. The closing-range filter here does not test IsAdd.
                    var endBlocks =
                        remain.GaveSpecialDocumentBlock.Where(
                            x =>
                                x.Subtype_Id == tabelByHierarchies.SubtypeId &&
                                x.Serie == v.Serie &&
                                x.Number >= v.Number &&
                                x.EndNumber <= v.EndNumber).ToList();
                    tabelByHierarchies.GaveSpecialDocumentBlock = endBlocks;
                    foreach (var endBlock in endBlocks)
                    {
                        endBlock.IsAdd = true;
                    }

                    var endDayBlocks = remain.RemainsOnEndDay.Where(
                        x =>
                            x.Subtype_Id == tabelByHierarchies.SubtypeId &&
                            x.Serie == v.Serie &&
                            x.Number >= v.Number &&
                            x.EndNumber <= v.EndNumber).ToList();
                    tabelByHierarchies.RemainsOnEndDay = endDayBlocks;
                    foreach (var endDayBlock in endDayBlocks)
                    {
                        endDayBlock.IsAdd = true;
                    }
                    result.Add(tabelByHierarchies);
                }

                // Issues still unflagged after both passes each get a group holding only that
                // issue, and nothing else is matched to them.
                var notAddRemains =
                    remain.GaveSpecialDocumentBlock.Where(
                        x =>
                            !x.IsAdd).ToList();

                foreach (var v in notAddRemains)
                {
                    var tabelByHierarchies = new TableForReportMoving
                    {
                        RemainsOnStartDay = new List<SpecialDocumentReportView>(),
                        RemainsOnEndDay = new List<SpecialDocumentReportView>(),
                        GaveSpecialDocumentBlock = new List<SpecialDocumentReportView>(),
                        ReceptSpecialDocumentBlock = new List<SpecialDocumentReportView>(),
                        SubtypeId = remain.SubtypeId,
                        SubtypeName = remain.SubtypeName,
                        ItemAnaliticCode = remain.ItemAnaliticCode
                    };
                    tabelByHierarchies.GaveSpecialDocumentBlock.Add(v);
                    result.Add(tabelByHierarchies);
                }

                // Closing ranges still unflagged also get one group each, so every range of the
                // item appears in at least one group.
                var notAddEnd =
                    remain.RemainsOnEndDay.Where(
                        x =>
                            !x.IsAdd).ToList();

                foreach (var v in notAddEnd)
                {
                    var tabelByHierarchies = new TableForReportMoving
                    {
                        RemainsOnStartDay = new List<SpecialDocumentReportView>(),
                        RemainsOnEndDay = new List<SpecialDocumentReportView>(),
                        GaveSpecialDocumentBlock = new List<SpecialDocumentReportView>(),
                        ReceptSpecialDocumentBlock = new List<SpecialDocumentReportView>(),
                        SubtypeId = remain.SubtypeId,
                        SubtypeName = remain.SubtypeName,
                        ItemAnaliticCode = remain.ItemAnaliticCode
                    };
                    tabelByHierarchies.RemainsOnEndDay.Add(v);
                    result.Add(tabelByHierarchies);
                }
            }

            #endregion

            object wb = null;
            object saveApplicationReferenceStyle = null;

            // The reference style is saved only when a workbook handle came back, and the same
            // null check guards its restore at the end.
            wb = ExcelHelper.OpenWorkbook();
            if (wb != null)
                saveApplicationReferenceStyle = ((Application)wb).ReferenceStyle;

            // wb is passed by reference into GetXlc, and it is the same wb that is later cast back
            // to Application and released; all writing goes to sheet 1.
            var wrkbk = ExcelHelper.GetXlc(ReportTemplateConsts.ReportSpecialDocumentCircularSaldoSheetWithBlocks, ref wb, true);
            var sheet = ExcelHelper.GetSheet(wrkbk, 1);
            ExcelHelper.SetCell(sheet, 1, 1, inspectorate.LongPrintName);
            // The title prints both dates with a two-digit day and month and a four-digit year.
            ExcelHelper.SetCell(sheet, 2, 1, string.Format("Оборотно-сальдовая ведомость по счету ____ за период c {0:dd.MM.yyyy} по {1:dd.MM.yyyy}", startDate, endDate));

            // Only subtypes flagged IsAllowedIssue get sections, in name order. Groups for any
            // other subtype are never written and never enter the totals. A subtype's position in
            // this list is also its index in sumPerSubtype.
            var subTypesList =
                new SubtypeDAO(new DAL.Common.UnitOfWork()).GetAll().Where(x => x.IsAllowedIssue == true).
                    OrderBy(x => x.Name).ToList();
            int result1count = 0; //общее число записей в отчете
            List<int> sumPerSubtype= new List<int>();

            foreach (var subtype1 in subTypesList)
            {
                int sum = 0; //количество записей для одного субтипа
                foreach (
                   var r in result.Where(x => x.SubtypeId == subtype1.Id).ToList())
                {
                    // A group needs as many lines as its longest list, because the four lists
                    // print side by side and line i takes the i-th entry of each. For example, 1
                    // opening, 3 receipts, 2 issues and 1 closing range give max 3.
                    int max = 0;
                    //подсчет количества строк для каждого типа
                    if (r.GaveSpecialDocumentBlock.Count > max)
                    {
                        max = r.GaveSpecialDocumentBlock.Count; //кол-во строк списания
                    }
                    if (r.ReceptSpecialDocumentBlock.Count > max)
                    {
                        max = r.ReceptSpecialDocumentBlock.Count; //кол-во строк прихода

                    }
                    if (r.RemainsOnEndDay.Count > max)
                    {
                        max = r.RemainsOnEndDay.Count; //кол-во строк остатка на конец

                    }
                    if (r.RemainsOnStartDay.Count >= max)
                    {
                        max = r.RemainsOnStartDay.Count; //кол-во строк остатка на начало

                    }

                    sum = sum + max;

                    if (sum > 0)
                    {
                        result1count = result1count + sum;
                    }
                    else
                    {
                        result1count ++;
                    }
                }
                //  любой subtype == подсчет количества строк для Null
                if (result.Where(x => x.SubtypeId == subtype1.Id).ToList().Count == 0)
                {
                    // A subtype with no groups still reserves one line, so its section appears as
                    // a blank, zero-filled pair of rows under its label.
                    sum++;
                    result1count++;
                }
                // Every entry is at least 1, since each group holds at least one range and an
                // empty subtype adds 1.
                sumPerSubtype.Add(sum);
            }

            // The running count above is replaced here. The array height is two rows per line
            // across all subtypes; for example, subtypes needing 4 and 1 lines give a 10×38 array.
            result1count = sumPerSubtype.Sum(x => x);

            var values = new object[(result1count) * 2, 38];

            // Every line pair is pre-filled. The labels go in column index 6, and the four amount
            // columns get "0.00" on the sum row and "0" on the count row, so a cell with no entry
            // still shows zero. The bound (n-1)*2 reaches the first row of the last pair.
            for (int i = 0; i <= ((result1count-1)* 2); i += 2)
            {
                values[i, 6] = "Сумма";
                values[i + 1, 6] = "Кол-во";
                values[i + 1, 13] = string.Format("{0:0}", 0);
                values[i, 13] = string.Format("{0:0.00}", 0);
                values[i + 1, 22] = string.Format("{0:0}", 0);
                values[i, 22] = string.Format("{0:0.00}", 0);
                values[i + 1, 29] = string.Format("{0:0}", 0);
                values[i, 29] = string.Format("{0:0.00}", 0);
                values[i + 1, 34] = string.Format("{0:0}", 0);
                values[i, 34] = string.Format("{0:0.00}", 0);
            }
            // m is the row cursor into values and is even at the start of every line; count1 walks
            // sumPerSubtype in step with subTypesList.
            int m = 0; //счетчик-переменная
            int count1 = 0;
            // Maps each subtype name to its analytic code or an empty string. Only the keys are
            // read later, by position, to label sections, and Add throws if two subtypes share a
            // name.
            var isAllowedDict = new Dictionary<string, string>();
            //итого счетчики
            decimal ClosedStartSum = 0;
            decimal ClosedStartCount = 0;
            decimal RecieptSum = 0;
            decimal RecieptCount = 0;
            decimal WriteOffSum = 0;
            decimal WriteOffCount = 0;
            decimal ClosedEndSum = 0;
            decimal ClosedEndCount = 0;
            decimal WriteOff = 0;
            foreach (var sub in subTypesList)
            {
                isAllowedDict.Add(sub.Name, sub.ItemAnaliticCode ?? "");

                foreach (var r in result.Where(x => x.SubtypeId == sub.Id).ToList())
                {
                    if (sumPerSubtype[count1] == 0)
                    {
                        m = m + 2;
                    }
                    else
                    {
                        // The loop runs up to the subtype's whole line count, but the cursor moves
                        // only when some list has an entry at index i, so each group uses exactly
                        // its own max lines.
                        for (int i = 0; i <= (sumPerSubtype[count1] - 1); i++)
                        {
                            bool isRow = false;
                            // Series and numbers go into the shared columns 10–12, and a receipt
                            // at the same index overwrites them. Numbers are left-padded to six
                            // digits, so 123 becomes 000123.
                            if (r.RemainsOnStartDay.Count > i)
                            {
                                values[m + 1, 10] = r.RemainsOnStartDay[i].Serie;
                                values[m + 1, 11] = r.RemainsOnStartDay[i].Number.ToString().PadLeft(6, '0');
                                values[m + 1, 12] = r.RemainsOnStartDay[i].EndNumber.ToString().PadLeft(6, '0');
                                values[m + 1, 13] = r.RemainsOnStartDay[i].Count;
                                values[m, 13] = string.Format("{0:0.00}", r.RemainsOnStartDay[i].Sum);
                                // A null sum or count adds zero to the running totals.
                                ClosedStartSum = ClosedStartSum + r.RemainsOnStartDay[i].Sum.GetValueOrDefault();
                                ClosedStartCount = ClosedStartCount + r.RemainsOnStartDay[i].Count.GetValueOrDefault();
                                isRow = true;
                            }
                            if (r.ReceptSpecialDocumentBlock.Count > i)
                            {
                                values[m + 1, 10] = r.ReceptSpecialDocumentBlock[i].Serie;
                                values[m + 1, 11] = r.ReceptSpecialDocumentBlock[i].Number.ToString().PadLeft(6, '0');
                                values[m + 1, 12] = r.ReceptSpecialDocumentBlock[i].EndNumber.ToString().PadLeft(6, '0');
                                values[m + 1, 22] = r.ReceptSpecialDocumentBlock[i].Count;
                                values[m, 22] = string.Format("{0:0.00}", r.ReceptSpecialDocumentBlock[i].Sum);
                                RecieptSum = RecieptSum + r.ReceptSpecialDocumentBlock[i].Sum.GetValueOrDefault();
                                RecieptCount = RecieptCount + r.ReceptSpecialDocumentBlock[i].Count.GetValueOrDefault();
                                isRow = true;
                            }
                            // Issued entries fill only their sum and count, with no series or
                            // numbers, and they also feed the WriteOff total.
                            if (r.GaveSpecialDocumentBlock.Count > i)
                            {
                                values[m, 29] = string.Format("{0:0.00}", r.GaveSpecialDocumentBlock[i].Sum);
                                values[m + 1, 29] = r.GaveSpecialDocumentBlock[i].Count;
                                WriteOffSum = WriteOffSum + r.GaveSpecialDocumentBlock[i].Sum.GetValueOrDefault();
                                WriteOffCount = WriteOffCount + r.GaveSpecialDocumentBlock[i].Count.GetValueOrDefault();
                                isRow = true;
                                WriteOff = WriteOff + r.GaveSpecialDocumentBlock[i].WriteOff;
                            }
                            if (r.RemainsOnEndDay.Count > i)
                            {
                                values[m + 1, 34] = r.RemainsOnEndDay[i].Count;
                                values[m, 34] = string.Format("{0:0.00}", r.RemainsOnEndDay[i].Sum);
                                ClosedEndSum = ClosedEndSum + r.RemainsOnEndDay[i].Sum.GetValueOrDefault();
                                ClosedEndCount = ClosedEndCount + r.RemainsOnEndDay[i].Count.GetValueOrDefault();
                                isRow = true;
                            }
                            if (isRow)
                            {
                                m = m + 2;
                            }
                        }
                    }
                }
                // An empty subtype skips over its one reserved pair, leaving the zero placeholders
                // written earlier.
                if (result.Where(x => x.SubtypeId == sub.Id).ToList().Count == 0)
                {
                    m = m + 2;
                }
                // count1 advances once per subtype, whether or not the subtype had groups, to stay
                // aligned with sumPerSubtype.
                count1++;
            }

            // The data block spans sheet rows 9 to 8+2n. With n=5 lines that is rows 9–18, and the
            // totals pair then sits at rows 19 and 20.
            ExcelHelper.SetCellValues(sheet, 9, 1, sumPerSubtype.Sum(x=>x) * 2 + 9 - 1, 38,
               values);
            // Totals row T = 9+2n holds sums and T+1 holds counts. Columns 1–6 are merged over
            // both rows for the label, and each total is written to the first cell of its merged
            // span.
            ExcelHelper.SetCell(sheet, 9 + (sumPerSubtype.Sum(x=>x)) * 2, 1, "Итого");
            ExcelHelper.SetCell(sheet, 9 + (sumPerSubtype.Sum(x => x)) * 2, 7, "Сумма");
            ExcelHelper.SetCell(sheet, 9 + (sumPerSubtype.Sum(x => x)) * 2 + 1, 7, "Кол-во");
            ExcelHelper.SetCellBackgroundColor(sheet, 9 + (sumPerSubtype.Sum(x => x)) * 2, 1, 9 + (sumPerSubtype.Sum(x => x)) * 2 + 1, 38, Color.FromArgb(244, 236, 197));
            ExcelHelper.MakeTableAtRange(sheet, 9 + (sumPerSubtype.Sum(x => x)) * 2, 1, 9 + (sumPerSubtype.Sum(x => x)) * 2 + 1, 38);


            ExcelHelper.MergeCells(sheet, 1, 9 + ((sumPerSubtype.Sum(x => x) )) * 2, 6, 9 + sumPerSubtype.Sum(x => x) * 2 + 1);
            ExcelHelper.MergeCells(sheet, 7, 9 + ((sumPerSubtype.Sum(x => x))) * 2, 10, 9 + (sumPerSubtype.Sum(x => x)) * 2);
            ExcelHelper.MergeCells(sheet, 7, 9 + ((sumPerSubtype.Sum(x => x))) * 2 + 1, 10, 9 + (sumPerSubtype.Sum(x => x)) * 2 + 1);
            // -4152 and -4108 are Excel's right and center horizontal alignment constants: the
            // opening and closing totals are right-aligned, while receipts and issues are
            // centered.
            ExcelHelper.MergeCellsHorizontalAligment(sheet, 14, 9 + (sumPerSubtype.Sum(x => x)) * 2, 16, 9 + (sumPerSubtype.Sum(x => x)) * 2, -4152);
            ExcelHelper.MergeCellsHorizontalAligment(sheet, 14, 9 + (sumPerSubtype.Sum(x => x)) * 2 + 1, 16, 9 + (sumPerSubtype.Sum(x => x)) * 2 + 1, -4152);
            ExcelHelper.MergeCellsHorizontalAligment(sheet, 23, 9 + (sumPerSubtype.Sum(x => x)) * 2, 29, 9 + (sumPerSubtype.Sum(x => x)) * 2, -4108);
            ExcelHelper.MergeCellsHorizontalAligment(sheet, 23, 9 + (sumPerSubtype.Sum(x => x)) * 2 + 1, 29, 9 + (sumPerSubtype.Sum(x => x)) * 2 + 1, -4108);
            ExcelHelper.MergeCellsHorizontalAligment(sheet, 30, 9 + (sumPerSubtype.Sum(x => x)) * 2, 34, 9 + (sumPerSubtype.Sum(x => x)) * 2, -4108);
            ExcelHelper.MergeCellsHorizontalAligment(sheet, 30, 9 + (sumPerSubtype.Sum(x => x)) * 2 + 1, 34, 9 + (sumPerSubtype.Sum(x => x)) * 2 + 1, -4108);
            ExcelHelper.MergeCellsHorizontalAligment(sheet, 35, 9 + (sumPerSubtype.Sum(x => x)) * 2, 37, 9 + (sumPerSubtype.Sum(x => x)) * 2, -4152);
            ExcelHelper.MergeCellsHorizontalAligment(sheet, 35, 9 + (sumPerSubtype.Sum(x => x)) * 2 + 1, 37, 9 + (sumPerSubtype.Sum(x => x)) * 2 + 1, -4152);
            // Template formatting below the totals is cleared down to row 10000, and the check
            // skips this when the totals already reach that row.
            if (9 + (sumPerSubtype.Sum(x => x)) * 2 + 1 < 10000)
                ExcelHelper.ClearFormats(sheet, 9 + (sumPerSubtype.Sum(x => x)) * 2 + 2, 1, 10000, 38);
            // Rows 7–8 repeat the opening and closing totals in the header, in the same columns 14
            // and 35 used by the totals row.
            ExcelHelper.SetCell(sheet, 7, 14, string.Format("{0:0.00}", (ClosedStartSum))); //По заведению суммы начального остатка
            ExcelHelper.SetCell(sheet, 8, 14, string.Format("{0:0}",ClosedStartCount)); //По заведению кол-во начального остатка
            ExcelHelper.SetCell(sheet, 7, 35, string.Format("{0:0.00}", (ClosedEndSum))); //По заведению суммы конечного остатка
            ExcelHelper.SetCell(sheet, 8, 35, string.Format("{0:0}", ClosedEndCount)); //По заведению кол-во конечного остатка
            ExcelHelper.SetCell(sheet, 9 + (sumPerSubtype.Sum(x=>x)) * 2, 14, string.Format("{0:0.00}", (ClosedStartSum))); //Итого суммы начального остатка
            ExcelHelper.SetCell(sheet, 9 + (sumPerSubtype.Sum(x => x)) * 2 + 1, 14, string.Format("{0:0}", ClosedStartCount)); //Итого кол-во начального остатка
            ExcelHelper.SetCell(sheet, 9 + (sumPerSubtype.Sum(x => x)) * 2, 23, string.Format("{0:0.00}", (RecieptSum))); //Итого суммы прихода
            ExcelHelper.SetCell(sheet, 9 + (sumPerSubtype.Sum(x => x)) * 2 + 1, 23, string.Format("{0:0}", RecieptCount)); //Итого кол-во прихода
            ExcelHelper.SetCell(sheet, 9 + (sumPerSubtype.Sum(x => x)) * 2, 30, string.Format("{0:0.00}", (WriteOffSum))); //Итого суммы списания
            ExcelHelper.SetCell(sheet, 9 + (sumPerSubtype.Sum(x => x)) * 2 + 1, 30, string.Format("{0:0}", WriteOffCount)); //Итого кол-во списания
            ExcelHelper.SetCell(sheet, 9 + (sumPerSubtype.Sum(x => x)) * 2, 35, string.Format("{0:0.00}", (ClosedEndSum))); //Итого суммы конечного остатка
            ExcelHelper.SetCell(sheet, 9 + (sumPerSubtype.Sum(x => x)) * 2 + 1, 35, string.Format("{0:0}", ClosedEndCount)); //Итого кол-во конечного остатка

            ExcelHelper.MakeTableAtRange(sheet, 9, 1, sumPerSubtype.Sum(x => x) * 2 + 9 - 1, 38, false, true);

            // A subtype's first row is 9 plus two rows for every line of the earlier subtypes, so
            // counts 4 and 1 put the second subtype at row 17. Columns 1–6 are then merged over
            // all 2n rows of the section, which for the first subtype means rows 9–16.
            for (int i = 0; i < subTypesList.Count; i++)
            {
                int rowa = 9;
                for (int w = 0; w < i; w++)
                {
                    rowa = rowa + (sumPerSubtype[w] * 2);

                    if (sumPerSubtype[w] == 0)
                    {
                        rowa = rowa + 2;
                    }

                }
                if (sumPerSubtype[i] != 0)
                {
                    ExcelHelper.MergeCells(sheet, 1, rowa, 6, rowa + ((sumPerSubtype[i] - 1) * 2)+1);
                }
                else
                {
                    ExcelHelper.MergeCells(sheet, 1, rowa, 6, rowa + (sumPerSubtype[i] * 2));
                }

                // The label is read by position from isAllowedDict, whose keys were added in
                // subTypesList order.
                ExcelHelper.SetCell(sheet, rowa, 1, isAllowedDict.ElementAt(i).Key);
            }

            // Row 11+2n is the first row after the totals pair, so every row from there to the end
            // of the sheet is deleted.
            ExcelHelper.DeleteRows(sheet, 3 + 8 + (sumPerSubtype.Sum(x => x)) * 2, 0, ((Worksheet)sheet).Rows.Count, ((Worksheet)sheet).Columns.Count);
            // The reference style saved before the template opened is put back on the application
            // before release.
            if (saveApplicationReferenceStyle != null) ((Application)wb).ReferenceStyle = (XlReferenceStyle)saveApplicationReferenceStyle;
            ExcelHelper.ReleaseExcel(wb, wrkbk, null, null);
        }
            #endregion
        }
}
