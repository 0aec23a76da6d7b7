using System;
using System.Drawing;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;

namespace IS.DaldeNia.UI.Common.ViewModels
{
    /// <summary>
    /// Заполнение отчётов Excel по шаблонам: открытие, значения, формат, вставка и удаление строк, показ готовой книги.
    /// Номера строк и столбцов с 1.
    /// </summary>
    public static class ExcelHelper
    {
        private static readonly Excel.XlBordersIndex[] _edges = { Excel.XlBordersIndex.xlEdgeLeft, Excel.XlBordersIndex.xlEdgeTop, Excel.XlBordersIndex.xlEdgeRight, Excel.XlBordersIndex.xlEdgeBottom };

        /// <summary>Печать идёт через службу OpenOffice: незагруженный шаблон тогда считается ошибкой.</summary>
        public static bool IsService { get; set; }

        /// <summary>Запускает Excel.</summary>
        public static Excel.Application OpenWorkbook()
        {
            return new Excel.Application();
        }

        /// <summary>Открывает книгу по шаблону в app (создаёт Excel, если его нет); hidden — не обновлять экран при заполнении. Null, если шаблон не загрузился.</summary>
        public static Excel.Workbook GetXlc<T>(string templateName, ref T app, bool hidden = false) where T : class
        {
            var excel = app as Excel.Application;
            if (excel == null)
                app = (T)(object)(excel = new Excel.Application());
            excel.ScreenUpdating = !hidden;
            excel.ReferenceStyle = Excel.XlReferenceStyle.xlA1;
            try
            {
                return excel.Workbooks.Add(templateName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Лист книги по номеру с 1.</summary>
        public static Excel.Worksheet GetSheet(object workbook, int index = 1)
        {
            return (Excel.Worksheet)((Excel.Workbook)workbook).Worksheets[index];
        }

        /// <summary>Показывает Excel с готовой книгой (она остаётся открытой у пользователя).</summary>
        public static void ReleaseExcel(object app, object workbook, object sheet = null, object range = null)
        {
            if (app is Excel.Application excel)
            {
                excel.ScreenUpdating = true;
                excel.Visible = true;
            }
        }

        /// <summary>Пишет значение в ячейку.</summary>
        public static void SetCell(object sheet, int row, int column, object value)
        {
            Cells(sheet, row, column).Value2 = value;
        }

        /// <summary>Пишет массив (с 0) в прямоугольник, начиная с его левого верхнего угла.</summary>
        public static void SetCellValues(object sheet, int startRow, int startColumn, int endRow, int endColumn, object[,] values)
        {
            Cells(sheet, startRow, startColumn, endRow, endColumn).Value2 = values;
        }

        /// <summary>Пишет под строками startRow..startRow+rowCount-1 столбца формулу их суммы и возвращает её.</summary>
        public static string SetSummCell(object sheet, int startRow, int rowCount, int column)
        {
            string letter = ColumnLetter(column);
            string formula = string.Format("=SUM({0}{1}:{0}{2})", letter, startRow, startRow + rowCount - 1);
            Cells(sheet, startRow + rowCount, column).Formula = formula;
            return formula;
        }

        /// <summary>Пишет текст и подгоняет высоту строки: width — символов в строке текста.</summary>
        public static void SetCellValueAndNormilizeHeight(object sheet, int row, int column, string value, int width)
        {
            SetCell(sheet, row, column, value);
            Cells(sheet, row, column).RowHeight = Lines(value, width) * StandardHeight;
        }

        /// <summary>Подгоняет высоту строки под самый длинный текст в ней: не ниже minHeight, width — символов в строке текста.</summary>
        public static void NormilizeCellHeight(object sheet, int row, double minHeight, int width)
        {
            var used = ((Excel.Worksheet)sheet).UsedRange;
            int lines = Enumerable.Range(used.Column, used.Columns.Count).Max(c => Lines(Convert.ToString(Cells(sheet, row, c).Value2), width));
            Cells(sheet, row, 1).RowHeight = Math.Max(minHeight, lines * StandardHeight);
        }

        /// <summary>Полужирный шрифт ячейки.</summary>
        public static void SetCellBold(object sheet, int row, int column)
        {
            Cells(sheet, row, column).Font.Bold = true;
        }

        /// <summary>Размер шрифта ячейки.</summary>
        public static void SetCellFontSize(object sheet, int row, int column, int size)
        {
            Cells(sheet, row, column).Font.Size = size;
        }

        /// <summary>Высота строки ячейки в пунктах.</summary>
        public static void SetCellHeight(object sheet, int row, int column, double height)
        {
            Cells(sheet, row, column).RowHeight = height;
        }

        /// <summary>Выравнивание ячейки влево.</summary>
        public static void SetCellAlignmentLeft(object sheet, int row, int column)
        {
            Cells(sheet, row, column).HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft;
        }

        /// <summary>Выравнивание ячейки вправо.</summary>
        public static void SetCellAlignmentRight(object sheet, int row, int column)
        {
            Cells(sheet, row, column).HorizontalAlignment = Excel.XlHAlign.xlHAlignRight;
        }

        /// <summary>Выравнивание ячейки по центру.</summary>
        public static void SetCellAlignmentCenter(object sheet, int row, int column)
        {
            Cells(sheet, row, column).HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
        }

        /// <summary>Выделяет ячейку.</summary>
        public static void SelectCell(object sheet, int row, int column)
        {
            Cells(sheet, row, column).Select();
        }

        /// <summary>Таблица: тонкие границы всех ячеек; outline — жирная внешняя рамка; wrap — перенос текста по центру по вертикали.</summary>
        public static void MakeTableAtRange(object sheet, int startRow, int startColumn, int endRow, int endColumn, bool outline = true, bool wrap = false)
        {
            SetCellThinBorders(sheet, startRow, startColumn, endRow, endColumn);
            if (outline)
                SetRangeBorder(sheet, startRow, startColumn, endRow, endColumn, weight: (int)Excel.XlBorderWeight.xlMedium);
            if (wrap)
            {
                WrapText(sheet, startRow, startColumn, endRow, endColumn);
                SetCellsVerticalAlignmentCenter(sheet, startRow, startColumn, endRow, endColumn);
            }
        }

        /// <summary>Рамка вокруг прямоугольника: флаги краёв (1 — есть) слева, сверху, справа, снизу; толщина и цвет линии.</summary>
        public static void SetRangeBorder(object sheet, int startRow, int startColumn, int endRow, int endColumn,
                                          int left = 1, int top = 1, int right = 1, int bottom = 1, int weight = (int)Excel.XlBorderWeight.xlThin, int LineColor = -4105)
        {
            var range = Cells(sheet, startRow, startColumn, endRow, endColumn);
            int[] flags = { left, top, right, bottom };
            for (int i = 0; i < _edges.Length; i++)
            {
                if (flags[i] == 0)
                    continue;
                var border = range.Borders[_edges[i]];
                border.LineStyle = Excel.XlLineStyle.xlContinuous;
                border.Weight = weight;
                if (LineColor != -4105)
                    border.Color = LineColor;
            }
        }

        /// <summary>Тонкие границы всех ячеек прямоугольника.</summary>
        public static void SetCellThinBorders(object sheet, int startRow, int startColumn, int endRow, int endColumn)
        {
            var range = Cells(sheet, startRow, startColumn, endRow, endColumn);
            foreach (var edge in _edges.Concat(new[] { Excel.XlBordersIndex.xlInsideVertical, Excel.XlBordersIndex.xlInsideHorizontal }))
            {
                range.Borders[edge].LineStyle = Excel.XlLineStyle.xlContinuous;
                range.Borders[edge].Weight = Excel.XlBorderWeight.xlThin;
            }
        }

        /// <summary>Выравнивание прямоугольника по центру по вертикали.</summary>
        public static void SetCellsVerticalAlignmentCenter(object sheet, int startRow, int startColumn, int endRow, int endColumn)
        {
            Cells(sheet, startRow, startColumn, endRow, endColumn).VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
        }

        /// <summary>Перенос текста в прямоугольнике.</summary>
        public static void WrapText(object sheet, int startRow, int startColumn, int endRow, int endColumn)
        {
            Cells(sheet, startRow, startColumn, endRow, endColumn).WrapText = true;
        }

        /// <summary>Снимает форматы прямоугольника.</summary>
        public static void ClearFormats(object sheet, int startRow, int startColumn, int endRow, int endColumn)
        {
            Cells(sheet, startRow, startColumn, endRow, endColumn).ClearFormats();
        }

        /// <summary>Удаляет строки startRow..endRow целиком, сдвигая нижние вверх (endRow может быть пределом листа).</summary>
        public static void DeleteRows(object sheet, int startRow, int startColumn, int endRow, int endColumn)
        {
            Cells(sheet, startRow, 1, endRow, 1).EntireRow.Delete();
        }

        /// <summary>Копирует прямоугольник.</summary>
        public static void Copy(object sheet, int startRow, int startColumn, int endRow, int endColumn)
        {
            Cells(sheet, startRow, startColumn, endRow, endColumn).Copy();
        }

        /// <summary>Вставляет скопированные строки на место строк startRow..endRow, сдвигая нижние вниз (как вставка скопированных ячеек Excel).</summary>
        public static void Paste(object sheet, int startRow, int startColumn, int endRow, int endColumn)
        {
            var range = Cells(sheet, startRow, startColumn, endRow, endColumn);
            range.Insert(Excel.XlInsertShiftDirection.xlShiftDown);
            ((Excel.Worksheet)sheet).Paste(range);
        }

        /// <summary>Заливка прямоугольника цветом.</summary>
        public static void SetCellBackgroundColor(object sheet, int startRow, int startColumn, int endRow, int endColumn, Color color)
        {
            Cells(sheet, startRow, startColumn, endRow, endColumn).Interior.Color = ColorTranslator.ToOle(color);
        }

        /// <summary>Заливка прямоугольника цветом Excel.</summary>
        public static void SetCellBackgroundColor(object sheet, int startRow, int startColumn, int endRow, int endColumn, Excel.XlRgbColor color)
        {
            Cells(sheet, startRow, startColumn, endRow, endColumn).Interior.Color = color;
        }

        /// <summary>Вставляет строки newRow..lastRow целиком с форматом строки шаблона под ними, сдвигая нижние вниз.</summary>
        public static void AddRows(object sheet, int newRow, int startColumn, int lastRow, int lastColumn)
        {
            Cells(sheet, newRow, startColumn, lastRow, lastColumn).EntireRow.Insert(Excel.XlInsertShiftDirection.xlShiftDown, Excel.XlInsertFormatOrigin.xlFormatFromRightOrBelow);
        }

        /// <summary>То же, но формат берётся от строки над вставленными.</summary>
        public static void AddRows2(object sheet, int newRow, int startColumn, int lastRow, int lastColumn)
        {
            Cells(sheet, newRow, startColumn, lastRow, lastColumn).EntireRow.Insert(Excel.XlInsertShiftDirection.xlShiftDown, Excel.XlInsertFormatOrigin.xlFormatFromLeftOrAbove);
        }

        /// <summary>Вставляет целую строку под строкой row.</summary>
        public static void AddEntireRowBelowPosition(object sheet, int row)
        {
            Cells(sheet, row + 1, 1).EntireRow.Insert(Excel.XlInsertShiftDirection.xlShiftDown, Excel.XlInsertFormatOrigin.xlFormatFromLeftOrAbove);
        }

        /// <summary>Объединяет ячейки (порядок: столбец, строка); wrap — перенос текста.</summary>
        public static void MergeCells(object sheet, int startColumn, int startRow, int endColumn, int endRow, bool wrap = false)
        {
            var range = Cells(sheet, startRow, startColumn, endRow, endColumn);
            range.MergeCells = true;
            if (wrap)
                range.WrapText = true;
        }

        /// <summary>Объединяет ячейки и подгоняет высоту под текст.</summary>
        public static void MergeCellsAutoSize(object sheet, int startColumn, int startRow, int endColumn, int endRow)
        {
            MergeCells(sheet, startColumn, startRow, endColumn, endRow, true);
            Cells(sheet, startRow, startColumn, endRow, endColumn).Rows.AutoFit();
        }

        /// <summary>Объединяет ячейки с выравниванием по горизонтали (значение XlHAlign).</summary>
        public static void MergeCellsHorizontalAligment(object sheet, int startColumn, int startRow, int endColumn, int endRow, int horizontalAlignment)
        {
            MergeCells(sheet, startColumn, startRow, endColumn, endRow);
            Cells(sheet, startRow, startColumn, endRow, endColumn).HorizontalAlignment = horizontalAlignment;
        }

        /// <summary>Подбор размеров: высота строк; columns — и ширина столбцов; wrap — сначала перенос текста.</summary>
        public static void AutoSizeRange(object sheet, int startColumn, int startRow, int endColumn, int endRow, bool columns = false, bool wrap = false)
        {
            var range = Cells(sheet, startRow, startColumn, endRow, endColumn);
            if (wrap)
                range.WrapText = true;
            if (columns)
                range.Columns.AutoFit();
            range.Rows.AutoFit();
        }

        /// <summary>Текст снизу вверх (90°).</summary>
        public static void VerticalText(object sheet, int startColumn, int startRow, int endColumn, int endRow)
        {
            Cells(sheet, startRow, startColumn, endRow, endColumn).Orientation = 90;
        }

        private const double StandardHeight = 15;

        private static Excel.Range Cells(object sheet, int row, int column)
        {
            return ((Excel.Worksheet)sheet).Cells[row, column];
        }

        private static Excel.Range Cells(object sheet, int startRow, int startColumn, int endRow, int endColumn)
        {
            var ws = (Excel.Worksheet)sheet;
            return ws.Range[ws.Cells[startRow, startColumn], ws.Cells[endRow, endColumn]];
        }

        private static int Lines(string text, int width)
        {
            return string.IsNullOrEmpty(text) ? 1 : text.Split('\n').Sum(s => Math.Max(1, (s.Length + width - 1) / width));
        }

        private static string ColumnLetter(int column)
        {
            string letter = "";
            for (; column > 0; column = (column - 1) / 26)
                letter = (char)('A' + (column - 1) % 26) + letter;
            return letter;
        }
    }
}
