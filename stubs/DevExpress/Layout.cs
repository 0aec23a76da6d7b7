// Replacement of the DevExpress layout control written for this project on System.Windows.Forms (not DevExpress code).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout.Utils;

namespace DevExpress.XtraLayout.Utils
{
    /// <summary>Видимость элемента разметки.</summary>
    public enum LayoutVisibility { Always, Never }
}

namespace DevExpress.XtraLayout
{
    /// <summary>Способ задания ширины подписи.</summary>
    public enum TextAlignModeItem { UseParentOptions, CustomSize, AutoSize }

    /// <summary>Параметры отображения LayoutControl.</summary>
    public class LayoutOptionsView
    {
        private DefaultBoolean _isReadOnly;

        internal event EventHandler Changed;

        /// <summary>True — все редакторы элементов только для чтения.</summary>
        public DefaultBoolean IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                _isReadOnly = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>Параметры окна настройки разметки (используются только дизайнером).</summary>
    public class LayoutCustomizationOptions
    {
        /// <summary>Положение окна настройки в дизайнере.</summary>
        public Rectangle DesignTimeCustomizationFormPositionAndSize { get; set; }
    }

    /// <summary>Панель, размещающая элементы и их подписи по координатам элементов разметки; лишняя ширина и высота отдаются элементам.</summary>
    public class LayoutControl : Control, ISupportInitialize, IStyleController
    {
        private const int Margins = 10;
        /// <summary>
        /// _root stays null until Root is assigned, and OnLayout arranges nothing while it is null,
        /// whereas the DevExpress LayoutControl creates its own root group when the control is
        /// constructed.
        /// </summary>
        private LayoutControlGroup _root;
        private int _initCount;

        /// <summary>Создать панель.</summary>
        public LayoutControl()
        {
            OptionsView.Changed += (s, e) => ApplyReadOnly();
        }

        /// <summary>Корневая группа.</summary>
        public LayoutControlGroup Root
        {
            get => _root;
            set
            {
                if (_root != null)
                {
                    _root.Owner = null;
                }
                _root = value;
                if (value != null)
                {
                    value.Owner = this;
                }
                RequestLayout();
            }
        }

        /// <summary>Параметры отображения.</summary>
        public LayoutOptionsView OptionsView { get; } = new LayoutOptionsView();

        /// <summary>Параметры окна настройки.</summary>
        public LayoutCustomizationOptions OptionsCustomizationForm { get; } = new LayoutCustomizationOptions();

        /// <summary>Начать настройку.</summary>
        public void BeginInit()
        {
            _initCount++;
        }

        /// <summary>Закончить настройку и разместить элементы.</summary>
        public void EndInit()
        {
            if (_initCount > 0 && --_initCount == 0)
            {
                RequestLayout();
            }
        }

        internal void RequestLayout()
        {
            if (_initCount == 0)
            {
                PerformLayout();
            }
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            if (_root != null && _initCount == 0)
            {
                Arrange();
            }
        }

        private void Arrange()
        {
            var items = new List<KeyValuePair<BaseLayoutItem, Rectangle>>();
            Collect(_root, Point.Empty, items);
            var shown = items.Where(p => p.Key.Visible).ToList();
            foreach (var hidden in items.Where(p => !p.Key.Visible))
            {
                hidden.Key.Conceal();
            }
            // A hidden item's rows close up when no visible item shares them.
            var collapsed = items.Where(p => !p.Key.Visible && !shown.Any(v => v.Value.Top < p.Value.Bottom && v.Value.Bottom > p.Value.Top))
                .Select(p => Tuple.Create(p.Value.Top, p.Value.Bottom)).ToList();
            var boxes = shown.Select(p => new KeyValuePair<BaseLayoutItem, Rectangle>(p.Key, Rectangle.FromLTRB(
                p.Value.Left, p.Value.Top - Measure(collapsed, p.Value.Top), p.Value.Right, p.Value.Bottom - Measure(collapsed, p.Value.Bottom)))).ToList();
            if (boxes.Count == 0)
            {
                return;
            }
            // Captions of one control share the widest width so that editors line up.
            AlignedCaptionWidth = boxes.Select(p => p.Key).OfType<LayoutControlItem>()
                .Where(i => i.TextVisible && i.TextLocation != Locations.Top && i.TextAlignMode == TextAlignModeItem.UseParentOptions)
                .Select(i => Math.Max(i.TextSize.Width, i.MeasureCaption(this))).DefaultIfEmpty(0).Max();
            // Extra width goes to every item, extra height to the tall ones (grids, memos, panels).
            var contentWidth = boxes.Max(p => p.Value.Right);
            var contentHeight = boxes.Max(p => p.Value.Bottom);
            var tall = boxes.Where(p => p.Value.Height > 30).Select(p => Tuple.Create(p.Value.Top, p.Value.Bottom)).ToList();
            var tallHeight = Measure(tall, int.MaxValue);
            var extra = Math.Max(ClientSize.Height - 2 * Margins - contentHeight, -tallHeight / 2);
            var scaleX = contentWidth > 0 ? Math.Max(0.2, (ClientSize.Width - 2 * Margins) / (double)contentWidth) : 1;
            Func<int, int> mapY = y => y + (tallHeight > 0 ? extra * Measure(tall, y) / tallHeight : 0);
            foreach (var box in boxes)
            {
                var left = Margins + (int)(box.Value.Left * scaleX);
                var top = Margins + mapY(box.Value.Top);
                box.Key.Arrange(this, Rectangle.FromLTRB(left, top, Margins + (int)(box.Value.Right * scaleX), Margins + mapY(box.Value.Bottom)));
            }
        }

        internal int AlignedCaptionWidth { get; private set; }

        private static void Collect(LayoutControlGroup group, Point origin, List<KeyValuePair<BaseLayoutItem, Rectangle>> items)
        {
            foreach (var item in group.Items)
            {
                var location = new Point(origin.X + item.Location.X, origin.Y + item.Location.Y);
                // A nested group gets no box of its own here: its items are placed by their summed
                // offsets, and its Text, borders and GroupBordersVisible draw nothing, whereas
                // DevExpress draws a group's caption and frame when its borders are visible.
                if (item is LayoutControlGroup inner)
                {
                    if (inner.Visible)
                    {
                        Collect(inner, location, items);
                    }
                    continue;
                }
                items.Add(new KeyValuePair<BaseLayoutItem, Rectangle>(item, new Rectangle(location, item.Size)));
            }
        }

        /// <summary>Length of the union of the intervals below y.</summary>
        private static int Measure(List<Tuple<int, int>> intervals, int y)
        {
            int total = 0, reached = int.MinValue;
            foreach (var interval in intervals.OrderBy(i => i.Item1))
            {
                var from = Math.Max(interval.Item1, reached);
                var to = Math.Min(interval.Item2, y);
                if (to > from)
                {
                    total += to - from;
                }
                reached = Math.Max(reached, interval.Item2);
            }
            return total;
        }

        private void ApplyReadOnly()
        {
            if (_root == null || OptionsView.IsReadOnly == DefaultBoolean.Default)
            {
                return;
            }
            foreach (var item in _root.AllItems().OfType<LayoutControlItem>())
            {
                if (item.Control is BaseEdit edit)
                {
                    edit.ReadOnly = OptionsView.IsReadOnly == DefaultBoolean.True;
                }
            }
        }
    }

    /// <summary>Элемент разметки: положение, размер и подпись.</summary>
    public class BaseLayoutItem : Component, ISupportInitialize
    {
        private bool _textVisible = true;
        private LayoutVisibility _visibility;
        private Label _caption;

        /// <summary>Текст в окне настройки.</summary>
        public string CustomizationFormText { get; set; }

        /// <summary>Положение в группе.</summary>
        public Point Location { get; set; }

        /// <summary>Имя.</summary>
        public string Name { get; set; }

        /// <summary>Размер.</summary>
        public Size Size { get; set; }

        /// <summary>Высота.</summary>
        public int Height => Size.Height;

        /// <summary>Подпись.</summary>
        public string Text { get; set; }

        /// <summary>Размер подписи (ширина — место под подпись).</summary>
        public Size TextSize { get; set; }

        /// <summary>Показывать подпись.</summary>
        public bool TextVisible { get => _textVisible; set { _textVisible = value; RequestLayout(); } }

        /// <summary>Видимость; Never скрывает элемент и его редактор.</summary>
        public LayoutVisibility Visibility
        {
            get => _visibility;
            set
            {
                _visibility = value;
                if (!Visible)
                {
                    Conceal();
                }
                RequestLayout();
            }
        }

        /// <summary>Показан ли элемент.</summary>
        public bool Visible => _visibility != LayoutVisibility.Never && (Parent == null || Parent.Visible);

        internal LayoutControlGroup Parent { get; set; }

        internal virtual LayoutControl LayoutOwner => Parent?.LayoutOwner;

        /// <summary>Начать настройку.</summary>
        public void BeginInit()
        {
        }

        /// <summary>Закончить настройку.</summary>
        public void EndInit()
        {
            RequestLayout();
        }

        internal virtual void Arrange(LayoutControl owner, Rectangle bounds)
        {
            var inner = Rectangle.Inflate(bounds, -2, -2);
            if (!_textVisible || string.IsNullOrEmpty(Text))
            {
                SetCaption(null, Rectangle.Empty);
                return;
            }
            var width = CaptionWidth(owner);
            SetCaption(owner, new Rectangle(inner.X, inner.Y, this is LayoutControlItem ? width : inner.Width, Math.Min(inner.Height, 20)));
        }

        internal virtual void Conceal()
        {
            SetCaption(null, Rectangle.Empty);
        }

        internal int CaptionWidth(LayoutControl owner)
        {
            var mode = (this as LayoutControlItem)?.TextAlignMode ?? TextAlignModeItem.AutoSize;
            return mode == TextAlignModeItem.AutoSize ? MeasureCaption(owner)
                : mode == TextAlignModeItem.CustomSize ? Math.Max(TextSize.Width, MeasureCaption(owner)) : owner.AlignedCaptionWidth;
        }

        internal int MeasureCaption(Control owner)
        {
            return string.IsNullOrEmpty(Text) ? 0 : TextRenderer.MeasureText(Text, owner.Font).Width + 4;
        }

        internal void SetCaption(LayoutControl owner, Rectangle bounds)
        {
            if (owner == null)
            {
                if (_caption != null)
                {
                    _caption.Visible = false;
                }
                return;
            }
            if (_caption == null)
            {
                _caption = new Label { AutoEllipsis = true, TextAlign = ContentAlignment.MiddleLeft };
            }
            if (_caption.Parent != owner)
            {
                owner.Controls.Add(_caption);
            }
            _caption.Text = Text;
            _caption.Bounds = bounds;
            _caption.Visible = true;
        }

        private void RequestLayout()
        {
            LayoutOwner?.RequestLayout();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _caption?.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>Элементы группы.</summary>
    public class LayoutItemCollection : AddRangeCollection<BaseLayoutItem>
    {
        private readonly LayoutControlGroup _group;

        internal LayoutItemCollection(LayoutControlGroup group)
        {
            _group = group;
        }

        protected override void InsertItem(int index, BaseLayoutItem item)
        {
            base.InsertItem(index, item);
            item.Parent = _group;
            _group.LayoutOwner?.RequestLayout();
        }
    }

    /// <summary>Группа элементов разметки.</summary>
    public class LayoutControlGroup : BaseLayoutItem
    {
        /// <summary>Создать группу.</summary>
        public LayoutControlGroup()
        {
            Items = new LayoutItemCollection(this);
        }

        /// <summary>Отступы без рамки.</summary>
        public DefaultBoolean EnableIndentsWithoutBorders { get; set; }

        /// <summary>Показывать рамку группы.</summary>
        public bool GroupBordersVisible { get; set; } = true;

        /// <summary>Элементы группы.</summary>
        public LayoutItemCollection Items { get; }

        internal LayoutControl Owner { get; set; }

        internal override LayoutControl LayoutOwner => Owner ?? base.LayoutOwner;

        internal IEnumerable<BaseLayoutItem> AllItems()
        {
            return Items.SelectMany(i => i is LayoutControlGroup group ? group.AllItems() : new[] { i });
        }
    }

    /// <summary>Элемент разметки с редактором и подписью слева или сверху.</summary>
    public class LayoutControlItem : BaseLayoutItem
    {
        private Control _control;

        /// <summary>Размещаемый элемент.</summary>
        public Control Control
        {
            get => _control;
            set
            {
                _control = value;
                if (value != null && !Visible)
                {
                    value.Visible = false;
                }
            }
        }

        /// <summary>Положение подписи.</summary>
        public Locations TextLocation { get; set; }

        /// <summary>Способ задания ширины подписи.</summary>
        public TextAlignModeItem TextAlignMode { get; set; }

        /// <summary>Расстояние от подписи до редактора.</summary>
        public int TextToControlDistance { get; set; } = 5;

        internal override void Arrange(LayoutControl owner, Rectangle bounds)
        {
            base.Arrange(owner, bounds);
            if (_control == null)
            {
                return;
            }
            var inner = Rectangle.Inflate(bounds, -2, -2);
            if (TextVisible && !string.IsNullOrEmpty(Text))
            {
                if (TextLocation == Locations.Top)
                {
                    var height = Math.Max(TextSize.Height, 13) + 4;
                    SetCaption(owner, new Rectangle(inner.X, inner.Y, inner.Width, height));
                    inner = Rectangle.FromLTRB(inner.Left, inner.Top + height, inner.Right, inner.Bottom);
                }
                else
                {
                    inner = Rectangle.FromLTRB(inner.Left + CaptionWidth(owner) + TextToControlDistance, inner.Top, inner.Right, inner.Bottom);
                }
            }
            if (_control.Parent != owner)
            {
                owner.Controls.Add(_control);
            }
            _control.Bounds = inner;
            _control.Visible = true;
        }

        internal override void Conceal()
        {
            base.Conceal();
            if (_control != null)
            {
                _control.Visible = false;
            }
        }
    }

    /// <summary>Элемент разметки, состоящий из одной подписи.</summary>
    public class SimpleLabelItem : BaseLayoutItem
    {
        /// <summary>Подсветка при наведении.</summary>
        public bool AllowHotTrack { get; set; }
    }
}
