/*
 * Builds three Excel reports on special products for one inspectorate and date range. Each method
 * queries rows through SpecialDocumentReportDAO on a new UnitOfWork, opens Excel, loads a template
 * and fills its header cells. It then fills a two-dimensional object array, writes it to the sheet
 * in one SetCellValues call and formats that range with MakeTableAtRange. Finally it writes back
 * the application's saved ReferenceStyle and hands the application and workbook to ReleaseExcel.
 */
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public static partial class SpecialDocumentReportManager
    {
        /// <summary>
        /// Circular saldo sheet: each subtype takes two sheet rows, amounts on the first and
        /// quantities on the second, with period totals both above and below the table.
        /// </summary>
        public static void PrintReportSpecialDocumentCircularSaldoSheet(Inspectorate inspectorate, DateTime startDate, DateTime endDate, string templatesType)
        {
            // A templatesType of "2" shows the UnsupportedOpenOffice warning and returns before
            // any query or Excel call is made.
            if (templatesType == "2")
            {
               MdiManager.ShowMessage(PrintTypeConsts.UnsupportedOpenOffice, "Внимание!",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            var uow = new UnitOfWork(false);
            var _DAO = new SpecialDocumentReportDAO(uow);
            var rows = _DAO.ReportMovingOnType(inspectorate.Id, startDate, endDate);

            object objApp = null;
            object xlc = null;
            object xlSheet = null;

            object oReferenceStyle = null;

            objApp = ExcelHelper.OpenWorkbook();
            if (objApp != null)
            {
                // The current ReferenceStyle is captured so it can be written back near the end;
                // if OpenWorkbook returned null nothing is captured and that restore is skipped.
                oReferenceStyle = ((Microsoft.Office.Interop.Excel.Application)objApp).ReferenceStyle;
            }

            xlc = ExcelHelper.GetXlc(ReportTemplateConsts.ReportSpecialDocumentCircularSaldoSheet, ref objApp);

            xlSheet = ExcelHelper.GetSheet(xlc, 1);

            ExcelHelper.SetCell(xlSheet, 1, 1, inspectorate.LongPrintName);
            ExcelHelper.SetCell(xlSheet, 2, 1, string.Format("Оборотно-сальдовая ведомость по счету ____ за период c {0:dd.MM.yyyy} по {1:dd.MM.yyyy}", startDate, endDate));

            // Two array rows per subtype and 35 columns, written from sheet row 9. Array columns
            // are zero-based and sheet columns one-based, so index 10 lands in column 11 and index
            // 31 in column 32.
            object[,] oh = new object[rows.Count * 2, 35]; 
            // Rows 7 and 8 take start and end totals, amounts on row 7 and quantities on row 8. If
            // the summed properties are nullable, Sum skips nulls and yields 0 for an empty list,
            // so .Value gets 0 instead of throwing.
            ExcelHelper.SetCell(xlSheet, 7, 11, rows.Sum(x=>x.RemainsOnStartDayPrice).Value.ToString());
            ExcelHelper.SetCell(xlSheet, 8, 11, rows.Sum(x => x.RemainsOnStartDay).Value.ToString());
            ExcelHelper.SetCell(xlSheet, 7, 32, rows.Sum(x => x.RemainsOnEndDayPrice).Value.ToString());
            ExcelHelper.SetCell(xlSheet, 8, 32, rows.Sum(x => x.RemainsOnEndDay).Value.ToString());
            // i walks the array two rows at a time, so i / 2 is the subtype index; for 3 subtypes,
            // i takes 0, 2 and 4.
            for (int i = 0; i < rows.Count * 2; i += 2)
            {
                MovingOnType doc = rows[i / 2];

                oh[i, 0] = doc.SubtypeName;
                oh[i, 6] = "Сумма";
                oh[i + 1, 6] = "Кол-во";
                oh[i+1,31] = doc.RemainsOnEndDay;
                oh[i+1, 10] = doc.RemainsOnStartDay;
                oh[i, 10] = doc.RemainsOnStartDayPrice;
                oh[i, 31] = doc.RemainsOnEndDayPrice;
                oh[i+1, 19] = doc.ReceptSpecialDocumentBlock;
                oh[i+1, 26] = doc.GaveSpecialDocumentBlock;
                oh[i,19] = doc.ReceptSpecialDocumentBlockPrice;
                oh[i,26] = doc.GaveSpecialDocumentBlockPrice;
                // The insert is skipped for the first pair, so AddRows runs rows.Count - 1 times,
                // each call with the same arguments 9, 1, 10, 35.
                if (i != 0)
                {
                    ExcelHelper.AddRows(xlSheet, 9, 1, 10, 35);
                }
            }
            // The block ends at row 9 + 2n - 1; for n = 3 subtypes it covers rows 9 to 14.
            ExcelHelper.SetCellValues(xlSheet, 9, 1, rows.Count * 2 + 9 - 1, 35, oh);
            ExcelHelper.MakeTableAtRange(xlSheet, 9, 1, rows.Count * 2 + 9 - 1, 35, false, true);
            
            // Bottom totals go on the two rows right after the table, for n = 3 rows 15 (amounts)
            // and 16 (quantities), in columns 11, 20, 27 and 32.
            ExcelHelper.SetCell(xlSheet, 9 + rows.Count * 2, 11, rows.Sum(x => x.RemainsOnStartDayPrice).Value.ToString());
            ExcelHelper.SetCell(xlSheet, 9 + rows.Count * 2 + 1, 11, rows.Sum(x => x.RemainsOnStartDay).Value.ToString());

            ExcelHelper.SetCell(xlSheet, 9 + rows.Count * 2, 20, rows.Sum(x => x.ReceptSpecialDocumentBlockPrice).Value.ToString());
            ExcelHelper.SetCell(xlSheet, 9 + rows.Count * 2 + 1, 20, rows.Sum(x => x.ReceptSpecialDocumentBlock).Value.ToString());

            ExcelHelper.SetCell(xlSheet, 9 + rows.Count * 2, 27, rows.Sum(x => x.GaveSpecialDocumentBlockPrice).Value.ToString());
            ExcelHelper.SetCell(xlSheet, 9 + rows.Count * 2 + 1, 27, rows.Sum(x => x.GaveSpecialDocumentBlock).Value.ToString());

            ExcelHelper.SetCell(xlSheet, 9 + rows.Count * 2, 32, rows.Sum(x => x.RemainsOnEndDayPrice).Value.ToString());
            ExcelHelper.SetCell(xlSheet, 9 + rows.Count * 2 + 1, 32, rows.Sum(x => x.RemainsOnEndDay).Value.ToString());

            if (oReferenceStyle != null)
            {
                ((Microsoft.Office.Interop.Excel.Application)objApp).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)oReferenceStyle;
            }

            // The workbook is neither saved nor closed here; anything after filling is left to
            // ReleaseExcel.
            ExcelHelper.ReleaseExcel(objApp, xlc);
        }

        /// <summary>
        /// Movement by type: one row per subtype holding a running number, the name, start remains,
        /// received, issued and end remains, all as quantities, from sheet row 5. No templatesType
        /// check is made here.
        /// </summary>
        public static void PrintReportMovingOnTypeByInspectorate(Inspectorate inspectorate, DateTime startDate, DateTime endDate)
        {
            var uow = new UnitOfWork(false);
            var _DAO = new SpecialDocumentReportDAO(uow);
            var rows = _DAO.ReportMovingOnType(inspectorate.Id, startDate, endDate);

            object objApp = null;
            object xlc = null;
            object xlSheet = null;

            object oReferenceStyle = null;

            objApp = ExcelHelper.OpenWorkbook();
            if (objApp != null)
            {
                oReferenceStyle = ((Microsoft.Office.Interop.Excel.Application)objApp).ReferenceStyle;
            }

            xlc = ExcelHelper.GetXlc(ReportTemplateConsts.ReportMovingSpecialDocumentByType, ref objApp);

            xlSheet = ExcelHelper.GetSheet(xlc, 1);

            // string.Format without arguments returns the text unchanged.
            ExcelHelper.SetCell(xlSheet, 1, 1, string.Format("Отчет о движении спецпродукции по типам"));
            ExcelHelper.SetCell(xlSheet, 2, 1, string.Format("c {0:dd.MM.yyyy} по {1:dd.MM.yyyy} по {2} ", startDate, endDate, inspectorate.Name));

            object[,] oh = new object[rows.Count, 6];

            for (int i = 0; i < rows.Count; i++)
            {
                MovingOnType doc = rows[i];

                // Running numbers start at 1.
                oh[i, 0] = i+1;
                oh[i, 1] = doc.SubtypeName;
                oh[i, 2] = doc.RemainsOnStartDay;
                oh[i, 3] = doc.ReceptSpecialDocumentBlock;
                oh[i, 4] = doc.GaveSpecialDocumentBlock;
                oh[i, 5] = doc.RemainsOnEndDay;
            }
            // With n subtypes the data fills rows 5 to n + 4.
            ExcelHelper.SetCellValues(xlSheet, 5, 1, rows.Count + 5 - 1, 6, oh);
            ExcelHelper.MakeTableAtRange(xlSheet, 5, 1, rows.Count + 5 - 1, 6, false, true);

            if (oReferenceStyle != null)
            {
                ((Microsoft.Office.Interop.Excel.Application)objApp).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)oReferenceStyle;
            }

            ExcelHelper.ReleaseExcel(objApp, xlc);
        }

        /// <summary>
        /// Movement by block: one sheet row per block of a subtype, or a single row for a subtype
        /// with no blocks. Column 1 of each subtype group is then merged and labelled with the
        /// subtype.
        /// </summary>
        public static void PrintReportMovingOnBlockByInspectorate(Inspectorate inspectorate, DateTime startDate, DateTime endDate, string templatesType)
        {
            var uow = new UnitOfWork(false);
            var _DAO = new SpecialDocumentReportDAO(uow);
            var rows = _DAO.ReportMovingBlock(inspectorate.Id,  startDate, endDate);

            object objApp = null;
            object xlc = null;
            object xlSheet = null;

            object oReferenceStyle = null;

            objApp = ExcelHelper.OpenWorkbook();
            if (objApp != null)
            {
                oReferenceStyle = ((Microsoft.Office.Interop.Excel.Application)objApp).ReferenceStyle;
            }

            xlc = ExcelHelper.GetXlc(ReportTemplateConsts.MovingOnBlock, ref objApp);

            xlSheet = ExcelHelper.GetSheet(xlc, 1);

            ExcelHelper.SetCell(xlSheet, 2, 1, string.Format("о движении спецпродукции c {0:dd.MM.yyyy} по {1:dd.MM.yyyy} по {2} ", startDate, endDate, inspectorate.Name));

            // count is the total number of array rows and counters holds the block count of each
            // subtype. For block counts 2, 0 and 3, count is 6 and counters is [2, 0, 3].
            int count = 0;
            List<int> counters = new List<int>();
            foreach(var lt in rows)
            {
                if (lt.blockList.Count == 0) count++;
                else count = count + lt.blockList.Count;
                counters.Add(lt.blockList.Count);
            }
            object[,] oh = new object[count, 8];
            
            // k indexes counters and subs by subtype and k2 is the next free array row. The
            // subtype name goes only into the first row of its group.
            int k = 0;
            int k2 = 0;
            List<string> subs = new List<string>();
            foreach (var lt in rows)
            {
                subs.Add(lt.Subtype);
                if (counters[k]== 0)
                {
                    oh[k2, 0] = lt.Subtype;
                    k2++;
                }
                else
                {
                    oh[k2, 0] = lt.Subtype;
                    for (int l=0; l<counters[k];l++)
                    {
                        oh[k2, 1] = lt.blockList[l].Block.Serie;
                        // Start and end numbers are left-padded with zeros to six characters, so
                        // 42 becomes "000042"; longer values are kept as they are.
                        oh[k2, 2] = lt.blockList[l].Block.Number.ToString().PadLeft(6, '0');
                        oh[k2, 3] = lt.blockList[l].Block.EndNumber.ToString().PadLeft(6, '0');
                        oh[k2, 4] = lt.blockList[l].Block.Count;
                        oh[k2, 5] = lt.blockList[l].RemainsOnStartDay;
                        oh[k2, 6] = lt.blockList[l].GaveSpecialDocumentBlock;
                        oh[k2, 7] = lt.blockList[l].RemainsOnEndDay;
                        k2++;
                    }
                }
                k++;
            }
            ExcelHelper.SetCellValues(xlSheet, 5, 1, count + 5 - 1, 8, oh);
            ExcelHelper.MakeTableAtRange(xlSheet, 5, 1, count + 5 - 1, 8, false, true);

            for (int i = 0; i < counters.Count; i++)
            {
                // s is worked out again from the earlier groups, adding one extra row for each
                // empty group. For counters [2, 0, 3], the groups start at rows 5, 7 and 8.
                int s = 5;
                for (int j = 0; j < i; j++)
                {
                    s += counters[j];
                    if (counters[j] == 0) s++;
                }
                // A group with blocks merges rows s to s + counters[i] - 1, for example 5 to 6 for
                // two blocks. An empty group's range starts and ends at s.
                if (counters[i] != 0)
                {
                    ExcelHelper.MergeCells(xlSheet, 1, s, 1, s + counters[i] - 1, true);
                }
                else
                {
                    ExcelHelper.MergeCells(xlSheet, 1, s, 1, s + counters[i], true);
                }
                // The subtype name is written again into the first cell of the merged range, taken
                // from subs in the same order as counters.
                ExcelHelper.SetCell(xlSheet, s, 1, subs.ElementAt(i));
            }

            // Column 1 is wrapped and centred vertically only when templatesType is not "2".
            // Unlike the saldo sheet, this method does not reject "2".
            if (templatesType != "2")
            {
                ((Worksheet)xlSheet).Range[((Worksheet)xlSheet).Cells[5, 1], ((Worksheet)xlSheet).Cells[count + 5 - 1, 1]].WrapText = true;
                ((Worksheet)xlSheet).Range[((Worksheet)xlSheet).Cells[5, 1], ((Worksheet)xlSheet).Cells[count + 5 - 1, 1]].VerticalAlignment = XlVAlign.xlVAlignCenter;
            }

            // Writes back the ReferenceStyle captured after OpenWorkbook.
            if (oReferenceStyle != null)
            {
                ((Microsoft.Office.Interop.Excel.Application)objApp).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)oReferenceStyle;
            }

            ExcelHelper.ReleaseExcel(objApp, xlc);
        }
    }
}
