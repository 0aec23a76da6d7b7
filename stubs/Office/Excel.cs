// Заглушка (stand-in) Excel: не настоящий Excel и не COM. Книги, листы и значения ячеек хранятся в памяти,
// форматирование принимается и не хранится (кроме высоты строк), а когда Excel делают видимым, каждый лист
// каждой открытой книги записывается текстом с табуляциями в папку DALDENIA_REPORTS (по умолчанию временную).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>Заглушка приложения Excel: открытые книги; при показе пишет их листы в файлы.</summary>
    public class Application
    {
        private bool _visible;

        /// <summary>Стиль ссылок; dynamic, как у COM.</summary>
        public dynamic ReferenceStyle { get; set; } = XlReferenceStyle.xlA1;
        /// <summary>Показывать ли предупреждения.</summary>
        public bool DisplayAlerts { get; set; } = true;
        /// <summary>Обновлять ли экран при заполнении.</summary>
        public bool ScreenUpdating { get; set; } = true;
        /// <summary>Открытые книги.</summary>
        public Workbooks Workbooks { get; } = new Workbooks();

        /// <summary>Видимость; каждый показ записывает все листы всех открытых книг в файлы.</summary>
        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                if (!value)
                    return;
                foreach (Workbook wb in Workbooks.Items)
                    foreach (Worksheet ws in wb.Worksheets.Items)
                        StandInOutput.Write(wb.Name + "_" + ws.Name + ".tsv",
                            string.Format("# Заглушка Excel, не настоящий Excel: книга «{0}», лист «{1}». Значения ячеек через табуляцию, строка листа N — строка файла N+1; форматирование не сохраняется.", wb.Name, ws.Name),
                            ws.Lines());
            }
        }
    }

    /// <summary>Открытые книги приложения.</summary>
    public class Workbooks
    {
        internal readonly List<Workbook> Items = new List<Workbook>();

        /// <summary>Открывает новую книгу по шаблону: шаблонов нет, книга пустая и называется по имени шаблона с номером.</summary>
        public Workbook Add(object Template = null)
        {
            var wb = new Workbook(StandInOutput.NewName(Template, "Книга", Items.Count + 1));
            Items.Add(wb);
            return wb;
        }
    }

    /// <summary>Книга Excel.</summary>
    public class Workbook
    {
        internal Workbook(string name)
        {
            Name = name;
        }

        /// <summary>Имя книги.</summary>
        public string Name { get; }
        /// <summary>Листы книги.</summary>
        public Sheets Worksheets { get; } = new Sheets();
    }

    /// <summary>Листы книги: лист с номером больше имеющихся создаётся пустым (шаблон даёт столько листов, сколько просят).</summary>
    public class Sheets
    {
        internal readonly List<Worksheet> Items = new List<Worksheet>();

        /// <summary>Лист по номеру с 1.</summary>
        public object this[object Index]
        {
            get
            {
                int index = Convert.ToInt32(Index);
                if (index < 1)
                    throw new ArgumentOutOfRangeException(nameof(Index));
                while (Items.Count < index)
                    Items.Add(new Worksheet("Лист" + (Items.Count + 1)));
                return Items[index - 1];
            }
        }
    }

    /// <summary>Лист: значения ячеек и высоты строк в памяти.</summary>
    public class Worksheet
    {
        internal const int MaxRows = 1048576, MaxColumns = 16384;
        internal const double StandardHeight = 15;
        internal Dictionary<(int Row, int Column), object> Values = new Dictionary<(int, int), object>();
        internal Dictionary<int, double> Heights = new Dictionary<int, double>();
        internal Range Selected;

        internal Worksheet(string name)
        {
            Name = name;
        }

        /// <summary>Имя листа.</summary>
        public string Name { get; }
        /// <summary>Все ячейки; Cells[строка, столбец] — одна ячейка.</summary>
        public Range Cells => new Range(this, 1, 1, MaxRows, MaxColumns);
        /// <summary>Строки листа (Count — их предел).</summary>
        public Range Rows => new Range(this, 1, 1, MaxRows, MaxColumns, Range.CountRows);
        /// <summary>Столбцы листа (Count — их предел).</summary>
        public Range Columns => new Range(this, 1, 1, MaxRows, MaxColumns, Range.CountColumns);
        /// <summary>Range[ячейка1, ячейка2] — прямоугольник между ячейками.</summary>
        public Range Range => Cells;
        /// <summary>Занятая область: от A1 до последней заполненной строки и столбца.</summary>
        public Range UsedRange => new Range(this, 1, 1, Math.Max(1, Values.Keys.Select(k => k.Row).DefaultIfEmpty().Max()), Math.Max(1, Values.Keys.Select(k => k.Column).DefaultIfEmpty().Max()));
        /// <summary>Рисунки листа.</summary>
        public Shapes Shapes { get; } = new Shapes();

        /// <summary>Вставляет скопированное (Range.Copy) в Destination, повторяя источник по всей области, как Excel.</summary>
        public void Paste(object Destination = null)
        {
            Range source = Range.Clipboard ?? throw new InvalidOperationException("Нечего вставлять: ничего не скопировано.");
            Range target = (Range)Destination ?? Selected ?? throw new ArgumentNullException(nameof(Destination));
            int rows = source.R2 - source.R1 + 1, columns = source.C2 - source.C1 + 1;
            int r2 = Math.Max(target.R2, target.R1 + rows - 1), c2 = Math.Max(target.C2, target.C1 + columns - 1);
            for (int r = target.R1; r <= r2; r++)
                for (int c = target.C1; c <= c2; c++)
                {
                    int sr = source.R1 + (r - target.R1) % rows, sc = source.C1 + (c - target.C1) % columns;
                    source.Sheet.Values.TryGetValue((sr, sc), out object value);
                    SetValue(r, c, value);
                }
        }

        internal void SetValue(int row, int column, object value)
        {
            if (value == null)
                Values.Remove((row, column));
            else
                Values[(row, column)] = value;
        }

        internal double Height(int row) => Heights.TryGetValue(row, out double h) ? h : StandardHeight;

        /// <summary>Сдвигает ячейки и высоты строк ниже row на delta строк (строки row..row-delta-1 при delta &lt; 0 удаляются).</summary>
        internal void ShiftRows(int row, int delta)
        {
            Values = Values.Where(p => delta > 0 || p.Key.Row < row || p.Key.Row >= row - delta)
                .ToDictionary(p => p.Key.Row >= row ? (p.Key.Row + delta, p.Key.Column) : p.Key, p => p.Value);
            Heights = Heights.Where(p => delta > 0 || p.Key < row || p.Key >= row - delta)
                .ToDictionary(p => p.Key >= row ? p.Key + delta : p.Key, p => p.Value);
        }

        internal IEnumerable<string> Lines()
        {
            int rows = Values.Keys.Select(k => k.Row).DefaultIfEmpty().Max();
            int columns = Values.Keys.Select(k => k.Column).DefaultIfEmpty().Max();
            for (int r = 1; r <= rows; r++)
                yield return string.Join("\t", Enumerable.Range(1, columns).Select(c =>
                    Values.TryGetValue((r, c), out object v) ? Convert.ToString(v, CultureInfo.CurrentCulture).Replace('\t', ' ').Replace("\r", "").Replace('\n', ' ') : ""));
        }
    }

    /// <summary>Прямоугольник ячеек листа (номера с 1).</summary>
    public class Range
    {
        internal const int CountCells = 0, CountRows = 1, CountColumns = 2;
        internal static Range Clipboard;
        internal readonly Worksheet Sheet;
        internal readonly int R1, C1, R2, C2;
        private readonly int _countBy;

        internal Range(Worksheet sheet, int r1, int c1, int r2, int c2, int countBy = CountCells)
        {
            Sheet = sheet;
            R1 = r1;
            C1 = c1;
            R2 = r2;
            C2 = c2;
            _countBy = countBy;
        }

        /// <summary>[строка, столбец] — ячейка относительно начала; [ячейка1, ячейка2] — прямоугольник между ними.</summary>
        public Range this[object RowIndex, object ColumnIndex]
        {
            get
            {
                if (RowIndex is Range a && ColumnIndex is Range b)
                    return new Range(Sheet, Math.Min(a.R1, b.R1), Math.Min(a.C1, b.C1), Math.Max(a.R2, b.R2), Math.Max(a.C2, b.C2));
                int r = R1 + Convert.ToInt32(RowIndex) - 1, c = C1 + Convert.ToInt32(ColumnIndex) - 1;
                if (r < 1 || c < 1 || r > Worksheet.MaxRows || c > Worksheet.MaxColumns)
                    throw new ArgumentOutOfRangeException(nameof(RowIndex), string.Format("Нет ячейки ({0}, {1}).", r, c));
                return new Range(Sheet, r, c, r, c);
            }
        }

        /// <summary>Число ячеек, а у Rows/Columns — строк/столбцов.</summary>
        public int Count => _countBy == CountRows ? R2 - R1 + 1 : _countBy == CountColumns ? C2 - C1 + 1 : (R2 - R1 + 1) * (C2 - C1 + 1);
        /// <summary>Номер первого столбца.</summary>
        public int Column => C1;
        /// <summary>Строки диапазона.</summary>
        public Range Rows => new Range(Sheet, R1, C1, R2, C2, CountRows);
        /// <summary>Столбцы диапазона.</summary>
        public Range Columns => new Range(Sheet, R1, C1, R2, C2, CountColumns);
        /// <summary>Целые строки диапазона.</summary>
        public Range EntireRow => new Range(Sheet, R1, 1, R2, Worksheet.MaxColumns, CountRows);
        /// <summary>Расстояние в пунктах от верха листа до первой строки.</summary>
        public double Top => (R1 - 1) * Worksheet.StandardHeight + Sheet.Heights.Where(p => p.Key < R1).Sum(p => p.Value - Worksheet.StandardHeight);

        /// <summary>Значение: чтение — первой ячейки; запись object[,] — блоком с начала, иначе в каждую ячейку.</summary>
        public object Value2
        {
            get { return Sheet.Values.TryGetValue((R1, C1), out object v) ? v : null; }
            set
            {
                var block = value as object[,];
                for (int r = R1; r <= R2; r++)
                    for (int c = C1; c <= C2; c++)
                    {
                        if (block == null)
                            Sheet.SetValue(r, c, value);
                        else if (r - R1 < block.GetLength(0) && c - C1 < block.GetLength(1))
                            Sheet.SetValue(r, c, block[block.GetLowerBound(0) + r - R1, block.GetLowerBound(1) + c - C1]);
                    }
            }
        }

        /// <summary>Формула (хранится текстом, не вычисляется).</summary>
        public object Formula
        {
            get { return Value2; }
            set { Value2 = value; }
        }

        /// <summary>Высота строк в пунктах (хранится).</summary>
        public object RowHeight
        {
            get { return Sheet.Height(R1); }
            set
            {
                for (int r = R1; r <= R2; r++)
                    Sheet.Heights[r] = Convert.ToDouble(value);
            }
        }

        /// <summary>Перенос текста (не хранится).</summary>
        public object WrapText { get; set; }
        /// <summary>Выравнивание по горизонтали (не хранится).</summary>
        public object HorizontalAlignment { get; set; }
        /// <summary>Выравнивание по вертикали (не хранится).</summary>
        public object VerticalAlignment { get; set; }
        /// <summary>Поворот текста (не хранится).</summary>
        public object Orientation { get; set; }
        /// <summary>Объединение ячеек (не хранится).</summary>
        public object MergeCells { get; set; }
        /// <summary>Шрифт (не хранится).</summary>
        public Font Font { get; } = new Font();
        /// <summary>Заливка (не хранится).</summary>
        public Interior Interior { get; } = new Interior();
        /// <summary>Границы (не хранятся).</summary>
        public Borders Borders { get; } = new Borders();

        /// <summary>Вставляет столько целых строк, сколько в диапазоне, сдвигая ниже лежащее вниз.</summary>
        public object Insert(object Shift = null, object CopyOrigin = null)
        {
            Sheet.ShiftRows(R1, R2 - R1 + 1);
            return true;
        }

        /// <summary>Удаляет строки диапазона, сдвигая ниже лежащее вверх.</summary>
        public object Delete(object Shift = null)
        {
            Sheet.ShiftRows(R1, -(R2 - R1 + 1));
            return true;
        }

        /// <summary>Подбор высоты строк по числу строк текста (ширина столбцов не хранится).</summary>
        public object AutoFit()
        {
            if (_countBy == CountColumns)
                return false;
            foreach (var line in Sheet.Values.Where(p => p.Key.Row >= R1 && p.Key.Row <= R2 && p.Key.Column >= C1 && p.Key.Column <= C2).GroupBy(p => p.Key.Row))
                Sheet.Heights[line.Key] = Worksheet.StandardHeight * line.Max(p => Convert.ToString(p.Value).Count(ch => ch == '\n') + 1);
            return true;
        }

        /// <summary>Снимает форматы: высоты строк диапазона возвращаются к стандартной.</summary>
        public object ClearFormats()
        {
            foreach (int r in Sheet.Heights.Keys.Where(r => r >= R1 && r <= R2).ToList())
                Sheet.Heights.Remove(r);
            return true;
        }

        /// <summary>Выделяет диапазон.</summary>
        public object Select()
        {
            Sheet.Selected = this;
            return true;
        }

        /// <summary>Копирует диапазон в буфер.</summary>
        public object Copy(object Destination = null)
        {
            Clipboard = this;
            return true;
        }
    }

    /// <summary>Шрифт диапазона (не хранится).</summary>
    public class Font
    {
        /// <summary>Полужирный.</summary>
        public object Bold { get; set; }
        /// <summary>Размер.</summary>
        public object Size { get; set; }
    }

    /// <summary>Заливка диапазона (не хранится).</summary>
    public class Interior
    {
        /// <summary>Цвет (BGR).</summary>
        public object Color { get; set; }
    }

    /// <summary>Границы диапазона (не хранятся).</summary>
    public class Borders
    {
        private readonly Dictionary<XlBordersIndex, Border> _items = new Dictionary<XlBordersIndex, Border>();

        /// <summary>Граница по краю.</summary>
        public Border this[XlBordersIndex Index] => _items.TryGetValue(Index, out Border b) ? b : _items[Index] = new Border();
    }

    /// <summary>Одна граница (не хранится).</summary>
    public class Border
    {
        /// <summary>Тип линии.</summary>
        public object LineStyle { get; set; }
        /// <summary>Толщина.</summary>
        public object Weight { get; set; }
        /// <summary>Цвет (BGR).</summary>
        public object Color { get; set; }
    }

    /// <summary>Рисунки листа.</summary>
    public class Shapes
    {
        internal readonly List<Shape> Items = new List<Shape>();

        /// <summary>Встраивает копию файла рисунка (байты читаются сразу) в точке Left/Top размером Width×Height.</summary>
        public Shape AddPicture(string Filename, Core.MsoTriState LinkToFile, Core.MsoTriState SaveWithDocument, double Left, double Top, double Width, double Height)
        {
            var shape = new Shape { Bytes = File.ReadAllBytes(Filename), Left = Left, Top = Top, Width = Width, Height = Height };
            Items.Add(shape);
            return shape;
        }
    }

    /// <summary>Рисунок на листе.</summary>
    public class Shape
    {
        internal byte[] Bytes;
        internal double Left, Top, Width, Height;
    }

    /// <summary>Стиль ссылок.</summary>
    public enum XlReferenceStyle { xlA1 = 1 }
    /// <summary>Выравнивание по горизонтали.</summary>
    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131, xlHAlignRight = -4152 }
    /// <summary>Выравнивание по вертикали.</summary>
    public enum XlVAlign { xlVAlignCenter = -4108 }
    /// <summary>Цвета RGB Excel (BGR).</summary>
    public enum XlRgbColor { rgbSilver = 12632256, rgbYellow = 65535, rgbLightGreen = 9498256 }
    /// <summary>Края и внутренние линии диапазона.</summary>
    public enum XlBordersIndex { xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10, xlInsideVertical = 11, xlInsideHorizontal = 12 }
    /// <summary>Тип линии.</summary>
    public enum XlLineStyle { xlContinuous = 1 }
    /// <summary>Толщина линии.</summary>
    public enum XlBorderWeight { xlThin = 2, xlMedium = -4138 }
    /// <summary>Сдвиг при вставке.</summary>
    public enum XlInsertShiftDirection { xlShiftDown = -4121 }
    /// <summary>Откуда берётся формат вставленных строк.</summary>
    public enum XlInsertFormatOrigin { xlFormatFromLeftOrAbove = 0, xlFormatFromRightOrBelow = 1 }

    /// <summary>Запись листов и документов заглушки в текстовые файлы.</summary>
    internal static class StandInOutput
    {
        /// <summary>Имя новой книги или документа: имя файла шаблона (или fallback) с номером.</summary>
        internal static string NewName(object template, string fallback, int number)
        {
            return (template == null ? fallback : Path.GetFileNameWithoutExtension(template.ToString().Replace('\\', '/'))) + number;
        }

        internal static void Write(string fileName, string header, IEnumerable<string> lines)
        {
            string folder = Environment.GetEnvironmentVariable("DALDENIA_REPORTS");
            folder = string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder;
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, string.Concat(fileName.Select(ch => Path.GetInvalidFileNameChars().Contains(ch) ? '_' : ch)));
            File.WriteAllLines(path, new[] { header }.Concat(lines));
            Console.WriteLine(path);
        }
    }
}

namespace Microsoft.Office.Core
{
    /// <summary>Трёхзначный признак Office.</summary>
    public enum MsoTriState { msoFalse = 0, msoCTrue = 1 }
}
