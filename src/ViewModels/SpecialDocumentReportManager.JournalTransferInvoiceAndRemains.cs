/*
 * Builds Excel reports on special products and a printed invoice from templates. Four of the
 * methods load rows through DAO calls inside a short unit of work; the invoice method takes its
 * data from its arguments. Each method opens Excel through ExcelHelper, saves the application's
 * ReferenceStyle, loads a template and gets its first sheet. It then writes header cells, fills an
 * object[,] array and writes it as one block, restores ReferenceStyle and releases Excel. The
 * order matters: ReferenceStyle is read before the template is loaded and put back before
 * ReleaseExcel, including on the early-return paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.Core.Data.View;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.DAL.Common;
using System.Windows;
using IS.DaldeNia.Platform.Common.Parsers;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public static partial class SpecialDocumentReportManager
    {
        /// <summary>
        /// Builds the receipt and issue journal for one inspectorate over a date range.
        /// inspectorate is dereferenced for its Id and name, so it must not be null;
        /// zeroInspectorate may be passed in to skip a database lookup.
        /// </summary>
        public static void PrintReportReceiptGaveSpecialDocumentJournal(IS.DaldeNia.Platform.Core.Data.Inspectorate inspectorate, DateTime startDate, DateTime endDate, IS.DaldeNia.Platform.Core.Data.Inspectorate zeroInspectorate = null)
        {
            List<GaveReceiptSpecialDocumentView> report;

            // All database reads happen in this block, and the unit of work is disposed before any
            // Excel call is made.
            using (var unitOfWork = new IS.DaldeNia.DAL.Common.UnitOfWork(false))
            {
                report = new SpecialDocumentReportDAO(unitOfWork).ReportGaveReceiptSpecialDocumentJournal(inspectorate.Id, startDate, endDate);
                zeroInspectorate = zeroInspectorate ?? new InspectorateDAO(unitOfWork).GetZeroInspectorate();
            }

            object application = null;
            object workbook = null;
            object Worksheet = null;
            object referenceStyle = null;

            // When OpenWorkbook returns null, no style is saved, and the restore step further down
            // is skipped as well.
            application = ExcelHelper.OpenWorkbook();
            if (application != null)
                referenceStyle = ((dynamic)application).ReferenceStyle;

            // application is passed by ref, so GetXlc can replace the object that the later
            // ReferenceStyle restore and ReleaseExcel use.
            workbook = ExcelHelper.GetXlc(ReportTemplateConsts.ReportGaveReceiptSpecialDocumentJournal, ref application, true);
            Worksheet = ExcelHelper.GetSheet(workbook, 1);

            ExcelHelper.SetCell(Worksheet, 1, 1, inspectorate.LongPrintName);

            // Both dates are formatted as day.month.four-digit-year and joined into a single title
            // string in cell A2.
            ExcelHelper.SetCell(Worksheet, 2, 1, "ЖУРНАЛ УЧЕТА ПОСТУПЛЕНИЯ И ВЫДАЧИ СПЕЦПРОДУКЦИИ ЗА ПЕРИОД С "+ "" + string.Format("{0:dd.MM.yyyy}",startDate) +" по "+ "" + string.Format("{0:dd.MM.yyyy}",endDate)+"г.");

            // The array is 12 columns wide, but only the first five are filled; the rest stay null
            // and still fall inside the written range and the table frame.
            var rows = new object[report.Count, 12];

            int i = 0;
            foreach (var item in report)
            {
                // i is the array row; the first column holds a running number that starts at 1.
                rows[i, 0] = i + 1;
                rows[i, 1] = item.OperationDate;
                // When the waybill was not created in this inspectorate the zero inspectorate's
                // name is used; if none is passed in it was loaded once with the report.
                rows[i, 2] = (item.IsCreatedInInspectorate.Value ? inspectorate.LongPrintName : zeroInspectorate.LongPrintName) + ",  Накладная №" + item.WayBillNumber;
                rows[i, 3] = item.SdCount;
                rows[i, 4] = item.SerieNumberRange;
                i++;
            }

            // Data starts at row 7, below the template header, and ends at row 7 + Count − 1; for
            // example, 3 rows fill rows 7 to 9. For an empty report the end row computes to 6.
            ExcelHelper.SetCellValues(Worksheet, 7, 1, 7 + report.Count - 1, 12, rows);

            // Формируем таблицу
            ExcelHelper.MakeTableAtRange(Worksheet, 7, 1, 7 + report.Count - 1, 12, false);

            if (referenceStyle != null)
                ((dynamic)application).ReferenceStyle = referenceStyle;

            ExcelHelper.ReleaseExcel(application, workbook, null, null);
        }

        /// <summary>
        /// Template type "2" is refused with a warning before any data is read. A null inspectorate
        /// selects the region-wide query.
        /// </summary>
        public static void PrintReportSpecialDocumentTransfer(IS.DaldeNia.Platform.Core.Data.Inspectorate inspectorate, DateTime startDate, DateTime endDate, string templatesType, string inspectorateName = null)
        {
            if (templatesType == "2")
            {
                MdiManager.ShowMessage(PrintTypeConsts.UnsupportedOpenOffice, "Внимание!", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            List<TransferSpecialDocumentView> report;

            using (var unitOfWork = new IS.DaldeNia.DAL.Common.UnitOfWork(false))
            {
                // The inspectorate-specific query needs inspectorate.Id; the region query takes
                // only the dates.
                if (inspectorate != null)
                    report = new SpecialDocumentReportDAO(unitOfWork).ReportSpecialDocumentTransfer(inspectorate.Id, startDate, endDate);
                else
                    report = new SpecialDocumentReportDAO(unitOfWork).ReportSpecialDocumentTransferRegion(startDate, endDate);
            }

            object application = null;
            object workbook = null;
            object Worksheet = null;
            object referenceStyle = null;

            application = ExcelHelper.OpenWorkbook();
            if (application != null)
                referenceStyle = ((dynamic)application).ReferenceStyle;

            workbook = ExcelHelper.GetXlc(ReportTemplateConsts.ReportSpecialDocumentTransfer, ref application, true);
            Worksheet = ExcelHelper.GetSheet(workbook, 1);

            ExcelHelper.SetCell(Worksheet, 1, 1, "Отчет");

            // The title names inspectorate.Name when an inspectorate is given. Otherwise it uses
            // inspectorateName, and Current.Inspectorate.Name when that is null too.
            ExcelHelper.SetCell(Worksheet, 2, 1, "ПЕРЕДАЧА СПЕЦПРОДУКЦИИ ОТ ОДНОГО СОТРУДНИКА ДРУГОМУ ЗА ПЕРИОД С " + "" + string.Format("{0:dd.MM.yyyy}", startDate) + " по " + "" + string.Format("{0:dd.MM.yyyy}", endDate) + "г. по " + (inspectorate == null ? (inspectorateName != null ? inspectorateName : Current.Inspectorate.Name) : inspectorate.Name));

            // All nine columns are filled, one per field of TransferSpecialDocumentView.
            var rows = new object[report.Count, 9];

            int i = 0;

            foreach (var item in report)
            {
                rows[i, 0] = item.OperationDate;
                rows[i, 1] = item.IssueInspectorateCode;
                rows[i, 2] = item.IssueInspectorName;
                rows[i, 3] = item.InspectorateCode;
                rows[i, 4] = item.InspectorName;
                rows[i, 5] = item.Name;
                rows[i, 6] = item.Serie;
                rows[i, 7] = item.Number;
                rows[i, 8] = item.SdCount;

                i++;
            }

            // This template's data area starts at row 6, so 4 rows occupy rows 6 to 9.
            ExcelHelper.SetCellValues(Worksheet, 6, 1, 6 + report.Count - 1, 9, rows);

            // Формируем таблицу
            ExcelHelper.MakeTableAtRange(Worksheet, 6, 1, 6 + report.Count - 1, 9, false);

            if (referenceStyle != null)
                ((dynamic)application).ReferenceStyle = referenceStyle;

            ExcelHelper.ReleaseExcel(application, workbook, null, null);
        }

        /// <summary>
        /// Same flow as the transfer report. The difference is that a null inspectorate also loads
        /// the zero inspectorate, which then supplies the name in the title.
        /// </summary>
        public static void PrintReportWriteOffSpecialDocument(IS.DaldeNia.Platform.Core.Data.Inspectorate inspectorate, DateTime startDate, DateTime endDate, string templatesType, string inspectorateName = null)
        {
            if (templatesType == "2")
            {
                MdiManager.ShowMessage(PrintTypeConsts.UnsupportedOpenOffice, "Внимание!", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            List<WriteOffSpecialDocumentView> report;
            
            using (var unitOfWork = new IS.DaldeNia.DAL.Common.UnitOfWork(false))
            {
                if (inspectorate != null)
                    report = new SpecialDocumentReportDAO(unitOfWork).ReportWriteOffSpecialDocument(inspectorate.Id, startDate, endDate);
                else
                {
                    report = new SpecialDocumentReportDAO(unitOfWork).ReportWriteOffSpecialDocumentRegion(startDate, endDate);
                    // After this assignment, the inspectorate == null branch in the title is
                    // reached only if GetZeroInspectorate returns null.
                    inspectorate = new InspectorateDAO(unitOfWork).GetZeroInspectorate();
                }

            }

            object application = null;
            object workbook = null;
            object Worksheet = null;
            object referenceStyle = null;

            application = ExcelHelper.OpenWorkbook();
            if (application != null)
                referenceStyle = ((dynamic)application).ReferenceStyle;

            workbook = ExcelHelper.GetXlc(ReportTemplateConsts.ReportWriteOffSpecialDocument, ref application, true);
            Worksheet = ExcelHelper.GetSheet(workbook, 1);

            ExcelHelper.SetCell(Worksheet, 1, 1, "Отчет");

            ExcelHelper.SetCell(Worksheet, 2, 1, "СПИСАНИЕ БЛАНКОВ СПЕЦПРОДУКЦИИ ЗА ПЕРИОД С " + "" + string.Format("{0:dd.MM.yyyy}", startDate) + " по " + "" + string.Format("{0:dd.MM.yyyy}", endDate) + "г. по " + (inspectorate == null ? (inspectorateName != null ? inspectorateName : Current.Inspectorate.Name) : inspectorate.Name));

            // Eight columns are used, with the write-off reason in the last one.
            var rows = new object[report.Count, 8];

            int i = 0;
            foreach (var item in report)
            {
                rows[i, 0] = item.OperationDate;
                rows[i, 1] = item.InspectorName;
                rows[i, 2] = item.InspectorateCode;
                rows[i, 3] = item.Name;
                rows[i, 4] = item.Serie;
                rows[i, 5] = item.Number;
                rows[i, 6] = item.SdCount;
                rows[i, 7] = item.Reason;

                i++;
            }

            // The limit is checked only after the whole array has been filled; the early return
            // still restores ReferenceStyle and releases Excel.
            if (report.Count > 64000)
            {
                // The message shows the actual row count alongside the refusal.
                MdiManager.ShowMessage("Найдено " + report.Count + " позиций, что превышает максимальное количество строк в Excel.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                if (referenceStyle != null)
                    ((dynamic)application).ReferenceStyle = referenceStyle;
                ExcelHelper.ReleaseExcel(application, workbook, null, null);
                return;
            }
            // Data starts at row 5 in this template.
            ExcelHelper.SetCellValues(Worksheet, 5, 1, 5 + report.Count - 1, 8, rows);

            // Формируем таблицу
            ExcelHelper.MakeTableAtRange(Worksheet, 5, 1, 5 + report.Count - 1, 8, false);

            if (referenceStyle != null)
                ((dynamic)application).ReferenceStyle = referenceStyle;

            ExcelHelper.ReleaseExcel(application, workbook, null, null);
        }

        /// <summary>
        /// Prints an invoice for a waybill. Nothing happens, and no message is shown, unless
        /// OperationDate, Number and Inspector on the model are all non-null. The inspector
        /// argument, not Model.Inspector, supplies the names printed on the form.
        /// </summary>
        public static void PrintInvoice(TradingOrganizationIssueWaybill Model, IS.DaldeNia.Platform.Core.Data.Person person, IS.DaldeNia.Platform.Core.Data.Inspector inspector, string templatesType)
        {

            if (Model.OperationDate != null && Model.Number != null && Model.Inspector != null)
                {
                    // Создаем экземпляр Excel объекта и открываем его невидимым

                    object application = null;
                    object workbook = null;
                    object Worksheet = null;
                    object referenceStyle = null;

                    application = ExcelHelper.OpenWorkbook();
                    if (application != null)
                        referenceStyle = ((dynamic)application).ReferenceStyle;

                    // The template is loaded even for type "2"; the next check handles the case
                    // where that load fails.
                    workbook = ExcelHelper.GetXlc(ReportTemplateConsts.PrintInvoice, ref application, true);

                    // With template type "2" a missing template is fatal only when running as a
                    // service; in the UI the user is told and Excel is released.
                    if (templatesType == "2" && workbook == null)
                    {
                        if (ExcelHelper.IsService)
                            throw new Exception("Включена печать в Open Office. Не удалось загрузить шаблон!");
                        else
                        {
                            MdiManager.ShowMessage("Включена печать в Open Office. Не удалось загрузить шаблон!");
                            if (referenceStyle != null)
                                ((dynamic)application).ReferenceStyle = referenceStyle;
                            ExcelHelper.ReleaseExcel(application, workbook, null, null);
                            return;
                        }
                    }
                    // From here on, cells are addressed by fixed row and column positions in the
                    // template, reaching as far right as column 161.
                    Worksheet = ExcelHelper.GetSheet(workbook, 1);

                    // The invoice number goes in row 1, column 71.
                    ExcelHelper.SetCell(Worksheet, 1, 71, Model.Number);

                    //Число
                    ExcelHelper.SetCell(Worksheet, 3, 45, string.Format("{0:dd}", Model.DocumentDate));
                    // The document date is split into the day, the month as text from DateHelper,
                    // and the two-digit year. A full date is also written in column 147.
                    ExcelHelper.SetCell(Worksheet, 3, 54, DateHelper.GetStringMonth(Model.DocumentDate));
                    ExcelHelper.SetCell(Worksheet, 3, 82, string.Format("{0:yy}", Model.DocumentDate));
                    ExcelHelper.SetCell(Worksheet, 3, 147, string.Format("{0:dd.MM.yyyy}", Model.DocumentDate));

                    // The issuing side's details come from the inspector's inspectorate: long
                    // name, INN and KPP.
                    ExcelHelper.SetCell(Worksheet, 4, 27, inspector.Inspectorate.LongPrintName);
                    ExcelHelper.SetCell(Worksheet, 6, 112, inspector.Inspectorate.INN);
                    ExcelHelper.SetCell(Worksheet, 6, 147, inspector.Inspectorate.KPP);

                    ExcelHelper.SetCell(Worksheet, 8, 27, person.InitialsName);

                    // A JuridicalPerson gets both Inn and Kpp. Any other person gets only Inn, and
                    // column 147 of row 10 is left untouched.
                    if (person is JuridicalPerson)
                    {
                        ExcelHelper.SetCell(Worksheet, 10, 112, (person as JuridicalPerson).Inn);
                        ExcelHelper.SetCell(Worksheet, 10, 147, (person as JuridicalPerson).Kpp);
                    }
                    else
                        ExcelHelper.SetCell(Worksheet, 10, 112, person.Inn);

                    ExcelHelper.SetCell(Worksheet, 27, 17, inspector.Post);
                    ExcelHelper.SetCell(Worksheet, 27, 55, inspector.InitialsName);

                    ExcelHelper.SetCell(Worksheet, 29, 3, string.Format("{0:dd}", Model.DocumentDate));
                    ExcelHelper.SetCell(Worksheet, 29, 12, DateHelper.GetStringMonth(Model.DocumentDate));
                    ExcelHelper.SetCell(Worksheet, 29, 36, string.Format("{0:yy}", Model.DocumentDate));
                    // This cell uses the "MMMM" format, so the month name follows the current
                    // culture instead of DateHelper.
                    ExcelHelper.SetCell(Worksheet, 29, 135, string.Format("{0:MMMM}", Model.DocumentDate));
                    ExcelHelper.SetCell(Worksheet, 29, 153, string.Format("{0:yy}", Model.DocumentDate));

                    ExcelHelper.SetCell(Worksheet, 33, 1, inspector.Post);
                    ExcelHelper.SetCell(Worksheet, 33, 29, inspector.InitialsName);

                    ExcelHelper.SetCell(Worksheet, 33, 93, Model.ReceivingPerson);

                    ExcelHelper.SetCell(Worksheet, 34, 115, string.Format("{0:dd}", Model.DocumentDate));
                    ExcelHelper.SetCell(Worksheet, 34, 124, DateHelper.GetStringMonth(Model.DocumentDate));
                    ExcelHelper.SetCell(Worksheet, 34, 148, string.Format("{0:yy}", Model.DocumentDate));

                    ExcelHelper.SetCell(Worksheet, 36, 3, string.Format("{0:dd}", Model.DocumentDate));
                    ExcelHelper.SetCell(Worksheet, 36, 12, DateHelper.GetStringMonth(Model.DocumentDate));
                    ExcelHelper.SetCell(Worksheet, 36, 36, string.Format("{0:yy}", Model.DocumentDate));

                    // The row has 161 columns to match the template width. Because SetCellValues
                    // starts at column 1, array index n lands in sheet column n + 1; for example,
                    // rows[i, 26] goes to column 27.
                    var rows = new object[Model.TradingSpecialDocumentBlock.Count, 161];
                    int summ = 0;
                    decimal totalSumDictinct = 0;

                    for (int i = 0; i < Model.TradingSpecialDocumentBlock.Count; i++)
                    {
                        IS.DaldeNia.Core.Data.TradingSpecialDocumentBlock block = Model.TradingSpecialDocumentBlock.ElementAt(i);

                        // AddRows is called once per block, always at row 21. The totals are later
                        // placed at 22 + Count and the words line at 24 + Count, offsets that grow
                        // by one per block.
                        ExcelHelper.AddRows(Worksheet, 21, 1, 21, 161);

                        // Item text is the subtype's full print name followed by the series in
                        // parentheses.
                        rows[i, 0] = block.Subtype.NameForPrintFull+" "+"(серия"+" "+block.Serie+")";
                        //Номера банк
                        rows[i, 26] = "'" + block.StartNumber + "-" + block.EndNumber;
                        //Единица измерения
                        rows[i, 46] = "Шт.";
                        //Цена
                        rows[i, 64] = string.Format("{0:0.00}", block.Price);
                        //Кол-во мест
                        rows[i, 73] = block.Count;
                        //Кол-во документов
                        rows[i, 84] = block.Count;
                        //Общая стоимость (без НДС)
                        rows[i, 93] = string.Format("{0:0.00}", (block.Count * block.Price).Value);
                        //Общая стоимость (с учетом НДС)
                        rows[i, 111] = string.Format("{0:0.00}", (block.Count * block.Price).Value);
                        //Комментарий
                        rows[i, 146] = block.Note;

                        // summ totals the document counts, and totalSumDictinct totals the money.
                        // A block with a null Price throws here and on the .Value calls above.
                        summ += block.Count;
                        totalSumDictinct += block.Count * block.Price.Value;
                    }

                    // Kopecks are taken from the fraction and truncated: 1234.56 % 1 = 0.56, × 100
                    // = 56. The rubles part, (int)1234.56, is 1234.
                    int Fractional = (int)(totalSumDictinct % 1 * 100);
                    string TextDigitSum = NumberHelper.GetCurrencyText((int)totalSumDictinct);
                    // Leading spaces are trimmed and the first letter is upper-cased. First()
                    // throws if the text is empty after trimming.
                    TextDigitSum = TextDigitSum.TrimStart().First().ToString().ToUpper() + TextDigitSum.TrimStart().Substring(1);

                    // Block rows are written from row 22; for example, 3 blocks fill rows 22 to
                    // 24.
                    ExcelHelper.SetCellValues(Worksheet, 22, 1, Model.TradingSpecialDocumentBlock.Count + 21, 161, rows);

                    // The totals row sits right after the data, at 22 + Count (row 25 for 3
                    // blocks). Its columns 74, 85, 94 and 112 line up with array columns 73, 84,
                    // 93 and 111.
                    ExcelHelper.SetCell(Worksheet, 22 + Model.TradingSpecialDocumentBlock.Count, 74, summ.ToString());
                    ExcelHelper.SetCell(Worksheet, 22 + Model.TradingSpecialDocumentBlock.Count, 85, summ.ToString());
                    ExcelHelper.SetCell(Worksheet, 22 + Model.TradingSpecialDocumentBlock.Count, 94, string.Format("{0:0.00}", totalSumDictinct));
                    ExcelHelper.SetCell(Worksheet, 22 + Model.TradingSpecialDocumentBlock.Count, 112, string.Format("{0:0.00}", totalSumDictinct));

                    // The amount in words is: rubles in text, the rubles word, the kopecks as two
                    // digits, then the kopeck word. For example, 5 kopecks prints as "05".
                    ExcelHelper.SetCell(Worksheet, 24 + Model.TradingSpecialDocumentBlock.Count, 47, TextDigitSum + " " + NumberHelper.GetStringCurrencyRubles((int)totalSumDictinct, false) + " " + String.Format("{0:00}", Fractional) + " " + NumberHelper.GetStringCurrencyRubles(Fractional, true));



                    if (referenceStyle != null)
                        ((dynamic)application).ReferenceStyle = referenceStyle;

                    ExcelHelper.ReleaseExcel(application, workbook, null, null);
                }
        }

        /// <summary>
        /// The using declaration keeps the unit of work open until the method returns, so here it
        /// stays alive through all the Excel work.
        /// </summary>
        public static void PrintReportAllFullRemians(DateTime startDate, DateTime endDate)
        {
            using var unitOfWork = new IS.DaldeNia.DAL.Common.UnitOfWork(false);
            // Each report row is one inspectorate with a list of per-subtype figures.
            var report = new SpecialDocumentReportDAO(unitOfWork).ReportAllFullRemiansOnInspectorates(startDate, endDate);

            // There are four columns per issuable subtype plus two leading ones (number and name);
            // for example, 3 subtypes give 14 columns.
            var countColumns = new SubtypeDAO(unitOfWork).GetAll().Where(x => x.IsAllowedIssue).Count() * 4 + 2;

            object application = null;
            object workbook = null;
            object Worksheet = null;
            object referenceStyle = null;

            application = ExcelHelper.OpenWorkbook();
            if (application != null)
                referenceStyle = ((dynamic)application).ReferenceStyle;

            workbook = ExcelHelper.GetXlc(ReportTemplateConsts.AllFullRemians, ref application, true);
            Worksheet = ExcelHelper.GetSheet(workbook, 1);

            ExcelHelper.SetCell(Worksheet, 1, 1, "Отчет");

            ExcelHelper.SetCell(Worksheet, 2, 1, "об остатках спецпродукции по типам в инспекциях на " + "" + string.Format("{0:dd.MM.yyyy}", endDate) + " ");

            var rows = new object[report.Count + 1, countColumns];
            // Assumes every report row lists the same subtypes in the same order; only the first
            // row is used to build headers, and an empty report gets none.
            for (int i = 3; report.Count > 0 && i < report[0].Subtype.Count + 3; i++)
            {
                // addColumn is 3 × (i − 3), so subtype k, counted from 0, starts at column 3 + 4k.
                // For example, i = 4 gives addColumn 3 and column 7.
                int addColumn = 0;
                if (i > 3)
                    addColumn = (i - 3) * 4 - (i - 3);

                var temp = report[0].Subtype[i - 3];
                ExcelHelper.SetCell(Worksheet, 3, i + addColumn, temp.Subtype);
                // MergeCells takes column, row, column, row here, the reverse of SetCell. It spans
                // the subtype name across its four columns in row 3.
                ExcelHelper.MergeCells(Worksheet, i + addColumn, 3, i + addColumn + 3, 3, true);

                // Row 4 holds the four subheaders under each subtype: opening balance, received,
                // issued and closing balance.
                ExcelHelper.SetCell(Worksheet, 4, i + addColumn, "Остаток на начало месяца");
                ExcelHelper.SetCell(Worksheet, 4, i + addColumn + 1, "Получено за месяц");
                ExcelHelper.SetCell(Worksheet, 4, i + addColumn + 2, "Расход за месяц");
                ExcelHelper.SetCell(Worksheet, 4, i + addColumn + 3, "Остаток на конец месяца");
            }

            for (int j = 0; j < report.Count; j++)
            {
                var temp1 = report[j];
                // The first two array columns hold the running number and the inspectorate name.
                rows[j, 0] = j + 1;
                rows[j, 1] = temp1.Name;
                for (int i = 2; i < report[j].Subtype.Count + 2; i++)
                {
                    int addColumn = 0;
                    if (i > 2)
                        addColumn = (i - 2) * 4 - (i - 2);

                    var temp = report[j].Subtype[i - 2];
                    rows[j, i + addColumn] = temp.countStartDate;
                    rows[j, i + addColumn + 1] = temp.countReceipt;
                    rows[j, i + addColumn + 2] = temp.countGave;
                    rows[j, i + addColumn + 3] = temp.count;
                }
            }

            // Data rows start at row 5, directly below the two header rows.
            ExcelHelper.SetCellValues(Worksheet, 5, 1, report.Count + 5 - 1, countColumns, rows);

            // The table frame starts at row 3 to include both header rows and ends at the last
            // data row, report.Count + 4.
            ExcelHelper.MakeTableAtRange(Worksheet, 3, 1, report.Count + 5 - 1, countColumns, false);
            // The arguments follow the same column, row order as MergeCells, covering row 4 from
            // column 3 to the last column, where the subheaders sit.
            ExcelHelper.VerticalText(Worksheet, 3, 4, countColumns, 4);

            // ReferenceStyle is restored only if it was read when Excel was opened.
            if (referenceStyle != null)
                ((dynamic)application).ReferenceStyle = referenceStyle;

            // Excel is released here while the unit of work is still open; it is disposed when the
            // method exits.
            ExcelHelper.ReleaseExcel(application, workbook, null, null);
        }
    }
}
