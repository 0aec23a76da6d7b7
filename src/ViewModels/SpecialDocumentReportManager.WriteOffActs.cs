/*
 * Fills Excel templates through ExcelHelper to print write-off acts for blank ranges, acts for
 * surrendered GRZ, and a requisition slip, with one static method per printed form. Each method
 * starts Excel with OpenWorkbook, saves its ReferenceStyle, and loads a template named in
 * ReportTemplateConsts with GetXlc. If the template type is "2" and no workbook comes back, it
 * puts the style back, releases Excel and stops; four of the methods throw instead when
 * ExcelHelper.IsService is set. Otherwise it writes header cells on sheet 1, inserts table rows,
 * fills a two-dimensional object array and writes it with one SetCellValues call. It then restores
 * the saved style and releases Excel.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Platform.DAL.Common;
using Microsoft.Office.Interop.Excel;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public static partial class SpecialDocumentReportManager
    {
        /// <summary>
        /// Печать Акта списания сданных ГРЗ
        /// </summary>
        /// <param name="Model">Акта списания сданных бланков</param>
        /// <param name="inspectorateLongPrintName"></param>
        /// <param name="optionINN"></param>
        /// <param name="optionKPP"></param>
        /// <param name="surrenderedGrzCollection">Коллекция ГРЗ входящих в документ</param>
        /// <param name="templatesType"></param>
        public static void PrintSurrenderGrzWriteOffAct(SurrenderedGrzWriteOffAct Model,
            string inspectorateLongPrintName,
            string optionINN,
            string optionKPP,
            List<SurrenderedGrz> surrenderedGrzCollection,
            string templatesType)
        {

            object oXL = null;
            object objWorkBook = null;
            object objWorkSheet = null;

            // OpenWorkbook can return null. The style is read only when it does not, and oldRS
            // stays null otherwise, so every later restore is skipped.
            oXL = ExcelHelper.OpenWorkbook();
            object oldRS = null;
            if (oXL != null) { oldRS = ((Microsoft.Office.Interop.Excel.Application)oXL).ReferenceStyle; }

            // GetXlc takes the application by ref, so oXL may hold a different object after this
            // call. The later casts and ReleaseExcel use whatever it holds then.
            objWorkBook = ExcelHelper.GetXlc(ReportTemplateConsts.PrintSurrendedGrzWriteOffAct, ref oXL, true);

            // This check reads the client-wide ClientOptionManager.TemplatesType. For type "2"
            // with no workbook, nothing is printed: the style is restored and Excel released
            // before returning. For other types, a null workbook goes on to GetSheet.
            if (ClientOptionManager.TemplatesType == "2" && objWorkBook == null)
            {
                if (oldRS != null) { ((Microsoft.Office.Interop.Excel.Application)oXL).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)oldRS; }
                ExcelHelper.ReleaseExcel(oXL, objWorkBook, null, null);
                return;
            }


            // Only the first sheet of the template is filled.
            objWorkSheet = ExcelHelper.GetSheet(objWorkBook, 1);

            /* Печатаем шапку документа */
            ExcelHelper.SetCell(objWorkSheet, 6, 1, "АКТ № " + Model.Number?.ToString().PadLeft(8, '0'));
            // The act number above is zero-padded to eight digits, so 57 becomes "00000057". When
            // Number is null, the ?. chain yields null and the heading is just "АКТ № ". The long
            // date uses the current culture's month name.
            ExcelHelper.SetCell(objWorkSheet, 10, 1, string.Format("от {0:dd MMMM yyyy}г.", Model.WriteOffDate));
            ExcelHelper.SetCell(objWorkSheet, 10, 33, string.Format("{0:dd.MM.yyyy}г.", Model.WriteOffDate));
            ExcelHelper.SetCell(objWorkSheet, 11, 9, inspectorateLongPrintName);
            ExcelHelper.SetCell(objWorkSheet, 13, 18, optionINN);
            ExcelHelper.SetCell(objWorkSheet, 12, 34, optionKPP);

            /* Печатаем тело документа */
            object[,] data = new object[surrenderedGrzCollection.Count, 37];
            // data has one row per GRZ and 37 columns, which match columns 1 to 37 of the range
            // written below. Only offsets 0, 7, 10, 15 and 27 are set; every other element stays
            // null.
            int index = 0;
            for (int i = 0; i < surrenderedGrzCollection.Count; i++)
            {
                // A row is inserted at row 26 for every GRZ, including the first, so the table
                // grows by exactly the collection's count.
                ExcelHelper.AddRows(objWorkSheet, 26, 1, 26, 37); // добавляем строчку
                var model = surrenderedGrzCollection[i];

                data[i, 7] = model.NumberWithMask;
                // A GRZ without a subtype prints the fallback name "ГРЗ".
                data[i, 0] = model.Subtype?.NameForPrintFull ?? "ГРЗ";
                data[i, 10] = model.Serie;
                data[i, 15] = "Списание сданных бланков";
                // Each surrendered GRZ is written as one piece, so the quantity is always the
                // string "1".
                data[i, 27] = "1";
                index++;
            }

            // index equals the collection count here, so the block spans rows 27 to 26 + count.
            // Three GRZ fill rows 27 to 29. An empty collection gives end row 26, one above the
            // start row.
            ExcelHelper.SetCellValues(objWorkSheet, 27, 1, index + 26, 37, data);

            // The style is restored on the normal path just as on the early return, before Excel
            // is released.
            if (oldRS != null) { ((Microsoft.Office.Interop.Excel.Application)oXL).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)oldRS; }

            ExcelHelper.ReleaseExcel(oXL, objWorkBook, null, null);
        }

        public static void PrintWriteOffActSamara(WriteOffAct Model, string inspectorateLongPrintName, string templatesType)
        {
            // These three guards return before Excel is opened when the operation date, number,
            // inspector, document date or write-off type is missing. An incomplete act prints
            // nothing and raises no error.
            if (!Model.OperationDate.HasValue)
                return;
            if (!Model.Number.HasValue || Model.Inspector == null)
                return;
            if (!Model.DocumentDate.HasValue || Model.WriteOffType == null)
                return;

            object oXL = null;
            object objWorkBook = null;
            object objWorkSheet = null;

                oXL = ExcelHelper.OpenWorkbook();
                object oldRS = null;
                if (oXL != null) oldRS = ((Microsoft.Office.Interop.Excel.Application)oXL).ReferenceStyle;
                objWorkBook =
                    ExcelHelper.GetXlc(ReportTemplateConsts.PrintWriteOffActSamara,
                    ref oXL, true);

                // This check uses the templatesType argument. When ExcelHelper.IsService is set, a
                // missing template throws instead of returning quietly.
                if (templatesType == "2" && objWorkBook == null)
                    if (ExcelHelper.IsService)
                        throw new Exception("Включена печать в Open Office. Не удалось загрузить шаблон!");
                    else
                    {
                        if (oldRS != null) { ((Microsoft.Office.Interop.Excel.Application)oXL).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)oldRS; }
                        ExcelHelper.ReleaseExcel(oXL, objWorkBook, null, null);
                        return; // прекращаем печать отчета
                    }


                objWorkSheet = ExcelHelper.GetSheet(objWorkBook, 1);

                /* Печатаем шапку документа */
                ExcelHelper.SetCell(objWorkSheet, 8, 83, Model.Number.ToString().PadLeft(8, '0'));
                // After the guard Number has a value, so the number cell above always holds eight
                // padded digits.
                ExcelHelper.SetCell(objWorkSheet, 11, 63, string.Format("{0:dd MMMM yyyy}г.", Model.DocumentDate));
                ExcelHelper.SetCell(objWorkSheet, 11, 143, string.Format("{0:dd.MM.yyyy}г.", Model.DocumentDate));
                ExcelHelper.SetCell(objWorkSheet, 12, 46, inspectorateLongPrintName);

                /* Печатаем тело документа */
                object[,] data = new object[Model.WriteOffItem.Count, 164];
                // index is declared outside the loop because its final value, the item count, sets
                // the end row of the block. The 164 array columns match the width of the range.
                int index;
                for (index = 0; index < Model.WriteOffItem.Count; index++)
                {
                    // The template already holds one table row at 26, so rows are inserted only
                    // from the second item on. As a result, n items add n - 1 rows.
                    if (index > 0) ExcelHelper.AddRows(objWorkSheet, 26, 1, 26, 164);
                    var model = Model.WriteOffItem.ElementAt(index);

                    data[index, 0] = model.SpecialDocumentBlock.Subtype.NameForPrintFull;
                    data[index, 29] = model.SpecialDocumentBlock.Serie;
                    data[index, 47] = model.StartNumber;
                    data[index, 65] = model.EndNumber;
                    data[index, 80] = model.Count;
                    data[index, 99] = model.SpecialDocumentBlock.Price;
                    // The amount is Count times the block's Price. A null Price gives a null
                    // product and leaves the cell empty. For example, 10 blanks at 25.50 give
                    // 255.00.
                    data[index, 114] = model.Count * model.SpecialDocumentBlock.Price;
                    // The write-off reason belongs to the act, not to the item, so the same name
                    // is repeated on every row.
                    data[index, 126] = Model.WriteOffType.Name;
                }

                // The end row 26 + n - 1 covers the template row plus the n - 1 inserted rows.
                // Four items fill rows 26 to 29.
                ExcelHelper.SetCellValues(
                    objWorkSheet,
                    26,
                    1,
                    26 + index - 1,
                    164,
                    data);

                // Restores the style saved before GetXlc, then releases Excel.
                if (oldRS != null)
                    ((Microsoft.Office.Interop.Excel.Application)oXL).ReferenceStyle =
                        (Microsoft.Office.Interop.Excel.XlReferenceStyle)oldRS;

                ExcelHelper.ReleaseExcel(oXL, objWorkBook, null, null);
        }

         /// <summary>
        /// Печать Акта на списание  по форме AP1
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="inspectorateLongPrintName"></param>
        /// <param name="templatesType"></param>
        public static void PrintWriteOffPerPerson(WriteOffAct Model,
            string inspectorateCode,
            string inspectorateLongPrintName,
            string templatesType,
            string comissionChiefPost,
            string comissionChiefName,
            string comissionFirstMemberPost,
            string comissionFirstMemberName,
            string comissionSecondMemberPost,
            string comissionSecondMemberName,
            DateTime? lastWorkingDayValue,
            DateTime? writeOffStartDateValue,
            DateTime? writeOffEndDateValue,
            DateTime? comissionEstablismentOrderDateValue,
            string comissionEstablismentOrderNumber,
            string inspectorateDirector,
            string writeOffResponsiblePerson)
        {
            // The same guards as the other WriteOffAct printers: any missing field returns before
            // Excel is opened.
            if (!Model.OperationDate.HasValue)
                return;
            if (!Model.Number.HasValue || Model.Inspector == null)
                return;
            if (!Model.DocumentDate.HasValue || Model.WriteOffType == null)
                return;

            object oXLReport = null;
            object objWorkBook = null;
            object objWorkSheet = null;


            oXLReport = ExcelHelper.OpenWorkbook();

            object oldRS = null;
            if (oXLReport != null) oldRS = ((Microsoft.Office.Interop.Excel.Application)oXLReport).ReferenceStyle;
            objWorkBook = ExcelHelper.GetXlc(ReportTemplateConsts.PrintWriteOffPerPerson, ref oXLReport, true);

            // A missing template throws when running under ExcelHelper.IsService. Otherwise the
            // style is restored, Excel is released and printing stops.
            if (templatesType == "2" && objWorkBook == null)
                if (ExcelHelper.IsService)
                    throw new Exception("Включена печать в Open Office. Не удалось загрузить шаблон!");
                else
                {
                    if (oldRS != null) { ((Microsoft.Office.Interop.Excel.Application)oXLReport).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)oldRS; }
                    ExcelHelper.ReleaseExcel(oXLReport, objWorkBook, null, null);
                    return; // прекращаем печать отчета
                }

            objWorkSheet = ExcelHelper.GetSheet(objWorkBook, 1);

            // Joins the three members as "post name" pairs separated by commas. Missing arguments
            // still leave their separators: with only the chief's post A and name B set, the
            // result is "A B,  ,  ".
            string commissionEmployee = comissionChiefPost + " " + comissionChiefName + ", " + comissionFirstMemberPost +
                                        " " + comissionFirstMemberName + ", " + comissionSecondMemberPost + " " + comissionSecondMemberName;
            // Each optional date becomes a long date followed by "г.", or an empty string when it
            // has no value.
            string lastWorkingDay = lastWorkingDayValue.HasValue ? string.Format("{0:dd MMMM yyyy}г.", lastWorkingDayValue) : string.Empty;
            string writeOffStartDate = writeOffStartDateValue.HasValue ? string.Format("{0:dd MMMM yyyy}г.", writeOffStartDateValue) : string.Empty;
            string writeOffEndDate = writeOffEndDateValue.HasValue ? string.Format("{0:dd MMMM yyyy}г.", writeOffEndDateValue) : string.Empty;
            string comissionEstablismentOrderDate = comissionEstablismentOrderDateValue.HasValue
                                                        ? string.Format("{0:dd MMMM yyyy}г.",
                                                                        comissionEstablismentOrderDateValue)
                                                        : string.Empty;
            
            // A missing date or order number leaves a gap in this sentence; the surrounding words
            // are still printed.
            string conclusionAct = "назначенная приказом (распоряжением) от " + comissionEstablismentOrderDate +
                     "  № " + comissionEstablismentOrderNumber + ", составила настоящий акт в том, что за период с " +
                     writeOffStartDate + "  по " + writeOffEndDate + " подлежат списанию:";

            

            /* Печатаем шапку документа */
            ExcelHelper.SetCell(objWorkSheet, 2, 30, inspectorateDirector); // Утверждаю
            // Here the act number is the inspectorate code and long name joined by a slash.
            // Model.Number is not printed.
            ExcelHelper.SetCell(objWorkSheet, 6, 1, "АКТ № " + inspectorateCode + "/" + inspectorateLongPrintName);
            // The last working day fills both header date cells and, below, column offset 30 of
            // every row.
            ExcelHelper.SetCell(objWorkSheet, 10, 1, lastWorkingDay);
            ExcelHelper.SetCell(objWorkSheet, 10, 33, lastWorkingDay);
            ExcelHelper.SetCell(objWorkSheet, 16, 9, writeOffResponsiblePerson);
            ExcelHelper.SetCell(objWorkSheet, 20, 5, commissionEmployee);
            ExcelHelper.SetCell(objWorkSheet, 22, 1, conclusionAct);
            /* Печатаем тело документа */
            object[,] data = new object[Model.WriteOffItem.Count, 36];
            int index = 0;
            // totalCount is a long that sums each item's Count for the total cell below the table.
            long totalCount = 0;
            for (index = 0; index < Model.WriteOffItem.Count; index++)
            {
                // As in the Samara act, the template holds one table row (27), and only later
                // items insert a row, here through AddRows2.
                if (index > 0) ExcelHelper.AddRows2(objWorkSheet, 27, 1, 27, 36);
                var model = Model.WriteOffItem.ElementAt(index);

                data[index, 0] = model.SpecialDocumentBlock.Subtype.NameForPrintFull;
                // The range prints as the masked start and end numbers joined by a hyphen.
                data[index, 7] = model.StartNumberWithMask + "-" + model.EndNumberWithMask;
                data[index, 10] = model.SpecialDocumentBlock.Serie;
                data[index, 15] = Model.WriteOffType.Name;
                data[index, 26] = model.Count;
                data[index, 30] = lastWorkingDay;


                totalCount = totalCount + model.Count;
            }

            // The block covers rows 27 to 27 + n - 1: the template row plus the inserted rows.
            ExcelHelper.SetCellValues(
                objWorkSheet,
                27,
                1,
                27 + index - 1,
                36,
                data);


            // c is the number of inserted rows, n - 1, or 0 for an empty act, so the footer cells
            // move down by the rows that were added. With three items c is 2: the total goes to
            // row 30, the chief to row 32, and the members to rows 35 and 38.
            var c = index == 0 ? 0 : index - 1;
            // Column 27 lines up with array offset 26, the per-item count column, in a range that
            // starts at column 1.
            ExcelHelper.SetCell(objWorkSheet, c+28, 27, totalCount.ToString());

            ExcelHelper.SetCell(objWorkSheet, c+30, 13, comissionChiefPost);
            ExcelHelper.SetCell(objWorkSheet, c + 30, 32, comissionChiefName);
            ExcelHelper.SetCell(objWorkSheet, c + 33, 13, comissionFirstMemberPost);
            ExcelHelper.SetCell(objWorkSheet, c + 33, 32, comissionFirstMemberName);
            ExcelHelper.SetCell(objWorkSheet, c + 36, 13, comissionSecondMemberPost);
            ExcelHelper.SetCell(objWorkSheet, c + 36, 32, comissionSecondMemberName);

            if (oldRS != null)
                ((Microsoft.Office.Interop.Excel.Application)oXLReport).ReferenceStyle =
                    (Microsoft.Office.Interop.Excel.XlReferenceStyle)oldRS;

            ExcelHelper.ReleaseExcel(oXLReport, objWorkBook, null, null);
        }

        /// <summary>
        /// Печать Акта на списание (Приказ №52 Минфина РФ)
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="inspectorateLongPrintName"></param>
        /// <param name="optionINN"></param>
        /// <param name="optionKPP"></param>
        /// <param name="templatesType"></param>
        public static void PrintWriteOffOrder52(WriteOffAct Model,
            string inspectorateLongPrintName,
            string optionINN,
            string optionKPP,
            string templatesType)
        {
            // The same guards as the other WriteOffAct printers: an incomplete act returns before
            // Excel is opened.
            if (!Model.OperationDate.HasValue)
                return;
            if (!Model.Number.HasValue || Model.Inspector == null)
                return;
            if (!Model.DocumentDate.HasValue || Model.WriteOffType == null)
                return;

            object oXL = null;
            object objWorkBook = null;
            object objWorkSheet = null;

            oXL = ExcelHelper.OpenWorkbook();
            object oldRS = null;
            if (oXL != null) oldRS = ((Microsoft.Office.Interop.Excel.Application)oXL).ReferenceStyle;
            objWorkBook =
                ExcelHelper.GetXlc(ReportTemplateConsts.PrintWriteOffActOrder52,
                ref oXL, true);

            // Throws under ExcelHelper.IsService when the template is missing. Otherwise it cleans
            // up and returns.
            if (templatesType == "2" && objWorkBook == null)
                if (ExcelHelper.IsService)
                    throw new Exception("Включена печать в Open Office. Не удалось загрузить шаблон!");
                else
                {
                    if (oldRS != null) { ((Microsoft.Office.Interop.Excel.Application)oXL).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)oldRS; }
                    ExcelHelper.ReleaseExcel(oXL, objWorkBook, null, null);
                    return; // прекращаем печать отчета
                }


            objWorkSheet = ExcelHelper.GetSheet(objWorkBook, 1);

            /* Печатаем шапку документа */
            ExcelHelper.SetCell(objWorkSheet, 10, 31, Model.Number.ToString().PadLeft(8, '0'));
            // The number above is padded to eight digits. The date is printed once in long form
            // and once as dd.MM.yyyy.
            ExcelHelper.SetCell(objWorkSheet, 14, 16, string.Format("от {0:dd MMMM yyyy}г.", Model.DocumentDate));
            ExcelHelper.SetCell(objWorkSheet, 14, 55, string.Format("{0:dd.MM.yyyy}г.", Model.DocumentDate));
            ExcelHelper.SetCell(objWorkSheet, 15, 9, inspectorateLongPrintName);
            ExcelHelper.SetCell(objWorkSheet, 17, 30, optionINN);
            ExcelHelper.SetCell(objWorkSheet, 17, 55, optionKPP);


            /* Печатаем тело документа */
            int strCount = 0;
            
            // This first pass only counts: one row per number from StartNumber to EndNumber
            // inclusive, because the array must be sized before it is filled. Items 101–103 and
            // 200–200 give 4 rows. StartNumber.Value throws when it is null. A null EndNumber
            // makes the lifted comparison false, so that item adds no rows, and neither does an
            // EndNumber below StartNumber.
            for (int i = 0; i < Model.WriteOffItem.Count; i++)
            {
                for(int j = Model.WriteOffItem.ElementAt(i).StartNumber.Value ; j <= Model.WriteOffItem.ElementAt(i).EndNumber; j++)
                {
                    strCount++;
                }
            }
            
            
            // One row per individual blank and 64 columns, matching the width of the range written
            // below.
            object[,] data = new object[strCount, 64];
            int index = 0;
            for (int i = 0; i < Model.WriteOffItem.Count; i++)
            {
                // This loop must walk the same bounds as the counting pass so that index stays
                // within the rows of data.
                for (int j = Model.WriteOffItem.ElementAt(i).StartNumber.Value; j <= Model.WriteOffItem.ElementAt(i).EndNumber; j++)
                {
                    // A row is inserted at row 34 for every blank, including the first, which
                    // matches the rows 35 to 34 + count written below.
                    ExcelHelper.AddRows2(objWorkSheet, 34, 1, 34, 64);

                    // Each blank's number is zero-padded to six digits, so 42 becomes "000042".
                    data[index, 0] = j.ToString().PadLeft(6, '0');
                    data[index, 10] = Model.WriteOffItem.ElementAt(i).SpecialDocumentBlock.Serie;
                    data[index, 20] = Model.WriteOffType.Name;
                    index++;
                }
            }

            // index equals strCount here, so the block spans rows 35 to 34 + strCount. Five blanks
            // fill rows 35 to 39.
            ExcelHelper.SetCellValues(
                objWorkSheet,
                35,
                1,
                index + 34,
                64,
                data);

            if (oldRS != null)
                ((Microsoft.Office.Interop.Excel.Application)oXL).ReferenceStyle =
                    (Microsoft.Office.Interop.Excel.XlReferenceStyle)oldRS;

            ExcelHelper.ReleaseExcel(oXL, objWorkBook, null, null);
        }


        /// <summary>
        /// Печать Акта списания сданных ГРЗ по форме 52 Минфина РФ
        /// </summary>
        /// <param name="Model">Акта списания сданных бланков</param>
        /// <param name="inspectorateLongPrintName"></param>
        /// <param name="optionINN"></param>
        /// <param name="optionKPP"></param>
        /// <param name="surrenderedGrzCollection">Коллекция ГРЗ входящих в документ</param>
        /// <param name="templatesType"></param>
        public static void PrintSurrenderedGrzWriteOffOrder52(SurrenderedGrzWriteOffAct Model,
            string inspectorateLongPrintName,
            string optionINN,
            string optionKPP,
            List<SurrenderedGrz> surrenderedGrzCollection,
            string templatesType)
        {

            object oXL = null;
            object objWorkBook = null;
            object objWorkSheet = null;

            oXL = ExcelHelper.OpenWorkbook();
            object oldRS = null;
            if (oXL != null) { oldRS = ((Microsoft.Office.Interop.Excel.Application)oXL).ReferenceStyle; }

            // Loads the surrendered-GRZ variant of the Order 52 template. Its header cells and
            // table rows sit at the same positions as in PrintWriteOffOrder52.
            objWorkBook = ExcelHelper.GetXlc(ReportTemplateConsts.PrintSurrendedGrzWriteOffActOrder52, ref oXL, true);

            // Reads ClientOptionManager.TemplatesType and never throws; a missing type-"2"
            // template just restores the style and returns.
            if (ClientOptionManager.TemplatesType == "2" && objWorkBook == null)
            {
                if (oldRS != null) { ((Microsoft.Office.Interop.Excel.Application)oXL).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)oldRS; }
                ExcelHelper.ReleaseExcel(oXL, objWorkBook, null, null);
                return;
            }


            objWorkSheet = ExcelHelper.GetSheet(objWorkBook, 1);

            /* Печатаем шапку документа */
            ExcelHelper.SetCell(objWorkSheet, 10, 31, Model.Number?.ToString().PadLeft(8, '0'));
            // A fixed subtitle that marks this act as a write-off of surrendered blanks.
            ExcelHelper.SetCell(objWorkSheet, 11, 1, "о списании сданных бланков спецпродукции");
            ExcelHelper.SetCell(objWorkSheet, 14, 16, string.Format("от {0:dd MMMM yyyy}г.", Model.WriteOffDate));
            ExcelHelper.SetCell(objWorkSheet, 14, 55, string.Format("{0:dd.MM.yyyy}г.", Model.WriteOffDate));
            // The inspectorate name comes from Current.Inspectorate.LongPrintName rather than from
            // the inspectorateLongPrintName argument.
            ExcelHelper.SetCell(objWorkSheet, 15, 9, Current.Inspectorate.LongPrintName);
            ExcelHelper.SetCell(objWorkSheet, 17, 30, optionINN);
            ExcelHelper.SetCell(objWorkSheet, 17, 55, optionKPP);

            /* Печатаем тело документа */
            object[,] data = new object[surrenderedGrzCollection.Count, 64];
            int index = 0;
            for (int i = 0; i < surrenderedGrzCollection.Count; i++)
            {
                // A row is inserted at row 34 for every GRZ, including the first.
                ExcelHelper.AddRows2(objWorkSheet, 34, 1, 34, 64); // добавляем строчку
                var model = surrenderedGrzCollection[i];

                data[index, 0] = model.NumberWithMask;
                data[index, 10] = model.Serie;
                // Falls back to "ГРЗ" when the GRZ has no subtype. Here the name is in column
                // offset 20, after number and series.
                data[index, 20] = model.Subtype?.NameForPrintFull ?? "ГРЗ";
                data[index, 30] = "Списание сданных бланков";
                index++;
            }

            // Rows 35 to 34 + count, one row per GRZ. For example, two GRZ fill rows 35 and 36.
            ExcelHelper.SetCellValues(
                objWorkSheet,
                35,
                1,
                index + 34,
                64,
                data);

            if (oldRS != null)
            {
                ((Microsoft.Office.Interop.Excel.Application)oXL).ReferenceStyle =
                    (Microsoft.Office.Interop.Excel.XlReferenceStyle)oldRS;
            }

            ExcelHelper.ReleaseExcel(oXL, objWorkBook, null, null);
        }

        /// <summary>
        /// Печать Требования-накладной на списание
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="inspectorateLongPrintName"></param>
        /// <param name="templatesType"></param>
        public static void PrintWriteOffActRequisitionSlip(WriteOffAct Model, 
                                                           string inspectorateLongPrintName,
                                                           string senderInspectorateLongPrintName, 
                                                           string zeroInspectorateLongPrintName,
                                                           string regionInspectorInitialsName,
                                                           string requestedName,
                                                           string requestedPost,
                                                           string permittedPost, 
                                                           string permittedName, 
                                                           string releasedPost, 
                                                           string releasedName, 
                                                           string responsiblePerformerPost, 
                                                           string responsiblePerformerName, 
                                                           string receivedPost, 
                                                           string templatesType)
        {
            // This method has no guards on the model, so a null Number or DocumentDate is printed
            // as empty text, because string concatenation and string.Format render null as an
            // empty string.
            object oXL = null;
            object objWorkBook = null;
            object objWorkSheet = null;

            oXL = ExcelHelper.OpenWorkbook();
            object oldRS = null;
            if (oXL != null) { oldRS = ((Microsoft.Office.Interop.Excel.Application)oXL).ReferenceStyle; }

            objWorkBook = ExcelHelper.GetXlc(ReportTemplateConsts.PrintRequisitionSlip, ref oXL, true);

            // A missing template throws under ExcelHelper.IsService. Otherwise it restores the
            // style, releases Excel and returns.
            if (templatesType == "2" && objWorkBook == null)
            {
                if (ExcelHelper.IsService)
                {
                    throw new Exception("Включена печать в Open Office. Не удалось загрузить шаблон!");
                }
                if (oldRS != null) { ((Microsoft.Office.Interop.Excel.Application)oXL).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)oldRS; }
                ExcelHelper.ReleaseExcel(oXL, objWorkBook, null, null);
                return;
            }

            objWorkSheet = ExcelHelper.GetSheet(objWorkBook, 1);

            /* Печатаем шапку документа */
            ExcelHelper.SetCell(objWorkSheet, 2, 1, "ТРЕБОВАНИЕ-НАКЛАДНАЯ №" + Model.Number);
            // The date is printed here in long form and, in the next cell, as dd.MM.yyyy.
            ExcelHelper.SetCell(objWorkSheet, 4, 1, string.Format("от {0:dd MMMM yyyy} г.", Model.DocumentDate));
            ExcelHelper.SetCell(objWorkSheet, 4, 84, string.Format("{0:dd.MM.yyyy}", Model.DocumentDate));
            ExcelHelper.SetCell(objWorkSheet, 6, 13, inspectorateLongPrintName);
            ExcelHelper.SetCell(objWorkSheet, 7, 13, senderInspectorateLongPrintName);
            ExcelHelper.SetCell(objWorkSheet, 8, 13, zeroInspectorateLongPrintName);
            // The requester, approver, issuer, performer and receiver posts and names go to fixed
            // cells of the template.
            ExcelHelper.SetCell(objWorkSheet, 11, 6, requestedPost);
            ExcelHelper.SetCell(objWorkSheet, 11, 20, requestedName);
            ExcelHelper.SetCell(objWorkSheet, 11, 44, permittedPost);
            ExcelHelper.SetCell(objWorkSheet, 11, 70, permittedName);
            ExcelHelper.SetCell(objWorkSheet, 22, 1, releasedPost);
            ExcelHelper.SetCell(objWorkSheet, 22, 17, releasedName);
            ExcelHelper.SetCell(objWorkSheet, 22, 28, responsiblePerformerPost);
            ExcelHelper.SetCell(objWorkSheet, 22, 49, responsiblePerformerName);
            ExcelHelper.SetCell(objWorkSheet, 27, 28, regionInspectorInitialsName);
            ExcelHelper.SetCell(objWorkSheet, 27, 4, receivedPost);
            // The document date is repeated in three signature date cells.
            ExcelHelper.SetCell(objWorkSheet, 25, 1, string.Format("{0:dd MMMM yyyy} г.", Model.DocumentDate));
            ExcelHelper.SetCell(objWorkSheet, 25, 28, string.Format("{0:dd MMMM yyyy} г.", Model.DocumentDate));
            ExcelHelper.SetCell(objWorkSheet, 30, 1, string.Format("{0:dd MMMM yyyy} г.", Model.DocumentDate));

            
            /* Печатаем тело документа */
            object[,] data = new object[Model.WriteOffItem.Count, 90];
            // fullPrice accumulates the per-row amounts for the total written below the table.
            decimal fullPrice = 0;
            for (int i = 0; i < Model.WriteOffItem.Count; i++)
            {
                var model = Model.WriteOffItem.ElementAt(i);

                // A row is inserted at row 17 for every item, including the first, so data rows
                // run from 18 to 17 + n.
                ExcelHelper.AddRows(objWorkSheet, 17, 1, 17, 90); // добавляем строчку

                data[i, 0] = model.SpecialDocumentBlock.Subtype.NameForPrintFull;
                // Prints the series, a space and the number range, so series "AB" with 1–50
                // becomes "AB 1-50".
                data[i, 13] = model.SpecialDocumentBlock.Serie + " " + model.StartNumber + "-" + model.EndNumber;
                data[i, 26] = "Шт.";
                // Calling ToString on a nullable Price yields an empty string when it has no
                // value, so the price cell is left blank.
                data[i, 37] = model.SpecialDocumentBlock.Price.ToString();
                data[i, 49] = model.Count;
                // Price is nullable, and the product is null when Price is null. The amount is
                // then left empty and adds nothing to the total.
                data[i, 55] = ((decimal) model.Count*model.SpecialDocumentBlock.Price).ToString();
                // The item's note is copied as is into column offset 82.
                data[i, 82] = model.Note;

                fullPrice += ((decimal) model.Count*model.SpecialDocumentBlock.Price) ?? 0;
            }

            // The total goes one row below the last data row, in column 56, which is the column of
            // array offset 55 where the amounts are. Two items put data in rows 18 and 19 and the
            // total in row 20.
            ExcelHelper.SetCell(objWorkSheet, 17 + Model.WriteOffItem.Count + 1, 56, fullPrice.ToString());

            // Rows 18 to 17 + n, one per item, across the 90 template columns.
            ExcelHelper.SetCellValues(
                objWorkSheet,
                18,
                1,
                17 + Model.WriteOffItem.Count,
                90,
                data);

            // Restores the saved style before Excel is released, as on the early return path.
            if (oldRS != null) { ((Microsoft.Office.Interop.Excel.Application)oXL).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)oldRS; }

            ExcelHelper.ReleaseExcel(oXL, objWorkBook, null, null);
        }
    }
}
