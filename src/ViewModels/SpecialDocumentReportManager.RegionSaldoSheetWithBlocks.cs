/*
 * Builds a turnover-balance sheet of special-document blocks by series and number range, for the
 * inspectorates of one region or of all regions, and fills it through Excel automation. Block data
 * are fetched per inspectorate and merged by subtype. Each opening remainder, receipt, write-off
 * and closing remainder is then regrouped into records whose number ranges nest, so a block is not
 * listed twice. Each record becomes pairs of sheet rows, sum above quantity, packed into one array
 * that is written from row 9 in a single call. A totals pair, subtype label merges and the removal
 * of leftover template rows follow, and Excel's reference style is read on open and put back
 * before release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.SpecialDocument.Views;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.DAL.Common.ViewModels;
using IS.DaldeNia.Platform.DAL.Common.Managment;
using IS.DaldeNia.Platform.BLL.Common.Managment;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Core.Data.View;
using DevExpress.XtraEditors;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public static partial class SpecialDocumentReportManager
    {
        /// <summary>
        /// Печать пооперационной оборотно-сальдовой ведомости (в разрезе ИФНС) для СН.с учетом блоков
        /// </summary>
        /// <param name="startDate">Дата от</param>
        /// <param name="endDate">Дата до</param>
        /// <param name="templatesType">Тип печати(xls/ods)</param>
        /// <param name="regionCode">РегионCode(null - по умолчанию!)</param>
        public static void PrintReportSpecialDocumentCircularSaldoSheetRegionWithBlocks(DateTime startDate, DateTime endDate, string templatesType, byte? regionCode = null)
        {
            // Template type "2" is refused with a message before any data is loaded; every other
            // value goes on to the Excel path.
            if (templatesType == "2")
            {
                MdiManager.ShowMessage(PrintTypeConsts.UnsupportedOpenOffice, "Внимание!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // tListTable ends up holding one TableForReportMoving per subtype, whose block lists
            // grow as each inspectorate is merged in.
            List<TableForReportMoving> tListTable = new List<TableForReportMoving>();
            List<Inspectorate> tListRegion = new List<Inspectorate>();

            // Without a regionCode every inspectorate except the zero one is loaded; with a code,
            // the same query is narrowed by it.
            if (!regionCode.HasValue)
                tListRegion = (new InspectorateDAO(new UnitOfWork())).GetAllWithoutZeroInspectorate();
            else
                tListRegion = (new InspectorateDAO(new UnitOfWork())).GetAllWithoutZeroInspectorate(regionCode);

            foreach (var item in tListRegion)
            {
                // Each inspectorate gets its own query on a new UnitOfWork, always with false as
                // the last argument.
                List<TableForReportMoving> tList = new SpecialDocumentReportDAO(new UnitOfWork()).ReportSpecialDocumentBlockByInspectorate(item.Id, startDate, endDate, false);

                // The first non-empty result becomes the accumulator itself, so later
                // inspectorates append into the first inspectorate's objects; an empty result
                // leaves the count at zero, and the next result is taken the same way.
                if (tListTable.Count == 0)
                {
                    tListTable = tList;
                }
                else
                {
                    foreach (TableForReportMoving tTable in tList)
                    {
                        // A later inspectorate's table is matched to the accumulator by SubtypeId
                        // and its four lists are appended, so each subtype keeps one table with
                        // blocks from every inspectorate.
                        TableForReportMoving tSubTableFirstInList = tListTable.Where(x => x.SubtypeId == tTable.SubtypeId).FirstOrDefault();
                        tSubTableFirstInList.GaveSpecialDocumentBlock.AddRange(tTable.GaveSpecialDocumentBlock);
                        tSubTableFirstInList.ReceptSpecialDocumentBlock.AddRange(tTable.ReceptSpecialDocumentBlock);
                        tSubTableFirstInList.RemainsOnEndDay.AddRange(tTable.RemainsOnEndDay);
                        tSubTableFirstInList.RemainsOnStartDay.AddRange(tTable.RemainsOnStartDay);
                    }
                }
            }

            // tList1 receives the regrouped records: each holds one anchor block plus the blocks
            // whose number range falls inside the anchor's range.
            List<TableForReportMoving> tList1 = new List<TableForReportMoving>();

            //Сопоставляем в каждой таблице остатки и приход и расход со склавшимся остатком в остальных, чтобы записи не было продублировано и некорректно посчиталось пооперационно
            foreach (var tTable in tListTable)
            {
                // Opening remainders are the first anchors. Example: opening 1–100, write-off 1–30
                // and closing 31–100 in one series form one record, since 1 ≥ 1 and 30 ≤ 100 for
                // the write-off, and 31 ≥ 1 and 100 ≤ 100 for the closing block.
                foreach (var item in tTable.RemainsOnStartDay)
                {
                    TableForReportMoving tNewTable = new TableForReportMoving();
                    tNewTable.RemainsOnStartDay = new List<SpecialDocumentReportView>();
                    tNewTable.RemainsOnEndDay = new List<SpecialDocumentReportView>();
                    tNewTable.GaveSpecialDocumentBlock = new List<SpecialDocumentReportView>();
                    tNewTable.ReceptSpecialDocumentBlock = new List<SpecialDocumentReportView>();

                    tNewTable.RemainsOnStartDay.Add(item);

                    tNewTable.SubtypeId = tTable.SubtypeId;
                    tNewTable.SubtypeName = tTable.SubtypeName;
                    tNewTable.ItemAnaliticCode = tTable.ItemAnaliticCode;

                    // A receipt joins this anchor only when subtype and series match and its whole
                    // range lies inside the anchor's range; IsAdd marks it so the later pass for
                    // unmatched receipts leaves it out.
                    List<SpecialDocumentReportView> tReceptSpecialDocumentReports = tTable.ReceptSpecialDocumentBlock.Where(x => x.Subtype_Id == tNewTable.SubtypeId && x.Serie == item.Serie && x.Number >= item.Number && x.EndNumber <= item.EndNumber).ToList();
                    tNewTable.ReceptSpecialDocumentBlock = tReceptSpecialDocumentReports;
                    foreach(var x in tReceptSpecialDocumentReports)
                    {
                        x.IsAdd = true;
                    }
                    
                    // Write-offs follow the same containment rule and are flagged the same way.
                    List<SpecialDocumentReportView> tGaveReportSpecialDocumentViews = tTable.GaveSpecialDocumentBlock.Where(x => x.Subtype_Id == tNewTable.SubtypeId && x.Serie == item.Serie && x.Number >= item.Number && x.EndNumber <= item.EndNumber).ToList();
                    tNewTable.GaveSpecialDocumentBlock = tGaveReportSpecialDocumentViews;
                    foreach(var x in tGaveReportSpecialDocumentViews)
                    {
                        x.IsAdd = true;
                    }

                    // Closing remainders match more loosely: a block that shares the anchor's
                    // start or end number passes even when its other bound lies outside. Example:
                    // for anchor 11–50, closing block 5–50 passes because its EndNumber equals 50,
                    // although 5 < 11.
                    List<SpecialDocumentReportView> tRemainsOnEndDayReports = tTable.RemainsOnEndDay.Where(x => x.Subtype_Id == tNewTable.SubtypeId && x.Serie == item.Serie && (x.Number >= item.Number || x.EndNumber == item.EndNumber) && (x.EndNumber <= item.EndNumber || x.Number == item.Number)).ToList();
                    tNewTable.RemainsOnEndDay = tRemainsOnEndDayReports;
                    foreach(var x in tRemainsOnEndDayReports)
                    {
                        x.IsAdd = true;
                    }

                    tList1.Add(tNewTable);
                }

                // Receipts still unflagged become anchors of their own; the ToList snapshot is
                // taken after the opening pass has set IsAdd.
                foreach (var item in tTable.ReceptSpecialDocumentBlock.Where(x => !x.IsAdd).ToList())
                {
                    TableForReportMoving tNewTable = new TableForReportMoving();
                    tNewTable.RemainsOnStartDay = new List<SpecialDocumentReportView>();
                    tNewTable.RemainsOnEndDay = new List<SpecialDocumentReportView>();
                    tNewTable.GaveSpecialDocumentBlock = new List<SpecialDocumentReportView>();
                    tNewTable.ReceptSpecialDocumentBlock = new List<SpecialDocumentReportView>();

                    tNewTable.ReceptSpecialDocumentBlock.Add(item);

                    tNewTable.SubtypeId = tTable.SubtypeId;
                    tNewTable.SubtypeName = tTable.SubtypeName;
                    tNewTable.ItemAnaliticCode = tTable.ItemAnaliticCode;

                    // Write-offs and closing remainders inside the receipt's range are attached by
                    // strict containment on both bounds and flagged, so the two passes below skip
                    // them.
                    List<SpecialDocumentReportView> tReceptSpecialDocumentReports = tTable.GaveSpecialDocumentBlock.Where(x => x.Subtype_Id == tNewTable.SubtypeId && x.Serie == item.Serie && x.Number >= item.Number && x.EndNumber <= item.EndNumber).ToList();
                    tNewTable.GaveSpecialDocumentBlock = tReceptSpecialDocumentReports;
                    foreach (var x in tReceptSpecialDocumentReports)
                    {
                        x.IsAdd = true;
                    }
                    
                    List<SpecialDocumentReportView> tRemainsOnEndDayReports = tTable.RemainsOnEndDay.Where(x => x.Subtype_Id == tNewTable.SubtypeId && x.Serie == item.Serie && x.Number >= item.Number && x.EndNumber <= item.EndNumber).ToList();
                    tNewTable.RemainsOnEndDay = tRemainsOnEndDayReports;
                    foreach (var x in tRemainsOnEndDayReports)
                    {
                        x.IsAdd = true;
                    }

                    tList1.Add(tNewTable);
                }

                // Write-offs still unflagged after both anchor passes each get a record of their
                // own, with nothing nested in it.
                foreach (var item in tTable.GaveSpecialDocumentBlock.Where(x => !x.IsAdd).ToList())
                {
                    TableForReportMoving tNewTable = new TableForReportMoving();
                    tNewTable.RemainsOnStartDay = new List<SpecialDocumentReportView>();
                    tNewTable.RemainsOnEndDay = new List<SpecialDocumentReportView>();
                    tNewTable.GaveSpecialDocumentBlock = new List<SpecialDocumentReportView>();
                    tNewTable.ReceptSpecialDocumentBlock = new List<SpecialDocumentReportView>();

                    tNewTable.GaveSpecialDocumentBlock.Add(item);
                    tNewTable.SubtypeId = tTable.SubtypeId;
                    tNewTable.SubtypeName = tTable.SubtypeName;
                    tNewTable.ItemAnaliticCode = tTable.ItemAnaliticCode;

                    tList1.Add(tNewTable);
                }

                // Closing remainders that matched no anchor are likewise put one per record.
                foreach (var item in tTable.RemainsOnEndDay.Where(x => !x.IsAdd).ToList())
                {
                    TableForReportMoving tNewTable = new TableForReportMoving();
                    tNewTable.RemainsOnStartDay = new List<SpecialDocumentReportView>();
                    tNewTable.RemainsOnEndDay = new List<SpecialDocumentReportView>();
                    tNewTable.GaveSpecialDocumentBlock = new List<SpecialDocumentReportView>();
                    tNewTable.ReceptSpecialDocumentBlock = new List<SpecialDocumentReportView>();

                    tNewTable.RemainsOnEndDay.Add(item);
                    tNewTable.SubtypeId = tTable.SubtypeId;
                    tNewTable.SubtypeName = tTable.SubtypeName;
                    tNewTable.ItemAnaliticCode = tTable.ItemAnaliticCode;

                    tList1.Add(tNewTable);
                }
            }

            Object xlApp = null;
            Object xlsheets = null;
            Object xlSheet1 = null;
            Object oldReferenceStyle = null;

            // The reference style is read only when an application object came back, so the
            // restore before release is skipped otherwise.
            xlApp = ExcelHelper.OpenWorkbook();
            if (xlApp != null)
            {
                oldReferenceStyle = ((Microsoft.Office.Interop.Excel.Application)xlApp).ReferenceStyle;
            }
            // GetXlc opens the report template; the sheets object it returns is released together
            // with xlApp at the end.
            xlsheets = ExcelHelper.GetXlc(ReportTemplateConsts.ReportSpecialDocumentCircularSaldoSheetWithBlocks, ref xlApp, true);

            #region Параметры листа

            xlSheet1 = ExcelHelper.GetSheet(xlsheets, 1);

            // Cell A1 receives the long print name of the zero inspectorate, picked by regionCode
            // when one was given.
            if (!regionCode.HasValue)
                ExcelHelper.SetCell(xlSheet1, 1, 1, (new InspectorateDAO(new UnitOfWork())).GetZeroInspectorate().LongPrintName); //Управление
            else
                ExcelHelper.SetCell(xlSheet1, 1, 1, (new InspectorateDAO(new UnitOfWork())).GetZeroInspectorate(regionCode).LongPrintName); //Управление

            ExcelHelper.SetCell(xlSheet1, 2, 1, string.Format("Оборотно-сальдовая ведомость по счету ____ за период c {0:dd.MM.yyyy} по {1:dd.MM.yyyy}",
                startDate, endDate)); //Подзаголовок

            #endregion


            #region Таблица

            // Only subtypes allowed for issue, in name order, become table sections; records of
            // any other SubtypeId are never written.
            List<Subtype> allSubtypes = (new SubtypeDAO(new UnitOfWork())).GetAll().Where(x => x.IsAllowedIssue).OrderBy(x => x.Name).ToList(); // Подтипы (по ним строим таблицу)
            int FullCounter = 0;

            List<int> CounterList = new List<int>();
            foreach (var item in allSubtypes)
            {
                // TempCounter counts the subtype's record slots, each record needing as many slots
                // as its longest list. Example: two records whose longest lists hold 3 and 1
                // blocks give 4 slots, later 8 sheet rows.
                int TempCounter = 0;
                foreach (TableForReportMoving table in tList1.Where(x => x.SubtypeId == item.Id).ToList())
                {
                    int Counter = 0;

                    if (table.GaveSpecialDocumentBlock.Count > Counter)
                        Counter = table.GaveSpecialDocumentBlock.Count;

                    if (table.ReceptSpecialDocumentBlock.Count > Counter)
                        Counter = table.ReceptSpecialDocumentBlock.Count;

                    if (table.RemainsOnEndDay.Count > Counter)
                        Counter = table.RemainsOnEndDay.Count;

                    if (table.RemainsOnStartDay.Count >= Counter)
                        Counter = table.RemainsOnStartDay.Count;

                    TempCounter += Counter;

                    if (TempCounter > 0)
                        FullCounter += TempCounter;
                    else
                        FullCounter++;
                }
                // A subtype with no records still reserves one slot, so its name and zero values
                // appear in the sheet.
                if (tList1.Where(x => x.SubtypeId == item.Id).ToList().Count == 0)
                {
                    TempCounter = 1;
                    FullCounter += TempCounter;
                }
                CounterList.Add(TempCounter);
            }

            // FullCounter is reset to the plain sum of CounterList; the array size, the data range
            // and the position of the totals all depend on this value.
            FullCounter = CounterList.Sum(x => x);

            // Each slot takes two array rows, sum first and quantity second, over 38 columns;
            // since the write starts at sheet column 1, array column c lands in sheet column c +
            // 1, so column 13 is sheet column 14, where the opening totals go.
            object[,] allValues = new object[CounterList.Sum(x => x)*2, 38];
            // Every slot is prefilled with its labels and zeros, so a slot that receives no block
            // still shows zeros; with no slots the array is empty and the loop does not run.
            for (int i = 0; i <= (((CounterList.Sum(x => x))-1)*2); i+=2)
            {
                //Сумма
                allValues[i, 6] = "Сумма";
                allValues[i + 1, 6] = "Кол-во";

                allValues[i + 1, 13] = string.Format("{0:0}", 0);
                allValues[i, 13] = string.Format("{0:0.00}",0);

                //В наличии на начало дня
                allValues[i + 1, 22] = string.Format("{0:0}", 0); //Кол-во
                allValues[i, 22] = string.Format("{0:0.00}", 0); //Сумма

                //Списание
                allValues[i + 1, 29] = string.Format("{0:0}", 0); //Кол-во
                allValues[i, 29] = string.Format("{0:0.00}", 0); //Сумма

                //Остаток на конец дня 
                allValues[i + 1, 34] = string.Format("{0:0}", 0);//Кол-во
                allValues[i, 34] = string.Format("{0:0.00}", 0);//Сумма
            }

            // iCounter walks CounterList in step with allSubtypes; Counter1 is the array row of
            // the next slot's sum row and moves by two.
            int iCounter = 0;
            int Counter1 = 0;
            // The count variables add up money sums and the qount variables add up quantities; a
            // null Sum or Count adds zero through GetValueOrDefault.
            decimal countRemainsOnStartDay = 0; //Остаток на начало блоков
            decimal countReceptSpecialDocumentBlock = 0; //Приход блоков
            decimal countGaveSpecialDocumentBlock = 0; //Списание (использовано) блоков
            decimal countRemainsOnEndDay = 0; // Остаток на конец
            decimal qountRemainsOnStartDay = 0;
            decimal qountReceptSpecialDocumentBlock = 0;
            decimal qountGaveSpecialDocumentBlock = 0;
            decimal qountRemainsOnEndDay = 0;
            decimal countWriteOff = 0;

            Dictionary<long, string> tMergeCells = new Dictionary<long, string>();

            foreach (var item in allSubtypes)
            {
                // tMergeCells keeps the subtype names in allSubtypes order for the label pass; Add
                // throws if two subtypes share an Id.
                tMergeCells.Add(item.Id, item.Name);
                foreach (TableForReportMoving table in tList1.Where(x => x.SubtypeId == item.Id).ToList())
                {
                    // The bound here is the whole subtype's slot count, not this record's own; it
                    // is at least this record's longest list, so every block is reached, and
                    // indexes past the record's lists leave IsFill false and use no rows.
                    if (CounterList[iCounter] == 0)
                    {
                        Counter1++;
                        Counter1++;
                    }
                    else
                    {
                        for (int i = 0; i < CounterList[iCounter]; i++)
                        {
                            bool IsFill = false;

                            //В наличии на начало дня
                            if (table.RemainsOnStartDay.Count > i)
                            {
                                // Receipts share the series and number columns with the opening
                                // remainder. When both exist at the same index, the opening
                                // range is kept and the receipt fills only its own count and sum.
                                allValues[Counter1 + 1, 10] = table.RemainsOnStartDay[i].Serie;
                                // Start and end numbers are zero-padded to six digits, so 42
                                // prints as 000042.
                                allValues[Counter1 + 1, 11] = table.RemainsOnStartDay[i].Number.ToString().PadLeft(6, '0');
                                allValues[Counter1 + 1, 12] = table.RemainsOnStartDay[i].EndNumber.ToString().PadLeft(6, '0');
                                allValues[Counter1 + 1, 13] = table.RemainsOnStartDay[i].Count;
                                allValues[Counter1, 13] = string.Format("{0:0.00}", table.RemainsOnStartDay[i].Sum);
                                countRemainsOnStartDay += table.RemainsOnStartDay[i].Sum.GetValueOrDefault();
                                qountRemainsOnStartDay += (decimal)table.RemainsOnStartDay[i].Count.GetValueOrDefault();

                                IsFill = true;
                            }

                            //Приход блоков
                            if (table.ReceptSpecialDocumentBlock.Count > i)
                            {
                                allValues[Counter1 + 1, 10] ??= table.ReceptSpecialDocumentBlock[i].Serie;
                                allValues[Counter1 + 1, 11] ??= table.ReceptSpecialDocumentBlock[i].Number.ToString().PadLeft(6, '0');
                                allValues[Counter1 + 1, 12] ??= table.ReceptSpecialDocumentBlock[i].EndNumber.ToString().PadLeft(6, '0');
                                allValues[Counter1 + 1, 22] = table.ReceptSpecialDocumentBlock[i].Count;
                                allValues[Counter1, 22] = string.Format("{0:0.00}", table.ReceptSpecialDocumentBlock[i].Sum);
                                countReceptSpecialDocumentBlock += table.ReceptSpecialDocumentBlock[i].Sum.GetValueOrDefault();
                                qountReceptSpecialDocumentBlock += (decimal)table.ReceptSpecialDocumentBlock[i].Count.GetValueOrDefault();

                                IsFill = true;
                            }

                            //Списание (использовано) блоков
                            if (table.GaveSpecialDocumentBlock.Count > i)
                            {
                                // Write-offs fill only their sum and quantity columns; no series
                                // or number columns are written for them, even when the write-off
                                // is the record's only block.
                                allValues[Counter1, 29] = string.Format("{0:0.00}", table.GaveSpecialDocumentBlock[i].Sum);
                                allValues[Counter1 + 1, 29] = table.GaveSpecialDocumentBlock[i].Count;
                                countGaveSpecialDocumentBlock += table.GaveSpecialDocumentBlock[i].Sum.GetValueOrDefault();
                                qountGaveSpecialDocumentBlock += (decimal)table.GaveSpecialDocumentBlock[i].Count.GetValueOrDefault();

                                IsFill = true;
                                countWriteOff += (decimal)table.GaveSpecialDocumentBlock[i].WriteOff;
                            }

                            //Остаток на конец дня
                            if (table.RemainsOnEndDay.Count > i)
                            {
                                // Closing remainders also write only quantity and sum; their range
                                // shows only through the anchor's series and numbers.
                                allValues[Counter1 + 1, 34] = table.RemainsOnEndDay[i].Count;
                                allValues[Counter1, 34] = string.Format("{0:0.00}", table.RemainsOnEndDay[i].Sum);
                                countRemainsOnEndDay += table.RemainsOnEndDay[i].Sum.GetValueOrDefault();
                                qountRemainsOnEndDay += (decimal)table.RemainsOnEndDay[i].Count.GetValueOrDefault();
                                IsFill = true;
                            }
                            // Rows move on only when some list had a block at index i, so a record
                            // takes exactly as many slots as its longest list.
                            if (IsFill)
                            {
                                Counter1++;
                                Counter1++;
                            }
                        }
                    }
                }

                // An empty subtype steps over the one slot that CounterList reserved for it,
                // keeping later sections aligned.
                if (tList1.Where(x => x.SubtypeId == item.Id).ToList().Count == 0)
                {
                    Counter1++;
                    Counter1++;
                }
                iCounter++;
            }

            // All data rows go out in one range write from row 9 to 9 + FullCounter*2 - 1; for
            // three slots that is rows 9–14, and the totals land on rows 15 and 16.
            ExcelHelper.SetCellValues(xlSheet1, 9, 1, (FullCounter * 2) + 9 - 1, 38, allValues);
            
            // The totals take the two rows straight after the data: sums at 9 + FullCounter*2 and
            // quantities in the row below.
            ExcelHelper.SetCell(xlSheet1, 9 + FullCounter * 2, 1, "Итого");

            ExcelHelper.SetCell(xlSheet1, 9 + FullCounter * 2, 7, "Сумма");
            ExcelHelper.SetCell(xlSheet1, 9 + FullCounter * 2 + 1, 7, "Кол-во");

            // The totals pair is tinted and bordered across all 38 columns.
            ExcelHelper.SetCellBackgroundColor(xlSheet1, 9 + FullCounter * 2, 1, 9 + FullCounter * 2 + 1, 38, System.Drawing.Color.FromArgb(244, 236, 197));

            ExcelHelper.MakeTableAtRange(xlSheet1, 9 + FullCounter * 2, 1, 9 + FullCounter * 2 + 1, 38, false, true);

            // The total label spans columns 1–6 over both total rows, while the sum and quantity
            // labels at column 7 are merged through column 10 in their own rows.
            ExcelHelper.MergeCells(xlSheet1, 1, 9 + FullCounter * 2, 6, 9 + FullCounter * 2 + 1, true);
            ExcelHelper.MergeCells(xlSheet1, 7, 9 + FullCounter * 2, 10, 9 + FullCounter * 2, true);
            ExcelHelper.MergeCells(xlSheet1, 7, 9 + FullCounter * 2 + 1, 10, 9 + FullCounter * 2 + 1, true);

            // Each total value cell is merged over its column group: 14–16, 23–29, 30–34 and
            // 35–37, in both total rows.
            ExcelHelper.MergeCellsHorizontalAligment(xlSheet1, 14, 9 + FullCounter * 2, 16, 9 + FullCounter * 2, -4152);
            ExcelHelper.MergeCellsHorizontalAligment(xlSheet1, 14, 9 + FullCounter * 2 + 1, 16, 9 + FullCounter * 2 + 1, -4152);
            
            ExcelHelper.MergeCellsHorizontalAligment(xlSheet1, 23, 9 + FullCounter * 2, 29, 9 + FullCounter * 2, -4108);
            ExcelHelper.MergeCellsHorizontalAligment(xlSheet1, 23, 9 + FullCounter * 2 + 1, 29, 9 + FullCounter * 2 + 1, -4108);
            
            ExcelHelper.MergeCellsHorizontalAligment(xlSheet1, 30, 9 + FullCounter * 2, 34, 9 + FullCounter * 2, -4108);
            ExcelHelper.MergeCellsHorizontalAligment(xlSheet1, 30, 9 + FullCounter * 2 + 1, 34, 9 + FullCounter * 2 + 1, -4108);
            
            ExcelHelper.MergeCellsHorizontalAligment(xlSheet1, 35, 9 + FullCounter * 2, 37, 9 + FullCounter * 2, -4152);
            ExcelHelper.MergeCellsHorizontalAligment(xlSheet1, 35, 9 + FullCounter * 2 + 1, 37, 9 + FullCounter * 2 + 1, -4152);

            // Formats are cleared from the row below the totals down to row 10000, provided the
            // totals end above that row.
            if (9 + FullCounter * 2 + 1 < 10000)
                ExcelHelper.ClearFormats(xlSheet1, 9 + FullCounter * 2 + 2, 1, 10000, 38);

            // The opening and closing totals are also put into the header, sums in row 7 and
            // quantities in row 8, at columns 14 and 35.
            ExcelHelper.SetCell(xlSheet1, 7, 14, string.Format("{0:0.00}", countRemainsOnStartDay));
            ExcelHelper.SetCell(xlSheet1, 7, 14, string.Format("{0:0.00}", countRemainsOnStartDay));
            ExcelHelper.SetCell(xlSheet1, 8, 14, string.Format("{0:0}", qountRemainsOnStartDay));

            ExcelHelper.SetCell(xlSheet1, 7, 35, string.Format("{0:0.00}", countRemainsOnEndDay));

            ExcelHelper.SetCell(xlSheet1, 8, 35, string.Format("{0:0}", qountRemainsOnEndDay));

            // Each totals pair goes into the first column of its group, matching where
            // SetCellValues placed the per-row values.
            ExcelHelper.SetCell(xlSheet1, 9 + FullCounter * 2, 14, string.Format("{0:0.00}", countRemainsOnStartDay));
            ExcelHelper.SetCell(xlSheet1, 9 + FullCounter * 2 + 1, 14, string.Format("{0:0}", qountRemainsOnStartDay));

            ExcelHelper.SetCell(xlSheet1, 9 + FullCounter * 2, 23, string.Format("{0:0.00}", countReceptSpecialDocumentBlock));
            ExcelHelper.SetCell(xlSheet1, 9 + FullCounter * 2 + 1, 23, string.Format("{0:0}", qountReceptSpecialDocumentBlock));

            ExcelHelper.SetCell(xlSheet1, 9 + FullCounter * 2, 30, string.Format("{0:0.00}", countGaveSpecialDocumentBlock));
            ExcelHelper.SetCell(xlSheet1, 9 + FullCounter * 2 + 1, 30, string.Format("{0:0}", qountGaveSpecialDocumentBlock));

            ExcelHelper.SetCell(xlSheet1, 9 + FullCounter * 2, 35, string.Format("{0:0.00}", countRemainsOnEndDay));
            ExcelHelper.SetCell(xlSheet1, 9 + FullCounter * 2 + 1, 35, string.Format("{0:0}", qountRemainsOnEndDay));

            // Borders for the data rows are drawn only after the totals have been written.
            ExcelHelper.MakeTableAtRange(xlSheet1, 9, 1, (FullCounter * 2) + 9 - 1, 38, false, true);

            // Each section's first row is found by adding up the rows of all earlier sections.
            // Example: CounterList 2, 1, 3 gives starts at rows 9, 13 and 15, and the first label
            // spans rows 9–12 in columns 1–6.
            for (int i = 0; i < allSubtypes.Count; i++)
            {
                int Counter2 = 9;

                for (int j = 0; j < i; j++)
                {
                    Counter2 += CounterList[j] * 2;
                    if (CounterList[j] == 0)
                        Counter2 += 2;
                }

                // A section with zero slots is merged over its start row alone, while the offset
                // above still counts two rows for it.
                if (CounterList[i] != 0)
                    ExcelHelper.MergeCells(xlSheet1, 1, Counter2, 6, Counter2 + (CounterList[i] * 2) - 1, true);
                else
                    ExcelHelper.MergeCells(xlSheet1, 1, Counter2, 6, Counter2 + (CounterList[i] * 2), true);
                // The name comes from the i-th entry of tMergeCells, filled in the same order as
                // allSubtypes, and goes into the top-left cell of the merged area.
                ExcelHelper.SetCell(xlSheet1, Counter2, 1, tMergeCells.ElementAt(i).Value);
            }

            #endregion

            #region Закрытие окна Excel и очистка ресурсов

            ExcelHelper.SelectCell(xlSheet1, 1, 1);

            // Everything below the totals pair is deleted down to the sheet's last row, removing
            // leftover template rows.
            ExcelHelper.DeleteRows(xlSheet1, 9 + FullCounter * 2 + 2, 0, ((Microsoft.Office.Interop.Excel.Worksheet)xlSheet1).Rows.Count, ((Microsoft.Office.Interop.Excel.Worksheet)xlSheet1).Columns.Count);

            // The reference style read after opening is put back; when xlApp was null nothing was
            // read and nothing is restored.
            if (oldReferenceStyle != null)
            {
                ((Microsoft.Office.Interop.Excel.Application)xlApp).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)oldReferenceStyle;
            }

            // ReleaseExcel gets xlApp and xlsheets; xlSheet1 is not passed on its own.
            ExcelHelper.ReleaseExcel(xlApp, xlsheets);

            #endregion
        }
    }
}
