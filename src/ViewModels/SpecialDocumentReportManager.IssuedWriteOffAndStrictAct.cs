/*
 * Fills Excel act templates for written-off documents through ExcelHelper. Each print method opens
 * Excel, saves the application's reference style, loads its template workbook and takes the first
 * sheet. At the end it puts the style back and releases Excel through ReleaseExcel.
 * PrintIssuedWriteOff reads inspectorate details from the database, folds adjacent write-off
 * records into one row per group with compact number ranges, and writes all rows plus a total in
 * one block. PrintActBlankStrong takes the inspectorate, commission members and finished rows as
 * given, and writes them cell by cell after copying template rows to make room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.Core.Data.Enums;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using Microsoft.Office.Interop.Excel;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    using IS.DaldeNia.DAL.SpecialDocument;
    using IS.DaldeNia.Platform.DAL.Common;
    using IS.DaldeNia.Platform.Core.Data;

    /// <summary>
    /// Класс формирует отчет в виде файла Excel
    /// </summary>
    public static partial class SpecialDocumentReportManager
    {
        /// <summary>
        /// Message text that ErrorMessage returns as it is.
        /// </summary>
        private static string _ErrorMessage;
        /// <summary>
        /// Печать Актов уничтоженных документов
        /// </summary>
        public static void PrintIssuedWriteOff
            (long? inspectorate_Id, System.DateTime startDate, System.DateTime endDate, string templatesType,
            string inspectorateDirector, string writeOffResponsiblePerson, string comissionChiefPost, string comissionChiefName,
            string comissionFirstMemberPost, string comissionFirstMemberName, string comissionSecondMemberPost,
            string comissionSecondMemberName, string comissionEstablismentOrderNumber, DateTime? comissionEstablismentOrderDate, DateTime? lastWorkingDay,
            SpecialDocumentPrintReportEnum reportType, List<IssuedWriteOff> dataCollection)
        {
            // Excel objects are held as object and cast to the interop Application only where the
            // reference style is read or restored.
            object app = null;
            object xlc = null;
            object mySheet = null;
            object oldReferenceStyle = null;

            #region app and xls

            app = ExcelHelper.OpenWorkbook();

            if (app != null)
            {
                // Saved so it can be put back both on the early-return path and at the normal end.
                oldReferenceStyle = ((Microsoft.Office.Interop.Excel.Application)app).ReferenceStyle;
            }

            xlc = ExcelHelper.GetXlc(ReportTemplateConsts.PrintIssuedWriteOffAct, ref app, true);

            // A missing template stops printing only for templates type "2". It throws when
            // running as a service and otherwise releases Excel and returns silently.
            if (templatesType == "2" && xlc == null)
            {
                if (ExcelHelper.IsService)
                {
                    throw new Exception("Включена печать в Open Office. Не удалось загрузить шаблон!");
                }
                if (oldReferenceStyle != null)
                {
                    ((Microsoft.Office.Interop.Excel.Application)app).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)(oldReferenceStyle);
                }
                ExcelHelper.ReleaseExcel(app, xlc);
                return;
            }

            // Every later cell write goes to this first worksheet.
            mySheet = ExcelHelper.GetSheet(xlc, 1);

            #endregion

            var inspectorateCode = "";
            var inspectorateName = "";
            var inspectorateRegionId = "";
            var inspectorateCity = "";

            using (UnitOfWork uow = new UnitOfWork(false))
            {
                var inspectorateDao = new InspectorateDAO(uow);
                // A null or zero id falls back to the zero inspectorate for the code, the name and
                // both option lookups.
                bool hasInspectorate = inspectorate_Id.HasValue && inspectorate_Id.Value != 0;
                inspectorateCode = (hasInspectorate ? inspectorateDao.GetById(inspectorate_Id.Value) : inspectorateDao.GetZeroInspectorate(null)).Code.ToString();
                inspectorateName = (hasInspectorate ? inspectorateDao.GetById(inspectorate_Id.Value) : inspectorateDao.GetZeroInspectorate(null)).LongPrintName;

                var optionDao = new OptionDAO(uow);
                // Options 13 and 3 are read for the chosen inspectorate id, and their ValueData
                // strings go straight into the region and city cells.
                inspectorateRegionId = optionDao.Get(hasInspectorate ? inspectorate_Id.Value : inspectorateDao.GetZeroInspectorate(null).Id, 13L).ValueData;
                inspectorateCity = optionDao.Get(hasInspectorate ? inspectorate_Id.Value : inspectorateDao.GetZeroInspectorate(null).Id, 3L).ValueData;
            }

            // Параметры общие для всех отчетов
            ExcelHelper.SetCell(mySheet, 2, 30, inspectorateDirector);
            // The act number is the inspectorate code, a slash and the month number of startDate,
            // e.g. code 12 with a March start gives "АКТ № 12/3".
            ExcelHelper.SetCell(mySheet, 6, 1, "АКТ № " + inspectorateCode + "/" + startDate.Month);
            // The act date is lastWorkingDay when it is given, otherwise endDate; cell AG10 (row
            // 10, column 33) holds the same date, and the data rows refer back to it.
            ExcelHelper.SetCell(mySheet, 10, 1, string.Format("от {0:dd MMMM yyyy} г.", lastWorkingDay.HasValue ? lastWorkingDay : endDate));
            ExcelHelper.SetCell(mySheet, 10, 33, string.Format("{0:dd.MM.yyyy} г.", lastWorkingDay.HasValue ? lastWorkingDay : endDate));
            ExcelHelper.SetCell(mySheet, 11, 9, inspectorateName);
            ExcelHelper.SetCell(mySheet, 13, 18, inspectorateRegionId);
            ExcelHelper.SetCell(mySheet, 12, 34, inspectorateCity);
            ExcelHelper.SetCell(mySheet, 16, 9, writeOffResponsiblePerson);
            ExcelHelper.SetCell(mySheet, 20, 5, comissionChiefPost + " " + comissionChiefName + ", " +
                                                comissionFirstMemberPost + " " + comissionFirstMemberName + ", " +
                                                comissionSecondMemberPost + " " + comissionSecondMemberName);
            // The order-date placeholder {3} goes into the format string only when a date exists,
            // so a missing date leaves out "от ..." and prints no empty value; e.g. order "15"
            // with no date gives "назначенная приказом(распоряжением) № 15, составила...".
            string restPart = "назначенная приказом(распоряжением) " +
                              (comissionEstablismentOrderDate.HasValue ? "от {3:dd.MM.yyyy} " : "") +
                              "№ {0}, составила настоящий акт в том, что за период с {1:dd.MM.yyyy} г. по {2:dd.MM.yyyy} г.\n" +
                              "подлежат списанию:";
            ExcelHelper.SetCell(mySheet, 22, 1, string.Format(restPart,
                comissionEstablismentOrderNumber, startDate, endDate, comissionEstablismentOrderDate));

            // Groups built below, one for each row of the act.
            List<IssuedWriteOff> newDataCollect = new List<IssuedWriteOff>();
            string newNumber = string.Empty;

            // поправки на группировку
            int counter = 0;
            string resize = string.Empty;
            if (dataCollection.Count > 0)
            {
                // Runs one step past the end so the last group closes at i == Count; records must
                // be ordered so that equal SubType, Serie, StartNumberBlock and Reason are
                // adjacent and numbers ascend.
                for (int i = 0; i <= dataCollection.Count; i++)
                {
                    // A group closes when any of these four keys differs from the previous record;
                    // at i == 0 nothing closes.
                    if ((i == dataCollection.Count) || (i > 0 &&
                        (dataCollection[i - 1].SubType != dataCollection[i].SubType ||
                        dataCollection[i - 1].Serie != dataCollection[i].Serie ||
                        dataCollection[i - 1].StartNumberBlock != dataCollection[i].StartNumberBlock ||
                        dataCollection[i - 1].Reason != dataCollection[i].Reason)))
                    {
                        // A trailing space marks an open range "X - " whose end is the group's
                        // last record, so that number closes it.
                        if (newNumber[newNumber.Length - 1] == ' ')
                        {
                            newNumber += dataCollection[i - 1].Number.ToString().PadLeft(6, '0');
                        }
                        if (newNumber[newNumber.Length - 1] == '\n')
                        {
                            newNumber = newNumber.Remove(newNumber.Length - 2);
                            resize = resize.Remove(resize.Length - 1);
                        }

                        // Usage reports replace each group's reason with "Использование"; the
                        // block numbers are set to zero and Numbers carries the compacted text.
                        newDataCollect.Add(new IssuedWriteOff { StartNumberBlock = 0, EndNumberBlock = 0, SubType = dataCollection[i - 1].SubType, Number = 0, Numbers = newNumber, Reason = reportType != SpecialDocumentPrintReportEnum.Usage ? dataCollection[i - 1].Reason : "Использование", Serie = dataCollection[i - 1].Serie, Counter = counter, Resize = resize });
                        newNumber = string.Empty;
                        resize = string.Empty;
                        counter = 0;
                    }

                    if (i == dataCollection.Count)
                    {
                        break;
                    }

                    // After a group closes, counter is 0, so the first record of the next group
                    // takes the else branch and starts a fresh numbers text.
                    counter++;
                    if (counter > 1)
                    {
                        // Trace for numbers 5, 6, 7, 9: "000005", then "000005 - " at 6, nothing
                        // at 7, then at 9 the open range closes and ",\n000009" is added, giving
                        // "000005 - 000007,\n000009" with Counter 4 and Resize "\n".
                        if (dataCollection[i].Number - dataCollection[i - 1].Number > 1)
                        {
                            if (newNumber[newNumber.Length - 1] == ' ')
                            {
                                newNumber += dataCollection[i - 1].Number.ToString().PadLeft(6, '0');
                            }
                            newNumber += ",\n" + dataCollection[i].Number.ToString().PadLeft(6, '0');
                            resize += "\n";
                        }
                        else if (newNumber[newNumber.Length - 1] != ' ')
                        {
                            newNumber += " - ";
                        }
                    }
                    else
                    {
                        newNumber += dataCollection[i].Number.ToString().PadLeft(6, '0');
                    }
                }
            }

            // One dataSet row for each group plus a final total row; the 38 columns match the
            // written range, and index n lands in sheet column n + 1.
            object[,] dataSet = new object[newDataCollect.Count + 1, 38];

            for (int i = 0; i < newDataCollect.Count; i++)
            {
                // AddRows is called once per group and once more for the total row, so the sheet
                // gains as many rows as dataSet has.
                ExcelHelper.AddRows(mySheet, 26, 1, 26, 38);
                dataSet[i, 0] = newDataCollect[i].SubType;
                dataSet[i, 7] = newDataCollect[i].Numbers;
                dataSet[i, 12] = newDataCollect[i].Serie;
                dataSet[i, 16] = newDataCollect[i].Reason;
                dataSet[i, 27] = newDataCollect[i].Counter;
                // Each row shows the act date through a formula that refers to AG10 rather than
                // through a copied value.
                dataSet[i, 30] = "=AG10";
                // A subtype longer than 17 characters whose numbers have no line breaks still gets
                // one "\n" in column 37; otherwise the gathered breaks are written.
                dataSet[i, 36] = newDataCollect[i].SubType.Length > 17 && newDataCollect[i].Resize.Length == 0 ? "\n" : newDataCollect[i].Resize;
            }

            ExcelHelper.AddRows(mySheet, 26, 1, 26, 38);

            dataSet[newDataCollect.Count, 0] = "Итого";
            // The total row receives the result of SetSummCell for the counter column (28).
            dataSet[newDataCollect.Count, 27] = ExcelHelper.SetSummCell(mySheet, 27, newDataCollect.Count, 28);
            // The whole block starts at row 27 and ends at row Count + 27, which is the total row.
            ExcelHelper.SetCellValues(mySheet, 27, 1, newDataCollect.Count + 26 + 1, 38, dataSet);

            // Signature lines sit 28, 31 and 34 rows past the last group; with two groups the
            // chief goes to row 31, the first member to row 34 and the second to row 37.
            ExcelHelper.SetCell(mySheet, newDataCollect.Count + 1 + 28, 11, comissionChiefPost);
            ExcelHelper.SetCell(mySheet, newDataCollect.Count + 1 + 28, 32, comissionChiefName);

            ExcelHelper.SetCell(mySheet, newDataCollect.Count + 1 + 31, 11, comissionFirstMemberPost);
            ExcelHelper.SetCell(mySheet, newDataCollect.Count + 1 + 31, 32, comissionFirstMemberName);

            ExcelHelper.SetCell(mySheet, newDataCollect.Count + 1 + 34, 11, comissionSecondMemberPost);
            ExcelHelper.SetCell(mySheet, newDataCollect.Count + 1 + 34, 32, comissionSecondMemberName);

            if (oldReferenceStyle != null)
            {
                ((Microsoft.Office.Interop.Excel.Application)app).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)(oldReferenceStyle);
            }

            ExcelHelper.ReleaseExcel(app, xlc);
        }

        /// <summary>
        /// Returns the stored message; neither print method here sets it.
        /// </summary>
        public static string ErrorMessage()
        {
            return _ErrorMessage;
        }

        /// <summary>
        /// Печать акта бланков строгой отчетности, Самара
        /// </summary>
        public static void PrintActBlankStrong(Inspectorate inspectorate, string templatesType, string NumberOrder, DateTime DateOrder, DateTime DateLast, DateTime start, DateTime end, List<IssuedWriteOff> source, List<PersonInfo> persons)
        {

            // Same Excel setup and missing-template handling as PrintIssuedWriteOff, but with the
            // Samara write-off template.
            object app = null;
            object xlc = null;
            object mySheet = null;
            object oldReferenceStyle = null;

            #region app and xls

            app = ExcelHelper.OpenWorkbook();

            if (app != null)
            {
                oldReferenceStyle = ((Microsoft.Office.Interop.Excel.Application)app).ReferenceStyle;
            }

            xlc = ExcelHelper.GetXlc(ReportTemplateConsts.PrintWriteOffActSamara, ref app, true);

            if (templatesType == "2" && xlc == null)
            {
                if (ExcelHelper.IsService)
                {
                   throw new Exception("Включена печать в Open Office. Не удалось загрузить шаблон!");
                }
                if (oldReferenceStyle != null)
                {
                    ((Microsoft.Office.Interop.Excel.Application)app).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)(oldReferenceStyle);
                }
                ExcelHelper.ReleaseExcel(app, xlc);
                return;
            }

            mySheet = ExcelHelper.GetSheet(xlc, 1);

            #endregion

            // The act number is the inspectorate code and the month of start, as "code/month".
            ExcelHelper.SetCell(mySheet, 8, 83, string.Format("{0}/{1}", inspectorate.Code, start.Month));
            ExcelHelper.SetCell(mySheet, 11, 63, string.Format("{0:dd MMMM yyyy}г.", DateLast));
            ExcelHelper.SetCell(mySheet, 11, 143, string.Format("{0:dd.MM.yyyy}г.", DateLast));
            ExcelHelper.SetCell(mySheet, 12, 46, inspectorate.LongPrintName);
            // The period and order dates are split into day, month name from MonthHelper and
            // two-digit year, each in its own cell.
            ExcelHelper.SetCell(mySheet, 20, 37, string.Format("{0:dd}", start));
            ExcelHelper.SetCell(mySheet, 20, 47, MonthHelper.GetMonth(start.Month));
            ExcelHelper.SetCell(mySheet, 20, 68, string.Format("{0:yy}", start));
            ExcelHelper.SetCell(mySheet, 20, 80, string.Format("{0:dd}", end));
            ExcelHelper.SetCell(mySheet, 20, 87, MonthHelper.GetMonth(end.Month));
            ExcelHelper.SetCell(mySheet, 20, 110, string.Format("{0:yy}", end));
            ExcelHelper.SetCell(mySheet, 19, 66, string.Format("{0:dd}", DateOrder));
            ExcelHelper.SetCell(mySheet, 19, 75, MonthHelper.GetMonth(DateOrder.Month));
            ExcelHelper.SetCell(mySheet, 19, 95, string.Format("{0:yy}", DateOrder));
            ExcelHelper.SetCell(mySheet, 19, 111, NumberOrder);

            // The whole commission is also listed on one line, each member as post and name,
            // separated by commas.
            string persons_ = "Комиссия в составе: " + string.Join(", ", persons.Select(x => x.Post + " " + x.Name));
            ExcelHelper.SetCell(mySheet, 17, 1, persons_);

            // The template holds five signature rows (29 to 33); for more members, row 33 is
            // copied down, e.g. seven persons paste it over rows 34 to 35.
            if (persons.Count > 5)
            {
                ExcelHelper.Copy(mySheet, 33, 1, 33, 164);
                ExcelHelper.Paste(mySheet, 34, 1, 33 + persons.Count - 5, 164);
            }

            // Person i signs on row 29 + i, with the post in column 34 and the name in column 96.
            for (int i = 0; i < persons.Count; i++)
            {
                ExcelHelper.SetCell(mySheet, 29 + i, 34, persons[i].Post);
                ExcelHelper.SetCell(mySheet, 29 + i, 96, persons[i].Name);
            }

            // Row 26 is the row format for data. Copies of it are inserted below it, pushing the
            // signature rows down, so that the data rows share its layout before filling.
            ExcelHelper.Copy(mySheet, 26, 1, 26, 164);
            ExcelHelper.Paste(mySheet, 27, 1, 26 + source.Count, 164);

            // Row i of source goes to sheet row 26 + i; numbers, counter, price and amount are
            // written as their ToString text, and every row gets DateLast as its date.
            for (int i = 0; i < source.Count; i++)
            {
                ExcelHelper.SetCell(mySheet, 26 + i, 1, source[i].SubType);
                ExcelHelper.SetCell(mySheet, 26 + i, 30, source[i].Serie);
                ExcelHelper.SetCell(mySheet, 26 + i, 48, source[i].StartNumberBlock.ToString());
                ExcelHelper.SetCell(mySheet, 26 + i, 66, source[i].EndNumberBlock.ToString());
                ExcelHelper.SetCell(mySheet, 26 + i, 81, source[i].Counter.ToString());
                ExcelHelper.SetCell(mySheet, 26 + i, 100, source[i].Price.ToString());
                ExcelHelper.SetCell(mySheet, 26 + i, 115, source[i].Amount.ToString());
                ExcelHelper.SetCell(mySheet, 26 + i, 127, source[i].Reason);
                ExcelHelper.SetCell(mySheet, 26 + i, 143, string.Format("{0:dd.MM.yyyy}", DateLast));
            }

            // The saved reference style is put back before Excel is released.
            if (oldReferenceStyle != null)
            {
                ((Microsoft.Office.Interop.Excel.Application)app).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)(oldReferenceStyle);
            }

            ExcelHelper.ReleaseExcel(app, xlc);
        }
    }
}
