/*
 * Fills printable forms from domain data: a blank write-off act, a numbered write-off list, a
 * trading-organization waybill and a conclusion document. The three Excel methods share one
 * sequence. They open Excel through ExcelHelper, remember the application's reference style and
 * load a template workbook. Then they fill header cells one by one and table rows as a single
 * object matrix, put the reference style back and release Excel. When the template cannot be
 * loaded and templatesType is "2", they throw under the service and otherwise release Excel and
 * return; PrintConclusion follows the same open, fill, release order with WordHelper and named
 * template fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Office.Interop.Excel;

using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.Core.Data.View;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.BLL.SpecialDocument;
using IS.DaldeNia.BLL.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.Helpers;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Common;
using System.Text.RegularExpressions;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public static partial class SpecialDocumentReportManager
    {
        /// <summary>
        /// Fills the write-off act template: header, commission text, one table row per group of
        /// adjacent dataCollection rows, a total row, and a signature block whose rows move down by
        /// the group count. Rows are compared only with their predecessor, and number runs are
        /// detected by the difference from the previous number. So the list is expected sorted by
        /// subtype, serie, block start and reason, and by number within them.
        /// </summary>
        public static void PrintIssuedWriteOffNew(Inspectorate inspectorate, DateTime startDate, DateTime endDate,
                                                  String templatesType,
                                                  String inspectorateDirector,
                                                  String writeOffResponsiblePerson,
                                                  String comissionChiefPost,
                                                  String comissionChiefName,
                                                  String comissionFirstMemberPost,
                                                  String comissionFirstMemberName,
                                                  String comissionSecondMemberPost,
                                                  String comissionSecondMemberName,
                                                  String comissionEstablismentOrderNumber,
                                                  DateTime? comissionEstablismentOrderDate,
                                                  DateTime? lastWorkingDay,
                                                  List <IssuedWriteOff> dataCollection)
        {
            // First table row of the template sheet; rows are inserted here and the bulk write
            // starts here.
            int careersheetStart = 37;
            object excelApp = null, excelWb = null, ExSheet = null, old = null;

            excelApp = ExcelHelper.OpenWorkbook();

            // The current reference style is kept so it can be put back before Excel is released,
            // on the early-return path as well as the normal one.
            if (excelApp != null)
                old = ((Microsoft.Office.Interop.Excel.Application)excelApp).ReferenceStyle;

            excelWb = ExcelHelper.GetXlc(ReportTemplateConsts.SpecialDocumentIssuedWriteOffNew, ref excelApp);
            // A missing template releases Excel and stops silently in interactive use. Under the
            // service it is raised as an error.
            if (templatesType == "2" && excelWb == null)
            {
                if (ExcelHelper.IsService)
                    throw new Exception("Включена печать в Open Office. Не удалось загрузить шаблон!");
                else
                {
                    if (old != null)
                        ((Microsoft.Office.Interop.Excel.Application)excelApp).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)old;
                    ExcelHelper.ReleaseExcel(excelApp, excelWb);
                    return;
                }
            }

            ExSheet = ExcelHelper.GetSheet(excelWb, 1);

            ExcelHelper.SetCell(ExSheet, 5, 56, inspectorateDirector);
            

            // Act number is the inspectorate code and the start month without padding, e.g. code
            // 12 with a March start gives "12/3".
            ExcelHelper.SetCell(ExSheet, 10, 33, String.Format("{0}/{1}", inspectorate.Code,  startDate.Month));


            // The last working day wins over endDate when given; this date fills the act date, the
            // period end on row 31 and every table row's date column.
            DateTime dateWriteOff = (lastWorkingDay ?? endDate);
            String dateWriteOffString = String.Format("{0:dd.MM.yyyy} г.", dateWriteOff);
            // Day and year go in as two digits each, with the month text from DateHelper in its
            // own cell between them.
            ExcelHelper.SetCell(ExSheet, 14, 20, String.Format("{0:dd}", dateWriteOff));
            ExcelHelper.SetCell(ExSheet, 14, 25, DateHelper.GetStringMonth(dateWriteOff));
            ExcelHelper.SetCell(ExSheet, 14, 38, String.Format("{0:yy}", dateWriteOff));
            ExcelHelper.SetCell(ExSheet, 14, 57, String.Format("{0:dd.MM.yyyy} г.", dateWriteOff));


            ExcelHelper.SetCell(ExSheet, 15, 10, inspectorate.LongPrintName);
            ExcelHelper.SetCell(ExSheet, 17, 32, inspectorate.INN);
            ExcelHelper.SetCell(ExSheet, 17, 57, inspectorate.KPP);
            ExcelHelper.SetCell(ExSheet, 18, 13, writeOffResponsiblePerson);

            // Period start comes from startDate, but its end is the write-off date, not endDate.
            ExcelHelper.SetCell(ExSheet, 31, 18, String.Format("{0:dd}", startDate));
            ExcelHelper.SetCell(ExSheet, 31, 22, DateHelper.GetStringMonth(startDate));
            ExcelHelper.SetCell(ExSheet, 31, 35, String.Format("{0:yy}", startDate));
            ExcelHelper.SetCell(ExSheet, 31, 41, String.Format("{0:dd}", dateWriteOff));
            ExcelHelper.SetCell(ExSheet, 31, 45, DateHelper.GetStringMonth(dateWriteOff));
            ExcelHelper.SetCell(ExSheet, 31, 58, String.Format("{0:yy}", dateWriteOff));


            // Chief and both members become "post name" pairs joined by ", " into one text, which
            // is then cut into lines for the template rows.
            String comissionPost = String.Format("{0} {1}, {2} {3}, {4} {5}", comissionChiefPost, comissionChiefName, 
                                                                        comissionFirstMemberPost, comissionFirstMemberName, 
                                                                        comissionSecondMemberPost, comissionSecondMemberName);

            // Each match takes up to 95 characters and backs off until the next character is
            // whitespace or the end of the text, so lines break only at whitespace. Every line
            // after the first begins with the whitespace where the previous one stopped.
            Regex regex = new Regex(@".{0,95}(?=\s|$)", RegexOptions.Singleline);

            MatchCollection match = regex.Matches(comissionPost);

            for (int i = 0; i < match.Count; i++)
            {
                // Lines go to row 22 onward; the first starts at column 8, the rest at column 1.
                ExcelHelper.SetCell(ExSheet, 22 + i, i == 0 ? 8 : 1, match[i].Value);
            }

            // The order date uses the culture's full month name via "{0:MMMM}", not DateHelper;
            // without a date the three cells are set empty.
            if (comissionEstablismentOrderDate.HasValue)
            {
                ExcelHelper.SetCell(ExSheet, 30, 28, String.Format("{0:dd}", comissionEstablismentOrderDate));
                ExcelHelper.SetCell(ExSheet, 30, 31, String.Format("{0:MMMM}", comissionEstablismentOrderDate));
                ExcelHelper.SetCell(ExSheet, 30, 44, String.Format("{0:yy}", comissionEstablismentOrderDate));
            }
            else
            {
                ExcelHelper.SetCell(ExSheet, 30, 28, String.Empty);
                ExcelHelper.SetCell(ExSheet, 30, 31, String.Empty);
                ExcelHelper.SetCell(ExSheet, 30, 44, String.Empty);
            }

            ExcelHelper.SetCell(ExSheet, 30, 49, comissionEstablismentOrderNumber);

            // Summary entries, one per group: Numbers holds the compact number list, Counter the
            // number of source rows, Resize one line break per gap.
            List<IssuedWriteOff> IssuedWriteOffNews = new List<IssuedWriteOff>();

            String subtypeName = string.Empty;
            int subTypeCounter = 0;
            String subTypeResize = String.Empty;

            // The loop runs one step past the end so the last open group is flushed at i == Count.
            // The outer check matters: with an empty list the flush condition would hold at i == 0
            // and read index -1.
            if (dataCollection.Count > 0)
                for (int i = 0; i <= dataCollection.Count; i++)
                {
                    // A group closes when any of the four keys differs from the previous row, or
                    // at the end. Here i > 0 holds, and subtypeName is non-empty because each
                    // group's first row wrote its number.
                    if (i == dataCollection.Count ||
                        (i > 0 && (dataCollection[i - 1].SubType != dataCollection[i].SubType ||
                                            dataCollection[i - 1].Serie != dataCollection[i].Serie ||
                                            dataCollection[i - 1].StartNumberBlock != dataCollection[i].StartNumberBlock ||
                                            dataCollection[i - 1].Reason != dataCollection[i].Reason)))
                    {
                        // A trailing space means a " - " range is still open; the previous row's
                        // number closes it.
                        if (subtypeName[subtypeName.Length - 1] == ' ')
                            subtypeName += dataCollection[i - 1].Number.ToString().PadLeft(6, '0');
                        if (subtypeName[subtypeName.Length - 1] == '\n')
                        {
                            subtypeName = subtypeName.Remove(subtypeName.Length - 2);
                            subTypeResize = subTypeResize.Remove(subTypeResize.Length - 1);
                        }
                        IssuedWriteOffNews.Add(new IssuedWriteOff
                        {
                            StartNumberBlock = 0,
                            EndNumberBlock = 0,
                            SubType = dataCollection[i - 1].SubType,
                            Number = 0,
                            Numbers = subtypeName,
                            Reason = dataCollection[i - 1].Reason,
                            Serie = dataCollection[i - 1].Serie,
                            Counter = subTypeCounter,
                            Resize = subTypeResize
                        });

                        subtypeName = string.Empty;
                        subTypeResize = String.Empty;
                        subTypeCounter = 0;
                    }

                    if (i == dataCollection.Count)
                        break;

                    // Counter counts every row of the group, repeated numbers included.
                    subTypeCounter++;

                    if (subTypeCounter > 1)
                    {
                        // A gap of more than one closes any open range with the previous number
                        // and starts a new line. Trace 5, 6, 7, 10: "000005", then "000005 - ",
                        // unchanged at 7, and at 10 "000005 - 000007,\n000010" with Resize "\n";
                        // Counter ends at 4.
                        if (dataCollection[i].Number - dataCollection[i - 1].Number > 1)
                        {
                            if (subtypeName[subtypeName.Length - 1] == ' ')
                                subtypeName += dataCollection[i - 1].Number.ToString().PadLeft(6, '0');
                            subtypeName += ",\n" + dataCollection[i].Number.ToString().PadLeft(6, '0');
                            subTypeResize += "\n";
                        }
                        else
                        {
                            // A step of one or less opens a range only once; further consecutive
                            // numbers leave the trailing " - " for the next gap or the flush to
                            // close.
                            if (subtypeName[subtypeName.Length - 1] != ' ')
                                subtypeName += " - ";
                        }
                    }
                    else
                    {
                        // A group's first row starts the list with its number zero-padded to six
                        // digits.
                        subtypeName += dataCollection[i].Number.ToString().PadLeft(6, '0');
                    }
                }

            // One matrix row per group plus the total row. Matrix column j lands in sheet column j
            // + 1 because the write starts at column 1.
            object[,] dataMatrix = new object[IssuedWriteOffNews.Count + 1, 68];
            Int32 itogSum = 0;

            for (int i = 0; i < IssuedWriteOffNews.Count; i++)
            {
                // AddRows is called at row 37 for each group after the first, and once more after
                // the loop for the total row.
                if (i != 0)
                    ExcelHelper.AddRows(ExSheet, careersheetStart, 1, careersheetStart, 68);

                dataMatrix[i, 0] = IssuedWriteOffNews[i].SubType;
                dataMatrix[i, 1] = IssuedWriteOffNews[i].Numbers;
                dataMatrix[i, 11] = IssuedWriteOffNews[i].Serie;
                dataMatrix[i, 21] = IssuedWriteOffNews[i].Counter;
                itogSum = itogSum + IssuedWriteOffNews[i].Counter;
                dataMatrix[i, 22] = IssuedWriteOffNews[i].Reason;
                dataMatrix[i, 51] = dateWriteOffString;

                String temp1 = IssuedWriteOffNews[i].Resize;
                // Column 68 receives only line breaks: the longer of Resize and one break per 17
                // characters of the subtype name, rounded down. A 40-character subtype with Resize
                // "\n" yields two breaks.
                String temp2 = String.Empty.PadLeft(IssuedWriteOffNews[i].SubType.Length / 17, '\n');

                dataMatrix[i, 67] = temp1.Length > temp2.Length ? temp1 : temp2;
            }

            ExcelHelper.AddRows(ExSheet, careersheetStart, 1, careersheetStart, 68);

            // Total row: the label and the sum of all Counter values, which is the number of
            // source rows.
            dataMatrix[IssuedWriteOffNews.Count, 0] = "Итого";
            dataMatrix[IssuedWriteOffNews.Count, 21] = itogSum;


            // One bulk write covers rows 37 through 37 + group count and columns 1 through 68,
            // matching the matrix size.
            ExcelHelper.SetCellValues(ExSheet, careersheetStart, 1, IssuedWriteOffNews.Count + careersheetStart, 68, dataMatrix);

            // Signature rows are addressed relative to the group count, e.g. with 3 groups the
            // chief goes to row 43. Each signer row gets a 4.5-high row two rows below it.
            ExcelHelper.SetCellHeight(ExSheet, IssuedWriteOffNews.Count + 40, 13, 28.5);
            ExcelHelper.SetCellHeight(ExSheet, IssuedWriteOffNews.Count + 42, 13, 4.5);
            ExcelHelper.SetCell(ExSheet, IssuedWriteOffNews.Count + 40, 13, comissionChiefPost);
            ExcelHelper.SetCell(ExSheet, IssuedWriteOffNews.Count + 40, 44, comissionChiefName);

            ExcelHelper.SetCellHeight(ExSheet, IssuedWriteOffNews.Count + 43, 13, 39.75);
            ExcelHelper.SetCellHeight(ExSheet, IssuedWriteOffNews.Count + 45, 13, 4.5);
            ExcelHelper.SetCell(ExSheet, IssuedWriteOffNews.Count + 43, 13, comissionFirstMemberPost);
            ExcelHelper.SetCell(ExSheet, IssuedWriteOffNews.Count + 43, 44, comissionFirstMemberName);

            ExcelHelper.SetCellHeight(ExSheet, IssuedWriteOffNews.Count + 46, 13, 39.75);
            ExcelHelper.SetCellHeight(ExSheet, IssuedWriteOffNews.Count + 48, 13, 4.5);
            ExcelHelper.SetCell(ExSheet, IssuedWriteOffNews.Count + 46, 13, comissionSecondMemberPost);
            ExcelHelper.SetCell(ExSheet, IssuedWriteOffNews.Count + 46, 44, comissionSecondMemberName);

            ExcelHelper.SetCellHeight(ExSheet, IssuedWriteOffNews.Count + 49, 13, 39.75);
            ExcelHelper.SetCellHeight(ExSheet, IssuedWriteOffNews.Count + 51, 13, 4.5);
            ExcelHelper.SetCellHeight(ExSheet, IssuedWriteOffNews.Count + 52, 13, 39.75);
            ExcelHelper.SetCellHeight(ExSheet, IssuedWriteOffNews.Count + 54, 13, 4.5);
            ExcelHelper.SetCellHeight(ExSheet, IssuedWriteOffNews.Count + 55, 13, 39.75);

            // The responsible person signs in the last row of the block, group count + 55, which
            // also receives the 39.75 height.
            ExcelHelper.SetCell(ExSheet, IssuedWriteOffNews.Count + 55, 44, writeOffResponsiblePerson);

            if (old != null)
                ((Microsoft.Office.Interop.Excel.Application)excelApp).ReferenceStyle = (Microsoft.Office.Interop.Excel
                                                                                                                   .XlReferenceStyle)
                                                                                        old;



            ExcelHelper.ReleaseExcel(excelApp, excelWb);
        }

        /// <summary>
        /// Fills the numbered list template with a period-and-inspectorate caption, the author
        /// line, and one bordered row per item from row 6, without grouping. Missing-template
        /// handling and reference-style restore follow PrintIssuedWriteOffNew.
        /// </summary>
        public static void PrintIssuedWriteOff63(Int64? inspectorate_Id, string inspectorateName, string inspectorPositionFIO, DateTime startDate,
                                            DateTime endDate, List<IssuedWriteOff> dataCollection, String templatesType)
        {
            object old = null;
            object excelApp = ExcelHelper.OpenWorkbook();

            if (excelApp != null)
                old = ((Microsoft.Office.Interop.Excel.Application)excelApp).ReferenceStyle;

            object excelWb = ExcelHelper.GetXlc(ReportTemplateConsts.PrintIssuedWriteOffAct63, ref excelApp);
            if (templatesType == "2" && excelWb == null)
            {
                if (ExcelHelper.IsService)
                    throw new Exception("Включена печать в Open Office. Не удалось загрузить шаблон!");
                else
                {
                    if (old != null)
                        ((Microsoft.Office.Interop.Excel.Application)excelApp).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)old;
                    ExcelHelper.ReleaseExcel(excelApp, excelWb);
                    return;
                }
            }

            object ExSheet = ExcelHelper.GetSheet(excelWb, 1);

            ExcelHelper.SetCell(ExSheet, 2, 1, String.Format("с {0:dd.MM.yyyy} по {1:dd.MM.yyyy} {2}", startDate, endDate, inspectorateName));
            ExcelHelper.SetCell(ExSheet, 3, 1, "Сформировал: " + inspectorPositionFIO);

            int count = 0;

            // Nine columns per item: running number from 1, subtype, serie, number, reason, change
            // date, inspector's name parts joined by spaces, inspectorate code and the period end.
            // Values pass through "{0}", so null ones become empty strings and dates take the
            // current culture's default form.
            object[,] data = new object[dataCollection.Count, 9];
            dataCollection.ForEach(x =>
            {
                data[count, 0] = string.Format(@"{0}", count + 1);
                data[count, 1] = x.SubType;
                data[count, 2] = x.Serie;
                data[count, 3] = string.Format(@"{0}", x.Number);
                data[count, 4] = x.Reason;
                data[count, 5] = String.Format(@"{0}", x.ChangeDate);
                data[count, 6] = x.InspectorSurname 
                                    + " " + x.InspectorFirstname 
                                    + " " + x.InspectorMiddlename;
                data[count, 7] = string.Format(@"{0}", x.InspectorateCode);
                data[count, 8] = String.Format(@"{0}", endDate);
                count++;
            });

            // Rows 6 through Count + 5 are filled and given thin borders; the width, 9, comes from
            // the matrix.
            ExcelHelper.SetCellValues(ExSheet, 6, 1, dataCollection.Count + 6 - 1, data.GetLength(1), data);
            ExcelHelper.SetCellThinBorders(ExSheet, 6, 1, dataCollection.Count + 6 - 1, data.GetLength(1));


            if (old != null)
                ((Microsoft.Office.Interop.Excel.Application)excelApp).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)old;
            ExcelHelper.ReleaseExcel(excelApp, excelWb);
        }


        /// <summary>
        /// Fills the waybill template: number, inspectorate, date, recipient and signatures, then
        /// one row per document block with quantities, price and amount, and totals below. Without
        /// an operation date, a number and an inspector, nothing is printed and no error is raised.
        /// </summary>
        public static void PrintTraidingOrganizationWayBill(TradingOrganizationIssueWaybill Model, Person person, 
                                                            Inspector inspector, String InspectorateLongPrintName,
                                                            String templatesType)
        {
            if (Model.OperationDate.HasValue && Model.Number != null && inspector != null)
            {
                object excelApp = null, excelWb = null, ExSheet = null, old = null;

                excelApp = ExcelHelper.OpenWorkbook();

                if (excelApp != null)
                    old = ((Microsoft.Office.Interop.Excel.Application)excelApp).ReferenceStyle;

                excelWb = ExcelHelper.GetXlc(ReportTemplateConsts.PrintReceptInvoiceWayBillForGive, ref excelApp);
                if (templatesType == "2" && excelWb == null)
                {
                    if (ExcelHelper.IsService)
                        throw new Exception("Включена печать в Open Office. Не удалось загрузить шаблон!");
                    else
                    {
                        if (old != null)
                            ((Microsoft.Office.Interop.Excel.Application)excelApp).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)old;
                        ExcelHelper.ReleaseExcel(excelApp, excelWb);
                        return;
                    }
                }

                ExSheet = ExcelHelper.GetSheet(excelWb, 1);

                ExcelHelper.SetCell(ExSheet, 2, 2, "ТРЕБОВАНИЕ-НАКЛАДНАЯ № " + Model.Number);
                ExcelHelper.SetCell(ExSheet, 4, 2, InspectorateLongPrintName);
                ExcelHelper.SetCell(ExSheet, 8, 2, String.Format("{0:dd.MM.yyyy}", Model.OperationDate));
                ExcelHelper.SetCell(ExSheet, 8, 7, string.Format("{0}", InspectorateLongPrintName));
                // A missing person leaves the recipient name and its initials empty.
                ExcelHelper.SetCell(ExSheet, 8, 19, person != null ? person.Fullname : "");
                ExcelHelper.SetCell(ExSheet, 18, 5, !string.IsNullOrEmpty(inspector.Post) ? inspector.Post : "");
                ExcelHelper.SetCell(ExSheet, 21, 5, "");
                // Initials are printed only when FullName is non-empty.
                ExcelHelper.SetCell(ExSheet, 18, 32, !string.IsNullOrEmpty(inspector.FullName) ? inspector.InitialsName : "");
                ExcelHelper.SetCell(ExSheet, 21, 32, person != null ? person.InitialsName : "");

                // One matrix row per block plus one left empty. Index j lands in sheet column j +
                // 1, so counts at 29 and 33 fill columns 30 and 34, price column 38 and amount
                // column 41.
                object[,] dataMatrix = new object[Model.TradingSpecialDocumentBlock.Count + 1, 71];
                int total2 = 0;
                decimal total3 = 0;

                for (int i = 0; i < Model.TradingSpecialDocumentBlock.Count; i++)
                {
                    // A row is inserted at 15 + i for every block, moving the template rows below
                    // the table down by the block count before the bulk write from row 16.
                    ExcelHelper.AddRows(ExSheet, 15 + i, 1, 15 + i, 71);

                    dataMatrix[i, 1] = "1.03.1";
                    dataMatrix[i, 8] = "";
                    // Item text is the subtype's full print name with its serie; the range column
                    // uses the masked start and end numbers.
                    dataMatrix[i, 11] = Model.TradingSpecialDocumentBlock.ElementAt(i).Subtype.NameForPrintFull +
                    " (серия:" + Model.TradingSpecialDocumentBlock.ElementAt(i).Serie + ")";
                    dataMatrix[i, 20] = Model.TradingSpecialDocumentBlock.ElementAt(i).StartNumberWithMask + "-" + Model.TradingSpecialDocumentBlock.ElementAt(i).EndNumberWithMask;
                    dataMatrix[i, 24] = "796";
                    dataMatrix[i, 26] = "шт";
                    // Count fills both quantity columns and adds to total2.
                    total2 = total2 + Model.TradingSpecialDocumentBlock.ElementAt(i).Count;
                    dataMatrix[i, 29] = Model.TradingSpecialDocumentBlock.ElementAt(i).Count;
                    dataMatrix[i, 33] = Model.TradingSpecialDocumentBlock.ElementAt(i).Count;
                    dataMatrix[i, 37] = String.Format("{0:0.00}", Model.TradingSpecialDocumentBlock.ElementAt(i).Price);
                    // The amount is count times price. A block without a price adds nothing and
                    // leaves its amount empty.
                    total3 = total3 + (Model.TradingSpecialDocumentBlock.ElementAt(i).Count * Model.TradingSpecialDocumentBlock.ElementAt(i).Price.GetValueOrDefault());
                    dataMatrix[i, 40] = String.Format("{0:0.00}", (Model.TradingSpecialDocumentBlock.ElementAt(i).Count * Model.TradingSpecialDocumentBlock.ElementAt(i).Price));
                }

                // Rows 16 to 16 + block count are written; the matrix's last row is empty.
                ExcelHelper.SetCellValues(ExSheet, 16, 1, Model.TradingSpecialDocumentBlock.Count + 15, 71, dataMatrix);

                // Totals go to the row after the blocks, in the same sheet columns as the count
                // and amount entries. E.g. blocks of 50 at 12.50 and 30 without price give 80 in
                // both count cells and 625 as the amount.
                ExcelHelper.SetCell(ExSheet, 16 + Model.TradingSpecialDocumentBlock.Count, 30, total2.ToString());
                ExcelHelper.SetCell(ExSheet, 16 + Model.TradingSpecialDocumentBlock.Count, 34, total2.ToString());
                ExcelHelper.SetCell(ExSheet, 16 + Model.TradingSpecialDocumentBlock.Count, 41, String.Format("{0:0.00}", total3));


                if (old != null)
                    ((Microsoft.Office.Interop.Excel.Application)excelApp).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)old;
                ExcelHelper.ReleaseExcel(excelApp, excelWb);
            }
        }


        /// <summary>
        /// Fills the Word conclusion template for issued blanks. A missing document date throws at
        /// once. Otherwise any failure while filling is rethrown with a prefixed message, and Word
        /// is released in every case; excelApp and excelWb hold what WordHelper returns.
        /// </summary>
        public static void PrintConclusion(TradingOrganizationIssueWaybill Model, Byte currentRegionCode)
        {
            object excelApp = null, excelWb = null;
            if (Model.DocumentDate.HasValue)
            {
                try
                {
                    excelApp = WordHelper.OpenWorkbook();

                    excelWb = WordHelper.GetDoc(PrintTypeConsts.Print76IssueBlankToManufacturerConclusion, ref excelApp, null);


                    string Blanks = "";
                    int BlankCounter = 0;
                    foreach (var Blank in Model.TradingSpecialDocumentBlock)
                    {
                        // Each block adds its inclusive range size, so 1 to 100 counts 100, and
                        // its text is "serie start - serie end" with six-digit numbers. A block
                        // missing either number throws here and surfaces through the catch below.
                        BlankCounter = BlankCounter + Blank.EndNumber.Value - Blank.StartNumber.Value + 1;
                        Blanks = Blanks + Blank.Serie + " " + Blank.StartNumber.ToString().PadLeft(6, '0') + " - " + Blank.Serie + " " + Blank.EndNumber.ToString().PadLeft(6, '0') + ", ";
                    }
                    // Drops the trailing ", " after the last block; with no blocks the text stays
                    // empty and the count is 0.
                    if (Blanks.Length > 0)
                        Blanks = Blanks.Substring(0, Blanks.Length - 2);

                    // Only region code 76 puts a region name into the Region field; any other code
                    // leaves it empty.
                    if (currentRegionCode == 76)
                        WordHelper.SetTemplate(excelWb, excelApp, "Region", "Ярославской области");
                    else
                        WordHelper.SetTemplate(excelWb, excelApp, "Region", "");
                    WordHelper.SetTemplate(excelWb, excelApp, "Blanks", Blanks);
                    WordHelper.SetTemplate(excelWb, excelApp, "BlankNumber", BlankCounter.ToString());
                    // Day and two-digit year are formatted from the date; the month text comes
                    // from StringMonth by month number.
                    WordHelper.SetTemplate(excelWb, excelApp, "Day", string.Format("{0:dd}", Model.DocumentDate));
                    WordHelper.SetTemplate(excelWb, excelApp, "Month", StringMonth.GetStringMonth(Model.DocumentDate.Value.Month));
                    WordHelper.SetTemplate(excelWb, excelApp, "Year", string.Format("{0:yy}", Model.DocumentDate));
                }
                catch (Exception ex)
                {
                    // Every failure, including one from opening Word, is rethrown as a plain
                    // Exception with a fixed prefix and ex.GetFullMessage().
                    throw new Exception("Ошибка при заполнении документа. " + ex.GetFullMessage());
                }
                finally
                {
                    // Runs on success and failure alike; excelWb may still be null if opening
                    // failed.
                    WordHelper.ReleaseWord(excelApp, excelWb);
                }
            }
            else
                throw new Exception("Не заполнена дата по документу");
        }
    }
}
