/*
 * Fills three Excel report templates through ExcelHelper from receipt-invoice waybill models: a
 * waybill reference and a requisition slip for an inspectorate, and a waybill for a region. Each
 * method follows the same sequence: open Excel, remember the application's reference style, load
 * its template, write header cells, insert rows for each document block and fill them, write
 * totals, restore the reference style and release Excel. The inspectorate methods validate their
 * model with CheckFieldsInvoice before Excel is opened. The region method checks its own required
 * fields and throws a message naming each missing one. Row positions are computed from the number
 * of blocks, so the inserted rows, the data area and the totals row must stay in step with the
 * template layout.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;

using IS.DaldeNia.UI.Common.Helpers.Data;

using System.Linq;
using IS.DaldeNia.Core.Data.Consts;

using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.BLL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.BLL.SpecialDocument;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public static partial class SpecialDocumentReportManager
    {
        /// <summary>
        /// Writes one five-row group per inspectorate block, starting at row 18, and a grand total
        /// below the groups. Validation runs first, so an invalid model throws ApplicationException
        /// with the message from CheckFieldsInvoice and Excel is never opened.
        /// </summary>
        public static void PrintInspectorateWaybillReference(InspectorateReceiptInvoiceWaybill Model, string inspectorateLongPrintName, string templatesType)
        {
            #region check
            string resultString;

            if (!CheckFieldsInvoice(Model, out resultString))
            {
                throw new ApplicationException(resultString);
            }

            #endregion
            // The reference style is read only when Excel was obtained. It is put back on both the
            // early-return path and the normal path, so the application's A1 or R1C1 setting is
            // left as it was found.
            object ExcelApp = null; object xlc = null; object Sheet = null; object rs = null;
            ExcelApp = ExcelHelper.OpenWorkbook();
            if (ExcelApp != null)
            {
                rs = ((Microsoft.Office.Interop.Excel.Application)ExcelApp).ReferenceStyle;
            }
            // GetXlc takes ExcelApp by ref, so it may replace the application object that is later
            // restored and released.
            xlc = ExcelHelper.GetXlc(ReportTemplateConsts.PrintWaybillReference, ref ExcelApp, true);
            // A missing template is checked only when templatesType is "2". When running as a
            // service this throws. Otherwise the method releases Excel and returns without
            // printing.
            if (templatesType == "2")
                if (xlc == null)
                    if (ExcelHelper.IsService)
                        throw new Exception("Включена печать в Open Office. Не удалось загрузить шаблон!");
                    else
                    {
                        if (rs != null)
                        {
                            ((Microsoft.Office.Interop.Excel.Application)ExcelApp).ReferenceStyle = (Excel.XlReferenceStyle)rs;
                        }
                        ExcelHelper.ReleaseExcel(ExcelApp, xlc);
                        return;
                    }

            // Only the first sheet of the template is filled.
            Sheet = ExcelHelper.GetSheet(xlc, 1);

            // The number is zero-padded to eight characters, so number 123 prints as 00000123. A
            // longer number is left as it is, because PadLeft never truncates.
            ExcelHelper.SetCell(Sheet, 3, 1, String.Format("к документу \"Поступление БСО\" от {0:dd.MM.yyyy} № {1} ", Model.DocumentDate, Model.Number.ToString().PadLeft(8, '0')));

            // Row 5 gets the date twice: as digits in column 30 and in the long form with the
            // month name in column 12.
            ExcelHelper.SetCell(Sheet, 5, 30, String.Format("{0:dd.MM.yyyy}", Model.DocumentDate));
            ExcelHelper.SetCell(Sheet, 5, 12, String.Format("за {0:dd MMMM yyyy}г.", Model.DocumentDate));
            ExcelHelper.SetCell(Sheet, 6, 4, inspectorateLongPrintName);

            #region таблица
            int i = 0;
            object[,] resultObjectas = new object[i, 31];

            i = 0;
            // total is nullable and uses lifted arithmetic. If any block's Price is null, the
            // product is null and total becomes null and stays null, so the total cell prints
            // empty.
            decimal? total = new decimal?(0);
            for (int index = 0; index < Model.InspectorateSpecialDocumentBlock.Count; index++)
            {
                // Block index n owns rows 18+5n to 22+5n; for example, index 2 uses rows 28 to 32.
                // The five rows are added before merging so that the merges and writes below refer
                // to rows inside this group.
                ExcelHelper.AddRows(Sheet, 18 + (index * 5), 1, 18 + (index * 5), 31);
                ExcelHelper.AddRows(Sheet, 18 + (index * 5) + 1, 1, 18 + (index * 5) + 1, 31);
                ExcelHelper.AddRows(Sheet, 18 + (index * 5) + 2, 1, 18 + (index * 5) + 2, 31);
                ExcelHelper.AddRows(Sheet, 18 + (index * 5) + 3, 1, 18 + (index * 5) + 3, 31);
                ExcelHelper.AddRows(Sheet, 18 + (index * 5) + 4, 1, 18 + (index * 5) + 4, 31);

                // The group's first row is merged across columns 1 to 28 for the title. Columns 1,
                // 2, 3 and 17 are merged over the four rows below it, columns 15 and 27 over the
                // last two rows, and column 29 over all five rows.
                ExcelHelper.MergeCells(Sheet, 1, 18 + (index * 5), 28, 18 + (index * 5), true);
                ExcelHelper.MergeCells(Sheet, 1, 18 + (index * 5) + 1, 1, 18 + (index * 5) + 4, true);
                ExcelHelper.MergeCells(Sheet, 2, 18 + (index * 5) + 1, 2, 18 + (index * 5) + 4, true);
                ExcelHelper.MergeCells(Sheet, 3, 18 + (index * 5) + 1, 3, 18 + (index * 5) + 4, true);

                ExcelHelper.MergeCells(Sheet, 15, 18 + (index * 5) + 3, 15, 18 + (index * 5) + 4, true);
                ExcelHelper.MergeCells(Sheet, 17, 18 + (index * 5) + 1, 17, 18 + (index * 5) + 4, true);
                ExcelHelper.MergeCells(Sheet, 27, 18 + (index * 5) + 3, 27, 18 + (index * 5) + 4, true);

                ExcelHelper.MergeCells(Sheet, 29, 18 + (index * 5), 29, 18 + (index * 5) + 4, true);

                ExcelHelper.SetCell(Sheet, 18 + (index * 5) + 1, 3, "1.03.1");
                ExcelHelper.SetCell(Sheet, 18 + (index * 5), 1, "Перемещение БСО");
                ExcelHelper.SetCell(Sheet, 18 + (index * 5) + 1, 9, Model.InspectorateSpecialDocumentBlock.ElementAt(index).SpecialDocumentBlock.Subtype.NameForPrintFull);
                // The inspector's name is optional here. Without an inspector, the group's third
                // row keeps whatever the template has in column 9.
                if (Model.Inspector != null)
                {
                    ExcelHelper.SetCell(Sheet, 18 + (index * 5) + 2, 9, Model.Inspector.FullName);
                }
                ExcelHelper.SetCell(Sheet, 18 + (index * 5) + 1, 15, Model.InspectorateSpecialDocumentBlock.ElementAt(index).Count.ToString());
                ExcelHelper.SetCell(Sheet, 18 + (index * 5), 29, (Model.InspectorateSpecialDocumentBlock.ElementAt(index).SpecialDocumentBlock.Price * Model.InspectorateSpecialDocumentBlock.ElementAt(index).Count).ToString());

                // The right-hand part repeats the subtype name, count and amount in columns 22, 27
                // and 29 of the group's second row.
                ExcelHelper.SetCell(Sheet, 18 + (index * 5) + 1, 22, Model.InspectorateSpecialDocumentBlock.ElementAt(index).SpecialDocumentBlock.Subtype.NameForPrintFull);
                ExcelHelper.SetCell(Sheet, 18 + (index * 5) + 1, 27, Model.InspectorateSpecialDocumentBlock.ElementAt(index).Count.ToString());
                ExcelHelper.SetCell(Sheet, 18 + (index * 5) + 1, 29, (Model.InspectorateSpecialDocumentBlock.ElementAt(index).SpecialDocumentBlock.Price * Model.InspectorateSpecialDocumentBlock.ElementAt(index).Count).ToString());

                ExcelHelper.AutoSizeRange(Sheet, 1, 18 + (index * 5) + 1, 1, 18 + (index * 5) + 1);
                ExcelHelper.AutoSizeRange(Sheet, 1, 18 + (index * 5) + 2, 1, 18 + (index * 5) + 1);

                // The amount added to the total is the same Price times Count that was printed in
                // column 29.
                total += Model.InspectorateSpecialDocumentBlock.ElementAt(index).SpecialDocumentBlock.Price * Model.InspectorateSpecialDocumentBlock.ElementAt(index).Count;

                // After the loop, i equals the block count and is used to locate the row right
                // after the last group.
                i += 1;
            }
            // With 3 blocks, the groups fill rows 18 to 32. Row 33 is removed here, and the total
            // is then written to row 33, column 30.
            ExcelHelper.DeleteRows(Sheet, 18 + (i * 5), 1, 18 + (i * 5), 31); //удалить сткроку последующей обычной строки

            ExcelHelper.SetCell(Sheet, 18 + (i * 5), 30, total.ToString());
            if (rs != null)
            {
                ((Microsoft.Office.Interop.Excel.Application)ExcelApp).ReferenceStyle = (Excel.XlReferenceStyle)rs;
            }
            #endregion

            // Release comes after the reference style is restored, the same order as on the
            // early-return path.
            ExcelHelper.ReleaseExcel(ExcelApp, xlc);
        }
        /// <summary>
        /// Writes a requisition slip. Header and signature fields come straight from the
        /// parameters, and each inspectorate block becomes one row of an array that is written to
        /// the sheet in a single call, followed by a total price cell. CheckFieldsInvoice runs
        /// first, as in the waybill reference.
        /// </summary>
        public static void PrintInspectorateRequisitionSlip(InspectorateReceiptInvoiceWaybill Model, string inspectorateLongPrintName, string requestedName, string requestedPost,
                                                string permittedPost, string permittedName, string releasedPost, string releasedName, string receivedName,
                                                 string responsiblePerformerPost, string responsiblePerformerName, string receivedPost, string templatesType)
        {
            #region check
            string resultString;

            if (!CheckFieldsInvoice(Model, out resultString))
            {
                throw new ApplicationException(resultString);
            }

            #endregion
            object ExcelApp = null; object xlc = null; object Sheet = null; object rs = null;
            ExcelApp = ExcelHelper.OpenWorkbook();
            if (ExcelApp != null)
            {
                rs = ((Microsoft.Office.Interop.Excel.Application)ExcelApp).ReferenceStyle;
            }
            xlc = ExcelHelper.GetXlc(ReportTemplateConsts.PrintRequisitionSlip, ref ExcelApp, true);
            if (templatesType == "2")
                if (xlc == null)
                    if (ExcelHelper.IsService)
                        throw new Exception("Включена печать в Open Office. Не удалось загрузить шаблон!");
                    else
                    {
                        if (rs != null)
                        {
                            ((Microsoft.Office.Interop.Excel.Application)ExcelApp).ReferenceStyle = (Excel.XlReferenceStyle)rs;
                        }
                        ExcelHelper.ReleaseExcel(ExcelApp, xlc);
                        return;
                    }
            Sheet = ExcelHelper.GetSheet(xlc, 1);

            // Here the number is appended without padding, unlike the waybill reference.
            ExcelHelper.SetCell(Sheet, 2, 1, "ТРЕБОВАНИЕ-НАКЛАДНАЯ №" + Model.Number);
            ExcelHelper.SetCell(Sheet, 4, 1, String.Format("от {0:dd MMMM yyyy} г.", Model.DocumentDate));
            ExcelHelper.SetCell(Sheet, 4, 84, String.Format("{0:dd.MM.yyyy}", Model.DocumentDate));
            ExcelHelper.SetCell(Sheet, 6, 13, inspectorateLongPrintName);
            // The issuing inspector and its inspectorate may be null, in which case null is passed
            // to the cell. Row 8 dereferences Inspector and its Inspectorate directly, so both
            // must be set.
            ExcelHelper.SetCell(Sheet, 7, 13, Model.IssueInspector?.Inspectorate?.LongPrintName);
            ExcelHelper.SetCell(Sheet, 8, 13, Model.Inspector.Inspectorate.LongPrintName);

            ExcelHelper.SetCell(Sheet, 11, 6, requestedPost);
            ExcelHelper.SetCell(Sheet, 11, 20, requestedName);
            ExcelHelper.SetCell(Sheet, 11, 44, permittedPost);
            ExcelHelper.SetCell(Sheet, 11, 70, permittedName);

            ExcelHelper.SetCell(Sheet, 22, 1, releasedPost);
            ExcelHelper.SetCell(Sheet, 22, 17, releasedName);

            ExcelHelper.SetCell(Sheet, 22, 28, responsiblePerformerPost);
            ExcelHelper.SetCell(Sheet, 22, 49, responsiblePerformerName);

            ExcelHelper.SetCell(Sheet, 27, 28, receivedName);
            ExcelHelper.SetCell(Sheet, 27, 4, receivedPost);

            // The long date form is repeated in three more cells, in rows 25 and 30.
            ExcelHelper.SetCell(Sheet, 25, 1, String.Format("{0:dd MMMM yyyy} г.", Model.DocumentDate));
            ExcelHelper.SetCell(Sheet, 25, 28, String.Format("{0:dd MMMM yyyy} г.", Model.DocumentDate));
            ExcelHelper.SetCell(Sheet, 30, 1, String.Format("{0:dd MMMM yyyy} г.", Model.DocumentDate));

            // The array has one row per block and 90 columns. A value at index k lands in sheet
            // column k+1, so the amount at index 55 goes to column 56, the same column as the
            // total.
            object[,] range = new object[Model.InspectorateSpecialDocumentBlock.Count, 90];
            decimal totalPrice = 0;

            for (int i = 0; i < Model.InspectorateSpecialDocumentBlock.Count; i++)
            {
                var item = Model.InspectorateSpecialDocumentBlock.ElementAt(i);
                // Each pass inserts a row at 17, so after N blocks there are N new rows and the
                // data area is rows 18 to 17+N.
                ExcelHelper.AddRows(Sheet, 17, 1, 17, 90);


                range[i, 0] = item.SpecialDocumentBlock.Subtype.NameForPrintFull;
                // The numbers cell combines series, start number and end number; series AB with
                // numbers 1 to 50 gives "AB 1-50".
                range[i, 13] = item.SpecialDocumentBlock.Serie + " " + item.StartNumber + "-" + item.EndNumber;
                range[i, 26] = "Шт.";
                range[i, 37] = item.SpecialDocumentBlock.Price.ToString();
                // Count is stored as a number, while price and amount are stored as strings. A
                // null Price gives empty price and amount cells.
                range[i, 49] = item.Count;
                range[i, 55] = (item.Count * item.SpecialDocumentBlock.Price).ToString();
                range[i, 82] = item.Note;

                // A block without a price leaves its amount empty and adds nothing to the total.
                totalPrice += item.Count * item.SpecialDocumentBlock.Price.GetValueOrDefault();
            }

            // The total goes one row below the data area. With 3 blocks, the data occupies rows 18
            // to 20 and the total lands in row 21, column 56.
            ExcelHelper.SetCell(Sheet, 17 + Model.InspectorateSpecialDocumentBlock.Count + 1, 56, totalPrice.ToString());

            // One SetCellValues call writes the whole array over rows 18 to 17+N and columns 1 to
            // 90.
            ExcelHelper.SetCellValues(Sheet, 18, 1, 17 + Model.InspectorateSpecialDocumentBlock.Count, 90, range);
            if (rs != null)
            {
                ((Microsoft.Office.Interop.Excel.Application)ExcelApp).ReferenceStyle = (Excel.XlReferenceStyle)rs;
            }
            ExcelHelper.ReleaseExcel(ExcelApp, xlc);
        }
        /// <summary>
        /// Prints the region waybill only when OperationDate, Number and Inspector are all
        /// non-null; otherwise it throws with a list of the missing fields. Each block row carries
        /// its sum, 18% VAT and sum with VAT, and a totals row follows the block rows.
        /// </summary>
        public static void PrintRegionWayBill(RegionReceiptInvoiceWaybill Model, string inspectorateLongPrintName, string templatesType)
        {
            if (Model.OperationDate != null && Model.Number != null && Model.Inspector != null)
            {
                object ExcelApp = null; object xlc = null; object Sheet = null; object rs = null;
                ExcelApp = ExcelHelper.OpenWorkbook();
                if (ExcelApp != null)
                {
                    rs = ((Microsoft.Office.Interop.Excel.Application)ExcelApp).ReferenceStyle;
                }
                xlc = ExcelHelper.GetXlc(ReportTemplateConsts.PrintReceptInvoiceWayBillForRegion, ref ExcelApp, true);
                if (templatesType == "2")
                    if (xlc == null)
                        if (ExcelHelper.IsService)
                            throw new Exception("Включена печать в Open Office. Не удалось загрузить шаблон!");
                        else
                        {
                            if (rs != null)
                            {
                                ((Microsoft.Office.Interop.Excel.Application)ExcelApp).ReferenceStyle = (Excel.XlReferenceStyle)rs;
                            }
                            ExcelHelper.ReleaseExcel(ExcelApp, xlc);
                            return;
                        }

                Sheet = ExcelHelper.GetSheet(xlc, 1);

                ExcelHelper.SetCell(Sheet, 3, 34, Model.Number);
                ExcelHelper.SetCellValueAndNormilizeHeight(Sheet, 5, 14, inspectorateLongPrintName, 85);

                decimal itogSum = 0, itogVATSum = 0, itogWithVATSum = 0, itogCount = 0;

                // Array index k maps to sheet column k+1 across 71 columns, so the sum at index 41
                // lands in column 42, the column of its total.
                object[,] range = new object[Model.SpecialDocumentBlock.Count + 1, 71];

                for (int i = 0; i < Model.SpecialDocumentBlock.Count; i++)
                {
                    // Each pass inserts a row at 14+i and wraps text in the row below it, which
                    // gives one data row per block from row 15 on.
                    ExcelHelper.AddRows(Sheet, 14 + i, 1, 14 + i, 71);
                    ExcelHelper.WrapText(Sheet, 14 + i + 1, 1, 14 + i + 1, 71);
                    range[i, 0] = Model.SpecialDocumentBlock.ElementAt(i).Subtype.NameForPrintFull + " (серия:" + Model.SpecialDocumentBlock.ElementAt(i).Serie + ")";
                    range[i, 15] = Model.SpecialDocumentBlock.ElementAt(i).StartNumberWithMask + "-" + Model.SpecialDocumentBlock.ElementAt(i).EndNumberWithMask;
                    // Columns 22 and 23 both get the same fixed code, and column 24 gets the unit
                    // text.
                    range[i, 22] = "796";
                    range[i, 21] = "796";
                    range[i, 23] = "шт";
                    range[i, 26] = Model.SpecialDocumentBlock.ElementAt(i).Count.ToString();
                    range[i, 30] = Model.SpecialDocumentBlock.ElementAt(i).Count.ToString();
                    // A null Price prints as an empty cell here.
                    range[i, 35] = Model.SpecialDocumentBlock.ElementAt(i).Price.ToString().ToString();
                    // A null Price counts as zero in the sums, so such a block prints zero
                    // amounts. VAT is a fixed 18%: Count 10 at Price 5.00 gives 50.00, 9.00 and
                    // 59.00.
                    var sums = Model.SpecialDocumentBlock.ElementAt(i).Count * Model.SpecialDocumentBlock.ElementAt(i).Price.GetValueOrDefault();
                    var sumsVat = Model.SpecialDocumentBlock.ElementAt(i).Count * Model.SpecialDocumentBlock.ElementAt(i).Price.GetValueOrDefault() * 0.18M;
                    var sumsWithVat = Model.SpecialDocumentBlock.ElementAt(i).Count * Model.SpecialDocumentBlock.ElementAt(i).Price.GetValueOrDefault() * 1.18M;
                    // Amounts are formatted with two decimals, using the current culture's decimal
                    // separator.
                    range[i, 41] = String.Format("{0:0.00}", sums);
                    range[i, 47] = String.Format("{0:0.00}", sumsVat);
                    range[i, 53] = String.Format("{0:0.00}", sumsWithVat);

                    itogSum += sums;
                    itogVATSum += sumsVat;
                    itogWithVATSum += sumsWithVat;
                    // itogCount is decimal and sums the block counts for the totals row.
                    itogCount += Model.SpecialDocumentBlock.ElementAt(i).Count;
                }
                ExcelHelper.SetCell(Sheet, 15, 41, itogWithVATSum.ToString());
                ExcelHelper.SetCell(Sheet, 15, 47, itogVATSum.ToString());
                ExcelHelper.SetCell(Sheet, 15, 53, itogWithVATSum.ToString());
                // The data lands in rows 15 to 14+N; with 3 blocks, that is rows 15 to 17.
                ExcelHelper.SetCellValues(Sheet, 15, 1, Model.SpecialDocumentBlock.Count + 14, 71, range);
                // Row heights are adjusted one data row at a time, after the values are in place.
                for (int i = 15; i <= Model.SpecialDocumentBlock.Count + 14; i++)
                {
                    ExcelHelper.NormilizeCellHeight(Sheet, i, 1, 30);
                }


                // The totals row is 15+N, directly below the data, with the count in column 31 and
                // the sums in columns 42, 48 and 54. With 3 blocks, the totals go in row 18.
                ExcelHelper.SetCell(Sheet, 15 + Model.SpecialDocumentBlock.Count, 31, itogCount.ToString());
                ExcelHelper.SetCell(Sheet, 15 + Model.SpecialDocumentBlock.Count, 42, String.Format("{0:0.00}", itogSum));
                ExcelHelper.SetCell(Sheet, 15 + Model.SpecialDocumentBlock.Count, 48, String.Format("{0:0.00}", itogVATSum));
                ExcelHelper.SetCell(Sheet, 15 + Model.SpecialDocumentBlock.Count, 54, String.Format("{0:0.00}", itogWithVATSum));

                ExcelHelper.SetCell(Sheet, 10, 1, String.Format("{0:dd.MM.yyyy}", Model.OperationDate));
                // Supplier and its Code are optional; when either is missing, its cells are not
                // written.
                if (Model.Supplier != null)
                {
                    ExcelHelper.SetCellValueAndNormilizeHeight(Sheet, 10, 11, Model.Supplier.Name, 34);
                    if (Model.Supplier.Code != null)
                    {
                        ExcelHelper.SetCell(Sheet, 10, 21, Model.Supplier.Code.ToString());
                    }
                }
                ExcelHelper.SetCell(Sheet, 10, 53, Model.CoveringDocument);
                if (rs != null)
                {
                    ((Microsoft.Office.Interop.Excel.Application)ExcelApp).ReferenceStyle = (Excel.XlReferenceStyle)rs;
                }
                ExcelHelper.ReleaseExcel(ExcelApp, xlc);
            }
            else
            {
                // res collects the quoted names of the missing fields, and cnt counts them. The
                // date and number names are each followed by a comma.
                string res = "";
                int cnt = 0;
                if (Model.OperationDate == null)
                {
                    res += "\"Дата операции\",";
                    cnt++;
                }
                if (String.IsNullOrWhiteSpace(Model.Number))
                {
                    res += "\"Номер накладной\",";
                    cnt++;
                }
                if (Model.Inspector == null)
                {
                    res += "\"Принимающий инспектор\"";
                    cnt++;
                }
                // Trimming commas at both ends removes the trailing comma left when the inspector
                // is present. If only the date is missing, res becomes "\"Дата операции\"" and cnt
                // is 1.
                res = res.Trim(new char[] { ',' });

                string name;

                // cnt is at least 1 here, because this branch needs at least one of the three
                // fields to be null. One missing field gets the singular wording; two or three get
                // the plural.
                if (cnt == 1)
                {
                    name = "\n\nПоле " + res + "обязательно для заполнения!";
                }
                else
                {
                    name = "\n\nПоля " + res + "обязательны для заполнения!";
                }
                // This path throws a plain Exception, not the ApplicationException the
                // inspectorate methods use, and Excel has not been opened on it.
                throw new Exception(name);
            }
        }
    }
}
