/*
 * Builds an Excel report of special-document movement by subtype from a template, for one
 * inspectorate and a date range. It loads one TableForReportMoving row per subtype, sizes a block
 * of sheet rows for each from its longest list, fills an in-memory object array, and writes the
 * array to the sheet starting at row 9. A second pass over the same list, in the same order,
 * merges and borders each block using the same per-block heights. The sheet then gets a signature
 * row, Excel's reference style is restored, and the COM objects are released.
 */
namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Microsoft.Office.Interop.Excel;
    using IS.DaldeNia.Core.Data.Interfaces.View;
    using IS.DaldeNia.UI.Common.Interfaces.ViewModels;
    using IS.DaldeNia.DAL.SpecialDocument;
    using IS.DaldeNia.UI.Common.ViewModels;
    using IS.DaldeNia.Platform.Core.Common.Utils;
    using IS.DaldeNia.DAL.Stealing;
    using IS.DaldeNia.Platform.DAL.Common;
    using IS.DaldeNia.Platform.Core.Data.Interfaces.Entities;
    using IS.DaldeNia.Core.Data.View;
    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.Core.Data.Consts;
    using IS.DaldeNia.Core.Data.Entities.Administration.Inspectorate;
    using IS.DaldeNia.Core.Data.Entities.Administration.Inspector;
    using IS.DaldeNia.Core.Data.Entities.NSI.SpecialDocumentNSI;
    using IS.DaldeNia.Core.Data.Entities.Document.SpecialDocument;
    using IS.DaldeNia.Core.Data.Entities.Document.ProductionBuilding;
    using IS.DaldeNia.UI.Common;

    /// <summary>
    /// Вспомогательный класс для печати
    /// </summary>
    public static partial class SpecialDocumentReportManager
    {

        /// <summary>
        /// Отчет - Движение спецдокументов по блоку Омск 
        /// </summary>
        public static void PrintReportSpecialDocumentByBlockOmsk(long? inspectorate_Id, DateTime startDate, DateTime endDate, string templatesType, string inspectorateLongPrintName = null, string inspectorPost = null, string inspectorInitials = null)
        {
            // Template type "2" is rejected with a warning before any data is loaded or Excel is
            // touched.
            if (templatesType == "2")
            {
                MdiManager.ShowMessage(PrintTypeConsts.UnsupportedOpenOffice, "Внимание!", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            SpecialDocumentReportDAO service = new SpecialDocumentReportDAO(new IS.DaldeNia.DAL.Common.UnitOfWork(false));
            // Each returned row carries the start and end remains, the received and issued ranges,
            // and the write-off count for one subtype; list order decides the order of blocks on
            // the sheet.
            List<TableForReportMoving> tableForReportMoving = service.ReportSpecialDocumentBlockByInspectorate(inspectorate_Id, startDate, endDate, false, false);

            // количество колонок во временной таблице и для вывода
            int columnCount = 18;

            //Открываем Excel нужного файла
            object objApp; // приложение OFFICE    
            object oWorkbooks;
            object sheet; object oRange;
            objApp = ExcelHelper.OpenWorkbook(); //откроется запущенный эксел
            // A null application ends the report with an error; otherwise the current
            // ReferenceStyle is kept in oRange so it can be put back once the report is built.
            if (objApp != null) // если есть услуга, то открываем OFFICE    
            {
                oRange = ((Microsoft.Office.Interop.Excel.Application)objApp).ReferenceStyle;
            }
            else
            {
                MdiManager.ShowMessage("В заданном формате печати данный отчет не поддерживается.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            oWorkbooks = ExcelHelper.GetXlc(ReportTemplateConsts.ReportMovingSpecialDocumentByBlock_Omsk,
                                            ref objApp, true);
            if ((templatesType == "2") && (oWorkbooks == null))
            {
                if (ExcelHelper.IsService)
                {
                    throw new Exception("Включена печать в Open Office. Не удалось загрузить шаблон!");
                }
                MdiManager.ShowMessage("В OpenOffice данный отчет не поддерживается.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            sheet = ExcelHelper.GetSheet(oWorkbooks, 1);

            // The header uses the caller's inspectorate name when given and falls back to the
            // current inspectorate.
            ExcelHelper.SetCell(sheet, 2, 1, string.Format("{0}", inspectorateLongPrintName ?? Current.Inspectorate.LongPrintName));

            ExcelHelper.SetCell(sheet, 4, 1, string.Format("За период с {0:dd.MM.yyyy}г. до {1:dd.MM.yyyy}г.", startDate, endDate));

            // Each series range takes two rows (start number above, end number below), so a
            // block's height is twice the longest of its range lists. For example, 3 receipts, 1
            // ordinary issue, 2 primary-liquidation issues and 0 remains give heights 6, 2, 4 and
            // 0, so the block is 6 rows.
            int[] columneRowsCounts = new int[tableForReportMoving.Count];
            int sumMinRowsCounts = 0;
            int t = 0;

            foreach (var item in tableForReportMoving)
            {
                columneRowsCounts[t] = item.ReceptSpecialDocumentBlock.Count * 2;

                // Ordinary issues exclude both liquidation states, because those ranges go to
                // other columns or to none.
                int count = item.GaveSpecialDocumentBlock
                    .Where(x => x.StateTypeId != (long)ConstsSpecialDocumentReport.СПЕЦДОКУМЕНТ_ВЫДАН_ДЛЯ_ЛИКВИДАЦИИ_ПОГАШЕННЫХ_ПЕРВИЧНЫХ)
                    .Where(x => x.StateTypeId != (long)ConstsSpecialDocumentReport.СПЕЦДОКУМЕНТ_ВЫДАН_ДЛЯ_ЛИКВИДАЦИИ_ПОГАШЕННЫХ_ЧЕРНОВИКОВ).Count() * 2;
                if (count > columneRowsCounts[t]) columneRowsCounts[t] = count;

                // Only the primary-liquidation state is counted here; draft-liquidation issues
                // have no range column, so they add no height.
                int count1 = item.GaveSpecialDocumentBlock
                    .Where(x => x.StateTypeId == (long)ConstsSpecialDocumentReport.СПЕЦДОКУМЕНТ_ВЫДАН_ДЛЯ_ЛИКВИДАЦИИ_ПОГАШЕННЫХ_ПЕРВИЧНЫХ                                   //Выдан для погашения первичных
                          && x.StateTypeId != (long)ConstsSpecialDocumentReport.СПЕЦДОКУМЕНТ_ВЫДАН_ДЛЯ_ЛИКВИДАЦИИ_ПОГАШЕННЫХ_ЧЕРНОВИКОВ)
                    .Count() * 2;
                if (count1 > columneRowsCounts[t]) columneRowsCounts[t] = count1;

                if (item.RemainsOnEndDay.Count * 2 > columneRowsCounts[t]) columneRowsCounts[t] = item.RemainsOnEndDay.Count * 2;


                // A block with no ranges still reserves one row for its number, name and totals,
                // so two empty subtypes add 2 to the total.
                sumMinRowsCounts = sumMinRowsCounts + ((columneRowsCounts[t] == 0) ? 1 : columneRowsCounts[t]);
                t++;
            }
            
            // Add throws on a repeated SubtypeId, so the data must hold each subtype once.
            Dictionary<long, string> MovingSpecialRegimentation = new Dictionary<long, string>();
            // The array has one row per sheet row and 18 columns; array column c lands in sheet
            // column c + 1.
            object[,] ExelRange = new object[sumMinRowsCounts, columnCount];
            int rowIndex = 0;
            int ss = 0;
            int k = 0;
            foreach (var item in tableForReportMoving)
            {
                MovingSpecialRegimentation.Add(item.SubtypeId, item.SubtypeName);

                // Each list below starts writing at the block's first row k.
                rowIndex = k;

                // ss is both the 1-based number shown on the sheet and, minus one, this item's
                // index into columneRowsCounts.
                ExelRange[rowIndex, 0] = ++ss; //порядковый номер
                ExelRange[rowIndex, 1] = item.SubtypeName; // "1" - наименование спецдокумента

                // Zero totals become null so their cells stay blank. The issued total has the
                // write-off count taken off, e.g. 10 issued with 3 written off shows 7, with the 3
                // in the next column.
                ExelRange[rowIndex, 2] = item.RemainsOnStartDay.Sum(x => x.Count) == 0 ? null : item.RemainsOnStartDay.Sum(x => x.Count);
                ExelRange[rowIndex, 7] = item.ReceptSpecialDocumentBlock.Sum(x => x.Count) == 0 ? null : item.ReceptSpecialDocumentBlock.Sum(x => x.Count);
                ExelRange[rowIndex, 12] = item.GaveSpecialDocumentBlock.Sum(x => x.Count) == 0 ? null : item.GaveSpecialDocumentBlock.Sum(x => x.Count) - item.RemainsOnEndDayWriteOff;
                ExelRange[rowIndex, 13] = item.RemainsOnEndDayWriteOff == 0 ? null : item.RemainsOnEndDayWriteOff;       //остаток к уничтожению         "10б" - списано
                ExelRange[rowIndex, 17] = item.RemainsOnEndDay.Sum(x => x.Count) == 0 ? null : item.RemainsOnEndDay.Sum(x => x.Count);       // остаток

                // Received ranges fill array columns 3 and 4, two rows per range.
                foreach (var o in item.ReceptSpecialDocumentBlock)
                {
                    ExelRange[rowIndex, 3] = o.Serie;
                    // Numbers are zero-padded to six digits, e.g. 42 becomes "000042"; a missing
                    // number leaves an empty string.
                    ExelRange[rowIndex, 4] = o.Number == null ? "" : o.Number.Value.ToString().PadLeft(6,'0');
                    ExelRange[rowIndex + 1, 4] = o.EndNumber == null ? "" : o.EndNumber.Value.ToString().PadLeft(6, '0');
                    rowIndex = rowIndex + 2;
                }

                rowIndex = k;
                // Ordinary and primary-liquidation issues use separate row cursors, so both lists
                // start at the top of the block and run side by side.
                int rowIndex11 = rowIndex;
                int rowIndex15 = rowIndex;
                foreach (var o in item.GaveSpecialDocumentBlock)
                {
                    if (o.StateTypeId != (long)ConstsSpecialDocumentReport.СПЕЦДОКУМЕНТ_ВЫДАН_ДЛЯ_ЛИКВИДАЦИИ_ПОГАШЕННЫХ_ПЕРВИЧНЫХ && o.StateTypeId != (long)ConstsSpecialDocumentReport.СПЕЦДОКУМЕНТ_ВЫДАН_ДЛЯ_ЛИКВИДАЦИИ_ПОГАШЕННЫХ_ЧЕРНОВИКОВ)
                    {
                        // Ordinary issues go to array columns 8 and 9.
                        ExelRange[rowIndex15, 8] = o.Serie;
                        ExelRange[rowIndex15, 9] = o.Number == null ? "" : o.Number.Value.ToString().PadLeft(6, '0');
                        ExelRange[rowIndex15 + 1, 9] = o.EndNumber == null ? "" : o.EndNumber.Value.ToString().PadLeft(6, '0');
                        rowIndex15 = rowIndex15 + 2;
                    }
                    else if (o.StateTypeId == (long)ConstsSpecialDocumentReport.СПЕЦДОКУМЕНТ_ВЫДАН_ДЛЯ_ЛИКВИДАЦИИ_ПОГАШЕННЫХ_ПЕРВИЧНЫХ)
                    {
                        // Primary-liquidation issues go to array columns 10 and 11;
                        // draft-liquidation issues match neither branch and are not written.
                        ExelRange[rowIndex11, 10] = o.Serie;                                                                                                         //Выдан для погашения первичных
                        ExelRange[rowIndex11, 11] = o.Number == null ? "" : o.Number.Value.ToString().PadLeft(6, '0');                                              //Выдан для погашения первичных
                        ExelRange[rowIndex11 + 1, 11] = o.EndNumber == null ? "" : o.EndNumber.Value.ToString().PadLeft(6, '0');                                    //Выдан для погашения первичных
                        rowIndex11 = rowIndex11 + 2;                                                                                                                 //Выдан для погашения первичных
                    }
                    if (rowIndex15 != rowIndex11)
                    {
                        if (rowIndex15 > rowIndex || rowIndex11 > rowIndex)
                        {
                            rowIndex = rowIndex + 2;
                        }
                    }
                }

                // Remaining ranges restart at the block top and fill array columns 14 to 16.
                rowIndex = k;
                foreach (var o in item.RemainsOnEndDay)
                {
                    // The count is the inclusive size of the range, e.g. 100 to 149 gives 50; if
                    // either bound is null the lifted arithmetic yields null and the cell stays
                    // blank.
                    ExelRange[rowIndex, 14] = o.EndNumber - o.Number + 1;
                    ExelRange[rowIndex, 15] = o.Serie;
                    ExelRange[rowIndex, 16] = o.Number == null ? "" : o.Number.Value.ToString().PadLeft(6, '0');
                    ExelRange[rowIndex + 1, 16] = o.EndNumber == null ? "" : o.EndNumber.Value.ToString().PadLeft(6, '0');
                    rowIndex = rowIndex + 2;
                }

                // The next block starts after this one's height, or after one row if the block is
                // empty, matching the sum used to size the array.
                k = k + ((columneRowsCounts[ss - 1] == 0) ? 1 : columneRowsCounts[ss - 1]);
            }

            ((Microsoft.Office.Interop.Excel.Application)objApp).DisplayAlerts = false;

            //Проставляем их в соответствующие ячейки
            ExcelHelper.SetCellValues(sheet, 9, 1, sumMinRowsCounts + 9 - 1, columnCount, ExelRange);

            ss = 0;
            // The second pass starts at sheet row 9, where the array was written, so array row r
            // is sheet row r + 9 and the heights must line up with the first pass.
            k = 9;
            foreach (var item in tableForReportMoving)
            {
                // Columns 1, 2, 3, 8, 13, 14 and 18 (number, name and the four totals) are merged
                // down the full height of the block, and borders are drawn around the column
                // groups 1–2, 3, 4–8, 9–13, 14 and 15–18.
                ExcelHelper.MergeCellsHorizontalAligment(sheet, 1, k, 1, (columneRowsCounts[ss] == 0 ? 1 : columneRowsCounts[ss]) + k - 1, (int)XlHAlign.xlHAlignCenter);
                ExcelHelper.MergeCellsHorizontalAligment(sheet, 2, k, 2, (columneRowsCounts[ss] == 0 ? 1 : columneRowsCounts[ss]) + k - 1, (int)XlHAlign.xlHAlignCenter);
                ExcelHelper.SetRangeBorder(sheet, k, 1, k + (columneRowsCounts[ss] == 0 ? 1 : columneRowsCounts[ss]) - 1, 2, 1, 1, 1, 1, 3);
                ExcelHelper.MergeCellsHorizontalAligment(sheet, 3, k, 3, (columneRowsCounts[ss] == 0 ? 1 : columneRowsCounts[ss]) + k - 1, (int)XlHAlign.xlHAlignCenter);
                ExcelHelper.SetRangeBorder(sheet, k, 3, k + (columneRowsCounts[ss] == 0 ? 1 : columneRowsCounts[ss]) - 1, 3, 1, 1, 1, 1);
                ExcelHelper.MergeCellsHorizontalAligment(sheet, 8, k, 8, (columneRowsCounts[ss] == 0 ? 1 : columneRowsCounts[ss]) + k - 1, (int)XlHAlign.xlHAlignCenter);
                ExcelHelper.SetRangeBorder(sheet, k, 4, k + (columneRowsCounts[ss] == 0 ? 1 : columneRowsCounts[ss]) - 1, 8, 1, 1, 1, 1, 3);
                ExcelHelper.MergeCellsHorizontalAligment(sheet, 13, k, 13, (columneRowsCounts[ss] == 0 ? 1 : columneRowsCounts[ss]) + k - 1, (int)XlHAlign.xlHAlignCenter);
                ExcelHelper.SetRangeBorder(sheet, k, 9, k + (columneRowsCounts[ss] == 0 ? 1 : columneRowsCounts[ss]) - 1, 13, 1, 1, 1, 1, 3);
                ExcelHelper.MergeCellsHorizontalAligment(sheet, 14, k, 14, (columneRowsCounts[ss] == 0 ? 1 : columneRowsCounts[ss]) + k - 1, (int)XlHAlign.xlHAlignCenter);
                ExcelHelper.SetRangeBorder(sheet, k, 14, k + (columneRowsCounts[ss] == 0 ? 1 : columneRowsCounts[ss]) - 1, 14, 1, 1, 1, 1);
                ExcelHelper.MergeCellsHorizontalAligment(sheet, 18, k, 18, (columneRowsCounts[ss] == 0 ? 1 : columneRowsCounts[ss]) + k - 1, (int)XlHAlign.xlHAlignCenter);
                ExcelHelper.SetRangeBorder(sheet, k, 15, k + (columneRowsCounts[ss] == 0 ? 1 : columneRowsCounts[ss]) - 1, 18, 1, 1, 1, 1, 3);

                // Inside a block, each two-row range has its series column (4, 9, 11, 16) and the
                // remains count column 15 merged, while the number columns keep start and end on
                // separate rows. An empty block has height 0, so nothing is merged here.
                for (int i = 0; i < columneRowsCounts[ss]; i = i + 2)
                {
                    ExcelHelper.MergeCellsHorizontalAligment(sheet, 4, k + i, 4, k + i + 1, (int)XlHAlign.xlHAlignCenter);
                    ExcelHelper.MergeCellsHorizontalAligment(sheet, 9, k + i, 9, k + i + 1, (int)XlHAlign.xlHAlignCenter);
                    ExcelHelper.MergeCellsHorizontalAligment(sheet, 11, k + i, 11, k + i + 1, (int)XlHAlign.xlHAlignCenter);
                    ExcelHelper.MergeCellsHorizontalAligment(sheet, 15, k + i, 15, k + i + 1, (int)XlHAlign.xlHAlignCenter);
                    ExcelHelper.MergeCellsHorizontalAligment(sheet, 16, k + i, 16, k + i + 1, (int)XlHAlign.xlHAlignCenter);
                }

                // After the last block, k is not advanced and stays on that block's first row.
                if ((ss + 1) != tableForReportMoving.Count)
                {
                    k = k + ((columneRowsCounts[ss] == 0) ? 1 : columneRowsCounts[ss]);
                }
                ss++;
            }

            // The signature goes two rows past the last data row, leaving one row blank. For
            // example, with 7 data rows (sheet rows 9–15) it lands on row 17. Post, inspectorate
            // name and initials each fall back to the current inspector or inspectorate.
            ExcelHelper.SetCell(sheet, sumMinRowsCounts + 9 + 1, 2, string.Format("{0} {1} _____________________ {2}",
                inspectorPost ?? Current.Inspector.Post, inspectorateLongPrintName ?? Current.Inspectorate.LongPrintName, inspectorInitials ?? Current.Inspector.InitialsName));
            // The signature cell is merged across sheet columns 2 to 18 on that row.
            ExcelHelper.MergeCells(sheet, 2, sumMinRowsCounts + 9 + 1, 18, sumMinRowsCounts + 9 + 1, true);

            // The reference style saved at startup is restored before Excel is released.
            if (oRange != null) { ((Microsoft.Office.Interop.Excel.Application)objApp).ReferenceStyle = (XlReferenceStyle)oRange; }    //Возвращаем установки Excel
            // The application and workbook are handed to the helper to release once all writes are
            // done.
            ExcelHelper.ReleaseExcel(objApp, oWorkbooks, null, null);
        }

    }
}
