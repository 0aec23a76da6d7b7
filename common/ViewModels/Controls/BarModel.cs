using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;

namespace IS.DaldeNia.UI.Common.ViewModels.Controls
{
    /// <summary>Панель инструментов: набор команд.</summary>
    public class BarModel
    {
        /// <summary>Команды панели.</summary>
        public ObservableCollection<MyCommand> Commands { get; } = new ObservableCollection<MyCommand>();
    }

    /// <summary>Вид элемента панели.</summary>
    public enum MyParentCommandType
    {
        /// <summary>Кнопка.</summary>
        None,
        /// <summary>Кнопка.</summary>
        Undefined,
        /// <summary>Кнопка.</summary>
        Bar,
        /// <summary>Цветовая легенда без действия.</summary>
        Color,
        /// <summary>Кнопка добавления.</summary>
        Добавить
    }

    /// <summary>Команда панели с видом элемента (и цветом легенды).</summary>
    public class MyParentCommand : MyCommand
    {
        /// <summary>Доступная команда.</summary>
        public MyParentCommand(MyParentCommandType type, Action execute)
            : this(type, execute, true)
        {
        }

        /// <summary>Команда с доступностью.</summary>
        public MyParentCommand(MyParentCommandType type, Action execute, bool canExecute)
            : base(execute, canExecute)
        {
            Type = type;
        }

        /// <summary>Элемент легенды цвета.</summary>
        public MyParentCommand(MyParentCommandType type, Action execute, Color color)
            : this(type, execute, true)
        {
            Color = color;
        }

        /// <summary>Вид элемента.</summary>
        public MyParentCommandType Type { get; }

        /// <summary>Цвет легенды.</summary>
        public Color Color { get; }
    }

    /// <summary>Выпадающая группа команд.</summary>
    public class MyGroupCommand : MyCommand
    {
        /// <summary>Показывать подпись группы.</summary>
        public bool ShowCaption { get; set; }

        /// <summary>Команды группы.</summary>
        public ObservableCollection<MyCommand> Commands { get; } = new ObservableCollection<MyCommand>();
    }

    /// <summary>Значки панели инструментов.</summary>
    public static class BarIconHelper
    {
        /// <summary>Значок по пути вида /Images/Icons16/x_16.png рядом с программой; нет файла — пустой значок того же размера.</summary>
        public static Image GetGlyph(string path)
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
            if (File.Exists(file))
            {
                return Image.FromFile(file);
            }
            var size = path.Contains("32") ? 32 : 16;
            return new Bitmap(size, size);
        }
    }
}
