/*
 * Turns per-subtype movement data for numbered blanks into an Excel report built from a template.
 * It first regroups each input record's opening, received, issued, spoiled and closing ranges into
 * row groups, each seeded by one range. The IsAdd flag on each range marks the ones already
 * placed. It then counts the rows each subtype needs and fills an object array with one row per
 * range position. That array is written to the sheet from row 9 in one call, and the table is then
 * aligned, merged and framed. Finally it appends handed-over and received signature lines,
 * restores Excel's reference style and releases Excel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DevExpress.XtraEditors;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.Infrastructure.Progress;
using IS.DaldeNia.UI.Common.ViewModels;
using Microsoft.Office.Interop.Excel;
using Path = System.IO.Path;
using View = IS.DaldeNia.Core.Data.View;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public static partial class SpecialDocumentReportManager
    {
        /// <summary>
        /// Builds the blank movement report for one inspectorate, or for the whole region when
        /// inspectorate is null. Returns early without a report if the template type is rejected,
        /// if cancellation is requested, or if there are too many rows; once Excel is open it is
        /// released on every return.
        /// </summary>
        public static void PrintReportSpecialDocumentTornenor(
        List<TableForReportMoving> specDocs,
        Inspectorate inspectorate,
        DateTime startDate,
        DateTime endDate,
        string currentRegionName,
        List<Subtype> subtypes,
        string templatesType,
        string inspectorateName = null,
        IProgressSynchronizer synchronizer = null
    )
        {
            // Template type "2" is refused before any work starts: the user sees the
            // PrintTypeConsts warning and nothing is opened.
            if (templatesType == "2")
            {
                MdiManager.ShowMessage(PrintTypeConsts.UnsupportedOpenOffice, "Внимание!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            // A null inspectorate selects the region template and the extra inspectorate column.
            var isRegion = inspectorate == null;

            var inspectorateId = inspectorate?.Id;
            // Column count of the data array: twelve for one inspectorate, thirteen for the
            // region, where array column 12 carries each row's inspectorate id.
            var len = isRegion ? 13 : 12;

            // This is the caller's list itself, not a copy. The IsAdd flags set below land on the
            // caller's range objects, so ranges must arrive with IsAdd false or they count as
            // already placed.
            var querySpecDocs = specDocs;

            synchronizer?.SetState("Группирование");
            var querySpecDocList = new List<TableForReportMoving>();
            var groupByProgress = 0;
            foreach (var doc in querySpecDocs)
            {
                // Cancelling here returns before Excel is opened, so there is nothing to release.
                if (synchronizer != null) { if (synchronizer.Token.IsCancellationRequested) return; }
                groupByProgress++;
                synchronizer?.SetProgress(groupByProgress, querySpecDocs.Count);
                // Each opening range seeds one group. Receipts, issues and spoilages of the same
                // subtype and series whose numbers lie inside it join that group. For example,
                // opening AA 1–100 takes issued AA 21–40 but not AA 90–110, because 110 is above
                // 100.
                foreach (var startDay in doc.RemainsOnStartDay)
                {
                    var query = new TableForReportMoving
                    {
                        RemainsOnStartDay = new List<View.SpecialDocumentReportView>(),
                        RemainsOnEndDay = new List<View.SpecialDocumentReportView>(),
                        GaveSpecialDocumentBlock = new List<View.SpecialDocumentReportView>(),
                        ReceptSpecialDocumentBlock = new List<View.SpecialDocumentReportView>(),
                        SpoiledSpecialDocumentBlock = new List<View.SpecialDocumentReportView>(),
                    };
                    query.RemainsOnStartDay.Add(startDay);
                    query.SubtypeId = doc.SubtypeId;
                    query.SubtypeName = doc.SubtypeName;
                    query.ItemAnaliticCode = doc.ItemAnaliticCode;
                    query.InspectorateId = doc.InspectorateId;
                    var recept = doc.ReceptSpecialDocumentBlock.Where(x => x.Subtype_Id == query.SubtypeId
                                                 && x.Serie == startDay.Serie && x.Number >= startDay.Number
                                                 && x.EndNumber <= startDay.EndNumber).ToList();
                    query.ReceptSpecialDocumentBlock = recept;
                    // Marking ranges as placed keeps them out of the leftover loops below, which
                    // only take items whose IsAdd is still false.
                    foreach (var doc1 in recept) doc1.IsAdd = true;
                    var gave = doc.GaveSpecialDocumentBlock.Where(x => x.Subtype_Id == query.SubtypeId
                                                 && x.Serie == startDay.Serie && x.Number >= startDay.Number
                                                 && x.EndNumber <= startDay.EndNumber).ToList();
                    query.GaveSpecialDocumentBlock = gave;
                    foreach (var doc2 in gave) doc2.IsAdd = true;
                    var spoiled = doc.SpoiledSpecialDocumentBlock.Where(x => x.Subtype_Id == query.SubtypeId
                                                  && x.Serie == startDay.Serie && x.Number >= startDay.Number
                                                  && x.EndNumber <= startDay.EndNumber).ToList();
                    query.SpoiledSpecialDocumentBlock = spoiled;
                    foreach (var doc4 in spoiled) doc4.IsAdd = true;
                    // Closing stock also matches when it shares the start number or the end number
                    // with the opening range. This way a range that was only partly issued during
                    // the period still lands in the same group, unless an earlier group took it.
                    var remainsEnd = doc.RemainsOnEndDay.Where(x => !x.IsAdd && x.Subtype_Id == query.SubtypeId
                                                  && x.Serie == startDay.Serie
                                                  && (x.Number >= startDay.Number || x.EndNumber == startDay.EndNumber)
                                                  && (x.EndNumber <= startDay.EndNumber || startDay.Number == x.Number)).ToList();
                    query.RemainsOnEndDay = remainsEnd;
                    foreach (var doc3 in remainsEnd) doc3.IsAdd = true;
                    querySpecDocList.Add(query);
                }

                // Receipts not placed in any opening group seed their own groups. Issues,
                // spoilages and closing stock of the same subtype and series inside the receipt's
                // numbers are attached and marked the same way.
                foreach (var recept in doc.ReceptSpecialDocumentBlock.Where(x => x.IsAdd == false).ToList())
                {
                    var query = new TableForReportMoving
                    {
                        RemainsOnStartDay = new List<View.SpecialDocumentReportView>(),
                        RemainsOnEndDay = new List<View.SpecialDocumentReportView>(),
                        GaveSpecialDocumentBlock = new List<View.SpecialDocumentReportView>(),
                        ReceptSpecialDocumentBlock = new List<View.SpecialDocumentReportView>(),
                        SpoiledSpecialDocumentBlock = new List<View.SpecialDocumentReportView>(),
                    };
                    query.ReceptSpecialDocumentBlock.Add(recept);
                    query.SubtypeId = doc.SubtypeId;
                    query.SubtypeName = doc.SubtypeName;
                    query.ItemAnaliticCode = doc.ItemAnaliticCode;
                    query.InspectorateId = doc.InspectorateId;
                    var gave = doc.GaveSpecialDocumentBlock
                        .Where(x => x.Subtype_Id == query.SubtypeId
                                    && x.Serie == recept.Serie && x.Number >= recept.Number
                                    && x.EndNumber <= recept.EndNumber).ToList();
                    query.GaveSpecialDocumentBlock = gave;
                    foreach (var doc1 in gave) doc1.IsAdd = true;
                    var spoiled = doc.SpoiledSpecialDocumentBlock
                        .Where(x => x.Subtype_Id == query.SubtypeId
                                    && x.Serie == recept.Serie && x.Number >= recept.Number
                                    && x.EndNumber <= recept.EndNumber).ToList();
                    query.SpoiledSpecialDocumentBlock = spoiled;
                    foreach (var doc2 in spoiled) doc2.IsAdd = true;
                    var remainsEnd = doc.RemainsOnEndDay
                        .Where(x => x.Subtype_Id == query.SubtypeId
                                    && x.Serie == recept.Serie && x.Number >= recept.Number
                                    && x.EndNumber <= recept.EndNumber).ToList();
                    query.RemainsOnEndDay = remainsEnd;
                    foreach (var doc1 in remainsEnd) doc1.IsAdd = true;
                    querySpecDocList.Add(query);
                }

                // Issues still unplaced after both seeding passes each become a group of their
                // own, with no other ranges attached.
                foreach (var gave in doc.GaveSpecialDocumentBlock.Where(x => x.IsAdd == false).ToList())
                {
                    var query = new TableForReportMoving
                    {
                        RemainsOnStartDay = new List<View.SpecialDocumentReportView>(),
                        RemainsOnEndDay = new List<View.SpecialDocumentReportView>(),
                        GaveSpecialDocumentBlock = new List<View.SpecialDocumentReportView>(),
                        ReceptSpecialDocumentBlock = new List<View.SpecialDocumentReportView>(),
                        SpoiledSpecialDocumentBlock = new List<View.SpecialDocumentReportView>(),
                    };
                    query.GaveSpecialDocumentBlock.Add(gave);
                    query.SubtypeId = doc.SubtypeId;
                    query.SubtypeName = doc.SubtypeName;
                    query.ItemAnaliticCode = doc.ItemAnaliticCode;
                    query.InspectorateId = doc.InspectorateId;
                    querySpecDocList.Add(query);
                }

                // Unplaced spoilages likewise each form a one-range group.
                foreach (var spoiled in doc.SpoiledSpecialDocumentBlock.Where(x => x.IsAdd == false).ToList())
                {
                    var query = new TableForReportMoving
                    {
                        RemainsOnStartDay = new List<View.SpecialDocumentReportView>(),
                        RemainsOnEndDay = new List<View.SpecialDocumentReportView>(),
                        GaveSpecialDocumentBlock = new List<View.SpecialDocumentReportView>(),
                        ReceptSpecialDocumentBlock = new List<View.SpecialDocumentReportView>(),
                        SpoiledSpecialDocumentBlock = new List<View.SpecialDocumentReportView>(),
                    };
                    query.SpoiledSpecialDocumentBlock.Add(spoiled);
                    query.SubtypeId = doc.SubtypeId;
                    query.SubtypeName = doc.SubtypeName;
                    query.ItemAnaliticCode = doc.ItemAnaliticCode;
                    query.InspectorateId = doc.InspectorateId;
                    querySpecDocList.Add(query);
                }

                // Closing stock not matched by any opening or received range is the last to get
                // its own one-range groups.
                foreach (var remainsEnd in doc.RemainsOnEndDay.Where(x => x.IsAdd == false).ToList())
                {
                    var query = new TableForReportMoving
                    {
                        RemainsOnStartDay = new List<View.SpecialDocumentReportView>(),
                        RemainsOnEndDay = new List<View.SpecialDocumentReportView>(),
                        GaveSpecialDocumentBlock = new List<View.SpecialDocumentReportView>(),
                        ReceptSpecialDocumentBlock = new List<View.SpecialDocumentReportView>(),
                        SpoiledSpecialDocumentBlock = new List<View.SpecialDocumentReportView>(),
                    };
                    query.RemainsOnEndDay.Add(remainsEnd);
                    query.SubtypeId = doc.SubtypeId;
                    query.SubtypeName = doc.SubtypeName;
                    query.ItemAnaliticCode = doc.ItemAnaliticCode;
                    query.InspectorateId = doc.InspectorateId;
                    querySpecDocList.Add(query);
                }
            }
            // The reference style is saved only when OpenWorkbook returns an instance. Every exit
            // after this point puts it back, when saved, before ReleaseExcel.
            object currentStyle = null;
            var oXl = ExcelHelper.OpenWorkbook();
            if (oXl != null)
                currentStyle = ((Application)oXl).ReferenceStyle;

            // The template is chosen by isRegion. The header gets the inspectorate name, else the
            // region name, else an empty string, plus the period as dd.MM.yyyy.
            var oxlc = ExcelHelper.GetXlc(isRegion
                ? ReportTemplateConsts.ReportSpecialProductionForTornenorRegion
                : ReportTemplateConsts.ReportSpecialProductionForTornenor, ref oXl, true);
            var oSHT = ExcelHelper.GetSheet(oxlc, 1);
            ExcelHelper.SetCell(oSHT, 2, 3, inspectorate?.Name ?? currentRegionName ?? "");
            ExcelHelper.SetCell(oSHT, 3, 3, $"С {startDate:dd.MM.yyyy} ПО {endDate:dd.MM.yyyy}");
            //определение количества ячеек необходимых для вывода отчёта
            var countCells = 0;
            // Holds one entry per subtype, in the order of subtypes. The merge loop later reads it
            // by the same index as subtypes[i], so both must stay aligned.
            var countOfTableTypes = new List<int>();
            synchronizer?.SetState("Подсчёт общего количества по типу");
            var q = 0;
            foreach (var st in subtypes)
            {
                // Cancelling once Excel is open restores the saved reference style and releases
                // Excel before returning; the later cancellation checks do the same.
                if (synchronizer != null) { if (synchronizer.Token.IsCancellationRequested) { if (currentStyle != null) ((Application)oXl).ReferenceStyle = (XlReferenceStyle)currentStyle; ExcelHelper.ReleaseExcel(oXl, oxlc); return; } }
                q++;
                synchronizer?.SetProgress(q, subtypes.Count);
                var curCount = 0;
                // A group needs as many rows as its longest list, because the five block kinds
                // print side by side. Example: a group with one opening, three issued and one
                // closing range needs 3 rows; add a second group holding one receipt and the
                // subtype needs 4.
                var docs = querySpecDocList.Where(x => x.SubtypeId == st.Id).ToList();
                foreach (var doc in docs)
                {
                    var maxCount = 0;
                    if (doc.GaveSpecialDocumentBlock.Count > maxCount) maxCount = doc.GaveSpecialDocumentBlock.Count;
                    if (doc.ReceptSpecialDocumentBlock.Count > maxCount) maxCount = doc.ReceptSpecialDocumentBlock.Count;
                    if (doc.RemainsOnEndDay.Count > maxCount) maxCount = doc.RemainsOnEndDay.Count;
                    // The >= here gives the same result as >: maxCount ends as the largest of the
                    // five counts.
                    if (doc.RemainsOnStartDay.Count >= maxCount) maxCount = doc.RemainsOnStartDay.Count;
                    if (doc.SpoiledSpecialDocumentBlock.Count >= maxCount) maxCount = doc.SpoiledSpecialDocumentBlock.Count;
                    curCount += maxCount;

                    // Every group holds at least one range, so maxCount is at least 1 and
                    // countCells ends equal to the sum of countOfTableTypes.
                    if (maxCount > 0) countCells += maxCount;
                    else countCells += 1;
                }

                // A subtype with no groups still gets one blank row so that its number and name
                // can be printed.
                if (docs.Count() == 0) // пустые типы
                {
                    curCount = 1;
                    countCells += curCount;
                }
                countOfTableTypes.Add(curCount);
            }

            // заполнение ячеек
            var cell = new object[countCells, len];
            // indexTableType moves through countOfTableTypes in step with the subtypes loop. It
            // advances once per subtype, whether or not the subtype has groups.
            var indexTableType = 0;
            // The next free array row; after the loop it holds the number of data rows written.
            var currentRow = 0;
            var dict = new Dictionary<string, string>();            
            synchronizer?.SetState("Заполнение данных по типу");
            q = 0;
            foreach (var type in subtypes)
            {
                if (synchronizer != null) { if (synchronizer.Token.IsCancellationRequested) { if (currentStyle != null) ((Application)oXl).ReferenceStyle = (XlReferenceStyle)currentStyle; ExcelHelper.ReleaseExcel(oXl, oxlc); return; } }
                q++;
                synchronizer?.SetProgress(q, subtypes.Count);
                // Subtype names must be distinct, since Dictionary.Add throws ArgumentException on
                // a repeated key.
                dict.Add(type.Name, type.ItemAnaliticCode ?? string.Empty);

                var docs = querySpecDocList.Where(x => x.SubtypeId == type.Id).ToList();
                // This skips the blank row reserved for an empty subtype, so the next subtype
                // starts below it.
                if (docs.Count == 0)//пустые типы
                {
                    currentRow = currentRow + 1;
                }
                foreach (var doc in docs)
                {
                    if (countOfTableTypes[indexTableType] == 0) currentRow = currentRow + 1;
                    else
                    {
                        // The loop runs to the subtype's total row count, not this group's.
                        // Positions past the group's longest list give null from
                        // ElementAtOrDefault, leave isAdd false and add no row. So each group
                        // takes exactly its own maxCount rows: in the example above, the first
                        // group fills three rows and ignores i = 3.
                        for (var i = 0; i < countOfTableTypes[indexTableType]; i++)
                        {
                            var startDay = doc.RemainsOnStartDay.ElementAtOrDefault(i);
                            var endDay = doc.RemainsOnEndDay.ElementAtOrDefault(i);
                            var gave = doc.GaveSpecialDocumentBlock.ElementAtOrDefault(i);
                            var spoiled = doc.SpoiledSpecialDocumentBlock.ElementAtOrDefault(i);
                            var recept = doc.ReceptSpecialDocumentBlock.ElementAtOrDefault(i);
                            var isAdd = false;
                            // Each block kind goes to its own array column start, 2, 4, 6, 8 or
                            // 10. Array columns 0 and 1 stay empty here; the number and subtype
                            // name are set on the sheet later.
                            if (startDay != null)
                            {
                                printBlockInfoAt(cell, currentRow, 2, startDay.Serie, startDay.Number, startDay.EndNumber, startDay.Count);
                                isAdd = true;
                            }
                            if (recept != null)
                            {
                                printBlockInfoAt(cell, currentRow, 4, recept.Serie, recept.Number, recept.EndNumber, recept.Count);
                                isAdd = true;
                            }
                            if (gave != null)
                            {
                                printBlockInfoAt(cell, currentRow, 6, gave.Serie, gave.Number, gave.EndNumber, gave.Count);
                                isAdd = true;
                            }
                            if (spoiled != null)
                            {
                                printBlockInfoAt(cell, currentRow, 8, spoiled.Serie, spoiled.Number, spoiled.EndNumber, spoiled.Count);
                                isAdd = true;
                            }
                            if (endDay != null)
                            {
                                printBlockInfoAt(cell, currentRow, 10, endDay.Serie, endDay.Number, endDay.EndNumber, endDay.Count);
                                isAdd = true;
                            }                            
                            // Region reports tag each written row with the group's inspectorate id
                            // in the last array column.
                            if (isRegion && isAdd)
                            {
                                cell[currentRow, 12] = doc.InspectorateId;
                            }
                            if (isAdd)
                                currentRow = currentRow + 1;
                        }
                    }
                }
                indexTableType = indexTableType + 1;
            }

            // The row limit is checked only after the array is built. Above 64000 positions it
            // shows an error, restores the style, releases Excel and ends without writing any
            // data.
            if (countCells > 64000)
            {
                MdiManager.ShowMessage($"Найдено {countCells} позиций, что превышает максимальное количество строк в Excel.", "Ошибка", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                if (currentStyle != null)
                    ((Application)oXl).ReferenceStyle = (XlReferenceStyle)currentStyle;
                ExcelHelper.ReleaseExcel(oXl, oxlc);
                return;
            }
            synchronizer?.SetState("Форматирование строк таблицы");
            var row = 9;
            // Array row 0 lands on sheet row 9. For countCells = 4 the write covers rows 9 to 12
            // and columns 1 to len.
            ExcelHelper.SetCellValues(oSHT, 9, 1, countCells + 9 - 1, len, cell);
            for (var i = 0; i < currentRow; i++)
            {
                if (synchronizer != null) { if (synchronizer.Token.IsCancellationRequested) { if (currentStyle != null) ((Application)oXl).ReferenceStyle = (XlReferenceStyle)currentStyle; ExcelHelper.ReleaseExcel(oXl, oxlc); return; } }
                synchronizer?.SetProgress(i + 1, currentRow);
                var fillRow = 9 + i;
                // Five column pairs starting at sheet column 3 (3/4, 5/6 … 11/12) line up with the
                // five block kinds. The first column of each pair is left-aligned, the second
                // right-aligned, and both are centred vertically.
                for (var j = 0; j < 5; j++)
                {
                    var collite = 3 + 2 * j;
                    ExcelHelper.SetCellAlignmentLeft(oSHT, fillRow, collite);
                    ExcelHelper.SetCellsVerticalAlignmentCenter(oSHT, fillRow, collite, fillRow, collite);

                    ExcelHelper.SetCellAlignmentRight(oSHT, fillRow, collite + 1);
                    ExcelHelper.SetCellsVerticalAlignmentCenter(oSHT, fillRow, collite + 1, fillRow, collite + 1);
                }
            }
            // Autosizing covers the block columns over the written rows only.
            ExcelHelper.AutoSizeRange(oSHT, 3, 9, 12, 9 + currentRow, true, true);

            // Объединение соледующих ячеек, не смещая данные
            // порядковый № и название типа
            for (var i = 0; i < countOfTableTypes.Count; i++)
            {
                if (synchronizer != null) { if (synchronizer.Token.IsCancellationRequested) { if (currentStyle != null) ((Application)oXl).ReferenceStyle = (XlReferenceStyle)currentStyle; ExcelHelper.ReleaseExcel(oXl, oxlc); return; } }
                synchronizer?.SetProgress(i + 1, countOfTableTypes.Count);
                // row starts at 9 and moves down by each subtype's row count. The number and name
                // go on the first row of that subtype's block, and the merge spans all its
                // countOfTableTypes[i] rows. An empty subtype's single reserved row gets its
                // number and name too.
                ExcelHelper.SetCell(oSHT, row, 2, subtypes[i].Name);
                ExcelHelper.SetCell(oSHT, row, 1, (i + 1).ToString());
                ExcelHelper.MergeCellsAutoSize(oSHT, 2, row, 2, row + countOfTableTypes[i] - 1);
                ExcelHelper.MergeCellsAutoSize(oSHT, 1, row, 1, row + countOfTableTypes[i] - 1);
                row = row + countOfTableTypes[i];
                if (countOfTableTypes[i] == 0) row = row + 1;
            }

            // The table frame spans only the rows actually written (currentRow), from column 1 to
            // len.
            ExcelHelper.MakeTableAtRange(oSHT, 9, 1, 9 + currentRow - 1, len, false, true);
            // One empty row separates the table from the signature block.
            var rowInfo = 9 + currentRow + 1;
            // Sets height 15 on the ten rows starting at rowInfo, which hold the signature and
            // date lines.
            for (var i = 0; i < 10; i++)
            {
                ExcelHelper.SetCellHeight(oSHT, rowInfo + i, 2, 15);
            }
            // The handed-over block: a merged signature line, then position and name captions on
            // the next row, with the name caption merged and centred. rowInfo then moves down by
            // 3.
            ExcelHelper.MergeCells(oSHT, 2, rowInfo, 10, rowInfo, true);
            ExcelHelper.SetCell(oSHT, rowInfo, 2, "Сдал:      _________________");
            ExcelHelper.SetCell(oSHT, (rowInfo + 1), 2, "                 должность");
            ExcelHelper.MergeCells(oSHT, 4, rowInfo + 1, 6, rowInfo + 1, true);
            ExcelHelper.SetCell(oSHT, (rowInfo + 1), 4, "                                     (ФИО)");
            ExcelHelper.SetCellAlignmentCenter(oSHT, (rowInfo + 1), 4);
            rowInfo = rowInfo + 3;
            // The received block repeats the same layout three rows lower, and the date label
            // follows three rows after it.
            ExcelHelper.MergeCells(oSHT, 2, rowInfo, 10, rowInfo, true);
            ExcelHelper.SetCell(oSHT, rowInfo, 2, "Принял:      _________________");
            ExcelHelper.SetCell(oSHT, (rowInfo + 1), 2, "                   должность");
            ExcelHelper.MergeCells(oSHT, 4, rowInfo + 1, 6, rowInfo + 1, true);
            ExcelHelper.SetCell(oSHT, (rowInfo + 1), 4, "                                     (ФИО)");
            ExcelHelper.SetCellAlignmentCenter(oSHT, (rowInfo + 1), 4);
            rowInfo = rowInfo + 3;
            ExcelHelper.SetCell(oSHT, rowInfo, 2, "Дата");
            // Restoring the saved reference style before release matches what every early exit
            // does once Excel is open.
            if (currentStyle != null)
                ((Application)oXl).ReferenceStyle = (XlReferenceStyle)currentStyle;
            ExcelHelper.ReleaseExcel(oXl, oxlc);
        }
    }
}
