/*
 * Builds two Excel reports from ExcelHelper templates: a write-off act listing destroyed
 * special-document ranges for a month, grouped under inspectorate subheadings, and a requirement
 * waybill for blocks passed between inspectorates. Both methods follow the same sequence: open
 * Excel, remember the application's ReferenceStyle, load a template workbook and take its first
 * sheet, then fill it. Header cells are set one by one. Table rows are first collected in an
 * object array, template rows are inserted with AddRows, and the array is written in one
 * SetCellValues call. Finally the ReferenceStyle is restored and Excel is released.
 * CheckFieldsInvoice guards the waybill before any Excel work starts.
 */
using DevExpress.XtraEditors;
using IS.DaldeNia.BLL.SpecialDocument;
using IS.DaldeNia.BLL.SpecialDocument.Utils;
using IS.DaldeNia.Core.Data.Attributes;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.UI.Common.Common;
using IS.DaldeNia.UI.Common.Models;
using IS.DaldeNia.UI.Common.Models.Dialog;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.SpecialDocument.ObjectsCreator;
using IS.DaldeNia.UI.SpecialDocument.Views;
using IS.DaldeNia.UI.Stealing.ViewModels;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.DAL.Common;
using Microsoft.Office.Interop.Excel;
using System.Drawing.Imaging;
using System;
using System.Collections.Generic;
using System.Linq;


namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public static partial class SpecialDocumentReportManager
    {
        /// <summary>
        /// Fills the write-off act for the given month and year from ReportWriteOff rows. When
        /// mainInspec is null, the header uses the inspectorate returned by GetZeroInspectorate.
        /// </summary>
        public static void PrintWriteOff(string month, int year, Inspectorate mainInspec = null)
        {
            Inspectorate inspec = mainInspec ?? new InspectorateDAO(new UnitOfWork()).GetZeroInspectorate();
            var lines = new SpecialDocumentReportDAO(new UnitOfWork()).ReportWriteOff(month, year);

            object excelApplication = null;
            object excelWorkbook = null;
            object sheet = null;
            object excelAppOldReferenceStyle = null;

            // The current ReferenceStyle is saved only when an application was obtained, and the
            // same non-null check guards its restore at the end.
            excelApplication = ExcelHelper.OpenWorkbook();
            if (excelApplication != null)
            {
                excelAppOldReferenceStyle = ((Microsoft.Office.Interop.Excel.Application)excelApplication).ReferenceStyle;
            }
            // excelApplication is passed by ref, so GetXlc may reassign the instance that is later
            // restored and released.
            excelWorkbook = ExcelHelper.GetXlc(ReportTemplateConsts.ReportWriteOff, ref excelApplication);
            sheet = ExcelHelper.GetSheet(excelWorkbook, 1);
            // The long print name is spread over rows 1 to 5 of column 1. Each pass writes the
            // part ReportHelper takes with a width of 30 and feeds the remainder to the next row.
            string name = inspec.LongPrintName;
            ExcelHelper.SetCell(sheet, 1, 1, ReportHelper.GetFirstTillWhitespace(name, 30));
            name = ReportHelper.GetRestFromWhitespace(name, 30, 0);
            ExcelHelper.SetCell(sheet, 2, 1, ReportHelper.GetFirstTillWhitespace(name, 30));
            name = ReportHelper.GetRestFromWhitespace(name, 30, 0);
            ExcelHelper.SetCell(sheet, 3, 1, ReportHelper.GetFirstTillWhitespace(name, 30));
            name = ReportHelper.GetRestFromWhitespace(name, 30, 0);
            ExcelHelper.SetCell(sheet, 4, 1, ReportHelper.GetFirstTillWhitespace(name, 30));
            name = ReportHelper.GetRestFromWhitespace(name, 30, 0);
            ExcelHelper.SetCell(sheet, 5, 1, ReportHelper.GetFirstTillWhitespace(name, 30));
            // Today's date goes in guillemets with the month name of the current culture, next to
            // the title line that quotes the requested month and year.
            ExcelHelper.SetCell(sheet, 4, 7, string.Format("«{0:dd}» {0:MMMM} {0:yyyy}г.", DateTime.Now));
            ExcelHelper.SetCell(sheet, 7, 1, $"Об уничтожении неиспользованных экземпляров специальной продукции № _____ от {DateTime.Now:dd.MM.yyyy} (за {month} {year} года)");

            // distinctArr counts distinct inspectorate names, each of which adds one subheading
            // row. The output array therefore holds lines.Count + distinctArr rows of 7 columns.
            var distinctArr = 0;
            List<string> names = new List<string>();
            foreach (var item in lines)
            {
                if (!names.Contains(item.InspectorateName))
                {
                    names.Add(item.InspectorateName);
                    distinctArr += 1;
                }
            }
            var newArr = new object[lines.Count + distinctArr, 7];
            var prevName = "";
            var i = 1;
            var addedRows = 0;
            var offsetRows = 0;
            decimal priceSum = default(decimal);

            // Records and subheadings share one array, and addedRows shifts each record down by
            // the number of subheadings already placed. With lines A, A, B the array rows are
            // header A, A1, A2, header B, B1.
            for (var counter = 0; counter < lines.Count; counter++)
            {
                var item = lines[counter];
                if (prevName != item.InspectorateName)
                {
                    prevName = item.InspectorateName;
                    newArr[counter + addedRows, 1] = item.InspectorateName;
                    //Добавим строку под новый подзаголовок, при этом за пределами последней строки перепишем шаблон
                    ExcelHelper.AddRows(sheet, 61, 1, 61, 7);//  newRowIndex, columnStart, lastRow, lastColumn);
                    
                    addedRows += 1;
                    
                }

                // i numbers only the records, starting at 1; subheading rows get no number.
                newArr[counter + addedRows, 0] = i;
                newArr[counter + addedRows, 1] = item.SubtypeName;
                newArr[counter + addedRows, 2] = item.Serie;
                // Range bounds are zero-padded to six digits: Start 12 and End 20 give "000012 -
                // 000020", while equal bounds give just "000012".
                newArr[counter + addedRows, 3] = item.StartNumber.Equals(item.EndNumber) == false ? item.StartNumber.ToString().PadLeft(6, '0') + " - " + item.EndNumber.ToString().PadLeft(6, '0') : item.StartNumber.ToString().PadLeft(6, '0');
                // The count is inclusive, so 12 to 20 is 9 forms. offsetRows sums these counts for
                // the quantity total.
                newArr[counter + addedRows, 4] = ((item.EndNumber - item.StartNumber + 1)).ToString();
                offsetRows += (int)((item.EndNumber - item.StartNumber + 1));
                // Amount is unit price times count, e.g. 9 forms at 2.50 give 22.50. A null
                // PriceOfOne leaves the cell text empty and adds 0 to priceSum.
                newArr[counter + addedRows, 5] = ((item.PriceOfOne * (item.EndNumber - item.StartNumber + 1)).ToString());

                priceSum += (item.PriceOfOne * (item.EndNumber - item.StartNumber + 1)) ?? 0;
                newArr[counter + addedRows, 6] = item.Reason;
                i++;
				//Новую строку добавляем только если это не последняя строка
				if (counter != lines.Count - 1) {
					//Добавим строку под текущую запись, при этом за пределами последней строки перепишем шаблон
					ExcelHelper.AddRows(sheet, 61, 1, 61, 7);//  newRowIndex, columnStart, lastRow, lastColumn);
				}
			}

            // The array is written from row 61, column 1, and the same range is framed as a table.
            // With 3 records in 2 inspectorates that is rows 61 to 65.
            ExcelHelper.SetCellValues(sheet, 61, 1, lines.Count + distinctArr + 61 - 1, 7, newArr);
            ExcelHelper.MakeTableAtRange(sheet, 61, 1, lines.Count + distinctArr + 61 - 1, 7, false, true);

            // Totals go in the row right below the table, row 66 in that example, with quantity in
            // column 5 and amount in column 6. With no rows at all they go to row 62 rather than
            // 61.
            if (lines.Count + distinctArr != 0)
            { 
                ExcelHelper.SetCell(sheet, 61 + lines.Count + distinctArr, 5, offsetRows.ToString());
                ExcelHelper.SetCell(sheet, 61 + lines.Count + distinctArr, 6, priceSum.ToString());
            }
            else
            {
                ExcelHelper.SetCell(sheet, 62 + lines.Count + distinctArr, 5, offsetRows.ToString());
                ExcelHelper.SetCell(sheet, 62 + lines.Count + distinctArr, 6, priceSum.ToString());
            }

            // This pass bolds column 2 of each subheading row, where array column 1 put the
            // inspectorate name. l advances once per record and currentLine once per subheading
            // already met, so for A, A, B rows 61 and 64 are bolded, matching the array layout.
            names = new List<string>();
            var l = 61;
            var currentLine = 0;

            foreach (var item in lines)
            {
                if (!names.Contains(item.InspectorateName))
                {
                    names.Add(item.InspectorateName);
                    ExcelHelper.SetCellBold(sheet, l + currentLine, 2);
                    currentLine += 1;
                }

                l += 1;
            }

            // The saved ReferenceStyle is put back before the application and workbook are handed
            // to ReleaseExcel.
            if (excelAppOldReferenceStyle != null)
            {
                ((Microsoft.Office.Interop.Excel.Application)excelApplication).ReferenceStyle = (XlReferenceStyle)excelAppOldReferenceStyle;
            }
            ExcelHelper.ReleaseExcel(excelApplication, excelWorkbook, null, null);

        }

        /// <summary>
        /// Fills the waybill template from the model. Missing required fields raise
        /// ApplicationException with the list built by CheckFieldsInvoice, before Excel is opened.
        /// </summary>
        public static void PrintInspectorateWayBill(InspectorateReceiptInvoiceWaybill Model, string inspectorateLongPrintName, string templatesType)
        {

            string strErr;
            if (!CheckFieldsInvoice(Model, out strErr)) throw new ApplicationException(strErr);

            //буфер инструментов и шаблона
            object excelApplication = null;
            object excelWorkbook = null;
            object sheet = null;
            object excelAppOldReferenceStyle = null;





            excelApplication = ExcelHelper.OpenWorkbook();
            if (excelApplication != null)
            {
                excelAppOldReferenceStyle = ((Microsoft.Office.Interop.Excel.Application)excelApplication).ReferenceStyle;
            }
            // The same template constant is loaded whatever templatesType holds.
            excelWorkbook = ExcelHelper.GetXlc(ReportTemplateConsts.PrintReceptInvoiceWayBillForGive, ref excelApplication);

            // Only for template type "2" is a missing workbook handled: it throws when
            // ExcelHelper.IsService is set, otherwise the method releases Excel and returns with
            // no output.
            if (templatesType == "2")
            {
                if (excelWorkbook == null && ExcelHelper.IsService)
                {
                    throw new Exception("Включена печать в Open Office. Не удалось загрузить шаблон!");
                }
                else
                {
                    if (excelWorkbook == null)
                    {
                        if (excelAppOldReferenceStyle != null)
                        {
                            ((Microsoft.Office.Interop.Excel.Application)excelApplication).ReferenceStyle = (XlReferenceStyle)excelAppOldReferenceStyle;
                        }
                        ExcelHelper.ReleaseExcel(excelApplication, excelWorkbook, null, null);
                        return;
                    }
                }
            }

            sheet = ExcelHelper.GetSheet(excelWorkbook, 1);

            // The issuing inspectorate cells use null-conditional access inside interpolation, so
            // a missing issuer or inspectorate prints as an empty cell. The receiving side reads
            // Model.Inspector directly, which CheckFieldsInvoice requires to be set.
            ExcelHelper.SetCell(sheet, 2, 2, "ТРЕБОВАНИЕ-НАКЛАДНАЯ № " + Model.Number);
            ExcelHelper.SetCell(sheet, 4, 2, $"{Model.IssueInspector?.Inspectorate?.LongPrintName}");
			ExcelHelper.SetCell(sheet, 8, 2, $"{Model.OperationDate:dd.MM.yyyy}");

			ExcelHelper.SetCell(sheet, 8, 7, $"{Model.IssueInspector?.Inspectorate?.LongPrintName}");
            ExcelHelper.SetCell(sheet, 8, 19, Model.Inspector.Inspectorate.LongPrintName);
            // When InspectorFullName is filled, it replaces the issuing inspector's initials in
            // row 18 and the post cell beside it is left empty. Otherwise both come from
            // IssueInspector.
            ExcelHelper.SetCell(sheet, 18, 5, string.IsNullOrWhiteSpace(Model.InspectorFullName) ? Model.IssueInspector?.Post : string.Empty);
            ExcelHelper.SetCell(sheet, 21, 5, Model.Inspector.Post);
            ExcelHelper.SetCell(sheet, 18, 32, string.IsNullOrWhiteSpace(Model.InspectorFullName) ? Model.IssueInspector?.InitialsName : Model.InspectorFullName);
            ExcelHelper.SetCell(sheet, 21, 32, Model.Inspector.InitialsName);

            // The array has one row per block plus one spare row, and 71 columns. Array column k
            // lands in sheet column k + 1, which is why the totals go to columns 30, 34 and 41 for
            // values stored at indices 29, 33 and 40.
            object[,] newArr = new object[Model.InspectorateSpecialDocumentBlock.Count + 1, 71];
            int allCount = 0;
            decimal allPrice = default(decimal);

            for (int j = 0; j < Model.InspectorateSpecialDocumentBlock.Count; j++)
            {
                // A template row is inserted at row 15 + j for each block, before the array is
                // written starting at row 16.
                ExcelHelper.AddRows(sheet, 15 + j, 1, 15 + j, 71);//  newRowIndex, columnStart, lastRow, lastColumn);

                newArr[j, 1] = "1.03.1";
                newArr[j, 8] = Model.InspectorateSpecialDocumentBlock.ElementAt(j).SpecialDocumentBlock.Subtype.ItemAnaliticCode;
                newArr[j, 11] = Model.InspectorateSpecialDocumentBlock.ElementAt(j).SpecialDocumentBlock.Subtype.NameForPrintFull + " (серия:" + Model.InspectorateSpecialDocumentBlock.ElementAt(j).SpecialDocumentBlock.Serie + ")";
                newArr[j, 20] = Model.InspectorateSpecialDocumentBlock.ElementAt(j).StartNumberWithMask + "-" + Model.InspectorateSpecialDocumentBlock.ElementAt(j).EndNumberWithMask;
                newArr[j, 24] = "796";
                newArr[j, 26] = "шт";

                allCount += Model.InspectorateSpecialDocumentBlock.ElementAt(j).Count;
                // The quantity is written twice, at indices 29 and 33, and both total cells below
                // repeat allCount.
                newArr[j, 29] = Model.InspectorateSpecialDocumentBlock.ElementAt(j).Count;
                newArr[j, 33] = Model.InspectorateSpecialDocumentBlock.ElementAt(j).Count;
                newArr[j, 37] = string.Format("{0:0.00}", Model.InspectorateSpecialDocumentBlock.ElementAt(j).SpecialDocumentBlock.Price);
                // A block without a price adds nothing and leaves its amount empty; the total is
                // the sum of count times unit price, e.g. 10 forms at 2.50 add 25.00.
                allPrice += (decimal)Model.InspectorateSpecialDocumentBlock.ElementAt(j).Count * (Model.InspectorateSpecialDocumentBlock.ElementAt(j).SpecialDocumentBlock.Price.GetValueOrDefault());
                newArr[j, 40] = string.Format("{0:0.00}", ((decimal)Model.InspectorateSpecialDocumentBlock.ElementAt(j).Count * (Model.InspectorateSpecialDocumentBlock.ElementAt(j).SpecialDocumentBlock.Price)));
            }

            // With 3 blocks the written range is rows 16 to 18, and the totals land in row 19.
            ExcelHelper.SetCellValues(sheet, 16, 1, Model.InspectorateSpecialDocumentBlock.Count + 15, 71, newArr);

            // Each data row from 16 through Count + 15 has its height normalized with the helper's
            // fixed arguments.
            for (int j = 16; j < Model.InspectorateSpecialDocumentBlock.Count + 15 + 1; j++)
                ExcelHelper.NormilizeCellHeight(sheet, j, 12.00, 41);

            ExcelHelper.SetCell(sheet, 16 + Model.InspectorateSpecialDocumentBlock.Count, 30, allCount.ToString());
			ExcelHelper.SetCell(sheet, 16 + Model.InspectorateSpecialDocumentBlock.Count, 34, allCount.ToString());
			ExcelHelper.SetCell(sheet, 16 + Model.InspectorateSpecialDocumentBlock.Count, 41, $"{allPrice:0.00}");

			if (excelAppOldReferenceStyle != null)
            {
                ((Microsoft.Office.Interop.Excel.Application)excelApplication).ReferenceStyle = (XlReferenceStyle)excelAppOldReferenceStyle;
            }

            ExcelHelper.ReleaseExcel(excelApplication, excelWorkbook, null, null);
        }
        /// <summary>
        /// Appends the label of each missing required field on its own line after the heading, then
        /// returns false with that message. If nothing is missing it returns true with an empty
        /// message. Only a null Number counts as missing, so an empty string passes.
        /// </summary>
        private static bool CheckFieldsInvoice(InspectorateReceiptInvoiceWaybill Model, out string errorMessage)
        {
            string controls = string.Empty;
            errorMessage = "Не заполнены обязательные поля:";
            if (!Model.OperationDate.HasValue) controls = controls + Environment.NewLine + (" Дата операции");
            if (Model.Number == null) controls = controls + Environment.NewLine + (" Номер накладной");
            if (Model.Inspector == null) controls = controls + Environment.NewLine + (" Инспектор");
            if (!string.IsNullOrWhiteSpace(controls))
            {
                errorMessage = errorMessage + controls;
                return false;
            }
            errorMessage = string.Empty;
            return true;

        }

    }
}
