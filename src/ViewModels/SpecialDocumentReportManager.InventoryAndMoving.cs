/*
 * Builds Excel reports on special forms: an inventory statement and two reports on forms issued
 * during a period. Each method loads rows from SpecialDocumentReportDAO, starts Excel through
 * ExcelHelper and saves its reference style, then opens a report template. It fills the header
 * cells and copies the rows into a two-dimensional object array, which one SetCellValues call
 * writes to the sheet. Totals and signature lines are then placed at rows computed from
 * report.Count, the saved style is restored and Excel is released. The two movement methods stop
 * with a message when templatesType is "2" or when no Excel application is returned; the inventory
 * method has neither check.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;
using IS.DaldeNia.Core.Data;
using System.Collections.Generic;
using System.Windows;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.Core.Data.View;
using IS.DaldeNia.UI.Common.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public static partial class SpecialDocumentReportManager
    {
        /// <summary>
        /// Ведомость инвентаризации
        /// </summary>
        public static void PrintInventory(long inspectorate_Id, DateTime endDate, string inspectorateLongPrintName = null)
        {
            // Loads the inventory rows for the inspectorate as of endDate; each row covers a
            // number range of one form sub-type.
            SpecialDocumentReportDAO specialDocumentReportDAO = new SpecialDocumentReportDAO(new UnitOfWork());
            List<SpecialDocumentReportView> report = specialDocumentReportDAO.GetInventory(inspectorate_Id, endDate);

            Excel.Application excelApp = null;
            Excel.Workbook wb = null;
            // Kept nullable so the reference style is restored only when Excel was actually
            // obtained and the style could be read.
            Excel.XlReferenceStyle? format = null;
            excelApp = ExcelHelper.OpenWorkbook();
            if (excelApp != null)
            {
                format = excelApp.ReferenceStyle;
            }
            // The template puts the table on sheet 2 and the front page on sheet 1.
            wb = ExcelHelper.GetXlc(ReportTemplateConsts.PrintInventory, ref excelApp, true);
            Excel.Worksheet ws = ExcelHelper.GetSheet(wb, 2);
            //Заполняем лицевую страницу ведомости
            Excel.Worksheet frontWs = ExcelHelper.GetSheet(wb, 1);
            // A name supplied by the caller takes precedence over the current inspectorate's print
            // name.
            ExcelHelper.SetCell(frontWs, 8, 5, (inspectorateLongPrintName != null ? inspectorateLongPrintName : Current.Inspectorate.LongPrintName));
            ExcelHelper.SetCell(frontWs, 6, 11, string.Format("{0:dd MMMM yyyy}", endDate));
            ExcelHelper.SetCell(frontWs, 7, 33, string.Format("{0:dd.MM.yyyy}", endDate));

            //массив для печати
            var arr = new Object[report.Count + 1, 24];

            decimal cellValue = 0;
            int cv = 0;
            for (int i = 0; i < report.Count; i++)
            {
                // The first item uses template row 6 as it is, and each later item inserts one
                // more row there, so three items insert two rows.
                if (i != 0)
                {
                    ExcelHelper.AddRows(ws, 6, 1, 6, 24);
                }

                arr[i, 0] = i + 1;
                arr[i, 1] = report[i].SubType;
                arr[i, 3] = "шт";
                arr[i, 9] = report[i].Serie;
                // A single form prints as its number padded to six digits, so 42 becomes "000042";
                // a range 42 to 50 prints as "000042-000050".
                arr[i, 10] = (report[i].Number == report[i].EndNumber) ? string.Format("{0}", report[i].Number.ToString().PadLeft(6, '0')) : string.Format("{0}-{1}", report[i].Number.ToString().PadLeft(6, '0'), report[i].EndNumber.ToString().PadLeft(6, '0'));
                arr[i, 11] = report[i].Price;
                arr[i, 12] = report[i].Count;
                arr[i, 13] = report[i].Sum;
                // Sum and Count are nullable, and .Value requires both to be set on every row; the
                // running totals go into the last array row.
                cellValue += report[i].Sum.Value;
                cv += report[i].Count.Value;

            }

            arr[report.Count, 12] = cv;
            arr[report.Count, 13] = cellValue;
            // "x" marks the totals-row columns that have no meaningful total, such as series,
            // numbers and price.
            arr[report.Count, 9] = "x";
            arr[report.Count, 10] = "x";
            arr[report.Count, 11] = "x";
            arr[report.Count, 14] = "x";
            arr[report.Count, 15] = "x";
            arr[report.Count, 16] = "x";
            arr[report.Count, 19] = "x";
            arr[report.Count, 20] = "x";
            arr[report.Count, 21] = "x";

            // Gives the row just after the totals row: with three items the data fills rows 6 to
            // 8, totals sit on row 9, locationFooter is 9, and the summary caption goes on row 11.
            int locationFooter = report.Count + 6;
            ExcelHelper.SetCell(ws, locationFooter + 2, 1, "Итого по ведомости:");
            ExcelHelper.SetCellBold(ws, locationFooter + 2, 1);

            // MergeCells takes column before row (column 1 to column 3 on one row), unlike
            // SetCell, which takes row first.
            ExcelHelper.MergeCells(ws, 1, locationFooter + 2, 3, locationFooter + 2, true);

            ExcelHelper.SetCell(ws, locationFooter + 3, 2, "а) количество порядковых номеров");
            ExcelHelper.MergeCells(ws, 2, locationFooter + 3, 5, locationFooter + 3, true);

            ExcelHelper.SetCell(ws, locationFooter + 5, 2, "б) общее количество единиц фактически");
            ExcelHelper.MergeCells(ws, 2, locationFooter + 5, 5, locationFooter + 5, true);

            ExcelHelper.MergeCells(ws, 6, locationFooter + 3, 14, locationFooter + 3, true);
            ExcelHelper.SetRangeBorder(ws, locationFooter + 3, 6, locationFooter + 3, 14, 0, 0, 0, 1);
            ExcelHelper.SetCellBold(ws, locationFooter + 3, 6);

            // -4108 is Excel's xlCenter constant, so the small caption is centred under the blank
            // line above it.
            ExcelHelper.MergeCellsHorizontalAligment(ws, 6, locationFooter + 4, 14, locationFooter + 4, -4108);
            ExcelHelper.SetCellHeight(ws, locationFooter + 4, 6, 10);
            ExcelHelper.SetCellFontSize(ws, locationFooter + 4, 6, 7);
            // Caption under the blank line where the count is written out in words; the same
            // pattern repeats two rows below for the number of units.
            ExcelHelper.SetCell(ws, locationFooter + 4, 6, "прописью");

            ExcelHelper.MergeCells(ws, 6, locationFooter + 5, 14, locationFooter + 5, true);
            ExcelHelper.SetRangeBorder(ws, locationFooter + 5, 6, locationFooter + 5, 14, 0, 0, 0, 1);
            ExcelHelper.SetCellBold(ws, locationFooter + 5, 6);

            ExcelHelper.MergeCellsHorizontalAligment(ws, 6, locationFooter + 6, 14, locationFooter + 6, -4108);
            ExcelHelper.SetCellFontSize(ws, locationFooter + 6, 6, 7);
            ExcelHelper.SetCell(ws, locationFooter + 6, 6, "прописью");

            ExcelHelper.SetCellHeight(ws, locationFooter + 6, 6, 10);

            // Writes the item rows and the totals row in one call to rows 6 through report.Count +
            // 6; the table borders then cover only the item rows.
            ExcelHelper.SetCellValues(ws, 6, 1, report.Count + 6, 24, arr);
            ExcelHelper.MakeTableAtRange(ws, 6, 1, report.Count + 6 - 1, 24);

            // Puts back the reference style the application had before the template was opened.
            if (format != null)
            {
                excelApp.ReferenceStyle = format.Value;
            }
            ExcelHelper.ReleaseExcel(excelApp, wb);
        }


        /// <summary>
        /// Builds the statement of forms issued to outside parties, one sheet row per form.
        /// </summary>
        public static void PrintReportMovingSpecialDocument(long? inspectorate_Id, DateTime startDate, DateTime endDate, long? subtype_Id, string templatesType, string inspectorPost = null, string inspectorInitials = null)
        {
            // Shows the unsupported-format warning and returns before any data is loaded.
            if (templatesType == "2")
            {
                MdiManager.ShowMessage(PrintTypeConsts.UnsupportedOpenOffice, "Внимание!", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            IS.DaldeNia.DAL.SpecialDocument.SpecialDocumentReportDAO dao = new IS.DaldeNia.DAL.SpecialDocument.SpecialDocumentReportDAO(new IS.DaldeNia.DAL.Common.UnitOfWork());
            // A null inspectorate_Id or subtype_Id is passed straight to the query; with a null
            // inspectorate the header reads "всем инспекциям".
            List<SpecialDocumentView> report = dao.ReportMovingSpecialDocument(inspectorate_Id, startDate, endDate, subtype_Id);

            Inspectorate inspectorate = null;
            if (inspectorate_Id != null)
            {
                inspectorate = new InspectorateDAO(new UnitOfWork()).GetById(inspectorate_Id.Value);
            }

            Excel.Application excelApp = null;
            Excel.Workbook wb = null;
            Excel.Worksheet sheet = null;
            Excel.XlReferenceStyle format = default(Excel.XlReferenceStyle);
            

            // Refuses result sets over 64000 rows before Excel is started, and shows the count
            // found.
            if (report.Count > 64000)
            {
                IS.DaldeNia.UI.Common.MdiManager.ShowMessage(string.Format("Найдено {0} бланков спецпродукции, что превышает максимальное количество строк в Excel.", report.Count), "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            Inspectorate zeroInspectorate = new InspectorateDAO(new UnitOfWork()).GetZeroInspectorate();

            // Unlike PrintInventory, a missing Excel application ends the report with an error
            // message.
            excelApp = ExcelHelper.OpenWorkbook();
            if (excelApp != null)
            {
                format = excelApp.ReferenceStyle;
            }
            else
            {
                MdiManager.ShowMessage("В заданном формате печати данный отчет не поддерживается.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            
            wb = ExcelHelper.GetXlc(ReportTemplateConsts.ReportMovingSpecialDocument, ref excelApp, true);

            sheet = ExcelHelper.GetSheet(wb, 1);
            ExcelHelper.SetCell(sheet, 1, 1, "ВЕДОМОСТЬ ВЫДАЧИ СПЕЦ. ПРОДУКЦИИ ГОСТЕХНАДЗОРА НА СТОРОНУ");
            // Header line with the period and either the inspectorate name or the
            // all-inspectorates wording.
            ExcelHelper.SetCell(sheet, 2, 1, string.Format("c {0:dd.MM.yyyy} по {1:dd.MM.yyyy} по {2} ", startDate, endDate, (inspectorate != null ? inspectorate.Name : "всем инспекциям")));

            // Each row stands for a single form, so the quantity column is the fixed "1" and the
            // amount column repeats the price.
            var rows = new Object[report.Count, 11];
            for (int i = 0; i < report.Count; i++)
            {
                var data = report[i];
                rows[i, 0] = i + 1;
                rows[i, 1] = string.Format("{0:dd.MM.yyyy}", data.ChangeDate);
                rows[i, 2] = data.Name;
                rows[i, 3] = data.Serie;
                rows[i, 4] = data.NumberWithMask;
                rows[i, 5] = data.ItemAnaliticCode;
                rows[i, 6] = "шт.";
                rows[i, 7] = data.Price;
                rows[i, 8] = "1";
                rows[i, 9] = data.Price;
                rows[i, 10] = data.PersonName;
            }

            // Data starts at row 7, so ten forms fill rows 7 to 16 and the totals line falls on
            // row 17.
            ExcelHelper.SetCellValues(sheet, 7, 1, report.Count + 7 - 1, 11, rows);
            ExcelHelper.MakeTableAtRange(sheet, 7, 1, report.Count + 7 - 1, 11);
            // Draws a bordered strip over columns 7 to 11 of the totals line, with the "Всего:"
            // label in column 8.
            ExcelHelper.MakeTableAtRange(sheet, report.Count + 7, 7, report.Count + 7, 11);

            ExcelHelper.SetCell(sheet, report.Count + 7, 8, "Всего:");
            ExcelHelper.SetCellBold(sheet, report.Count + 7, 8);
            ExcelHelper.SetCellBold(sheet, report.Count + 7, 9);
            ExcelHelper.SetCellBold(sheet, report.Count + 7, 10);
            // Column sums for quantity (sheet column 9) and amount (sheet column 10) are placed
            // only when at least one data row exists.
            if (report.Count > 0)
            {
                ExcelHelper.SetSummCell(sheet, 7, report.Count, 10);
                ExcelHelper.SetSummCell(sheet, 7, report.Count, 9);
            }

            // The signature block starts two rows below the totals line: post in merged columns 1
            // to 5, a signature blank in merged columns 7 to 10, and initials in column 11.
            ExcelHelper.MergeCells(sheet, 1, report.Count + 7 + 2, 5, report.Count + 7 + 2, true);
            ExcelHelper.MergeCells(sheet, 7, report.Count + 7 + 2, 10, report.Count + 7 + 2, true);
            ExcelHelper.SetCellHeight(sheet, report.Count + 7 + 2, 1, 50);

            // Caller-supplied post and initials take precedence over the current inspector's.
            ExcelHelper.SetCell(sheet, report.Count + 7 + 2, 1, string.Format("Материалы выдал: {0} ", inspectorPost != null ?  inspectorPost : Current.Inspector.Post));
            ExcelHelper.SetCell(sheet, report.Count + 7 + 2, 11, string.Format("{0}", inspectorInitials != null ? inspectorInitials : Current.Inspector.InitialsName));
            // Blank date line for hand entry, one row below the initials.
            ExcelHelper.SetCell(sheet, report.Count + 7 + 3, 11, string.Format("\"_____\" _______________ 201__г."));
            ExcelHelper.SetCell(sheet, report.Count + 7 + 2, 7, string.Format("______________________"));

            if (format != null)
            {
                excelApp.ReferenceStyle = format;
            }
            ExcelHelper.ReleaseExcel(excelApp, wb);
        }

        /// <summary>
        /// Builds the summary of forms issued to manufacturers and trade organisations; it follows
        /// the method above but has ten columns and totals only the price.
        /// </summary>
        public static void PrintReportMovingSpecialDocumentGiven(long? inspectorate_Id, DateTime startDate, DateTime endDate, long? subtype_Id, string templatesType, string inspectorPost = null, string inspectorInitials = null)
        {
            if (templatesType == "2")
            {
                MdiManager.ShowMessage(PrintTypeConsts.UnsupportedOpenOffice, "Внимание!", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            IS.DaldeNia.DAL.SpecialDocument.SpecialDocumentReportDAO dao = new IS.DaldeNia.DAL.SpecialDocument.SpecialDocumentReportDAO(new IS.DaldeNia.DAL.Common.UnitOfWork());
            // Loads the issued-forms rows with the same filters as the method above; there is no
            // row-count limit here.
            List<SpecialDocumentView> report = dao.ReportMovingSpecialDocumentGiven(inspectorate_Id, startDate, endDate, subtype_Id);
            Inspectorate inspectorate = null;
            if (inspectorate_Id != null)
            {
                inspectorate = new InspectorateDAO(new UnitOfWork()).GetById(inspectorate_Id.Value);
            }

            Excel.Application excelApp = null;
            Excel.Workbook wb = null;
            Excel.Worksheet sheet = null;
            Excel.XlReferenceStyle format = default(Excel.XlReferenceStyle);

            Inspectorate zeroInspectorate = new InspectorateDAO(new UnitOfWork()).GetZeroInspectorate();

            excelApp = ExcelHelper.OpenWorkbook();
            if (excelApp != null)
            {
                format = excelApp.ReferenceStyle;
            }
            else
            {
                MdiManager.ShowMessage("В заданном формате печати данный отчет не поддерживается.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Unlike the method above, this one uses its own template constant.
            wb = ExcelHelper.GetXlc(ReportTemplateConsts.ReportGivenSpecialDocument, ref excelApp, true);

            sheet = ExcelHelper.GetSheet(wb, 1);
            ExcelHelper.SetCell(sheet, 1, 1, "СВОДНЫЙ ОТЧЁТ О ВЫДАННЫХ НА ЗАВОД-ИЗГОТОВИТЕЛЬ И В ТОРОГОВУЮ ОРГАНИЗАЦИЮ БЛАНКАХ ПСМ И ГРЗ «Транзит»");
            ExcelHelper.SetCell(sheet, 2, 1, string.Format("c {0:dd.MM.yyyy} по {1:dd.MM.yyyy} по {2} ", startDate, endDate, (inspectorate != null ? inspectorate.Name : "всем инспекциям")));

            // Column order differs from the method above: the date comes after the number, and
            // organisation type, inspectorate code and inspector name follow the person.
            var rows = new Object[report.Count, 10];
            for (int i = 0; i < report.Count; i++)
            {
                var data = report[i];
                rows[i, 0] = i + 1;
                rows[i, 1] = data.Name;
                rows[i, 2] = data.Serie;
                rows[i, 3] = data.NumberWithMask;
                rows[i, 4] = string.Format("{0:dd.MM.yyyy}", data.ChangeDate);
                rows[i, 5] = data.Price;
                rows[i, 6] = data.PersonName;
                rows[i, 7] = data.OrganizationType;
                rows[i, 8] = data.InspectorateCode.ToString();
                rows[i, 9] = data.InspectorName;
            }

            ExcelHelper.SetCellValues(sheet, 7, 1, report.Count + 7 - 1, 10, rows);
            ExcelHelper.MakeTableAtRange(sheet, 7, 1, report.Count + 7 - 1, 10);
            // The totals strip covers only columns 5 and 6: the label in 5 and the price sum in 6.
            ExcelHelper.MakeTableAtRange(sheet, report.Count + 7, 5, report.Count + 7, 6);

            ExcelHelper.SetCell(sheet, report.Count + 7, 5, "Всего:");
            ExcelHelper.SetCellBold(sheet, report.Count + 7, 5);
            ExcelHelper.SetCellBold(sheet, report.Count + 7, 6);
            if (report.Count > 0)
            {
                // Only the price column (sheet column 6) is summed, and only when at least one row
                // exists.
                ExcelHelper.SetSummCell(sheet, 7, report.Count, 6);
            }

            ExcelHelper.SetCellHeight(sheet, report.Count + 7 + 2, 1, 30);
            // The signature text is placed on one merged line across all ten columns, two rows
            // below the totals line.
            ExcelHelper.MergeCells(sheet, 1, report.Count + 7 + 2, 10, report.Count + 7 + 2, true);

            // Post, signature blank, initials and date blank are joined into one string, since the
            // whole line is a single merged cell.
            string inspectorName = string.Format("Материалы выдал: {0} {1} {2} {3}", inspectorPost != null ? inspectorPost : Current.Inspector.Post, "______________________", inspectorInitials != null ? inspectorInitials : Current.Inspector.InitialsName, "\"_____\" _______________ 201__г.");
            ExcelHelper.SetCell(sheet, report.Count + 7 + 2, 1, inspectorName);

            // Restores the reference style captured after Excel started, then releases the
            // application and workbook.
            if (format != null)
            {
                excelApp.ReferenceStyle = format;
            }
            ExcelHelper.ReleaseExcel(excelApp, wb);
        }

    }
}
