/*
 * Builds an Excel report of special-document movement for one office or, when the inspectorate is
 * null, for all offices combined. SpecialDocumentReportDAO returns one TableForReportMoving per
 * document subtype, each holding four lists: opening balance, received, issued and closing
 * balance. A first pass gives each subtype as many rows as its longest list, or one blank row if
 * all four are empty. A second pass fills an object grid in that same row order, sums counts and
 * amounts, and writes the grid to the sheet from row 8. Subtype names and codes then go into
 * merged cells beside their rows, followed by totals, balance lines and signature blanks, before
 * the Excel reference style is restored and Excel is released.
 */
#region ================= Using declarations ==================
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common;
using Microsoft.Office.Interop.Excel;
#endregion
namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public static partial class SpecialDocumentReportManager
    {

        public static void PrintReportSpecialDocumentBlockByInspectorate(Inspectorate inspectorate, DateTime startDate,
                                                                  DateTime endDate, String inspectorateName = null)
        {
            // A null id selects the all-offices mode, which changes the data source, the template,
            // the column count and every section's column offsets below.
            long? inspectorateId = inspectorate == null ? null : (long?)inspectorate.Id;

            List<TableForReportMoving> tableForReportMoving = new List<TableForReportMoving>();
            if (inspectorateId == null)
            {
                // Each DAO call gets its own new UnitOfWork, both for the office list and for each
                // office's query inside the loop.
                List<Inspectorate> inspectorates = new InspectorateDAO(new UnitOfWork(false)).GetAllWithoutZeroInspectorate();

                foreach (Inspectorate inspector in inspectorates)
                {
                    // In all-offices mode the last argument is always false, so grouping by price
                    // is never applied here, unlike the single-office query.
                    List<TableForReportMoving> listTempTableForReportMoving =
                    new SpecialDocumentReportDAO(new UnitOfWork(false)).ReportSpecialDocumentBlockByInspectorate((long?)inspector.Id, startDate, endDate, false, false);
                    // The first non-empty result becomes the accumulator and fixes the subtype
                    // rows. An empty result leaves the count at zero, so the next office's list
                    // replaces it instead.
                    if (tableForReportMoving.Count == 0)
                    {
                        tableForReportMoving = listTempTableForReportMoving;
                    }
                    else
                    {
                        foreach (TableForReportMoving item in listTempTableForReportMoving)
                        {
                            // Rows from later offices are stacked under the matching subtype of
                            // the accumulated list. A SubtypeId that is not already present leaves
                            // firstOrDefault null, and the AddRange calls below then throw.
                            TableForReportMoving firstOrDefault = tableForReportMoving.Where(x => x.SubtypeId == item.SubtypeId).FirstOrDefault();
                            
                            firstOrDefault.GaveSpecialDocumentBlock.AddRange(item.GaveSpecialDocumentBlock);
                            firstOrDefault.ReceptSpecialDocumentBlock.AddRange(item.ReceptSpecialDocumentBlock);
                            firstOrDefault.RemainsOnEndDay.AddRange(item.RemainsOnEndDay);
                            firstOrDefault.RemainsOnStartDay.AddRange(item.RemainsOnStartDay);
                        }    
                    }
                }
            }
            else
            {
                // A single office is read in one call, and the client option decides whether its
                // rows are grouped by price.
                tableForReportMoving = new SpecialDocumentReportDAO(new UnitOfWork(false)).ReportSpecialDocumentBlockByInspectorate(inspectorateId, startDate, endDate, false, ClientOptionManager.GroupByPriceForReport);
            }
           
           

            // The grid has 23 columns for one office. In the all-offices layout it has 28, because
            // each section also gets an office code column placed before its series.
            int numCols = inspectorateId == null ? 28 : 23;
            Object objApp = null;
            Object objWorkBook = null;
            Object objWS = null;
            Object objOldReferenceStyle = null;

            // The current reference style is captured here so it can be restored at the end. If
            // objApp is null at this point, nothing is captured and nothing is restored.
            objApp = ExcelHelper.OpenWorkbook();
            if (objApp != null)
                objOldReferenceStyle = ((Application)objApp).ReferenceStyle;

            objWorkBook = ExcelHelper.GetXlc(inspectorateId == null ? ReportTemplateConsts.ReportMovingSpecialDocumentByBlockAllInsp : ReportTemplateConsts.ReportMovingSpecialDocumentByBlock, ref objApp);
            objWS = ExcelHelper.GetSheet(objWorkBook, 1);

            // Row 2, column 1 holds the title. The name comes from the inspectorate if one is
            // given, otherwise from inspectorateName, otherwise from the current office.
            ExcelHelper.SetCell(objWS, 2, 1, string.Format("о движении спецпродукции c {0:dd.MM.yyyy} по {1:dd.MM.yyyy} по {2} ", startDate, endDate, inspectorate == null ? inspectorateName ?? Current.Inspectorate.Name : inspectorate.Name));

            // First pass: currentRow totals the grid height, and countSubtypeRow keeps each
            // subtype's row count. An empty subtype stores 0 but still takes one row. For example,
            // a subtype with 3 opening entries and 1 received entry gives 3 rows, an empty one
            // gives 1, so currentRow is 4.
            Int32 currentRow = 0;
            List<Int32> countSubtypeRow = new List<Int32>();
            foreach (TableForReportMoving tableForReportMovin in tableForReportMoving)
            {
                Int32 maxCount = 0;

                if (tableForReportMovin.GaveSpecialDocumentBlock.Count > maxCount)
                    maxCount = tableForReportMovin.GaveSpecialDocumentBlock.Count;
                if (tableForReportMovin.ReceptSpecialDocumentBlock.Count > maxCount)
                    maxCount = tableForReportMovin.ReceptSpecialDocumentBlock.Count;
                if (tableForReportMovin.RemainsOnEndDay.Count > maxCount)
                    maxCount = tableForReportMovin.RemainsOnEndDay.Count;
                if (tableForReportMovin.RemainsOnStartDay.Count > maxCount)
                    maxCount = tableForReportMovin.RemainsOnStartDay.Count;

                if (maxCount > 0)
                    currentRow += maxCount;
                else
                    currentRow = currentRow + 1;

                countSubtypeRow.Add(maxCount);
            }

            // The second pass must advance index by exactly the row counts computed above, or it
            // will write outside this array.
            Object[,] acrData = new Object[currentRow, numCols];

            // n walks the subtypes and countSubtypeRow, while index walks the output rows of the
            // grid.
            Int32 n = 0;
            Int32 index = 0;
            Dictionary<string, string> kindCodes = new Dictionary<string, string>();

            decimal sumStart = 0;
            decimal sumRec = 0;
            decimal sumGav = 0;
            decimal sumEnd = 0;

            // totalCount is the opening-balance count. The other totals cover received, issued,
            // written off and closing.
            decimal totalCount = 0;

            decimal totalCountRec = 0;
            decimal totalCountGav = 0;
            decimal totalCountWriteOff = 0;
            decimal totalCountEnd = 0;

            foreach (TableForReportMoving reportTable in tableForReportMoving)
            {
                //Добавление виды и кода экономики 
                kindCodes.Add(reportTable.SubtypeName, reportTable.ItemAnaliticCode ?? "");
                //если вид не содержит документов, то переходим к след итерации
                if (countSubtypeRow[n] == 0)
                {
                    // An empty subtype still takes one grid row, which stays blank, so the row
                    // offsets computed later line up with it.
                    index++;
                    n++;
                    continue;
                }
                //перебираем строки отчета для определенного вида документа(reportTable)
                for (Int32 i = 0; i < countSubtypeRow[n]; i++)
                {
                    //входящее сальдо
                    if (reportTable.RemainsOnStartDay.Count > i)
                    {
                        // In all-offices mode each section moves right by its position, 1 to 4,
                        // because every earlier section gained a code column. For example, the
                        // opening section has its code in column 2 and its series in 3, and the
                        // received section has its code in 8 and its series in 9.
                        Int32 indexInsp = inspectorateId == null ? 1 : 0;

                        if (inspectorateId == null)
                            acrData[index, 2] = reportTable.RemainsOnStartDay[i].InspectorateCode; ;
                        //Серия
                        acrData[index, 2 + indexInsp] = reportTable.RemainsOnStartDay[i].Serie;
                        //Номер
                        acrData[index, 3 + indexInsp] = reportTable.RemainsOnStartDay[i].Number.ToString().PadLeft(6, '0');
                        //Конечный Номер
                        acrData[index, 4 + indexInsp] = reportTable.RemainsOnStartDay[i].EndNumber.ToString().PadLeft(6, '0');
                        //Количество
                        acrData[index, 5 + indexInsp] = reportTable.RemainsOnStartDay[i].Count;
                        //Сумма
                        acrData[index, 6 + indexInsp] = string.Format(@"{0:0.00}", reportTable.RemainsOnStartDay[i].Sum);
                        // A null Sum adds zero here, and the cell shows an empty string because
                        // formatting a null gives an empty string. Numbers are padded to six
                        // digits, so 42 becomes 000042.
                        sumStart += reportTable.RemainsOnStartDay[i].Sum ?? 0;
                        totalCount += reportTable.RemainsOnStartDay[i].Count ?? 0;
                    }

                    //Принято
                    if (reportTable.ReceptSpecialDocumentBlock.Count > i)
                    {
                        // In all-offices mode the received section starts at column 8, following
                        // the shifted opening section, which ends at column 7.
                        Int32 indexInsp = inspectorateId == null ? 2 : 0;

                        if (inspectorateId == null)
                            acrData[index, 8] = reportTable.ReceptSpecialDocumentBlock[i].InspectorateCode;

                        //Серия
                        acrData[index, 7 + indexInsp] = reportTable.ReceptSpecialDocumentBlock[i].Serie;
                        //Номер
                        acrData[index, 8 + indexInsp] = reportTable.ReceptSpecialDocumentBlock[i].Number.ToString().PadLeft(6, '0');
                        //Конечный Номер
                        acrData[index, 9 + indexInsp] = reportTable.ReceptSpecialDocumentBlock[i].EndNumber.ToString().PadLeft(6, '0');
                        //Количество
                        acrData[index, 10 + indexInsp] = reportTable.ReceptSpecialDocumentBlock[i].Count;
                        //Сумма
                        acrData[index, 11 + indexInsp] = string.Format(@"{0:0.00}", reportTable.ReceptSpecialDocumentBlock[i].Sum);

                        sumRec += reportTable.ReceptSpecialDocumentBlock[i].Sum ?? 0;

                        totalCountRec += reportTable.ReceptSpecialDocumentBlock[i].Count ?? 0;
                    }

                    //Выдано
                    if (reportTable.GaveSpecialDocumentBlock.Count > i)
                    {
                        // The issued section has one more column than the others for the
                        // written-off count. This is why its totals and the closing section sit
                        // one column further right.
                        Int32 indexInsp = inspectorateId == null ? 3 : 0;

                        if (inspectorateId == null)
                            acrData[index, 14] = reportTable.GaveSpecialDocumentBlock[i].InspectorateCode;

                        //Серия
                        acrData[index, 12 + indexInsp] = reportTable.GaveSpecialDocumentBlock[i].Serie;
                        //Номер
                        acrData[index, 13 + indexInsp] = reportTable.GaveSpecialDocumentBlock[i].Number.ToString().PadLeft(6, '0');
                        //Конечный Номер
                        acrData[index, 14 + indexInsp] = reportTable.GaveSpecialDocumentBlock[i].EndNumber.ToString().PadLeft(6, '0');
                        //Выдано
                        acrData[index, 15 + indexInsp] = reportTable.GaveSpecialDocumentBlock[i].Count;
                        //в том числе списано
                        acrData[index, 16 + indexInsp] = reportTable.GaveSpecialDocumentBlock[i].WriteOff;
                        //Сумма
                        acrData[index, 17 + indexInsp] = string.Format(@"{0:0.00}", reportTable.GaveSpecialDocumentBlock[i].Sum);
                        sumGav += reportTable.GaveSpecialDocumentBlock[i].Sum ?? 0;

                        totalCountGav += reportTable.GaveSpecialDocumentBlock[i].Count ?? 0;
                        // WriteOff is added as is, without a null fallback, unlike Count and Sum.
                        totalCountWriteOff += reportTable.GaveSpecialDocumentBlock[i].WriteOff;
                    }

                    //Исходящее сальдо
                    if (reportTable.RemainsOnEndDay.Count > i)
                    {
                        // In all-offices mode the closing section starts with its code at column
                        // 21 and ends with its sum at column 26.
                        Int32 indexInsp = inspectorateId == null ? 4 : 0;

                        if (inspectorateId == null)
                            acrData[index, 21] = reportTable.RemainsOnEndDay[i].InspectorateCode;
                        //Серия
                        acrData[index, 18 + indexInsp] = reportTable.RemainsOnEndDay[i].Serie;
                        //Номер
                        acrData[index, 19 + indexInsp] = reportTable.RemainsOnEndDay[i].Number.ToString().PadLeft(6, '0');
                        //Конечный Номер
                        acrData[index, 20 + indexInsp] = reportTable.RemainsOnEndDay[i].EndNumber.ToString().PadLeft(6, '0');
                        //Количество
                        acrData[index, 21 + indexInsp] = reportTable.RemainsOnEndDay[i].Count;
                        //Сумма
                        acrData[index, 22 + indexInsp] = string.Format(@"{0:0.00}", reportTable.RemainsOnEndDay[i].Sum);
                        sumEnd += reportTable.RemainsOnEndDay[i].Sum ?? 0;
                        totalCountEnd += reportTable.RemainsOnEndDay[i].Count ?? 0;
                    }
                    // Each row advances index even when only some lists reach it, so the shorter
                    // lists leave blank cells in that row.
                    index++;
                }
                n++;
            }
            //вывод построчно данных в Excel
            ExcelHelper.SetCellValues(objWS, 8, 1, currentRow + 8-1, numCols, acrData);
            //создает таблицу Excel
            ExcelHelper.MakeTableAtRange(objWS, 8,1, currentRow + 8, numCols, false);

            // Each subtype's first sheet row is 8 plus the rows of the earlier subtypes, counting
            // an empty subtype as one row. For example, counts [3, 0, 2] put the third subtype at
            // 8 + 3 + 1 = 12.
            for (Int32 i = 0; i < countSubtypeRow.Count; i++)
            {
                Int32 index2 = 8;
                for (Int32 index3 = 0; index3 < i; index3++)
                {
                    index2 = index2 + countSubtypeRow[index3];
                    if (countSubtypeRow[index3] == 0)
                        index2++;
                }
                // MergeCells takes column then row, while SetCell takes row then column. Each
                // subtype's name and code are merged down columns 1 and 2 across its rows.
                if (countSubtypeRow[i] != 0)
                {
                    ExcelHelper.MergeCells(objWS, 1, index2, 1, index2 + countSubtypeRow[i]-1);
                    ExcelHelper.MergeCells(objWS, 2, index2, 2, index2 + countSubtypeRow[i]-1);
                }
                else
                {
                    // An empty subtype has one row, so this merges a single cell.
                    ExcelHelper.MergeCells(objWS, 1, index2, 1, index2 + countSubtypeRow[i]);
                    ExcelHelper.MergeCells(objWS, 2, index2, 2, index2 + countSubtypeRow[i]);
                }

                // kindCodes is read by position, pairing its i-th entry with countSubtypeRow[i].
                // SubtypeName must be unique, because Dictionary.Add throws on a repeated key.
                ExcelHelper.SetCell(objWS, index2, 1, kindCodes.ElementAt(i).Key);
                ExcelHelper.SetCell(objWS, index2, 2, kindCodes.ElementAt(i).Value);
            }

            // Row 4 spans all columns and shows the opening total.
            ExcelHelper.MergeCells(objWS, 1, 4, numCols, 4);
            ExcelHelper.SetCell(objWS, 4, 1, String.Format("Общая сумма спецпродукции (входящее сальдо) на {0:dd.MM.yyyy} : {1:0.00}", startDate, sumStart));

            // The totals row is the row right after the last data row, and it falls inside the
            // range given to MakeTableAtRange.
            ExcelHelper.MergeCells(objWS, 1, 8 + currentRow, 2, 8 + currentRow);
            ExcelHelper.SetCell(objWS, 8 + currentRow, 1, "Итого за период:");
            // Totals use 1-based sheet columns of the single-office layout, each section shifted
            // right like its data rows when all offices are shown. For example, the start count
            // sits in column 6 for one office and 7 for all, the received count in 11 or 13.
            Int32 shift = inspectorateId == null ? 1 : 0;
            ExcelHelper.SetCell(objWS, 8 + currentRow, 6 + shift, String.Format(@"{0:0}", totalCount));
            ExcelHelper.SetCell(objWS, 8 + currentRow, 7 + shift, String.Format(@"{0:0.00}", sumStart));
            ExcelHelper.SetCell(objWS, 8 + currentRow, 11 + 2 * shift, String.Format(@"{0:0}", totalCountRec));
            ExcelHelper.SetCell(objWS, 8 + currentRow, 12 + 2 * shift, String.Format(@"{0:0.00}", sumRec));
            ExcelHelper.SetCell(objWS, 8 + currentRow, 16 + 3 * shift, String.Format(@"{0:0}", totalCountGav));
            ExcelHelper.SetCell(objWS, 8 + currentRow, 17 + 3 * shift, String.Format(@"{0:0}", totalCountWriteOff));
            ExcelHelper.SetCell(objWS, 8 + currentRow, 18 + 3 * shift, String.Format(@"{0:0.00}", sumGav));
            ExcelHelper.SetCell(objWS, 8 + currentRow, 22 + 4 * shift, String.Format(@"{0:0}", totalCountEnd));
            ExcelHelper.SetCell(objWS, 8 + currentRow, 23 + 4 * shift, String.Format(@"{0:0.00}", sumEnd));
            // The closing total goes two rows below the totals, and the signature lines go two and
            // four rows below that.
            ExcelHelper.MergeCells(objWS, 1, 8 + currentRow + 2, numCols, 8 + currentRow + 2);
            ExcelHelper.SetCell(objWS, 8 + currentRow + 2, 1, String.Format("Общая сумма спецпродукции (исходящее сальдо) на {0:dd.MM.yyyy} : {1:0.00}", endDate, sumEnd));

            ExcelHelper.MergeCells(objWS, 3, 8 + currentRow + 4, 10, 8 + currentRow + 4);
            ExcelHelper.SetCell(objWS, 8 + currentRow + 4, 3, "Отчет сдал _______________________  ");

            ExcelHelper.MergeCells(objWS, 13, 8 + currentRow + 4, numCols, 8 + currentRow + 4);
            ExcelHelper.SetCell(objWS, 8 + currentRow + 4, 13, "Отчет принял _______________________  ");

            ExcelHelper.MergeCells(objWS, 5, 8 + currentRow + 6, 10, 8 + currentRow + 6);
            ExcelHelper.SetCell(objWS, 8 + currentRow + 6, 5, "\"____\"  _______ 20____г.");
            ExcelHelper.MergeCells(objWS, 15, 8 + currentRow + 6, numCols, 8 + currentRow + 6);
            ExcelHelper.SetCell(objWS, 8 + currentRow + 6, 15, "\"____\"  _______ 20____г.");

            // The saved reference style is put back before Excel is released.
            if (objOldReferenceStyle != null)
                ((Application)objApp).ReferenceStyle = (XlReferenceStyle)objOldReferenceStyle;
            ExcelHelper.ReleaseExcel(objApp, objWorkBook);
        }
    }
}
