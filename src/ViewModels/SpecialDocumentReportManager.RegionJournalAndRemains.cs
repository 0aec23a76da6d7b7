/*
 * Builds two Excel reports from templates: a regional journal of special product receipts and
 * issues over a date range, and a table of remaining stock per office and subtype as of a date.
 * Each method loads its data through a unit of work and fills a two-dimensional array. It writes
 * that array to the first sheet in one call and draws a table around it. The Excel reference style
 * is read after the workbook opens and is set back before Excel is released.
 */
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.Core.Data.View;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using Microsoft.Office.Interop.Excel;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public static partial class SpecialDocumentReportManager
    {
        /// <summary>
        /// Receipts and issues are paired by position only, not by date or waybill, so a row can
        /// show unrelated records side by side. For example, 3 receipts and 5 issues give 5 rows,
        /// and rows 4 and 5 have empty receipt columns.
        /// </summary>
        public static void PrintReportReceiptGaveSpecialDocumentJournalRegion(System.DateTime startDate, System.DateTime endDate, string inspectorateLongPrintName = null)
        {
            List<List<GaveReceiptSpecialDocumentView>> listReport;

            // The unit of work is disposed before any Excel work, so the lists must already be
            // loaded in memory.
            using (var unitOfWork = new UnitOfWork(false))
            {
                listReport = new SpecialDocumentReportDAO(unitOfWork).ReportGaveReceiptSpecialDocumentJournalRegion(startDate, endDate);
            }

            // Index 0 holds the receipts and index 1 the issues; ElementAt throws if fewer than
            // two lists come back.
            var listReceipt = listReport.ElementAt(0);
            var listGave = listReport.ElementAt(1);


            object xls = null, xlc = null, ls = null;
            object savedReferenceStyle = null;

            xls = ExcelHelper.OpenWorkbook();
            if (xls != null)
            {
                // The style is kept only when a workbook was opened, and the null check before the
                // restore matches this.
                savedReferenceStyle = ((Application) xls).ReferenceStyle;
            }

            xlc = ExcelHelper.GetXlc(ReportTemplateConsts.ReportGaveReceiptSpecialDocumentJournal, ref xls, true);
            ls = ExcelHelper.GetSheet(xlc, 1);
            ExcelHelper.SetCell(ls, 1, 1, (inspectorateLongPrintName ?? Current.Inspectorate.LongPrintName));
            ExcelHelper.SetCell(ls, 2, 1, string.Format(@"ЖУРНАЛ УЧЕТА ПОСТУПЛЕНИЯ И ВЫДАЧИ СПЕЦПРОДУКЦИИ ЗА ПЕРИОД С {0:dd.MM.yyyy} по {1:dd.MM.yyyy}г.", startDate, endDate));
            var count = 0;
            // The row count is the longer list's length; with equal counts the else branch drives
            // the rows from the issues.
            if (listReceipt.Count > listGave.Count)
            {
                count = listReceipt.Count;
            }
            else
            {
                count = listGave.Count;
            }

            // Columns 10 and 11 of each row are never filled and stay empty in the sheet.
            object[,] arr = new object[count, 12];
            int row = 0;
            if (listReceipt.Count > listGave.Count)
            {
                foreach (var item in listReceipt)
                {
                    arr[row, 0] = row + 1;
                    arr[row, 1] = item.OperationDate;
                    arr[row, 2] = $"Накладная №{item.WayBillNumber}";
                    arr[row, 3] = item.SdCount;
                    arr[row, 4] = item.SerieNumberRange;

                    // Issue columns are filled only while issues remain at this position.
                    if (row < listGave.Count)
                    {
                        var gave = listGave.ElementAt(row);
                        arr[row, 5] = gave.OperationDate;
                        if (gave.Inspector_Id.HasValue)
                        {
                            // Each issued row with an inspector opens its own unit of work and
                            // runs two lookups to build the "office, initials" text in column 7.
                            using var unitOfWork = new UnitOfWork(false);
                            arr[row, 7] = $"{new InspectorateDAO(unitOfWork).GetById(gave.Inspectorate_Id.Value).LongPrintName}, {new InspectorDAO(unitOfWork).GetById(gave.Inspector_Id.Value).InitialsName}";
                        }
                        arr[row, 6] = $"Накладная №{gave.WayBillNumber}";
                        arr[row, 8] = gave.SdCount;
                        arr[row, 9] = gave.SerieNumberRange;
                    }
                    row++;
                }
            }
            else
            {
                foreach (var item in listGave)
                {
                    arr[row, 0] = row + 1;
                    if (row < listReceipt.Count)
                    {
                        var re = listReceipt.ElementAt(row);
                        arr[row, 1] = re.OperationDate;
                        // Only this branch checks for a blank waybill number and leaves the cell
                        // empty instead of writing the prefix alone.
                        arr[row, 2] = !string.IsNullOrWhiteSpace(re.WayBillNumber) ? $"Накладная №{re.WayBillNumber}" : null;
                        arr[row, 3] = re.SdCount;
                        arr[row, 4] = re.SerieNumberRange;
                    }

                    arr[row, 5] = item.OperationDate;
                    if (item.Inspector_Id.HasValue)
                    {
                        using var unitOfWork = new UnitOfWork(false); 
                        arr[row, 7] = $"{new InspectorateDAO(unitOfWork).GetById(item.Inspectorate_Id.Value).LongPrintName}, {new InspectorDAO(unitOfWork).GetById(item.Inspector_Id.Value).InitialsName}";
                    }
                    arr[row, 6] = $"Накладная №{item.WayBillNumber}";
                    arr[row, 8] = item.SdCount;
                    arr[row, 9] = item.SerieNumberRange;
                    row++;
                }
            }
            // Data starts at sheet row 7 and spans 12 columns; with 5 rows it fills rows 7 to 11.
            ExcelHelper.SetCellValues(ls, 7, 1, (7 + count - 1), 12, arr);
            ExcelHelper.MakeTableAtRange(ls, 7, 1, (7 + count - 1), 12, false, true);
            if (savedReferenceStyle != null)
            {
                ((Application) xls).ReferenceStyle = (XlReferenceStyle) savedReferenceStyle;
            }
            // The reference style was already restored above, so it is in place before Excel is
            // released.
            ExcelHelper.ReleaseExcel(xls, xlc, null, null);
        }

        public static void PrintReportAllRemians(System.DateTime endDate)
        {
            using var unitOfWork = new UnitOfWork(false);
            var list = new SpecialDocumentReportDAO(unitOfWork).ReportAllRemiansOnInspectorates(endDate);

            // Two leading columns hold the row number and the office name, so 4 issuable subtypes
            // give 6 columns.
            var subtypeCount = new SubtypeDAO(unitOfWork).GetAll().Where(x => x.IsAllowedIssue).Count() + 2;
            object xls = null, xlc = null, ls = null;
            object savedReferenceStyle = null;

            xls = ExcelHelper.OpenWorkbook();
            if (xls != null)
            {
                savedReferenceStyle = ((Application)xls).ReferenceStyle;
            }

            xlc = ExcelHelper.GetXlc(ReportTemplateConsts.AllRemians, ref xls, true);
            ls = ExcelHelper.GetSheet(xlc, 1);
            ExcelHelper.SetCell(ls, 1, 1, "Отчет");
            ExcelHelper.SetCell(ls, 2, 1, string.Format("об остатках спецпродукции по типам в инспекциях на {0:dd.MM.yyyy} ", endDate));
            object[,] arr = new object[(list.Count + 1), subtypeCount];
            // The variable called row is used here as the column index in sheet row 3.
            var row = 3;
            // Subtype headers go into sheet row 3 from column 3 onward. They are taken from the
            // first office only, so every office must list its subtypes in the same order. An
            // empty list gets no headers.
            while (list.Count > 0 && row < (list[0].Subtype.Count + 3))
            {
                var h = list[0].Subtype[row - 3];
                ExcelHelper.SetCell(ls, 3, row, h.Subtype);
                row++;
            }
            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                arr[i, 0] = i + 1;
                arr[i, 1] = item.Name;
                var gotcha = 2;
                // Counts go to array column 2 and onward in the same order as the headers. No
                // office may list more subtypes than subtypeCount minus 2, or the array index
                // overflows.
                while (gotcha < (list[i].Subtype.Count + 2))
                {
                    var count = list[i].Subtype[gotcha - 2];
                    arr[i, gotcha] = count.count;
                    gotcha++;
                }
            }
            // Office rows start at sheet row 4, so 10 offices fill rows 4 to 13.
            ExcelHelper.SetCellValues(ls, 4, 1, (list.Count + 4 - 1), subtypeCount, arr);
            // The table starts one row higher, at row 3, so that it also frames the subtype
            // headers.
            ExcelHelper.MakeTableAtRange(ls, 3, 1, (list.Count + 4 - 1), subtypeCount, false, true);
            // The subtype header cells are set to vertical text.
            ExcelHelper.VerticalText(ls, 3, 3, subtypeCount, 3);
            if (savedReferenceStyle != null)
            {
                ((Application)xls).ReferenceStyle = (XlReferenceStyle)savedReferenceStyle;
            }
            ExcelHelper.ReleaseExcel(xls, xlc, null, null);
        }


    }
}
