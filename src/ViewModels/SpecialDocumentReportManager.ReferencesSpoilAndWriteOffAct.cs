/*
 * Builds printable Excel reports for a receipt waybill and for write-off acts by filling template
 * workbooks through ExcelHelper. Every method runs the same sequence: check required model fields,
 * open Excel and save its cell reference style, load a template, write header cells, then insert
 * rows and write values for each item or each form number, and finally restore the reference style
 * and release Excel. Item data comes from SpecialDocumentBlock on the waybill and from
 * WriteOffItem on the act. The methods share no state of their own, only ExcelHelper. When
 * required fields are missing, the receipt reference throws an exception listing them, while the
 * three write-off reports return without output.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Core.Data;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public static partial class SpecialDocumentReportManager
    {
        /// <summary>
        /// Prints the receipt reference for a waybill. Operation date, number and inspector must
        /// all be set, otherwise an exception lists the missing fields. If the template cannot be
        /// loaded outside service mode, the method releases Excel and returns without printing.
        /// </summary>
        public static void PrintRegionWaybillReference(RegionReceiptInvoiceWaybill Model, string inspectorateLongPrintName, string templatesType)
        {
            // Only these three fields are required. DocumentDate is what gets printed but is not
            // checked here, and string.Format writes a null date as an empty string.
            if (Model.OperationDate != null && Model.Number != null && Model.Inspector != null)
            {
                #region Init
                object excel = null;
                object workbook = null;
                object templateSheet = null;
                object refStyle = null;

                // The reference style is read right after opening so it can be put back before
                // release. Both the early-return path and the normal path restore it.
                excel = ExcelHelper.OpenWorkbook();
                if (excel != null)
                {
                    refStyle = ((Application)excel).ReferenceStyle;
                }
                #endregion
                #region Template
                workbook = ExcelHelper.GetXlc(ReportTemplateConsts.PrintWaybillReference, ref excel);
                // A missing template is only handled when templatesType is "2". In service mode it
                // throws so the caller sees the failure. Otherwise the method releases Excel and
                // silently returns.
                if ((templatesType == "2") && workbook == null)
                {
                    if (ExcelHelper.IsService)
                    {
                        throw new Exception(@"Включена печать в Open Office. Не удалось загрузить шаблон!");
                    }
                    else
                    {
                        if (refStyle != null)
                        {
                            ((Application)excel).ReferenceStyle = (XlReferenceStyle)refStyle;
                        }
                        // Both the Excel instance and the workbook are passed so ExcelHelper can
                        // release them together, even though workbook is null on this path.
                        ExcelHelper.ReleaseExcel(excel, workbook);
                        return;
                    }
                }
                #endregion
                #region Template Population

                // Every cell position below is relative to the first sheet of the loaded template.
                templateSheet = ExcelHelper.GetSheet(workbook, 1);
                // Number is a string here, so ToString returns it unchanged, and PadLeft
                // zero-fills it to eight characters. For example, "57" becomes "00000057", and
                // strings of eight or more characters stay as they are.
                ExcelHelper.SetCell(templateSheet, 3, 1, string.Format("к документу \"Поступление БСО\" от {0:dd.MM.yyyy} № {1} ", Model.DocumentDate, Model.Number.ToString().PadLeft(8, '0')));
                ExcelHelper.SetCell(templateSheet, 5, 30, string.Format("{0:dd.MM.yyyy}", Model.DocumentDate));
                // The format has no culture argument, so the current culture supplies the month
                // name in "dd MMMM yyyy".
                ExcelHelper.SetCell(templateSheet, 5, 12, string.Format("за {0:dd MMMM yyyy}г.", Model.DocumentDate));
                ExcelHelper.SetCell(templateSheet, 6, 4, inspectorateLongPrintName);
                ExcelHelper.SetCell(templateSheet, 10, 4, string.Format("{0}", Model.CoveringDocument));
                // i counts the blocks written and ends equal to SpecialDocumentBlock.Count. It
                // then positions the trailing row deletion.
                int i = 0;
                for (int ii = 0; ii < Model.SpecialDocumentBlock.Count; ii++)
                {
                    #region Block
                    // Each item takes a five-row block starting at row 18. For ii = 2 the block
                    // covers rows 28 to 32, so the rows are inserted first and later blocks never
                    // overlap earlier ones.
                    ExcelHelper.AddRows(templateSheet, 18 + ii * 5, 1, 18 + ii * 5, 31);
                    ExcelHelper.AddRows(templateSheet, 18 + ii * 5 + 1, 1, 18 + ii * 5 + 1, 31);
                    ExcelHelper.AddRows(templateSheet, 18 + ii * 5 + 2, 1, 18 + ii * 5 + 2, 31);
                    ExcelHelper.AddRows(templateSheet, 18 + ii * 5 + 3, 1, 18 + ii * 5 + 3, 31);
                    ExcelHelper.AddRows(templateSheet, 18 + ii * 5 + 4, 1, 18 + ii * 5 + 4, 31);

                    // The first row of the block is merged across as a heading row. The side
                    // columns are merged down over the four rows beneath it, and column 29 is
                    // merged down over all five rows so the total spans the whole block.
                    ExcelHelper.MergeCells(templateSheet, 1, 18 + ii * 5, 28, 18 + ii * 5, true);
                    ExcelHelper.MergeCells(templateSheet, 1, 18 + ii * 5 + 1, 1, 18 + ii * 5 + 4, true);
                    ExcelHelper.MergeCells(templateSheet, 2, 18 + ii * 5 + 1, 2, 18 + ii * 5 + 4, true);
                    ExcelHelper.MergeCells(templateSheet, 3, 18 + ii * 5 + 1, 3, 18 + ii * 5 + 4, true);
                    ExcelHelper.MergeCells(templateSheet, 15, 18 + ii * 5 + 3, 15, 18 + ii * 5 + 4, true);
                    ExcelHelper.MergeCells(templateSheet, 17, 18 + ii * 5 + 1, 17, 18 + ii * 5 + 4, true);
                    ExcelHelper.MergeCells(templateSheet, 27, 18 + ii * 5 + 3, 27, 18 + ii * 5 + 4, true);
                    ExcelHelper.MergeCells(templateSheet, 29, 18 + ii * 5, 29, 18 + ii * 5 + 4, true);

                    ExcelHelper.SetCell(templateSheet, 18 + ii * 5 + 1, 3, "1.03.1");
                    ExcelHelper.SetCell(templateSheet, 18 + ii * 5, 1, "Поступление БСО");
                    // ElementAt(ii) is called again for each value. On a collection that is not a
                    // list, each call enumerates from the start.
                    ExcelHelper.SetCell(templateSheet, 18 + ii * 5 + 1, 9, Model.SpecialDocumentBlock.ElementAt(ii).Subtype.NameForPrintFull);
                    ExcelHelper.SetCell(templateSheet, 18 + ii * 5 + 1, 15, Model.SpecialDocumentBlock.ElementAt(ii).Count.ToString());
                    // The block total is Price times Count, converted with plain ToString. Its
                    // text therefore depends on the types of those properties and on the current
                    // culture, unlike the fixed two-decimal format used in the write-off
                    // reference.
                    ExcelHelper.SetCell(templateSheet, 18 + ii * 5, 29, (Model.SpecialDocumentBlock.ElementAt(ii).Price * Model.SpecialDocumentBlock.ElementAt(ii).Count).ToString());
                    i++;
                    #endregion
                }
                // Deletes the row just below the last block, at 18 + i * 5. With three items that
                // is row 33, and with no items it is row 18.
                ExcelHelper.DeleteRows(templateSheet, 18 + i * 5, 1, 18 + i * 5, 31);
                #endregion

                #region Final Actions
                if (refStyle != null)
                {
                    ((Application)excel).ReferenceStyle = (XlReferenceStyle)refStyle;
                }
                ExcelHelper.ReleaseExcel(excel, workbook);
                #endregion
            }
            else
            {
                // The message is built only from the fields that failed. Because this branch runs
                // only when at least one field is null, postfixCount is always at least 1 here.
                string postfix = "";
                int postfixCount = 0;
                if (Model.OperationDate == null)
                {
                    postfix += "\"Дата операции\",";
                    postfixCount++;
                }
                // IsNullOrWhiteSpace is used here while the outer check tests only for null. A
                // null Number is caught by both, so the count still matches the failed condition.
                if (string.IsNullOrWhiteSpace(Model.Number))
                {
                    postfix += "\"Номер накладной\",";
                    postfixCount++;
                }
                if (Model.Inspector == null)
                {
                    postfix += "\"Принимающий инспектор\"";
                    postfixCount++;
                }
                // Trimming removes the trailing comma left when the last listed label is not the
                // inspector. For example, a missing date alone gives "\"Дата операции\"," and
                // becomes "\"Дата операции\"".
                postfix = postfix.Trim(',');
                // The singular or plural lead-in is chosen from the count. For example, a missing
                // date and inspector give postfixCount 2 and use the plural form.
                if (postfixCount == 1)
                {
                    postfix = "\n\nПоле " + postfix + "обязательно для заполнения!";
                }
                else if (postfixCount > 1)
                {
                    postfix = "\n\nПоля " + postfix + "обязательны для заполнения!";
                }
                throw new Exception(postfix);
            }
        }
        #region Списание БСО

        /// <summary>
        /// Prints the write-off reference in the same five-row block layout as the receipt
        /// reference, using the same template constant. It requires OperationDate, Number,
        /// Inspector, DocumentDate and WriteOffType. If any of them is null, the method returns
        /// without printing and without an exception.
        /// </summary>
        public static void PrintWriteOffReference(WriteOffAct Model, string inspectorateLongPrintName, string templatesType)
        {
            if (Model.OperationDate != null)
            {
                if (Model.Number != null && Model.Inspector != null)
                {
                    if (Model.DocumentDate != null && Model.WriteOffType != null)
                    {
                        #region Init
                        object excel = null;
                        object workbook = null;
                        object templateSheet = null;
                        object refStyle = null;

                        excel = ExcelHelper.OpenWorkbook();
                        if (excel != null)
                        {
                            refStyle = ((Application)excel).ReferenceStyle;
                        }
                        #endregion
                        #region Template
                        // The template missing branch behaves as in the receipt reference: it
                        // throws in service mode, and otherwise it restores the style, releases
                        // Excel and returns.
                        workbook = ExcelHelper.GetXlc(ReportTemplateConsts.PrintWaybillReference, ref excel);
                        if ((templatesType == "2") && workbook == null)
                        {
                            if (ExcelHelper.IsService)
                            {
                                throw new Exception(@"Включена печать в Open Office. Не удалось загрузить шаблон!");
                            }
                            else
                            {
                                if (refStyle != null)
                                {
                                    ((Application)excel).ReferenceStyle = (XlReferenceStyle)refStyle;
                                }
                                ExcelHelper.ReleaseExcel(excel, workbook);
                                return;
                            }
                        }
                        #endregion
                        #region Template Population

                        templateSheet = ExcelHelper.GetSheet(workbook, 1);
                        // Both the heading and the covering-document line reuse the document
                        // number zero-padded to eight characters, so the two always match.
                        ExcelHelper.SetCell(templateSheet, 3, 1, string.Format("к документу \"Списание БСО\" от {0:dd.MM.yyyy} № {1} ", Model.DocumentDate, Model.Number.ToString().PadLeft(8, '0')));
                        ExcelHelper.SetCell(templateSheet, 5, 30, string.Format("{0:dd.MM.yyyy}", Model.DocumentDate));
                        ExcelHelper.SetCell(templateSheet, 5, 12, string.Format("за {0:dd MMMM yyyy}г.", Model.DocumentDate));
                        ExcelHelper.SetCell(templateSheet, 6, 4, inspectorateLongPrintName);
                        ExcelHelper.SetCell(templateSheet, 10, 4, string.Format(@" Акт списания БСО от {0:dd.MM.yyyy} № {1} ", Model.DocumentDate, Model.Number.ToString().PadLeft(8, '0')));
                        int i = 0;
                        // Allocated while i is still 0, so the array has zero rows and 31 columns.
                        object[,] dataValuesToSet = new object[i, 31];
                        i = 0;
                        // Each WriteOffItem gets one five-row block at row 18 + ii * 5, inserted
                        // and merged exactly as in the receipt reference. The code, subtype name
                        // and count go into columns 17, 22 and 27 instead.
                        for (int ii = 0; ii < Model.WriteOffItem.Count; ii++)
                        {
                            #region Block
                            ExcelHelper.AddRows(templateSheet, 18 + ii * 5, 1, 18 + ii * 5, 31);
                            ExcelHelper.AddRows(templateSheet, 18 + ii * 5 + 1, 1, 18 + ii * 5 + 1, 31);
                            ExcelHelper.AddRows(templateSheet, 18 + ii * 5 + 2, 1, 18 + ii * 5 + 2, 31);
                            ExcelHelper.AddRows(templateSheet, 18 + ii * 5 + 3, 1, 18 + ii * 5 + 3, 31);
                            ExcelHelper.AddRows(templateSheet, 18 + ii * 5 + 4, 1, 18 + ii * 5 + 4, 31);

                            ExcelHelper.MergeCells(templateSheet, 1, 18 + ii * 5, 28, 18 + ii * 5, true);
                            ExcelHelper.MergeCells(templateSheet, 1, 18 + ii * 5 + 1, 1, 18 + ii * 5 + 4, true);
                            ExcelHelper.MergeCells(templateSheet, 2, 18 + ii * 5 + 1, 2, 18 + ii * 5 + 4, true);
                            ExcelHelper.MergeCells(templateSheet, 3, 18 + ii * 5 + 1, 3, 18 + ii * 5 + 4, true);
                            ExcelHelper.MergeCells(templateSheet, 15, 18 + ii * 5 + 3, 15, 18 + ii * 5 + 4, true);
                            ExcelHelper.MergeCells(templateSheet, 17, 18 + ii * 5 + 1, 17, 18 + ii * 5 + 4, true);
                            ExcelHelper.MergeCells(templateSheet, 27, 18 + ii * 5 + 3, 27, 18 + ii * 5 + 4, true);
                            ExcelHelper.MergeCells(templateSheet, 29, 18 + ii * 5, 29, 18 + ii * 5 + 4, true);

                            ExcelHelper.SetCell(templateSheet, 18 + ii * 5 + 1, 17, "1.03.1");
                            ExcelHelper.SetCell(templateSheet, 18 + ii * 5, 1, "Списание БСО");
                            ExcelHelper.SetCell(templateSheet, 18 + ii * 5 + 1, 22, Model.WriteOffItem.ElementAt(ii).SpecialDocumentBlock.Subtype.NameForPrintFull);
                            ExcelHelper.SetCell(templateSheet, 18 + ii * 5 + 1, 27, Model.WriteOffItem.ElementAt(ii).Count.ToString());
                            // The total is the block's Price times the item's Count, formatted
                            // with two decimals. For example, 12.5 times 4 prints "50.00", with
                            // the decimal separator taken from the current culture.
                            ExcelHelper.SetCell(templateSheet, 18 + ii * 5, 29, string.Format("{0:0.00}", Model.WriteOffItem.ElementAt(ii).SpecialDocumentBlock.Price * Model.WriteOffItem.ElementAt(ii).Count));
                            i++;
                            #endregion
                        }
                        // Removes the row right after the last inserted block, at 18 + i * 5, with
                        // i equal to WriteOffItem.Count.
                        ExcelHelper.DeleteRows(templateSheet, 18 + i * 5, 1, 18 + i * 5, 31);
                        // The array is never filled: written over rows 23 on, it would blank the
                        // item blocks, so it is written only when it holds rows.
                        if (dataValuesToSet.GetLength(0) > 0)
                        {
                            ExcelHelper.SetCellValues(templateSheet, 23, 1, i + 22, 31, dataValuesToSet);
                        }

                        #endregion

                        #region Final Actions
                        if (refStyle != null)
                        {
                            ((Application)excel).ReferenceStyle = (XlReferenceStyle)refStyle;
                        }
                        ExcelHelper.ReleaseExcel(excel, workbook);
                        #endregion
                    }
                }
            }
        }

        #endregion

        #region Списание испорченных бланков

        /// <summary>
        /// Prints the spoiled-forms act, with one table row per form number. The same five model
        /// fields must be set, otherwise the method returns silently. The number range of each item
        /// is expanded into individual rows, and each item's rows are shaded as one band.
        /// </summary>
        public static void PrintSpoil(WriteOffAct Model, string templatesType)
        {
            // These nested ifs have no braces, so all three conditions guard the single block
            // below, and any failed check skips the whole method body.
            if (Model.OperationDate != null)
                if (Model.Number != null && Model.Inspector != null)
                    if (Model.DocumentDate != null && Model.WriteOffType != null)
                    {
                        #region Init
                        object excel = null;
                        object workbook = null;
                        object templateSheet = null;
                        object refStyle = null;

                        excel = ExcelHelper.OpenWorkbook();
                        if (excel != null)
                        {
                            refStyle = ((Application)excel).ReferenceStyle;
                        }
                        #endregion

                        #region Template
                        // Uses the spoil act template, with the same missing-template handling as
                        // the other reports.
                        workbook = ExcelHelper.GetXlc(ReportTemplateConsts.PrintSpoilAct, ref excel);
                        if ((templatesType == "2") && workbook == null)
                        {
                            if (ExcelHelper.IsService)
                            {
                                throw new Exception(@"Включена печать в Open Office. Не удалось загрузить шаблон!");
                            }
                            else
                            {
                                if (refStyle != null)
                                {
                                    ((Application)excel).ReferenceStyle = (XlReferenceStyle)refStyle;
                                }
                                ExcelHelper.ReleaseExcel(excel, workbook);
                                return;
                            }
                        }
                        #endregion

                        #region Template Population
                        templateSheet = ExcelHelper.GetSheet(workbook, 1);
                        ExcelHelper.SetCell(templateSheet, 7, 1, string.Format(@"на утилизацию  бланков строгой отчетности от {0:dd.MM.yyyy}г.", Model.DocumentDate));
                        // First pass: counts every form number across all items so the value array
                        // can be sized once. StartNumber.Value throws if StartNumber is null. If
                        // EndNumber is null, the comparison is false and the item adds no rows.
                        int summaryAmount = 0;
                        for (int ii = 0; ii < Model.WriteOffItem.Count; ii++)
                        {
                            // Both ends of the range count. For example, StartNumber 5 and
                            // EndNumber 7 add three rows.
                            for (int sp = Model.WriteOffItem.ElementAt(ii).StartNumber.Value; sp <= Model.WriteOffItem.ElementAt(ii).EndNumber; sp++)
                            {
                                summaryAmount++;
                            }
                        }
                        // One row per form number, with five columns: name, quantity, an unused
                        // third column, serie and number.
                        object[,] dataValuesToSet = new object[summaryAmount, 5];
                        // Stores the first and last sheet row of each item so its band can be
                        // coloured after the values are written.
                        int[,] grayValuesToSet = new int[Model.WriteOffItem.Count, 2];
                        // Reset so it can serve as the running row index in the second pass.
                        summaryAmount = 0;
                        for (int ii = 0; ii < Model.WriteOffItem.Count; ii++)
                        {
                            // Data rows start at sheet row 26. If item 0 has numbers 5 to 7 and
                            // item 1 has 10 and 11, the stored ranges are rows 26 to 28 and rows
                            // 29 to 30.
                            grayValuesToSet[ii, 0] = summaryAmount + 26;
                            // The subtype name is placed only on the first row of each item. Later
                            // rows of the same item get an empty string instead.
                            dataValuesToSet[summaryAmount, 0] = Model.WriteOffItem.ElementAt(ii).SpecialDocumentBlock.Subtype.NameForPrintFull;
                            int currentNumber = Model.WriteOffItem.ElementAt(ii).StartNumber.Value;
                            for (int sp = currentNumber; sp <= Model.WriteOffItem.ElementAt(ii).EndNumber; sp++)
                            {
                                // A whole row is inserted below the current data row for every
                                // number, so the table grows as rows are added.
                                ExcelHelper.AddEntireRowBelowPosition(templateSheet, summaryAmount + 26 + 1);
                                // True only for the very first number of the whole act, so this
                                // deletion happens once, whatever the item count.
                                if (summaryAmount == 0)
                                {
                                    ExcelHelper.DeleteRows(templateSheet, summaryAmount + 26, 1, summaryAmount + 26, 4);
                                }
                                // Null only on an item's second and later rows, because the first
                                // row already holds the name.
                                if (dataValuesToSet[summaryAmount, 0] == null)
                                {
                                    dataValuesToSet[summaryAmount, 0] = "";
                                }
                                // Each row stands for one form, so the quantity column is always
                                // "1". The number column carries the form number itself,
                                // increasing by one per row.
                                dataValuesToSet[summaryAmount, 1] = "1";
                                dataValuesToSet[summaryAmount, 3] = Model.WriteOffItem.ElementAt(ii).SpecialDocumentBlock.Serie.ToString();
                                dataValuesToSet[summaryAmount, 4] = currentNumber.ToString();
                                summaryAmount++;
                                currentNumber++;
                            }
                            // Records the item's last sheet row. This is one less than the running
                            // index because that index has already moved past the last row.
                            grayValuesToSet[ii, 1] = summaryAmount + 26 - 1;
                        }
                        // All values are written in one call, from row 26 to row summaryAmount +
                        // 25, which matches the first pass's count of rows.
                        ExcelHelper.SetCellValues(templateSheet, 26, 1, summaryAmount + 26 - 1, 5, dataValuesToSet);
                        // Starts at row 25, so the table formatting covers the row just above the
                        // first data row as well.
                        ExcelHelper.MakeTableAtRange(templateSheet, 25, 1, summaryAmount + 26 - 1, 5, false, true);
                        // Items alternate between two fill colours by index parity, so
                        // even-numbered items are light green and odd ones yellow. Each item then
                        // gets a silver fill and a border around its own row range.
                        for (int ii = 0; ii < Model.WriteOffItem.Count; ii++)
                        {
                            if (ii % 2 == 0)
                            {
                                ExcelHelper.SetCellBackgroundColor(templateSheet, grayValuesToSet[ii, 0], 4, grayValuesToSet[ii, 1], 5, XlRgbColor.rgbLightGreen);
                            }
                            else
                            {
                                ExcelHelper.SetCellBackgroundColor(templateSheet, grayValuesToSet[ii, 0], 4, grayValuesToSet[ii, 1], 5, XlRgbColor.rgbYellow);
                            }
                            ExcelHelper.SetCellBackgroundColor(templateSheet, grayValuesToSet[ii, 0], 4, grayValuesToSet[ii, 1], 3, XlRgbColor.rgbSilver);
                            ExcelHelper.SetRangeBorder(templateSheet, grayValuesToSet[ii, 0], 1, grayValuesToSet[ii, 1], 5, 1, 1, 1, 1, LineColor: 0);
                        }

                        #endregion

                        #region Final Actions
                        if (refStyle != null)
                        {
                            ((Application)excel).ReferenceStyle = (XlReferenceStyle)refStyle;
                        }
                        ExcelHelper.ReleaseExcel(excel, workbook);
                        #endregion
                    } 
        } 
        #endregion

        #region Акт списания БСО

        /// <summary>
        /// Prints the write-off act itself, with one row per form number. The commission, dates and
        /// signatories come in as parameters, and only the number rows come from the model. The
        /// same five model fields are required, and the method returns silently when any is null.
        /// </summary>
        public static void PrintWriteOffAct(WriteOffAct Model, string inspectorateLongPrintName, string optionINN, string optionKPP, string templatesType, string comissionChiefPost, string comissionChiefName, string comissionFirstMemberPost, string comissionFirstMemberName, string comissionSecondMemberPost, string comissionSecondMemberName, DateTime? lastWorkingDayValue, DateTime? writeOffStartDateValue, DateTime? writeOffEndDateValue, DateTime? comissionEstablismentOrderDateValue, string comissionEstablismentOrderNumber, string inspectorateDirector, string writeOffResponsiblePerson)
        {
            if (Model.OperationDate != null)
                if (Model.Number != null && Model.Inspector != null)
                    if (Model.DocumentDate != null && Model.WriteOffType != null)
                    {
                        #region Init
                        object excel = null;
                        object workbook = null;
                        object templateSheet = null;
                        object refStyle = null;

                        excel = ExcelHelper.OpenWorkbook();
                        if (excel != null)
                        {
                            refStyle = ((Application)excel).ReferenceStyle;
                        }
                        #endregion

                        #region Template
                        // Loads the write-off act template, with the same missing-template
                        // handling as the other reports.
                        workbook = ExcelHelper.GetXlc(ReportTemplateConsts.PrintWriteOffAct, ref excel);
                        if ((templatesType == "2") && workbook == null)
                        {
                            if (ExcelHelper.IsService)
                            {
                                throw new Exception(@"Включена печать в Open Office. Не удалось загрузить шаблон!");
                            }
                            else
                            {
                                if (refStyle != null)
                                {
                                    ((Application)excel).ReferenceStyle = (XlReferenceStyle)refStyle;
                                }
                                ExcelHelper.ReleaseExcel(excel, workbook);
                                return;
                            }
                        }
                        #endregion

                        #region Template Population
                        templateSheet = ExcelHelper.GetSheet(workbook, 1);
                        // Joins post and name pairs with spaces and the three members with ", ". A
                        // null argument concatenates as an empty string.
                        string comissionLine = comissionChiefPost + " " + comissionChiefName + @", " + comissionFirstMemberPost + " " + comissionFirstMemberName + @", " + comissionSecondMemberPost + " " + comissionSecondMemberName;
                        // Each optional date becomes an empty string when absent, so the
                        // description sentence is still built, just with a blank where the date
                        // would be.
                        string lastWorkingDay = lastWorkingDayValue == null ? string.Empty : string.Format("{0:dd MMMM yyyy}г.", lastWorkingDayValue);
                        string writeOffStartDate = writeOffStartDateValue == null ? string.Empty : string.Format("{0:dd MMMM yyyy}г.", writeOffStartDateValue);
                        string writeOffEndDate = writeOffEndDateValue == null ? string.Empty : string.Format("{0:dd MMMM yyyy}г.", writeOffEndDateValue);
                        string comissionEstablismentOrderDate = comissionEstablismentOrderDateValue == null ? string.Empty : string.Format("{0:dd MMMM yyyy}г.", comissionEstablismentOrderDateValue);
                        // The order date, order number and write-off period are joined into one
                        // sentence, which goes into a single cell.
                        string comissionDescription = @"назначенная приказом (распоряжением) от " + comissionEstablismentOrderDate + @"  № " + comissionEstablismentOrderNumber + @", составила настоящий акт в том, что за период с " + writeOffStartDate + @"  по " + writeOffEndDate + @" подлежат списанию:";
                        ExcelHelper.SetCell(templateSheet, 2, 30, inspectorateDirector);
                        ExcelHelper.SetCell(templateSheet, 16, 9, writeOffResponsiblePerson);
                        ExcelHelper.SetCell(templateSheet, 20, 5, comissionLine);
                        ExcelHelper.SetCell(templateSheet, 22, 1, comissionDescription);
                        // The act number is zero-padded to eight characters, so "123" prints as
                        // "00000123".
                        ExcelHelper.SetCell(templateSheet, 6, 1, @"АКТ № " + Model.Number.ToString().PadLeft(8, '0'));
                        ExcelHelper.SetCell(templateSheet, 10, 1, @"от " + string.Format("{0:dd MMMM yyyy}г.", Model.DocumentDate));

                        ExcelHelper.SetCell(templateSheet, 10, 33, string.Format("{0:dd.MM.yyyy}г.", Model.DocumentDate));
                        ExcelHelper.SetCell(templateSheet, 11, 9, inspectorateLongPrintName);
                        ExcelHelper.SetCell(templateSheet, 13, 18, optionINN);
                        ExcelHelper.SetCell(templateSheet, 12, 34, optionKPP);
                        // First pass: counts form numbers across all items, inclusive of both
                        // ends, to size the value array. A null StartNumber throws here.
                        int i = 0;
                        for (int ii = 0; ii < Model.WriteOffItem.Count; ii++)
                        {
                            for (int sp = Model.WriteOffItem.ElementAt(ii).StartNumber.Value; sp <= Model.WriteOffItem.ElementAt(ii).EndNumber; sp++)
                            {
                                i++;
                            }
                        }
                        // One row per form number and 37 columns, matching the width of the
                        // inserted rows and of the value range written later.
                        object[,] dataValuesToSet = new object[i, 37];
                        i = 0;
                        for (int ii = 0; ii < Model.WriteOffItem.Count; ii++)
                        {
                            #region Block
                            // Second pass walks the same ranges in the same order, so i fills
                            // exactly the rows counted in the first pass.
                            for (int sp = Model.WriteOffItem.ElementAt(ii).StartNumber.Value; sp <= Model.WriteOffItem.ElementAt(ii).EndNumber; sp++)
                            {
                                // Every insertion goes in at the same row, 26, pushing the
                                // template rows below further down. After i numbers, the signature
                                // area has moved down by i rows.
                                ExcelHelper.AddRows(templateSheet, 26, 1, 26, 37);
                                // Form numbers are zero-padded to six digits, so 42 prints as
                                // "000042".
                                dataValuesToSet[i, 7] = sp.ToString().PadLeft(6, '0');
                                dataValuesToSet[i, 0] = Model.WriteOffItem.ElementAt(ii).SpecialDocumentBlock.Subtype.NameForPrintFull;
                                dataValuesToSet[i, 10] = Model.WriteOffItem.ElementAt(ii).SpecialDocumentBlock.Serie;
                                dataValuesToSet[i, 15] = Model.WriteOffType.Name;
                                dataValuesToSet[i, 27] = "1";
                                i++;
                            }
                            #endregion
                        }
                        // Writes rows 27 to i + 26 in one call. If the model lists no numbers, i
                        // is 0 and the value array is empty.
                        ExcelHelper.SetCellValues(templateSheet, 27, 1, i + 26, 37, dataValuesToSet);
                        // Signature rows are offset by the number of data rows and sit three rows
                        // apart. With i = 3, the chief goes on row 31 and the two members on rows
                        // 34 and 37.
                        ExcelHelper.SetCell(templateSheet, i + 28, 13, comissionChiefPost);
                        ExcelHelper.SetCell(templateSheet, i + 28, 32, comissionChiefName);
                        ExcelHelper.SetCell(templateSheet, i + 31, 13, comissionFirstMemberPost);
                        ExcelHelper.SetCell(templateSheet, i + 31, 32, comissionFirstMemberName);
                        ExcelHelper.SetCell(templateSheet, i + 34, 13, comissionSecondMemberPost);
                        ExcelHelper.SetCell(templateSheet, i + 34, 32, comissionSecondMemberName);
                        #endregion

                        #region Final Actions
                        // Restores the reference style saved at the start, then releases Excel and
                        // the workbook, in the same order as the other reports.
                        if (refStyle != null)
                        {
                            ((Application)excel).ReferenceStyle = (XlReferenceStyle)refStyle;
                        }
                        ExcelHelper.ReleaseExcel(excel, workbook);
                        #endregion
                    }
        }
        #endregion
    }
}
