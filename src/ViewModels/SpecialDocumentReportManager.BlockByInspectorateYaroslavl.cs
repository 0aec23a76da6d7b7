/*
 * Regroups per-subtype movement data (start-of-period remains, receipts, issues and end-of-period
 * remains) into row groups matched by series and number range. It then writes them into an Excel
 * template, one row block per subtype that is allowed for issue. The first stage fills Summator
 * and marks each matched source item through its IsAdd flag, so later passes over the same item
 * lists skip it. The order of these passes therefore decides which group an item lands in. The
 * second stage sizes a 23-column value array from per-subtype row counts, fills it, merges the
 * subtype name and code cells, and writes a totals row and a footer below the data.
 */
using System;
using System.Linq;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.UI.Common.ViewModels;
using Excel = Microsoft.Office.Interop.Excel;
using System.Collections.Generic;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
	public static partial class SpecialDocumentReportManager
    {
        /// <summary>
        /// Flattens every input table into Summator groups, each seeded by one item and holding the
        /// matching receipts, issues and end remains. It then lays the groups out from sheet row 8
        /// and restores the workbook's reference style before releasing Excel. Input items are
        /// mutated through IsAdd.
        /// </summary>
        public static void PrintReportSpecialDocumentBlockByInspectorateYaroslavl(Inspectorate inspectorate, List<TableForReportMoving> list, DateTime startDate, DateTime endDate)
        {
            // Holds the regrouped rows; each entry becomes one or more sheet rows, as many as its
            // longest list.
            List<TableForReportMoving> Summator = new List<TableForReportMoving>();
            foreach (var item in list)
            {
                // Each start-of-period block seeds its own group, and receipts, issues and end
                // remains are attached to it by range.
                foreach (var itemList in item.RemainsOnStartDay.ToList())
                {
                    // All four lists are created empty, so the later Count checks and indexing
                    // never meet a null list.
                    TableForReportMoving tableForReportMoving = new TableForReportMoving();
                    tableForReportMoving.RemainsOnStartDay = new List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView>();
                    tableForReportMoving.RemainsOnEndDay = new List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView>();
                    tableForReportMoving.GaveSpecialDocumentBlock = new List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView>();
                    tableForReportMoving.ReceptSpecialDocumentBlock = new List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView>();

                    tableForReportMoving.RemainsOnStartDay.Add(itemList);
                    tableForReportMoving.SubtypeId = item.SubtypeId;
                    tableForReportMoving.SubtypeName = item.SubtypeName;
                    tableForReportMoving.ItemAnaliticCode = item.ItemAnaliticCode;

                    // A receipt matches when it has the same subtype and series and its range lies
                    // inside the start block. For start 100–200, a receipt of 120–150 matches, but
                    // 150–250 does not.
                    List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView> itemReceipt = item.ReceptSpecialDocumentBlock.Where(x => x.Subtype_Id == tableForReportMoving.SubtypeId && x.Serie == itemList.Serie 
                        && x.Number >= itemList.Number && x.EndNumber <= itemList.EndNumber).ToList();
                    tableForReportMoving.ReceptSpecialDocumentBlock = itemReceipt;

                    // Marked items are skipped by the unmatched-receipt pass below; an item inside
                    // two overlapping start blocks is still attached to both groups.
                    foreach (var itemReceptSpecDoc in itemReceipt)
                    {
                        itemReceptSpecDoc.IsAdd = true;
                    }

                    List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView> itemGave = item.GaveSpecialDocumentBlock.Where(x => x.Subtype_Id == tableForReportMoving.SubtypeId && x.Serie == itemList.Serie
                    && x.Number >= itemList.Number && x.EndNumber <= itemList.EndNumber).ToList();
                    tableForReportMoving.GaveSpecialDocumentBlock = itemGave;

                    foreach (var itemGaveSpecDoc in itemGave)
                    {
                        itemGaveSpecDoc.IsAdd = true;
                    }

                    // Takes end remains inside the start block's range, or ending at the same
                    // number even when they begin earlier. For start 100–200, both 150–180 and
                    // 50–200 match, but 150–250 does not.
                    List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView> itemStartDay = item.RemainsOnEndDay.Where(x => x.Subtype_Id == tableForReportMoving.SubtypeId && x.Serie == itemList.Serie
                        && ((x.Number >= itemList.Number && x.EndNumber <= itemList.EndNumber) || (x.EndNumber == itemList.EndNumber && x.EndNumber <= itemList.EndNumber) || (x.Number == itemList.Number && x.EndNumber <= itemList.EndNumber))).ToList();
                    tableForReportMoving.RemainsOnEndDay = itemStartDay;

                    foreach (var itemRest in itemStartDay)
                    {
                        itemRest.IsAdd = true;
                    }
                    Summator.Add(tableForReportMoving);
                }

                // Receipts not claimed by any start block seed their own group, and issues and end
                // remains are matched against the receipt's range in the same way.
                foreach (var itemList in item.ReceptSpecialDocumentBlock.Where(x => x.IsAdd == false).ToList())
                {
                    TableForReportMoving tableForReportMoving1 = new TableForReportMoving();
                    tableForReportMoving1.RemainsOnStartDay = new List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView>();
                    tableForReportMoving1.RemainsOnEndDay = new List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView>();
                    tableForReportMoving1.GaveSpecialDocumentBlock = new List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView>();
                    tableForReportMoving1.ReceptSpecialDocumentBlock = new List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView>();

                    tableForReportMoving1.ReceptSpecialDocumentBlock.Add(itemList);
                    tableForReportMoving1.SubtypeId = item.SubtypeId;
                    tableForReportMoving1.SubtypeName = item.SubtypeName;
                    tableForReportMoving1.ItemAnaliticCode = item.ItemAnaliticCode;

                    List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView> itemGave = item.GaveSpecialDocumentBlock.Where(x => x.Subtype_Id == tableForReportMoving1.SubtypeId && x.Serie == itemList.Serie
                    && x.Number >= itemList.Number && x.EndNumber <= itemList.EndNumber).ToList();
                    tableForReportMoving1.GaveSpecialDocumentBlock = itemGave;

                    foreach (var itemGaveSpecDoc in itemGave)
                    {
                        itemGaveSpecDoc.IsAdd = true;
                    }

                    List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView> itemStartDay = item.RemainsOnEndDay.Where(x => x.Subtype_Id == tableForReportMoving1.SubtypeId && x.Serie == itemList.Serie
                        && ((x.Number >= itemList.Number && x.EndNumber <= itemList.EndNumber) || (x.EndNumber == itemList.EndNumber && x.EndNumber <= itemList.EndNumber) || (x.Number == itemList.Number && x.EndNumber <= itemList.EndNumber))).ToList();
                    tableForReportMoving1.RemainsOnEndDay = itemStartDay;

                    foreach (var itemRest in itemStartDay)
                    {
                        itemRest.IsAdd = true;
                    }
                    Summator.Add(tableForReportMoving1);
                }

                // Issues still unmarked after both passes form single-item groups with no further
                // matching.
                foreach (var itemList in item.GaveSpecialDocumentBlock.Where(x => x.IsAdd == false).ToList())
                {
                    TableForReportMoving tableForReportMoving2 = new TableForReportMoving();
                    tableForReportMoving2.RemainsOnStartDay = new List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView>();
                    tableForReportMoving2.RemainsOnEndDay = new List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView>();
                    tableForReportMoving2.GaveSpecialDocumentBlock = new List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView>();
                    tableForReportMoving2.ReceptSpecialDocumentBlock = new List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView>();

                    tableForReportMoving2.GaveSpecialDocumentBlock.Add(itemList);
                    tableForReportMoving2.SubtypeId = item.SubtypeId;
                    tableForReportMoving2.SubtypeName = item.SubtypeName;
                    tableForReportMoving2.ItemAnaliticCode = item.ItemAnaliticCode;

                    Summator.Add(tableForReportMoving2);
                }

                // End remains still unmarked form single-item groups; this pass must run last so
                // that earlier matches have set IsAdd.
                foreach (var itemList in item.RemainsOnEndDay.Where(x => x.IsAdd == false).ToList())
                {
                    TableForReportMoving tableForReportMoving3 = new TableForReportMoving();
                    tableForReportMoving3.RemainsOnStartDay = new List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView>();
                    tableForReportMoving3.RemainsOnEndDay = new List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView>();
                    tableForReportMoving3.GaveSpecialDocumentBlock = new List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView>();
                    tableForReportMoving3.ReceptSpecialDocumentBlock = new List<IS.DaldeNia.Core.Data.View.SpecialDocumentReportView>();

                    tableForReportMoving3.RemainsOnEndDay.Add(itemList);
                    tableForReportMoving3.SubtypeId = item.SubtypeId;
                    tableForReportMoving3.SubtypeName = item.SubtypeName;
                    tableForReportMoving3.ItemAnaliticCode = item.ItemAnaliticCode;

                    Summator.Add(tableForReportMoving3);
                }
            }

            // The current reference style is saved so it can be put back at the end, after the
            // template has been filled.
            object excel = ExcelHelper.OpenWorkbook();
            object refStyle = null;
            if (excel != null)
            {
                refStyle = ((Excel.Application)excel).ReferenceStyle;
            }

            // Loads the moving-by-block template into the opened Excel instance; all output goes
            // to its first sheet.
            var xlc = ExcelHelper.GetXlc(ReportTemplateConsts.ReportMovingSpecialDocumentByBlock, ref excel, true);
            var sheet = ExcelHelper.GetSheet(xlc, 1);


            // Heading in row 2, column 1; a null inspectorate means the report covers all
            // inspectorates.
            ExcelHelper.SetCell(sheet, 2, 1, String.Format("о движении спецпродукции c {0:dd.MM.yyyy} по {1:dd.MM.yyyy} по {2} ", startDate, endDate, (inspectorate != null) ? inspectorate.Name : "всем инспекциям"));

            // This name-ordered list fixes the order of the row blocks, the countRowsByType
            // entries and the dict entries. Groups whose subtype is not in it are never printed.
            var subtypes = new SubtypeDAO(new UnitOfWork(false))
                    .GetAll()
                    .Where (x=> x.IsAllowedIssue==true)
                    .OrderBy(x => x.Name).ToList();

            int countRows = 0;

            // Parallel to subtypes: entry k is the number of sheet rows used by subtype k.
            List<int> countRowsByType = new List<int>();

            foreach (var st in subtypes)
            {
                int countRowsByTypeSeries = 0;
                foreach (var item in Summator.Where(x => x.SubtypeId == st.Id).ToList())
                {
                    // A group's height is the longest of its four lists. For 1 start block, 3
                    // receipts and 2 issues the height is 3.
                    int countRowsManySeries = 0;
                    if (item.GaveSpecialDocumentBlock.Count > countRowsManySeries) { countRowsManySeries = item.GaveSpecialDocumentBlock.Count; }
                    if (item.ReceptSpecialDocumentBlock.Count > countRowsManySeries) { countRowsManySeries = item.ReceptSpecialDocumentBlock.Count; }
                    if (item.RemainsOnEndDay.Count > countRowsManySeries) { countRowsManySeries = item.RemainsOnEndDay.Count; }
                    if (item.RemainsOnStartDay.Count >= countRowsManySeries) { countRowsManySeries = item.RemainsOnStartDay.Count; }


                    countRowsByTypeSeries += countRowsManySeries;

                    if (countRowsByTypeSeries > 0)
                    {
                        countRows += countRowsByTypeSeries;
                    }
                    else
                    {
                        countRows += 1;
                    }
                }
                // A subtype with no groups still reserves one blank row so that its name appears
                // in the sheet.
                if (Summator.Where (x=> x.SubtypeId == st.Id).Count() == 0)
                {
                    countRowsByTypeSeries = 1;
                    countRows += countRowsByTypeSeries;
                }
                countRowsByType.Add(countRowsByTypeSeries);
            }


            // Recomputed as the plain sum of the per-subtype heights, replacing the value
            // accumulated in the loop above.
            countRows = countRowsByType.Sum(x => x);

            // Array index 0 and 1 columns stay empty here, because subtype name and code are
            // written later into merged cells. Index c maps to sheet column c+1.
            object[,] values = new object[countRowsByType.Sum(x => x), 23];
            int temp = 0;
            int position = 0;

            // Maps subtype name to analytic code, using an empty string when there is no code;
            // insertion order follows subtypes and is read back by position with ElementAt. A
            // repeated name makes Add throw.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // Running totals across all subtypes for the totals row and the two balance lines.
            decimal sumAllStart = 0;
            decimal sumAllEnd = 0;

            decimal countRemainStart = 0;
            decimal countRemainEnd = 0;

            decimal countGiveAll = 0;
            decimal sumGiveAll = 0;

            decimal countReceptAll = 0;
            decimal sumReceptAll = 0;

            decimal countWriteOffAll = 0;


            foreach (var type in subtypes)
            {
                dict.Add(type.Name, type.ItemAnaliticCode != null ? type.ItemAnaliticCode : "");
                foreach (var item in Summator.Where(x => x.SubtypeId == type.Id))
                {
                    // A zero height occurs only when a subtype has groups and every list in them
                    // is empty; one row is skipped without writing.
                    if (countRowsByType[temp] == 0)
                    { position += 1; }
                    else
                    {
                        // The loop runs up to the whole subtype's height, but position advances
                        // only when this group has data at index i. With group heights 1 and 2
                        // (total 3), the first group fills one row and the second fills two.
                        for (int i = 0; i < countRowsByType[temp]; i++)
                        {
                            bool flag = false;
                            if (item.RemainsOnStartDay.Count > i)
                            {
                                values[position, 2] = item.RemainsOnStartDay[i].Serie;
                                // Numbers are written as six-digit text, so 42 becomes "000042".
                                values[position, 3] = item.RemainsOnStartDay[i].Number.ToString().PadLeft(6, '0');
                                values[position, 4] = item.RemainsOnStartDay[i].EndNumber.ToString().PadLeft(6, '0');
                                values[position, 5] = item.RemainsOnStartDay[i].Count;
                                // Sum is written as text with two decimals, while Count stays a
                                // number in the cell.
                                values[position, 6] = String.Format("{0:0.00}", item.RemainsOnStartDay[i].Sum);

                                // A null Sum or Count adds zero to the totals.
                                sumAllStart += item.RemainsOnStartDay[i].Sum.GetValueOrDefault();
                                countRemainStart += item.RemainsOnStartDay[i].Count.GetValueOrDefault();

                                flag = true;
                            }
                            if (item.ReceptSpecialDocumentBlock.Count > i)
                            {
                                values[position, 7] = item.ReceptSpecialDocumentBlock[i].Serie;
                                values[position, 8] = item.ReceptSpecialDocumentBlock[i].Number.ToString().PadLeft(6, '0');
                                values[position, 9] = item.ReceptSpecialDocumentBlock[i].EndNumber.ToString().PadLeft(6, '0');
                                values[position, 10] = item.ReceptSpecialDocumentBlock[i].Count;
                                values[position, 11] = String.Format("{0:0.00}", item.ReceptSpecialDocumentBlock[i].Sum);

                                sumReceptAll += item.ReceptSpecialDocumentBlock[i].Sum.GetValueOrDefault();
                                countReceptAll += item.ReceptSpecialDocumentBlock[i].Count.GetValueOrDefault();

                                flag = true;
                            }
                            if (item.GaveSpecialDocumentBlock.Count > i)
                            {
                                values[position, 12] = item.GaveSpecialDocumentBlock[i].Serie;
                                values[position, 13] = item.GaveSpecialDocumentBlock[i].Number.ToString().PadLeft(6, '0');
                                values[position, 14] = item.GaveSpecialDocumentBlock[i].EndNumber.ToString().PadLeft(6, '0');
                                values[position, 15] = item.GaveSpecialDocumentBlock[i].Count;
                                // Write-off exists only in the issue section, which is why this
                                // section is one column wider than the others.
                                values[position, 16] = item.GaveSpecialDocumentBlock[i].WriteOff;
                                values[position, 17] = String.Format("{0:0.00}", item.GaveSpecialDocumentBlock[i].Sum);

                                sumGiveAll += item.GaveSpecialDocumentBlock[i].Sum.GetValueOrDefault();
                                countGiveAll += item.GaveSpecialDocumentBlock[i].Count.GetValueOrDefault();

                                flag = true;

                                countWriteOffAll += item.GaveSpecialDocumentBlock[i].WriteOff;

                            }
                            if (item.RemainsOnEndDay.Count > i)
                            {
                                values[position, 18] = item.RemainsOnEndDay[i].Serie;
                                values[position, 19] = item.RemainsOnEndDay[i].Number.ToString().PadLeft(6, '0');
                                values[position, 20] = item.RemainsOnEndDay[i].EndNumber.ToString().PadLeft(6, '0');
                                values[position, 21] = item.RemainsOnEndDay[i].Count;
                                values[position, 22] = String.Format("{0:0.00}", item.RemainsOnEndDay[i].Sum);

                                sumAllEnd += item.RemainsOnEndDay[i].Sum.GetValueOrDefault();
                                countRemainEnd += item.RemainsOnEndDay[i].Count.GetValueOrDefault();

                                flag = true;
                            }

                            if (flag == true) { position += 1; }
                        }
                    }
                }
                // An empty subtype writes an empty string to reserve its row, matching the one row
                // counted for it earlier.
                if (Summator.Where(x => x.SubtypeId == type.Id).Count() == 0)
                {
                    values[position, 12] = "";
                    position += 1;
                }
                // Keeps the countRowsByType index in step with the subtypes loop.
                temp += 1;
            }

            // Data fills rows 8 through countRows+7, so for countRows 5 that is rows 8–12.
            ExcelHelper.SetCellValues(sheet, 8, 1, countRows + 8 - 1, 23, values);
            // The table range reaches one row further, to row countRows+8, which becomes the
            // totals row.
            ExcelHelper.MakeTableAtRange(sheet, 8, 1, countRows + 8, 23);

            for (int j = 0; j < subtypes.Count; j++)
            {
                // First sheet row of subtype j: 8 plus the heights of earlier subtypes, with one
                // more row for each zero height. For heights 2, 1 and 3, subtype 2 starts at row
                // 11.
                int nextCounter = 8;
                for (int j1 = 0; j1 < j; j1++)
                {
                    nextCounter += countRowsByType[j1];
                    if (countRowsByType[j1] == 0) { nextCounter += 1; }
                }
                // Name and code columns are merged over the subtype's rows; a zero height merges
                // just its single skipped row.
                if (countRowsByType[j] != 0)
                {
                    ExcelHelper.MergeCells(sheet, 1, nextCounter, 1, nextCounter + countRowsByType[j] - 1);
                    ExcelHelper.MergeCells(sheet, 2, nextCounter, 2, nextCounter + countRowsByType[j] - 1);
                }
                else
                {
                    ExcelHelper.MergeCells(sheet, 1, nextCounter, 1, nextCounter + countRowsByType[j]);
                    ExcelHelper.MergeCells(sheet, 2, nextCounter, 2, nextCounter + countRowsByType[j]);
                }
                // The name and code go into the top cell of the merged range, taken by position j
                // from dict, which matches the subtypes order.
                ExcelHelper.SetCell(sheet, nextCounter, 1, dict.ElementAt(j).Key);
                ExcelHelper.SetCell(sheet, nextCounter, 2, dict.ElementAt(j).Value);
            }
            // Row 4 across all 23 columns carries the opening balance, summed from every start
            // block printed.
            ExcelHelper.MergeCells(sheet, 1, 4, 23, 4);
            ExcelHelper.SetCell(sheet, 4, 1, String.Format("Общая сумма спецпродукции (входящее сальдо) на {0:dd.MM.yyyy} : {1:0.00}", startDate, sumAllStart));

            // Totals sit right under the data in 1-based sheet columns, one to the right of the
            // array index: array index 5 (start count) is column 6, array index 6 is column 7.
            ExcelHelper.MergeCells(sheet, 1, 8 + countRows, 2, 8 + countRows);
            ExcelHelper.SetCell(sheet, 8 + countRows, 1, "Итого за период:");

            ExcelHelper.SetCell(sheet, 8 + countRows, 6, String.Format("{0:0}", countRemainStart));
            ExcelHelper.SetCell(sheet, 8 + countRows, 7, String.Format("{0:0.00}", sumAllStart));

            ExcelHelper.SetCell(sheet, 8 + countRows, 11, String.Format("{0:0}", countReceptAll));
            ExcelHelper.SetCell(sheet, 8 + countRows, 12, String.Format("{0:0.00}", sumReceptAll));

            ExcelHelper.SetCell(sheet, 8 + countRows, 16, String.Format("{0:0}", countGiveAll));
            // The write-off total is printed as a whole number next to the issued count and sum.
            ExcelHelper.SetCell(sheet, 8 + countRows, 17, String.Format("{0:0}", countWriteOffAll));
            ExcelHelper.SetCell(sheet, 8 + countRows, 18, String.Format("{0:0.00}", sumGiveAll));

            ExcelHelper.SetCell(sheet, 8 + countRows, 22, String.Format("{0:0}", countRemainEnd));
            ExcelHelper.SetCell(sheet, 8 + countRows, 23, String.Format("{0:0.00}", sumAllEnd));



            // The closing balance is two rows below the totals, the signature lines four rows
            // below, and the date blanks six rows below.
            ExcelHelper.MergeCells(sheet, 1, 8 + countRows + 2, 23, 8 + countRows + 2);
            ExcelHelper.SetCell(sheet, 8 + countRows + 2, 1, String.Format("Общая сумма спецпродукции (исходящее сальдо) на {0:dd.MM.yyyy} : {1:0.00}", endDate, sumAllEnd));

            ExcelHelper.MergeCells(sheet, 3, 8 + countRows + 4, 10, 8 + countRows + 4);
            ExcelHelper.SetCell(sheet, 8 + countRows + 4, 3, "Отчет сдал _______________________  ");

            ExcelHelper.MergeCells(sheet, 13, 8 + countRows + 4, 23, 8 + countRows + 4);
            ExcelHelper.SetCell(sheet, 8 + countRows + 4, 13, "Отчет принял _______________________  ");

            ExcelHelper.MergeCells(sheet, 5, 8 + countRows + 6, 10, 8 + countRows + 6);
            ExcelHelper.SetCell(sheet, 8 + countRows + 6, 5, "\"____\"  _______ 20____г.");

            ExcelHelper.MergeCells(sheet, 15, 8 + countRows + 6, 23, 8 + countRows + 6);
            ExcelHelper.SetCell(sheet, 8 + countRows + 6, 15, "\"____\"  _______ 20____г.");

            // Restores the reference style read before the template was loaded, if one was read.
            if (refStyle != null)
            {
                ((Excel.Application)excel).ReferenceStyle = (Excel.XlReferenceStyle)refStyle;
            }

            // Releases the Excel application and the workbook objects obtained above; nothing on
            // the sheet may be touched after this call.
            ExcelHelper.ReleaseExcel(excel, xlc);
        }
    }
}
