/*
 * Builds an Excel report of special-document block movements for a date range, one section per
 * subtype, with opening remains, receipts, given-out blocks and closing remains side by side. It
 * loads rows from the report DAO and opens a template workbook. It first sizes every section so
 * the whole table fits one 22-column array written in a single call. It then merges the subtype
 * cells over each section and adds the totals, balance lines and signature rows below. The Excel
 * reference style is saved on opening and restored before Excel is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.DAL.Stealing;

using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.Platform.DAL.Common;
using Microsoft.Office.Interop.Excel;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.BLL.SpecialDocument;
using IS.DaldeNia.BLL.Common;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public static partial class SpecialDocumentReportManager
    {
        /// <summary>
        /// templatesType is only compared with "2" to decide how a missing template is handled. A
        /// null inspectorateName falls back to the current inspectorate's name in the title.
        /// </summary>
        public static void PrintReportSpecialDocumentBlockByRegion(DateTime startDate, DateTime endDate, string templatesType, string inspectorateName = null)
        {
            // The unit of work stays open until the method returns, so it is disposed only after
            // the Excel work.
            using var unitOfWork = new UnitOfWork(false);
            SpecialDocumentReportDAO reportProvider = new SpecialDocumentReportDAO(unitOfWork);

            // dt is enumerated twice: once to size the table and once to fill it. Both passes rely
            // on the same item order.
            var dt = reportProvider.ReportSpecialDocumentBlockByRegion(startDate, endDate);

            object xlApp = null;
            object xlBook = null;
            object xlSheet = null;
            object oldStyle = null;

            // The reference style is captured only when Excel opened. Both restore points check
            // oldStyle so they never cast a style that was never read.
            xlApp = ExcelHelper.OpenWorkbook();
            if (xlApp != null)
                oldStyle = ((global::Microsoft.Office.Interop.Excel.Application)xlApp).ReferenceStyle;
            xlBook = ExcelHelper.GetXlc(ReportTemplateConsts.ReportMovingSpecialDocumentByBlockRegion, ref xlApp);
            // Only template type "2" stops here on a missing workbook. In service mode it throws
            // so the caller sees the failure, and otherwise it releases Excel and returns without
            // a report.
            if (templatesType == "2")
                if (xlBook == null)
                {
                    if (ExcelHelper.IsService)
                        throw new Exception("Включена печать в Open Office. Не удалось загрузить шаблон!");

                    if (oldStyle != null)
                        ((global::Microsoft.Office.Interop.Excel.Application)xlApp).ReferenceStyle = (global::Microsoft.Office.Interop.Excel.XlReferenceStyle)oldStyle;
                    ExcelHelper.ReleaseExcel(xlApp, xlBook);
                    return;
                }
            xlSheet = ExcelHelper.GetSheet(xlBook);

            ExcelHelper.SetCell(xlSheet, 1, 1, "Отчет");
            // Row 2 holds the period and inspectorate, for example "c 01.03.2024 по 31.03.2024".
            ExcelHelper.SetCell(xlSheet, 2, 1, string.Format("о движении спецпродукции c {0:dd.MM.yyyy} по {1:dd.MM.yyyy} по {2} ", startDate, endDate, inspectorateName ?? Platform.DAL.Common.Current.Inspectorate.Name));

            //Подсчет колличества строк в таблице
            int n = 0;
            // countList[k] holds the data row count of the k-th subtype, and 0 when all four lists
            // are empty. Later steps use it to fill the array and to place the merged cells.
            List<int> countList = new List<int>();
            foreach (TableForReportMoving f in dt)
            {
                // r is the longest of the four lists, so every list gets its own column band on
                // shared rows. For example, start 1, receipts 0, given 2 and end 3 give r = 3.
                int r = 0;
                if (f.GaveSpecialDocumentBlock.Count > r)
                    r = f.GaveSpecialDocumentBlock.Count;
                if (f.ReceptSpecialDocumentBlock.Count > r)
                    r = f.ReceptSpecialDocumentBlock.Count;
                if (f.RemainsOnEndDay.Count > r)
                    r = f.RemainsOnEndDay.Count;
                if (f.RemainsOnStartDay.Count >= r)
                    r = f.RemainsOnStartDay.Count;
                // An empty subtype still takes one sheet row so its name shows, yet countList
                // keeps 0 for it.
                if (r > 0)
                    n += r;
                else
                    n++;

                countList.Add(r);
            }

            // Array columns 0–1 stay empty for the merged subtype name and code. Columns 2–6 hold
            // the opening remains, 7–11 the receipts, 12–16 the given-out blocks and 17–21 the
            // closing remains.
            object[,] objData = new object[n, 22];

            int countSd = 0, row = 0;
            decimal totalSumStart = 0, totalSumRecept = 0, totalSumGave = 0, totalSumEnd = 0;
            decimal totalCountStart = 0, totalCountRecept = 0, totalCountGave = 0, totalCountEnd = 0;

            Dictionary<long, string> SubTypeNames = new Dictionary<long, string>();
            Dictionary<long, string> SubTypeAnaliticCodes = new Dictionary<long, string>();
             

            foreach (TableForReportMoving f in dt)
            {
                // Both dictionaries are keyed by SubtypeId, so a repeated SubtypeId in dt makes
                // Add throw.
                SubTypeNames.Add(f.SubtypeId, f.SubtypeName);
                SubTypeAnaliticCodes.Add(f.SubtypeId, (f.ItemAnaliticCode)??"");

                // For an empty subtype, skipping one row leaves a blank array row under its merged
                // label.
                if (countList[countSd] == 0)
                {
                    row++;
                }
                else
                {
                    // Where a list is shorter than the section, its cells stay null and the sheet
                    // shows blanks there.
                    for (int j = 0; j < countList[countSd]; j++)
                    {
                        // остаток
                        if (f.RemainsOnStartDay.Count > j)
                        {
                            objData[row, 2] = f.RemainsOnStartDay[j].Serie;
                            // Numbers are padded to six digits, so 42 prints as "000042".
                            objData[row, 3] = f.RemainsOnStartDay[j].Number.ToString().PadLeft(6, '0');
                            objData[row, 4] = f.RemainsOnStartDay[j].EndNumber.ToString().PadLeft(6, '0');
                            objData[row, 5] = f.RemainsOnStartDay[j].Count;
                            objData[row, 6] = string.Format("{0:0.00}", f.RemainsOnStartDay[j].Count * f.RemainsOnStartDay[j].Price);

                            // The opening total adds the stored Sum, while the cell shows
                            // Count*Price. A null Sum adds 0.
                            totalSumStart += f.RemainsOnStartDay[j].Sum ?? 0;
                            totalCountStart += (decimal)(f.RemainsOnStartDay[j].Count ?? 0);
                        }

                        // прием
                        if (f.ReceptSpecialDocumentBlock.Count > j)
                        {
                            objData[row, 7] = f.ReceptSpecialDocumentBlock[j].Serie;
                            objData[row, 8] = f.ReceptSpecialDocumentBlock[j].StartNumberBlock.ToString().PadLeft(6, '0');
                            objData[row, 9] = f.ReceptSpecialDocumentBlock[j].EndNumberBlock.ToString().PadLeft(6, '0');
                            // Block ranges are inclusive: 000101–000150 counts 50 documents.
                            objData[row, 10] = (f.ReceptSpecialDocumentBlock[j].EndNumberBlock - f.ReceptSpecialDocumentBlock[j].StartNumberBlock + 1);
                            objData[row, 11] = string.Format("{0:0.00}", (f.ReceptSpecialDocumentBlock[j].EndNumberBlock - f.ReceptSpecialDocumentBlock[j].StartNumberBlock + 1) * f.ReceptSpecialDocumentBlock[j].Price);

                            // A null range or price makes the product null, and ?? 0 keeps that
                            // row out of the totals.
                            totalSumRecept += ((f.ReceptSpecialDocumentBlock[j].EndNumberBlock - f.ReceptSpecialDocumentBlock[j].StartNumberBlock + 1) * f.ReceptSpecialDocumentBlock[j].Price) ?? 0;
                            totalCountRecept += (decimal)((f.ReceptSpecialDocumentBlock[j].EndNumberBlock - f.ReceptSpecialDocumentBlock[j].StartNumberBlock + 1) ?? 0);
                        }

                        // отдача
                        if (f.GaveSpecialDocumentBlock.Count > j)
                        {
                            objData[row, 12] = f.GaveSpecialDocumentBlock[j].Serie;
                            objData[row, 13] = f.GaveSpecialDocumentBlock[j].Number.ToString().PadLeft(6, '0');
                            objData[row, 14] = f.GaveSpecialDocumentBlock[j].EndNumber.ToString().PadLeft(6, '0');
                            objData[row, 15] = f.GaveSpecialDocumentBlock[j].Count;
                            objData[row, 16] = string.Format("{0:0.00}", (f.GaveSpecialDocumentBlock[j].Count) * f.GaveSpecialDocumentBlock[j].Price);

                            totalSumGave += (f.GaveSpecialDocumentBlock[j].Count * f.GaveSpecialDocumentBlock[j].Price) ?? 0;
                            totalCountGave += (decimal)(f.GaveSpecialDocumentBlock[j].Count ?? 0);
                        }

                        // Остаток
                        if (f.RemainsOnEndDay.Count > j)
                        {
                            objData[row, 17] = f.RemainsOnEndDay[j].Serie;
                            objData[row, 18] = f.RemainsOnEndDay[j].Number.ToString().PadLeft(6, '0');
                            objData[row, 19] = f.RemainsOnEndDay[j].EndNumber.ToString().PadLeft(6, '0');
                            objData[row, 20] = f.RemainsOnEndDay[j].Count;
                            objData[row, 21] = string.Format("{0:0.00}", (f.RemainsOnEndDay[j].Count * f.RemainsOnEndDay[j].Price));

                            totalSumEnd += (f.RemainsOnEndDay[j].Count * f.RemainsOnEndDay[j].Price) ?? 0;
                            totalCountEnd += (decimal)(f.RemainsOnEndDay[j].Count ?? 0);
                        }

                        row++;
                    }
                }

                countSd++;
            }

            // Data fills sheet rows 8 through n+7. Array column c lands in sheet column c+1.
            ExcelHelper.SetCellValues(xlSheet, 8, 1, n + 8 - 1, 22, objData);

            // The table range runs to row n+8, so the totals row is framed as well.
            ExcelHelper.MakeTableAtRange(xlSheet, 8, 1, n + 8, 22, false, true);

            for (int k = 0; k < countList.Count; ++k)
            {
                // idx is 8 plus each earlier section's height, where an empty section counts as 1.
                // For countList [3,0,2], section 2 starts at 8+3+1 = 12.
                int idx = 8;
                // Увеличивает индекс на кол-во строк в ыше стоящих таблицах
                for (int i = 0; i < k; i++)
                {
                    idx += countList[i];
                    // если нет данных по этому виду спец продукции, то сдвигаем на 1 строку
                    if (countList[i] == 0)
                    {
                        idx++;
                    }
                }

                if (countList[k] != 0)
                {
                    // MergeCells takes (column, row, column, row), while SetCell takes (row,
                    // column). Here columns 1 and 2 are merged over the section's rows.
                    ExcelHelper.MergeCells(xlSheet, 1, idx, 1, idx + countList[k] - 1, true);
                    ExcelHelper.MergeCells(xlSheet, 2, idx, 2, idx + countList[k] - 1, true);
                }
                else
                {
                    // With countList[k] = 0, the range idx..idx covers just the one blank row kept
                    // for that subtype.
                    ExcelHelper.MergeCells(xlSheet, 1, idx, 1, idx + countList[k], true);
                    ExcelHelper.MergeCells(xlSheet, 2, idx, 2, idx + countList[k], true);
                }

                // The k-th dictionary entry labels the k-th section. Both were filled in the same
                // pass over dt.
                ExcelHelper.SetCell(xlSheet, idx, 1, SubTypeNames.ElementAt(k).Value);
                ExcelHelper.SetCell(xlSheet, idx, 2, SubTypeAnaliticCodes.ElementAt(k).Value);
            }

            ExcelHelper.MergeCells(xlSheet, 1, 4, 22, 4, true);
            // Row 4, merged across all 22 columns, shows the opening balance from totalSumStart.
            ExcelHelper.SetCell(xlSheet, 4, 1, string.Format("Общая сумма спецпродукции (входящее сальдо) на {0:dd.MM.yyyy} : {1:0.00}", startDate, totalSumStart));

            ExcelHelper.MergeCells(xlSheet, 1, 8 + n, 2, 8 + n, true);
            ExcelHelper.SetCell(xlSheet, 8 + n, 1, "Итого за период:");
            
            // The totals sit one column right of their array index: counts in 6, 11, 16 and 21,
            // and sums in 7, 12, 17 and 22.
            ExcelHelper.SetCell(xlSheet, 8 + n, 6, string.Format("{0:0}", totalCountStart));
            ExcelHelper.SetCell(xlSheet, 8 + n, 7, string.Format("{0:0.00}", totalSumStart));

            ExcelHelper.SetCell(xlSheet, 8 + n, 11, string.Format("{0:0}", totalCountRecept));
            ExcelHelper.SetCell(xlSheet, 8 + n, 12, string.Format("{0:0.00}", totalSumRecept));

            ExcelHelper.SetCell(xlSheet, 8 + n, 16, string.Format("{0:0}", totalCountGave));
            ExcelHelper.SetCell(xlSheet, 8 + n, 17, string.Format("{0:0.00}", totalSumGave));

            ExcelHelper.SetCell(xlSheet, 8 + n, 21, string.Format("{0:0}", totalCountEnd));
            ExcelHelper.SetCell(xlSheet, 8 + n, 22, string.Format("{0:0.00}", totalSumEnd));


            ExcelHelper.MergeCells(xlSheet, 1, (8 + n) + 2, 22, (8 + n) + 2, true);
            // The closing balance goes two rows below the totals, at row n+10.
            ExcelHelper.SetCell(xlSheet, (8 + n) + 2, 1, string.Format("Общая сумма спецпродукции (исходящее сальдо) на {0:dd.MM.yyyy} : {1:0.00}", endDate, totalSumEnd ));

            // Подписи
            ExcelHelper.MergeCells(xlSheet, 3, (8 + n) + 4, 10, (8 + n) + 4, true);
            // The signature lines sit at row n+12, in two merged spans of columns 3–10 and 13–22.
            ExcelHelper.SetCell(xlSheet, (8 + n) + 4, 3, "Отчет сдал _______________________  ");
            ExcelHelper.MergeCells(xlSheet, 13, (8 + n) + 4, 22, (8 + n) + 4, true);
            ExcelHelper.SetCell(xlSheet, (8 + n) + 4, 13, "Отчет принял _______________________  ");

            ExcelHelper.MergeCells(xlSheet, 5, (8 + n) + 6, 10, (8 + n) + 6, true);
            // The blank date lines go at row n+14, under each signature span.
            ExcelHelper.SetCell(xlSheet, (8 + n) + 6, 5, @"""____""  _______ 20____г.");
            ExcelHelper.MergeCells(xlSheet, 15, (8 + n) + 6, 22, (8 + n) + 6, true);
            ExcelHelper.SetCell(xlSheet, (8 + n) + 6, 15, @"""____""  _______ 20____г.");

            // The user's reference style is restored before release, as in the early-return path.
            if (oldStyle != null)
                ((global::Microsoft.Office.Interop.Excel.Application)xlApp).ReferenceStyle = (global::Microsoft.Office.Interop.Excel.XlReferenceStyle)oldStyle;
            ExcelHelper.ReleaseExcel(xlApp, xlBook);
        }
    }
}
