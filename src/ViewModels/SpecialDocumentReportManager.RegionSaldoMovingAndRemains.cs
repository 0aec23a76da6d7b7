/*
 * Builds four regional special-document reports in Excel templates. Each method follows the same
 * sequence. It loads rows for the date range from SpecialDocumentReportDAO, starts Excel with
 * ExcelHelper.OpenWorkbook and saves the application's ReferenceStyle. It then loads a template
 * with GetXlc and fills sheet 1 from a two-dimensional object array in one SetCellValues call,
 * formatting the range with MakeTableAtRange. Finally it restores the saved ReferenceStyle and
 * releases Excel. The templatesType value "2" is handled in two ways: the saldo sheet refuses it
 * up front, while the other three reports only react when the template failed to load.
 */
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
  public static partial class SpecialDocumentReportManager
  {
    /// <summary>
    /// Writes two rows per subtype, amount ("Сумма") on the even array row and quantity ("Кол-во")
    /// on the odd one. Grand totals are written both above the table (rows 7–8) and below it.
    /// currentRegionCode only picks the inspectorate whose long name heads the sheet; the data
    /// query uses just the two dates.
    /// </summary>
    public static void PrintReportSpecialDocumentCircularSaldoSheetRegion(DateTime startDate, DateTime endDate, string templatesType, byte? currentRegionCode = null)
    {
	    
	    // Unlike the other reports, this one stops before any database or Excel work when
	    // templatesType is "2", showing a warning instead.
	    if (templatesType == "2")
	    {
		    MdiManager.ShowMessage(PrintTypeConsts.UnsupportedOpenOffice,
			    "Внимание!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
		    return;
	    }
      // This unit of work lives until the method returns; the header lookup below opens its own
      // short-lived one.
      using var unitOfWork = new UnitOfWork(false);
      var movingOnTypeList = new SpecialDocumentReportDAO(unitOfWork).ReportMovingOnTypeRegion(startDate, endDate);

      object xlApp = null;
      object xlWB = null;
      object xlSht = null;
      Microsoft.Office.Interop.Excel.XlReferenceStyle? referenceStyle = null;

      // ReferenceStyle is read right after Excel starts so every exit path can put it back before
      // ReleaseExcel; nothing is saved or restored when no application object comes back.
      xlApp = ExcelHelper.OpenWorkbook();
      if (xlApp != null)
        referenceStyle = ((Microsoft.Office.Interop.Excel.Application)xlApp).ReferenceStyle;

      // xlApp is passed by ref, so GetXlc may replace the application object used later for
      // restoring the style and releasing.
      xlWB = ExcelHelper.GetXlc(ReportTemplateConsts.ReportSpecialDocumentCircularSaldoSheet, ref xlApp, true);
      xlSht = ExcelHelper.GetSheet(xlWB, 1);

      using (var uow = new UnitOfWork(false))
      {
        ExcelHelper.SetCell(xlSht, 1, 1, (new InspectorateDAO(uow).GetZeroInspectorate(currentRegionCode)).LongPrintName);
      }
      ExcelHelper.SetCell(xlSht, 2, 1, string.Format("Оборотно-сальдовая ведомость по счету ____ за период c {0:dd.MM.yyyy} по {1:dd.MM.yyyy}", startDate, endDate));
      // Array index k lands in sheet column k+1 because the write starts at column 1, so index 10
      // is column 11 and index 31 is column 32, matching the total cells set just below.
      var listObject = new object[movingOnTypeList.Count()*2, 35];

      // Sum over nullable values skips nulls and yields 0 for an empty list, so .Value does not
      // throw even with no subtypes.
      ExcelHelper.SetCell(xlSht, 7, 11, movingOnTypeList.Sum(x => x.RemainsOnStartDayPrice).Value.ToString());
      ExcelHelper.SetCell(xlSht, 8, 11, movingOnTypeList.Sum(x => x.RemainsOnStartDay).Value.ToString());
      ExcelHelper.SetCell(xlSht, 7, 32, movingOnTypeList.Sum(x => x.RemainsOnEndDayPrice).Value.ToString());
      ExcelHelper.SetCell(xlSht, 8, 32, movingOnTypeList.Sum(x => x.RemainsOnEndDay).Value.ToString());

      // i advances by two sheet rows and i / 2 is the record index: with 3 records i is 0, 2, 4
      // and reads records 0, 1, 2.
      for (int i = 0; i < (movingOnTypeList.Count*2); i += 2)
      {
        var movingOnType = movingOnTypeList[i / 2];
        listObject[i, 00] = movingOnType.SubtypeName;
        listObject[i, 06] = "Сумма";
        listObject[i + 1, 06] = "Кол-во";
        listObject[i + 1, 31] = movingOnType.RemainsOnEndDay;
        listObject[i + 1, 10] = movingOnType.RemainsOnStartDay;
        listObject[i, 10] = movingOnType.RemainsOnStartDayPrice;
        listObject[i, 31] = movingOnType.RemainsOnEndDayPrice;
        listObject[i + 1, 19] = movingOnType.ReceptSpecialDocumentBlock;
        listObject[i + 1, 26] = movingOnType.GaveSpecialDocumentBlock;
        listObject[i, 19] = movingOnType.ReceptSpecialDocumentBlockPrice;
        listObject[i, 26] = movingOnType.GaveSpecialDocumentBlockPrice;

        // The first record uses the template's rows as they are; AddRows runs once for each later
        // record, so N records trigger it N−1 times, all before the bulk write.
        if (i != 0)
          ExcelHelper.AddRows(xlSht, 9, 1, 10, 35);
      }

      // The written block spans rows 9 to 9 + 2N − 1; with N = 3 that is rows 9–14.
      ExcelHelper.SetCellValues(xlSht, 9, 1, movingOnTypeList.Count*2 + 9 - 1, 35, listObject);
      ExcelHelper.MakeTableAtRange(xlSht, 9, 1, movingOnTypeList.Count*2 + 9 - 1, 35, false, true);

      // Footer totals sit on the two rows right after the data: amounts at 9 + 2N and quantities
      // at 9 + 2N + 1, rows 15 and 16 for N = 3. Columns 11, 20, 27 and 32 line up with array
      // indexes 10, 19, 26 and 31.
      ExcelHelper.SetCell(xlSht, 9 + movingOnTypeList.Count*2, 11, movingOnTypeList.Sum(x => x.RemainsOnStartDayPrice).Value.ToString());
      ExcelHelper.SetCell(xlSht, 9 + movingOnTypeList.Count*2 + 1, 11, movingOnTypeList.Sum(x => x.RemainsOnStartDay).Value.ToString());
      ExcelHelper.SetCell(xlSht, 9 + movingOnTypeList.Count*2, 20, movingOnTypeList.Sum(x => x.ReceptSpecialDocumentBlockPrice).Value.ToString());
      ExcelHelper.SetCell(xlSht, 9 + movingOnTypeList.Count*2 + 1, 20, movingOnTypeList.Sum(x => x.ReceptSpecialDocumentBlock).Value.ToString());
      ExcelHelper.SetCell(xlSht, 9 + movingOnTypeList.Count*2, 27, movingOnTypeList.Sum(x => x.GaveSpecialDocumentBlockPrice).Value.ToString());
      ExcelHelper.SetCell(xlSht, 9 + movingOnTypeList.Count*2 + 1, 27, movingOnTypeList.Sum(x => x.GaveSpecialDocumentBlock).Value.ToString());
      ExcelHelper.SetCell(xlSht, 9 + movingOnTypeList.Count*2, 32, movingOnTypeList.Sum(x => x.RemainsOnEndDayPrice).Value.ToString());
      ExcelHelper.SetCell(xlSht, 9 + movingOnTypeList.Count*2 + 1, 32, movingOnTypeList.Sum(x => x.RemainsOnEndDay).Value.ToString());

      if (referenceStyle != null)
        ((Microsoft.Office.Interop.Excel.Application)xlApp).ReferenceStyle = referenceStyle.Value;

      ExcelHelper.ReleaseExcel(xlApp, xlWB, null, null);
    }

    /// <summary>
    /// One row per subtype holding a running number from 1, then start remains, received, given out
    /// and end remains, all as quantities. The heading names inspectorateName, or the current
    /// inspectorate when it is null. templatesType matters only in the failed-template check.
    /// </summary>
    public static void PrintReportMovingOnTypeByRegion(DateTime startDate, DateTime endDate, string templatesType, string inspectorateName = null)
    {
      using var unitOfWork = new UnitOfWork(false);
      var movingOnTypeList = new SpecialDocumentReportDAO(unitOfWork).ReportMovingOnTypeRegion(startDate, endDate);

      object xlApp = null;
      object xlWB = null;
      object xlSht = null;
      Microsoft.Office.Interop.Excel.XlReferenceStyle? referenceStyle = null;

      xlApp = ExcelHelper.OpenWorkbook();
      if (xlApp != null)
        referenceStyle = ((Microsoft.Office.Interop.Excel.Application)xlApp).ReferenceStyle;

      xlWB = ExcelHelper.GetXlc(ReportTemplateConsts.ReportMovingSpecialDocumentByTypeRegion, ref xlApp, true);


      // As a service, a missing template must surface as an error. In the interactive UI the
      // report releases Excel and quietly does nothing.
      if (templatesType == "2" && xlWB == null)
      {
	      if (ExcelHelper.IsService)
	      {
		      throw new Exception("Включена печать в Open Office. Не удалось загрузить шаблон!");
	      }
        if (referenceStyle != null)
          ((Microsoft.Office.Interop.Excel.Application)xlApp).ReferenceStyle = referenceStyle.Value;
        ExcelHelper.ReleaseExcel(xlApp, xlWB, null, null);
        return;
      }

      // Only reached when a workbook was obtained or templatesType is not "2".
      xlSht = ExcelHelper.GetSheet(xlWB, 1);

      ExcelHelper.SetCell(xlSht, 1, 1, "Отчет о движении спецпродукции по типам");
      ExcelHelper.SetCell(xlSht, 2, 1, string.Format("c {0:dd.MM.yyyy} по {1:dd.MM.yyyy} по {2} ", startDate, endDate, inspectorateName ?? Current.Inspectorate.Name));
      // N records fill rows 5 to N + 4 across columns 1–6; for N = 4 that is rows 5–8.
      var listObject = new object[movingOnTypeList.Count, 6];
      for (int i = 0; i < movingOnTypeList.Count; i++)
      {
        var movingOnType = movingOnTypeList[i];
        listObject[i, 00] = i + 1;
        listObject[i, 01] = movingOnType.SubtypeName;
        listObject[i, 02] = movingOnType.RemainsOnStartDay;
        listObject[i, 03] = movingOnType.ReceptSpecialDocumentBlock;
        listObject[i, 04] = movingOnType.GaveSpecialDocumentBlock;
        listObject[i, 05] = movingOnType.RemainsOnEndDay;
      }

      ExcelHelper.SetCellValues(xlSht, 5, 1, movingOnTypeList.Count + 5 - 1, 6, listObject);
      ExcelHelper.MakeTableAtRange(xlSht, 5, 1, movingOnTypeList.Count + 5 - 1, 6, false, true);

      if (referenceStyle != null)
        ((Microsoft.Office.Interop.Excel.Application)xlApp).ReferenceStyle = referenceStyle.Value;

      ExcelHelper.ReleaseExcel(xlApp, xlWB, null, null);
    }

	  /// <summary>
	  /// Lists every block per subtype. A subtype takes one sheet row per block, or a single row
	  /// with no block data when it has none. Its name is written into column 1, merged down over
	  /// its rows.
	  /// </summary>
	  public static void PrintReportRemiansSpecialDocumentBlockByRegion(DateTime startDate, DateTime endDate, string templatesType, string inspectorateName = null)
	  {
		  var remiansOnBlockRegionList = new SpecialDocumentReportDAO(new UnitOfWork(false)).ReportRemiansOnBlockRegion(startDate, endDate);

		  object xlApp = null;
		  object xlWB = null;
		  object xlSht = null;
		  Microsoft.Office.Interop.Excel.XlReferenceStyle? referenceStyle = null;

		  xlApp = ExcelHelper.OpenWorkbook();
		  if (xlApp != null)
			  referenceStyle = ((Microsoft.Office.Interop.Excel.Application)xlApp).ReferenceStyle;

		  xlWB = ExcelHelper.GetXlc(ReportTemplateConsts.ReportSpecialDocumentReminsByBlockRegion, ref xlApp, true);

			if (templatesType == "2" && xlWB == null)
			{
				if (ExcelHelper.IsService)
				{
					throw new Exception("Включена печать в Open Office. Не удалось загрузить шаблон!");
				}
				if (referenceStyle != null)
					((Microsoft.Office.Interop.Excel.Application)xlApp).ReferenceStyle = referenceStyle.Value;
				ExcelHelper.ReleaseExcel(xlApp, xlWB, null, null);
				return;
			}

			xlSht = ExcelHelper.GetSheet(xlWB, 1);
		
			ExcelHelper.SetCell(xlSht, 2, 1, string.Format("о движении спецпродукции по блокам c {0:dd.MM.yyyy} по {1:dd.MM.yyyy} по {2} ", startDate, endDate, inspectorateName ?? Current.Inspectorate.Name));
			// First pass: cntRow counts sheet rows (block count, or 1 for a subtype with no
			// blocks) and countCell keeps the raw block count. For counts 2, 0, 3 this gives
			// cntRow 6 and countCell [2, 0, 3].
			int cntRow = 0;
      List<int> countCell = new List<int>();
      foreach (var item in remiansOnBlockRegionList)
      {
        int rowCnt = 0;
        rowCnt = item.blockList.Count;
        if (rowCnt > 0)
				cntRow += rowCnt;
				else
					cntRow ++;
        countCell.Add(rowCnt);
      }
			var listObject = new object[cntRow, 10];
			int i1 = 0;
			int i2 = 0;
			List<string> subtypeName = new List<string>();
      // Second pass: i2 is the array row and i1 walks countCell in step with the list. Array
      // column 0 stays empty for the merged names, and a subtype with no blocks just advances i2,
      // leaving one blank row.
      foreach (var remItem in remiansOnBlockRegionList)
      {
        subtypeName.Add(remItem.Subtype);
        if (countCell[i1] == 0)
        {
          i2++;
        }
        else
        {
          for (int i = 0; i < countCell[i1]; i++)
          {
            listObject[i2, 1] = remItem.blockList[i].Serie;
            // Block numbers are written as text padded to six digits, so 42 becomes "000042".
            listObject[i2, 2] = remItem.blockList[i].StartNamberBlock.ToString().PadLeft(6, '0');
            listObject[i2, 3] = remItem.blockList[i].EndNumberBlock.ToString().PadLeft(6, '0');
            listObject[i2, 4] = remItem.blockList[i].Count;
            listObject[i2, 5] = remItem.blockList[i].RemainsInRegion;
            listObject[i2, 6] = remItem.blockList[i].GaveToTrandingOrganization;
            listObject[i2, 7] = remItem.blockList[i].RemainsInAllInspectorates;
            listObject[i2, 8] = remItem.blockList[i].GaveInAllInspectorates;
            listObject[i2, 9] = remItem.blockList[i].WriteOff;
            i2++;
          }
        }
        i1++;
      }

      ExcelHelper.SetCellValues(xlSht, 5, 1, cntRow + 5 - 1, 10, listObject);
      ExcelHelper.MakeTableAtRange(xlSht, 5, 1, cntRow + 5 - 1, 10, false, true);
      // prevCountCell is subtype j's first sheet row: 5 plus the rows of all earlier subtypes,
      // where an empty one counts as one row. For [2, 0, 3] it is 5, 7 and 8.
      for (int j = 0; j<countCell.Count; j++)
      {
        int prevCountCell = 5;
        for (int i = 0; i < j; i++)
        {
          prevCountCell += countCell[i];
          if (countCell[i] == 0)
            prevCountCell++;
        }
        // A subtype with blocks merges column 1 from its first to its last row (rows 8–10 for j =
        // 2). An empty one has count 0, so its merge covers just its single row.
        if (countCell[j] != 0)
        {

          ExcelHelper.MergeCells(xlSht, 1, prevCountCell, 1,
                    prevCountCell + (countCell[j] - 1),true);
        }
        else
        {
          ExcelHelper.MergeCells(xlSht, 1, prevCountCell, 1,
                    prevCountCell + countCell[j],true);
        }
        // The name goes into the top cell of the merged range, taken from subtypeName in the same
        // order as countCell.
        ExcelHelper.SetCell(xlSht, prevCountCell, 1, subtypeName.ElementAt(j));

      }
		  if (referenceStyle != null)
			  ((Microsoft.Office.Interop.Excel.Application)xlApp).ReferenceStyle = referenceStyle.Value;

		  ExcelHelper.ReleaseExcel(xlApp, xlWB, null, null);
	  }

    /// <summary>
    /// One row per subtype with remains in the region, given to trading organizations, remains in
    /// all inspectorates, given in all inspectorates and write-offs. The heading shows endDate and
    /// the inspectorate name.
    /// </summary>
    public static void PrintReportRemiansSpecialDocumentTypeByRegion(DateTime startDate, DateTime endDate, string templatesType, string inspectorateName = null)
    {
	    var remiansOnBlockRegionList = new SpecialDocumentReportDAO(new UnitOfWork(false)).ReportRemiansOnTypeRegion(startDate, endDate);

	    object xlApp = null;
	    object xlWB = null;
	    object xlSht = null;
	    Microsoft.Office.Interop.Excel.XlReferenceStyle? referenceStyle = null;

	    xlApp = ExcelHelper.OpenWorkbook();
	    if (xlApp != null)
		    referenceStyle = ((Microsoft.Office.Interop.Excel.Application)xlApp).ReferenceStyle;

	    xlWB = ExcelHelper.GetXlc(ReportTemplateConsts.ReportSpecialDocumentReminsByTypeRegion, ref xlApp, true);

			if (templatesType == "2" && xlWB == null)
			{
				if (ExcelHelper.IsService)
				{
					throw new Exception("Включена печать в Open Office. Не удалось загрузить шаблон!");
				}
				if (referenceStyle != null)
					((Microsoft.Office.Interop.Excel.Application)xlApp).ReferenceStyle = referenceStyle.Value;
				ExcelHelper.ReleaseExcel(xlApp, xlWB, null, null);
				return;
			}

		    xlSht = ExcelHelper.GetSheet(xlWB, 1);

	    ExcelHelper.SetCell(xlSht, 2, 1, string.Format("о движении спецпродукции по типам на {1:dd.MM.yyyy} по {2} ", startDate, endDate, inspectorateName ?? Current.Inspectorate.Name));
	    var listObject = new object[remiansOnBlockRegionList.Count, 6];

	    for (int i = 0; i < remiansOnBlockRegionList.Count; i++)
	    {
		    listObject[i, 0] = remiansOnBlockRegionList[i].Subtype;
		    listObject[i, 1] = remiansOnBlockRegionList[i].RemainsInRegion;
		    listObject[i, 2] = remiansOnBlockRegionList[i].GaveToTrandingOrganization;
		    listObject[i, 3] = remiansOnBlockRegionList[i].RemainsInAllInspectorates;
		    listObject[i, 4] = remiansOnBlockRegionList[i].GaveInAllInspectorates;
		    listObject[i, 5] = remiansOnBlockRegionList[i].WriteOff;
	    }

	    // Data starts at row 4, one row earlier than the other region reports, so N records occupy
	    // rows 4 to N + 3.
	    ExcelHelper.SetCellValues(xlSht, 4, 1, remiansOnBlockRegionList.Count + 4 - 1, 6, listObject);
	    ExcelHelper.MakeTableAtRange(xlSht, 4, 1, remiansOnBlockRegionList.Count + 4 - 1, 6, false, true);

	    if (referenceStyle != null)
		    ((Microsoft.Office.Interop.Excel.Application)xlApp).ReferenceStyle = referenceStyle.Value;

	    ExcelHelper.ReleaseExcel(xlApp, xlWB, null, null);
    }
  }
}
