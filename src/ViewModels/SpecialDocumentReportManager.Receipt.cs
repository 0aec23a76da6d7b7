/*
 * Builds an Excel report of blank receipts over a date range, either for one inspectorate or
 * region-wide. The DAO returns one row per subtype, each with a list of receipt blocks. The report
 * method sizes and fills an object grid from those rows, writes it from sheet row 5, and draws
 * grid lines. It then merges column 4 over each subtype's rows and writes the subtype name there.
 * Excel's ReferenceStyle is saved right after opening and put back before Excel is released.
 * printBlockInfoAt writes a series with a zero-padded number range into one cell and a count into
 * the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using Microsoft.Office.Interop.Excel;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public static partial class SpecialDocumentReportManager
    {
        //печать данных в одном из столбцов строки

        private static void printBlockInfoAt(object[,] cells, int row, int column, string serie, int? startNumber, int? endNumber, int? count)
        {
            //создание формата ячейки

            var format = "{0}{1}–{2}";

            // Serie "AB" with 12 and 345 gives "AB000012–000345"; a null number turns into an
            // empty string, which pads to "000000".
            cells[row, column] = string.Format(format, serie, startNumber.ToString().PadLeft(6,'0'), endNumber.ToString().PadLeft(6, '0'));
            cells[row, column + 1] = count;
        }
        
        #region

        //печатает протокол в exel

        public static void PrintReportReceiptSpecialDocument(Inspectorate inspectorate, DateTime startDate, DateTime endDate, string templatesType, string inspectorateName = null)
        {
            
            //открепление от LibreOffice
            

            if (templatesType == "2")
            {

                // Returns before any data is read or Excel is opened.
                MdiManager.ShowMessage(PrintTypeConsts.UnsupportedOpenOffice, "Внимание!", MessageBoxButton.OK, MessageBoxImage.Warning);

                return;

            }
            
            
            long? inspectorateId = inspectorate == null ? (long?)null : inspectorate.Id;
            var documentReport = new List<TableForReportMoving>();
            // A null inspectorate selects the region-wide query; otherwise only that
            // inspectorate's receipts are fetched.
            if (!inspectorateId.HasValue)
            {
                documentReport = new SpecialDocumentReportDAO(new UnitOfWork(false)).ReportReceiptSpecialDocumentRegion(startDate, endDate);
            }
            else
            {
                documentReport = new SpecialDocumentReportDAO(new UnitOfWork(false)).ReportReceiptSpecialDocument(inspectorateId, startDate, endDate);    
            }

            //открытие exel

            object excelApp = null;

            object oXlc = null;

            object oSheet = null;

            object oposition = null;
            
            excelApp = ExcelHelper.OpenWorkbook();

            if (excelApp != null)
            {
                // Kept so the sheet work below can run and the user's reference style is still put
                // back at the end.
                oposition = ((Microsoft.Office.Interop.Excel.Application)excelApp).ReferenceStyle;
            }

            //открытие шаблона

            oXlc = ExcelHelper.GetXlc(ReportTemplateConsts.ReportReceiptSpecialDocument, ref excelApp, true);

            //Открыть активный лист

            oSheet = ExcelHelper.GetSheet(oXlc, 1);

            //запись заголовка и периода
            ExcelHelper.SetCell(oSheet, 2, 1, string.Format("Поступление бланков c {0:dd.MM.yyyy} по {1:dd.MM.yyyy} по {2} ", startDate, endDate, inspectorate == null ? inspectorateName ?? Current.Inspectorate.Name : inspectorate.Name));


            //подсчет количества строк в таблице

            var i = 0;

            List<int> countList = new List<int>();

            // Every subtype reserves one sheet row per block, or one row if it has none, but
            // countList stores the real block count. For example, blocks 3, 0 and 2 give i = 6 and
            // countList [3, 0, 2].
            foreach (TableForReportMoving o in documentReport)
            {
                int curCount = 0;
                if (o.ReceptSpecialDocumentBlock.Count > curCount)
                {
                    curCount = o.ReceptSpecialDocumentBlock.Count;
                }
                if (curCount > 0)
                {
                    i = i + curCount;
                }
                else
                {
                    i++;
                }
                countList.Add(curCount);
            }

            //создание массива данных для таблицы

            object[,] data = new object[i, 8];
            
            //обнуление счетчика типов

            var countTypes = 0;

            //индекс строки

            var index = 0;

            var subTypeNameDict = new Dictionary<long, string>();

            foreach (TableForReportMoving o in documentReport)
            {


                // A repeated SubtypeId makes Add throw ArgumentException.
                subTypeNameDict.Add(o.SubtypeId, o.SubtypeName ?? "");

                //если есть блоки то в цикле заполняем массив информацией


                if (countList[countTypes] != 0)
                {

                    for (var j = 0; j < countList[countTypes]; j++)
                    {
                        if (o.ReceptSpecialDocumentBlock.Count > j)
                        {
                            data[index, 0] = o.ReceptSpecialDocumentBlock[j].WayBillOperationDate;
                            data[index, 1] = o.ReceptSpecialDocumentBlock[j].InspectorateCode;
                            data[index, 2] = o.ReceptSpecialDocumentBlock[j].InspectorName;
                            data[index, 4] = o.ReceptSpecialDocumentBlock[j].Serie;
                            // Per-item number fields take priority over the block's bounds.
                            var startNumber = o.ReceptSpecialDocumentBlock[j].Number ?? o.ReceptSpecialDocumentBlock[j].StartNumberBlock;
                            var endNumber = o.ReceptSpecialDocumentBlock[j].EndNumber ?? o.ReceptSpecialDocumentBlock[j].EndNumberBlock;

                            data[index, 5] = startNumber.ToString().PadLeft(6, '0') + " - " +
                                       endNumber.ToString().PadLeft(6, '0');
                            // With no stored count, the block size is used, so block 101–150 gives
                            // 50.
                            data[index, 6] = o.ReceptSpecialDocumentBlock[j].Count ?? (o.ReceptSpecialDocumentBlock[j].EndNumberBlock - o.ReceptSpecialDocumentBlock[j].StartNumberBlock + 1);
                            // With no stored sum, the block size times Price is used and formatted
                            // to two decimals, e.g. 50 × 12.5 gives 625.00. Column 3 is left blank
                            // in every row, and column 4 is filled by the merge loop below.
                            data[index, 7] = string.Format("{0:0.00}", o.ReceptSpecialDocumentBlock[j].Sum ?? ((o.ReceptSpecialDocumentBlock[j].EndNumberBlock - o.ReceptSpecialDocumentBlock[j].StartNumberBlock + 1) * o.ReceptSpecialDocumentBlock[j].Price));
                            
                        }

                        // index only advances for real blocks, so rows reserved for subtypes
                        // without blocks stay empty at the end of the grid. The gridlines below
                        // therefore stop at index rather than i.
                        index++;
                    }
                }
                countTypes++;
            }

            //запись массива данных в лист
            ExcelHelper.SetCellValues(oSheet, 5, 1, i + 5 - 1, 8, data);

            //сетка + должно устанавливаться само собой
            ExcelHelper.MakeTableAtRange(oSheet, 5, 1, index + 5 - 1, 8, false, true);

            //объединение ячеек и запись типов

            for (var k = 0; k < countList.Count; k++)
            {
                // A subtype's first row is 5 plus the block counts of all earlier subtypes, so
                // with [3, 0, 2] the third subtype starts at row 8.
                var row = 5;
                for (var m = 0; m < k; m++)
                {
                    row += countList[m];
                }

                // Subtypes without blocks get no merged cell and no name.
                if (countList[k] != 0)
                {
                    
                    ExcelHelper.MergeCells(oSheet, 4, row, 4, row + countList[k] - 1, true);
                    // ElementAt(k) matches the k-th dictionary entry to countList[k], relying on
                    // the dictionary enumerating entries in the order they were added.
                    ExcelHelper.SetCell(oSheet, row, 4, subTypeNameDict.ElementAt(k).Value);
                }
            }
 
            //записываем служебный параметр

            if (oposition != null)
            {
                ((Microsoft.Office.Interop.Excel.Application)excelApp).ReferenceStyle = (Microsoft.Office.Interop.Excel.XlReferenceStyle)oposition;
            }

            // Releases the Excel application and workbook objects after the style has been
            // restored.
            ExcelHelper.ReleaseExcel(excelApp, oXlc, null, null);
        }
        #endregion
    }
}
