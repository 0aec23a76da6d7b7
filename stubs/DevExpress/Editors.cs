// Replacement of the DevExpress WinForms editors written for this project on System.Windows.Forms (not DevExpress code).
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.Utils
{
    /// <summary>Трёхзначное логическое значение.</summary>
    public enum DefaultBoolean { Default, True, False }

    /// <summary>Положение подписи элемента разметки.</summary>
    public enum Locations { Default, Top }

    /// <summary>Тип форматирования колонки.</summary>
    public enum FormatType { None }

    /// <summary>Горизонтальное выравнивание.</summary>
    public enum HorzAlignment { Near }

    /// <summary>Коллекция с добавлением массива элементов.</summary>
    public class AddRangeCollection<T> : Collection<T>
    {
        /// <summary>Добавить элементы.</summary>
        public void AddRange(T[] items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }
    }

    /// <summary>Чтение значений по пути свойств ("A.B.C") и приведение источников данных к списку.</summary>
    internal static class MemberPath
    {
        public static object GetValue(object row, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return row;
            }
            foreach (var part in path.Split('.'))
            {
                var property = row == null ? null : TypeDescriptor.GetProperties(row)[part];
                if (property == null)
                {
                    return null;
                }
                row = property.GetValue(row);
            }
            return row;
        }

        public static PropertyDescriptor Find(Type type, string path)
        {
            PropertyDescriptor property = null;
            foreach (var part in (path ?? "").Split('.'))
            {
                property = type == null ? null : TypeDescriptor.GetProperties(type)[part];
                if (property == null)
                {
                    return null;
                }
                type = property.PropertyType;
            }
            return property;
        }

        public static void SetValue(object row, string path, object value)
        {
            var dot = path.LastIndexOf('.');
            var owner = dot < 0 ? row : GetValue(row, path.Substring(0, dot));
            var property = owner == null ? null : TypeDescriptor.GetProperties(owner)[path.Substring(dot + 1)];
            if (property == null || property.IsReadOnly)
            {
                return;
            }
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (value is string text && type != typeof(string))
            {
                value = text.Length == 0 ? null : property.Converter.ConvertFromString(null, CultureInfo.CurrentCulture, text);
            }
            else if (value != null && !type.IsInstanceOfType(value) && value is IConvertible)
            {
                value = type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
            }
            property.SetValue(owner, value);
        }

        public static IList ToList(object source)
        {
            if (source is IListSource listSource)
            {
                source = listSource.GetList();
            }
            return source as IList ?? (source is IEnumerable items ? new ArrayList(items.Cast<object>().ToList()) : new ArrayList());
        }

        public static Type ItemType(object source)
        {
            return source == null ? null : ListBindingHelper.GetListItemType(source);
        }

        public static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type == null || type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
        }
    }
}

namespace DevExpress.XtraEditors.Mask
{
    /// <summary>Вид маски ввода.</summary>
    public enum MaskType { None, Numeric }

    /// <summary>Маска ввода редактора.</summary>
    public class MaskProperties
    {
        private string _editMask = "";
        private MaskType _maskType;
        private bool _useMaskAsDisplayFormat;

        internal event EventHandler Changed;

        /// <summary>Маска (для числовой — формат .NET, например "000000").</summary>
        public string EditMask { get => _editMask; set { _editMask = value ?? ""; OnChanged(); } }

        /// <summary>Вид маски.</summary>
        public MaskType MaskType { get => _maskType; set { _maskType = value; OnChanged(); } }

        /// <summary>Показывать значение по маске и без фокуса.</summary>
        public bool UseMaskAsDisplayFormat { get => _useMaskAsDisplayFormat; set { _useMaskAsDisplayFormat = value; OnChanged(); } }

        internal bool IsNumeric => _maskType == MaskType.Numeric;

        internal int MaxDigits => IsNumeric ? _editMask.Split('.')[0].Count(c => c == '0' || c == '#') : 0;

        internal object Parse(string text)
        {
            // Only digits are kept, so a minus sign or decimal separator is lost: "-12.5" becomes
            // 125. DevExpress numeric masks such as "n2" accept signs and fractions.
            var digits = new string(text.Where(char.IsDigit).ToArray());
            if (digits.Length == 0)
            {
                return null;
            }
            if (int.TryParse(digits, out var small))
            {
                return small;
            }
            return long.TryParse(digits, out var big) ? (object)big : decimal.Parse(digits, CultureInfo.InvariantCulture);
        }

        internal string Format(object value)
        {
            return IsNumeric && _editMask.Length > 0 && value is IFormattable formattable
                ? formattable.ToString(_editMask, CultureInfo.CurrentCulture)
                : Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        private void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    /// <summary>Вид кнопки редактора.</summary>
    public enum ButtonPredefines { Combo, Undo }

    /// <summary>Кнопка редактора.</summary>
    public class EditorButton
    {
        /// <summary>Создать кнопку заданного вида.</summary>
        public EditorButton(ButtonPredefines kind)
        {
            Kind = kind;
        }

        /// <summary>Вид кнопки.</summary>
        public ButtonPredefines Kind { get; }
    }

    /// <summary>Кнопки редактора.</summary>
    public class EditorButtonCollection : AddRangeCollection<EditorButton>
    {
        internal event EventHandler Changed;

        protected override void InsertItem(int index, EditorButton item)
        {
            base.InsertItem(index, item);
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Аргументы нажатия кнопки редактора.</summary>
    public class ButtonPressedEventArgs : EventArgs
    {
        /// <summary>Создать аргументы.</summary>
        public ButtonPressedEventArgs(EditorButton button)
        {
            Button = button;
        }

        /// <summary>Нажатая кнопка.</summary>
        public EditorButton Button { get; }
    }

    /// <summary>Обработчик нажатия кнопки редактора.</summary>
    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    /// <summary>Колонка выпадающего списка.</summary>
    public class LookUpColumnInfo
    {
        /// <summary>Создать колонку.</summary>
        public LookUpColumnInfo(string fieldName, string caption, int width, FormatType formatType, string formatString, bool visible, HorzAlignment alignment)
        {
            // Caption, width, format and alignment are dropped; only field name and visibility are
            // kept. DevExpress LookUpColumnInfo stores all of them and uses them for the dropdown
            // columns.
            FieldName = fieldName;
            Visible = visible;
        }

        /// <summary>Поле строки.</summary>
        public string FieldName { get; }

        /// <summary>Видимость.</summary>
        public bool Visible { get; }
    }

    /// <summary>Аргументы получения текста значения.</summary>
    public class CustomDisplayTextEventArgs : EventArgs
    {
        /// <summary>Создать аргументы.</summary>
        public CustomDisplayTextEventArgs(object value, string displayText)
        {
            Value = value;
            DisplayText = displayText;
        }

        /// <summary>Значение.</summary>
        public object Value { get; }

        /// <summary>Показываемый текст.</summary>
        public string DisplayText { get; set; }
    }

    /// <summary>Обработчик получения текста значения.</summary>
    public delegate void CustomDisplayTextEventHandler(object sender, CustomDisplayTextEventArgs e);
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>Настройки редактора (общие для редактора и колонки таблицы).</summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        private int _initCount;

        internal event EventHandler Changed;

        /// <summary>Имя.</summary>
        public string Name { get; set; }

        /// <summary>Автоматическая высота.</summary>
        public bool AutoHeight { get; set; } = true;

        /// <summary>Получение текста значения.</summary>
        public event CustomDisplayTextEventHandler CustomDisplayText;

        /// <summary>Начать настройку.</summary>
        public void BeginInit()
        {
            _initCount++;
        }

        /// <summary>Закончить настройку.</summary>
        public void EndInit()
        {
            if (_initCount > 0 && --_initCount == 0)
            {
                OnChanged();
            }
        }

        /// <summary>Текст значения с учётом CustomDisplayText.</summary>
        protected internal virtual string GetDisplayText(object value, string text)
        {
            var handler = CustomDisplayText;
            if (handler == null)
            {
                return text;
            }
            var e = new CustomDisplayTextEventArgs(value, text);
            handler(this, e);
            return e.DisplayText;
        }

        /// <summary>Сообщить редакторам об изменении настроек.</summary>
        protected void OnChanged()
        {
            if (_initCount == 0)
            {
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        internal virtual BaseEdit CreateEditor()
        {
            return null;
        }
    }

    /// <summary>Настройки текстового редактора.</summary>
    public class RepositoryItemTextEdit : RepositoryItem
    {
        private CharacterCasing _characterCasing;

        /// <summary>Создать настройки.</summary>
        public RepositoryItemTextEdit()
        {
            Mask.Changed += (s, e) => OnChanged();
        }

        /// <summary>Маска ввода.</summary>
        public MaskProperties Mask { get; } = new MaskProperties();

        /// <summary>Регистр вводимых букв.</summary>
        public CharacterCasing CharacterCasing { get => _characterCasing; set { _characterCasing = value; OnChanged(); } }
    }

    /// <summary>Настройки редактора с кнопками.</summary>
    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        /// <summary>Создать настройки.</summary>
        public RepositoryItemButtonEdit()
        {
            Buttons.Changed += (s, e) => OnChanged();
        }

        /// <summary>Кнопки.</summary>
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
    }

    /// <summary>Настройки редактора выбора из списка.</summary>
    public class RepositoryItemLookUpEditBase : RepositoryItemButtonEdit
    {
        private object _dataSource;
        private string _displayMember;
        private string _valueMember;
        /// <summary>
        /// Empty by default, whereas a DevExpress LookUpEdit shows "[EditValue is null]" until
        /// NullText is changed.
        /// </summary>
        private string _nullText = "";
        private DefaultBoolean _allowNullInput;

        /// <summary>Источник строк списка.</summary>
        public object DataSource
        {
            get => _dataSource;
            set
            {
                if (_dataSource is IBindingList oldList)
                {
                    oldList.ListChanged -= DataSourceListChanged;
                }
                _dataSource = value;
                if (value is IBindingList newList)
                {
                    newList.ListChanged += DataSourceListChanged;
                }
                OnChanged();
            }
        }

        /// <summary>Поле строки, которое показывается.</summary>
        public string DisplayMember { get => _displayMember; set { _displayMember = value; OnChanged(); } }

        /// <summary>Поле строки, которое становится значением (пусто — сама строка).</summary>
        public string ValueMember { get => _valueMember; set { _valueMember = value; OnChanged(); } }

        /// <summary>Текст пустого значения.</summary>
        public string NullText { get => _nullText; set { _nullText = value ?? ""; OnChanged(); } }

        /// <summary>Можно ли выбрать пустое значение.</summary>
        public DefaultBoolean AllowNullInput { get => _allowNullInput; set { _allowNullInput = value; OnChanged(); } }

        /// <summary>Открытие выпадающей части (sender — редактор).</summary>
        public event EventHandler Popup;

        internal void RaisePopup(BaseEdit editor)
        {
            Popup?.Invoke(editor, EventArgs.Empty);
        }

        internal object GetValue(object row)
        {
            return string.IsNullOrEmpty(_valueMember) ? row : MemberPath.GetValue(row, _valueMember);
        }

        internal virtual string GetRowText(object row)
        {
            var shown = string.IsNullOrEmpty(_displayMember) ? row : MemberPath.GetValue(row, _displayMember);
            return GetDisplayText(GetValue(row), Convert.ToString(shown, CultureInfo.CurrentCulture));
        }

        private void DataSourceListChanged(object sender, ListChangedEventArgs e)
        {
            OnChanged();
        }
    }

    /// <summary>Настройки редактора выбора из списка (LookUpEdit).</summary>
    public class RepositoryItemLookUpEdit : RepositoryItemLookUpEditBase
    {
        /// <summary>Колонки списка (первая видимая показывается, если не задан DisplayMember).</summary>
        public AddRangeCollection<LookUpColumnInfo> Columns { get; } = new AddRangeCollection<LookUpColumnInfo>();

        /// <summary>Показывать заголовок колонок.</summary>
        public bool ShowHeader { get; set; } = true;

        internal override string GetRowText(object row)
        {
            var column = Columns.FirstOrDefault(c => c.Visible);
            if (string.IsNullOrEmpty(DisplayMember) && column != null)
            {
                return GetDisplayText(GetValue(row), Convert.ToString(MemberPath.GetValue(row, column.FieldName), CultureInfo.CurrentCulture));
            }
            return base.GetRowText(row);
        }

        internal override BaseEdit CreateEditor()
        {
            return new LookUpEdit(this);
        }
    }

    /// <summary>Настройки редактора выбора из списка с таблицей в выпадающей части.</summary>
    public class RepositoryItemGridLookUpEdit : RepositoryItemLookUpEditBase
    {
        /// <summary>Таблица выпадающей части.</summary>
        public GridView View { get; set; } = new GridView();

        internal override string GetRowText(object row)
        {
            if (!string.IsNullOrEmpty(DisplayMember))
            {
                return base.GetRowText(row);
            }
            if (View.Columns.Count == 0)
            {
                View.PopulateColumns(MemberPath.ItemType(DataSource));
            }
            var cellValue = View.Columns.Count == 0 ? row : MemberPath.GetValue(row, View.Columns[0].FieldName);
            var text = View.GetCellText(cellValue, Convert.ToString(cellValue, CultureInfo.CurrentCulture));
            return GetDisplayText(GetValue(row), text);
        }

        internal override BaseEdit CreateEditor()
        {
            return new GridLookUpEdit(this);
        }
    }
}

namespace DevExpress.XtraEditors
{
    /// <summary>Источник оформления редакторов (им является LayoutControl).</summary>
    public interface IStyleController
    {
    }

    /// <summary>Основа редакторов: значение EditValue над вложенным стандартным элементом.</summary>
    public class BaseEdit : Control
    {
        private object _editValue;
        private bool _readOnly;

        /// <summary>Создать редактор над элементом ввода.</summary>
        protected BaseEdit(RepositoryItem item, Control editor)
        {
            Item = item;
            Editor = editor;
            editor.Dock = DockStyle.Fill;
            Controls.Add(editor);
            editor.Validating += (s, e) => OnValidating(e);
            editor.Validated += (s, e) => OnValidated(e);
            item.Changed += ItemChanged;
            Size = new Size(100, 20);
            DataBindings.CollectionChanged += (s, e) =>
            {
                if (e.Element is Binding binding)
                {
                    binding.DataSourceNullValue = null;
                }
            };
        }

        /// <summary>Настройки редактора.</summary>
        protected RepositoryItem Item { get; }

        /// <summary>Вложенный элемент ввода.</summary>
        protected Control Editor { get; }

        /// <summary>Редактируемое значение.</summary>
        [Bindable(true)]
        public virtual object EditValue
        {
            get => _editValue;
            set
            {
                value = value is DBNull ? null : value;
                if (Equals(_editValue, value))
                {
                    return;
                }
                _editValue = value;
                RefreshDisplay();
                OnEditValueChanged(EventArgs.Empty);
            }
        }

        /// <summary>Значение изменилось (по нему привязка WinForms видит EditValue).</summary>
        public event EventHandler EditValueChanged;

        /// <summary>Источник оформления (не используется).</summary>
        public IStyleController StyleController { get; set; }

        /// <summary>Только чтение.</summary>
        public virtual bool ReadOnly
        {
            get => _readOnly;
            set
            {
                _readOnly = value;
                ApplyReadOnly(value);
            }
        }

        /// <summary>Текст вложенного элемента.</summary>
        public override string Text
        {
            get => Editor?.Text ?? base.Text;
            set
            {
                if (Editor == null)
                {
                    base.Text = value;
                }
                else
                {
                    Editor.Text = value;
                }
            }
        }

        /// <summary>Проверить значение: Validating и, если не отменено, Validated (привязки OnValidation записывают значение).</summary>
        public virtual bool DoValidate()
        {
            var e = new CancelEventArgs();
            OnValidating(e);
            if (e.Cancel)
            {
                return false;
            }
            OnValidated(EventArgs.Empty);
            return true;
        }

        /// <summary>Поднять EditValueChanged.</summary>
        protected virtual void OnEditValueChanged(EventArgs e)
        {
            EditValueChanged?.Invoke(this, e);
        }

        /// <summary>Принять значение, введённое пользователем (без перерисовки текста).</summary>
        protected void SetEditValueFromEditor(object value)
        {
            if (Equals(_editValue, value))
            {
                return;
            }
            _editValue = value;
            OnEditValueChanged(EventArgs.Empty);
        }

        /// <summary>Показать текущее значение во вложенном элементе.</summary>
        protected virtual void RefreshDisplay()
        {
        }

        /// <summary>Применить настройки редактора.</summary>
        protected virtual void RefreshProperties()
        {
            RefreshDisplay();
        }

        /// <summary>Применить режим только чтения.</summary>
        protected virtual void ApplyReadOnly(bool readOnly)
        {
            // Non-text editors such as the ComboBox and DateTimePicker are disabled outright when
            // read-only, so they grey out and take no focus. DevExpress editors stay enabled and
            // only refuse changes.
            Editor.Enabled = !readOnly;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Editor.Focus();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Item.Changed -= ItemChanged;
            }
            base.Dispose(disposing);
        }

        internal virtual void ShowPopup()
        {
        }

        private void ItemChanged(object sender, EventArgs e)
        {
            RefreshProperties();
        }
    }

    /// <summary>Текстовый редактор с маской ввода.</summary>
    public class TextEdit : BaseEdit
    {
        private bool _updating;

        /// <summary>Создать редактор.</summary>
        public TextEdit() : this(new RepositoryItemTextEdit(), new TextBox())
        {
        }

        /// <summary>Создать редактор с заданными настройками над элементом ввода.</summary>
        protected TextEdit(RepositoryItemTextEdit item, Control editor) : base(item, editor)
        {
            editor.TextChanged += (s, e) => OnEditorTextChanged();
            editor.KeyPress += (s, e) => e.Handled = Properties.Mask.IsNumeric && !char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar);
            editor.Leave += (s, e) => RefreshDisplay();
            RefreshProperties();
        }

        /// <summary>Настройки редактора.</summary>
        public RepositoryItemTextEdit Properties => (RepositoryItemTextEdit)Item;

        /// <summary>Текст для значения (с маской и CustomDisplayText).</summary>
        protected virtual string GetDisplayText(object value)
        {
            return Properties.GetDisplayText(value, Properties.Mask.Format(value));
        }

        /// <summary>Значение для введённого текста.</summary>
        protected virtual object ParseText(string text)
        {
            return Properties.Mask.IsNumeric ? Properties.Mask.Parse(text) : text.Length == 0 ? null : text;
        }

        protected override void RefreshDisplay()
        {
            if (!(Editor is TextBoxBase))
            {
                return;
            }
            _updating = true;
            Editor.Text = EditValue == null ? "" : GetDisplayText(EditValue);
            _updating = false;
        }

        protected override void RefreshProperties()
        {
            if (Editor is TextBox box)
            {
                box.CharacterCasing = Properties.CharacterCasing;
                box.MaxLength = Properties.Mask.MaxDigits > 0 ? Properties.Mask.MaxDigits : 32767;
            }
            base.RefreshProperties();
        }

        protected override void ApplyReadOnly(bool readOnly)
        {
            if (Editor is TextBoxBase box)
            {
                box.ReadOnly = readOnly;
            }
            else
            {
                base.ApplyReadOnly(readOnly);
            }
        }

        private void OnEditorTextChanged()
        {
            if (_updating || !(Editor is TextBoxBase))
            {
                return;
            }
            var text = Editor.Text;
            if (Properties.Mask.IsNumeric && text.Any(c => !char.IsDigit(c)))
            {
                Editor.Text = new string(text.Where(char.IsDigit).ToArray());
                return;
            }
            SetEditValueFromEditor(ParseText(text));
        }
    }

    /// <summary>Многострочный текстовый редактор.</summary>
    public class MemoEdit : TextEdit
    {
        /// <summary>Создать редактор.</summary>
        public MemoEdit() : base(new RepositoryItemTextEdit(), new TextBox { Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical })
        {
            Editor.Dock = DockStyle.None;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            // Explicit bounds: Mono restores a docked multiline box to its first height.
            Editor.SetBounds(0, 0, ClientSize.Width, ClientSize.Height);
        }
    }

    /// <summary>Текстовый редактор с кнопками справа.</summary>
    public class ButtonEdit : TextEdit
    {
        private readonly FlowLayoutPanel _buttons = new FlowLayoutPanel { Dock = DockStyle.Right, AutoSize = true, WrapContents = false, Margin = Padding.Empty };

        /// <summary>Создать редактор с заданными настройками над элементом ввода.</summary>
        protected ButtonEdit(RepositoryItemButtonEdit item, Control editor) : base(item, editor)
        {
            Controls.Add(_buttons);
            _buttons.SendToBack();
            Editor.BringToFront();
            RefreshButtons();
        }

        /// <summary>Настройки редактора.</summary>
        public new RepositoryItemButtonEdit Properties => (RepositoryItemButtonEdit)Item;

        /// <summary>Нажата кнопка редактора.</summary>
        public event ButtonPressedEventHandler ButtonClick;

        /// <summary>Поднять ButtonClick.</summary>
        protected virtual void OnButtonClick(ButtonPressedEventArgs e)
        {
            ButtonClick?.Invoke(this, e);
        }

        /// <summary>Показывать ли кнопку отдельно (у списков стрелка Combo уже есть).</summary>
        protected virtual bool ShowsButton(EditorButton button)
        {
            return true;
        }

        protected override void RefreshProperties()
        {
            base.RefreshProperties();
            RefreshButtons();
        }

        protected override void ApplyReadOnly(bool readOnly)
        {
            base.ApplyReadOnly(readOnly);
            _buttons?.Controls.Cast<Control>().ToList().ForEach(b => b.Enabled = !readOnly);
        }

        private void RefreshButtons()
        {
            if (_buttons == null)
            {
                return;
            }
            _buttons.Controls.Clear();
            foreach (var button in Properties.Buttons.Where(ShowsButton))
            {
                var control = new Button
                {
                    Text = button.Kind == ButtonPredefines.Undo ? "<" : "v",
                    Size = new Size(20, 20),
                    Margin = Padding.Empty,
                    Padding = Padding.Empty,
                    FlatStyle = FlatStyle.Flat,
                    Enabled = !ReadOnly,
                    TabStop = false
                };
                control.Click += (s, e) => OnButtonClick(new ButtonPressedEventArgs(button));
                _buttons.Controls.Add(control);
            }
            _buttons.Visible = _buttons.Controls.Count > 0;
        }
    }

    /// <summary>Выбор значения из списка DataSource: показывает DisplayMember, значение — ValueMember или сама строка.</summary>
    public class LookUpEdit : ButtonEdit
    {
        private object[] _rows = new object[0];
        private bool _updating;

        /// <summary>Создать редактор.</summary>
        public LookUpEdit() : this(new RepositoryItemLookUpEdit())
        {
        }

        internal LookUpEdit(RepositoryItemLookUpEditBase item) : base(item, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList })
        {
            var combo = (ComboBox)Editor;
            combo.SelectedIndexChanged += (s, e) => OnSelectedIndexChanged();
            combo.DropDown += (s, e) => OnPopup();
            RefreshProperties();
        }

        /// <summary>Настройки редактора.</summary>
        public new RepositoryItemLookUpEdit Properties => (RepositoryItemLookUpEdit)Item;

        private object GetSelectedDataRow()
        {
            var index = ((ComboBox)Editor).SelectedIndex;
            return index >= 0 && index < _rows.Length ? _rows[index] : null;
        }

        /// <summary>Открытие списка: Popup настроек и ButtonClick кнопки Combo.</summary>
        protected virtual void OnPopup()
        {
            var item = (RepositoryItemLookUpEditBase)Item;
            item.RaisePopup(this);
            FillRows();
            var comboButton = item.Buttons.FirstOrDefault(b => b.Kind == ButtonPredefines.Combo);
            if (comboButton != null)
            {
                OnButtonClick(new ButtonPressedEventArgs(comboButton));
            }
        }

        protected override bool ShowsButton(EditorButton button)
        {
            return button.Kind != ButtonPredefines.Combo;
        }

        protected override void RefreshProperties()
        {
            base.RefreshProperties();
            FillRows();
        }

        protected override void RefreshDisplay()
        {
            var combo = Editor as ComboBox;
            if (combo == null || _rows == null)
            {
                return;
            }
            var item = (RepositoryItemLookUpEditBase)Item;
            _updating = true;
            combo.SelectedIndex = Array.FindIndex(_rows, r => Equals(item.GetValue(r), EditValue));
            _updating = false;
        }

        internal override void ShowPopup()
        {
            ((ComboBox)Editor).DroppedDown = true;
        }

        private void FillRows()
        {
            var combo = Editor as ComboBox;
            if (combo == null)
            {
                return;
            }
            var item = (RepositoryItemLookUpEditBase)Item;
            var rows = MemberPath.ToList(item.DataSource).Cast<object>();
            // Unless AllowNullInput is False, an extra null row shown as NullText heads the list,
            // and choosing it clears the value. DevExpress lookups have no such row and are
            // cleared with a key combination instead.
            _rows = (item.AllowNullInput == DefaultBoolean.False ? rows : new object[] { null }.Concat(rows)).ToArray();
            _updating = true;
            combo.BeginUpdate();
            combo.Items.Clear();
            combo.Items.AddRange(_rows.Select(r => (object)(r == null ? item.NullText : item.GetRowText(r))).ToArray());
            combo.EndUpdate();
            _updating = false;
            RefreshDisplay();
        }

        private void OnSelectedIndexChanged()
        {
            if (_updating)
            {
                return;
            }
            var row = GetSelectedDataRow();
            SetEditValueFromEditor(row == null ? null : ((RepositoryItemLookUpEditBase)Item).GetValue(row));
        }
    }

    /// <summary>Выбор из списка с таблицей в выпадающей части (редактор ячейки таблицы).</summary>
    public class GridLookUpEdit : LookUpEdit
    {
        internal GridLookUpEdit(RepositoryItemGridLookUpEdit item) : base(item)
        {
        }

        /// <summary>Настройки редактора.</summary>
        public new RepositoryItemGridLookUpEdit Properties => (RepositoryItemGridLookUpEdit)Item;

        /// <summary>
        /// The popup here is the same plain ComboBox list as LookUpEdit. The View's columns are
        /// filled only so that row text can come from the first column, while DevExpress
        /// GridLookUpEdit shows the View as a grid in its dropdown.
        /// </summary>
        protected override void OnPopup()
        {
            if (Properties.View.Columns.Count == 0)
            {
                Properties.View.PopulateColumns(MemberPath.ItemType(Properties.DataSource));
            }
            base.OnPopup();
        }
    }

    /// <summary>Редактор даты (пустое значение — снятая галочка).</summary>
    public class DateEdit : BaseEdit
    {
        private bool _updating;

        /// <summary>Создать редактор.</summary>
        public DateEdit() : base(new RepositoryItem(), new DateTimePicker { Format = DateTimePickerFormat.Short, ShowCheckBox = true, Checked = false })
        {
            // An empty value is shown as an unticked check box on the picker. DevExpress DateEdit
            // has no check box and shows empty text instead.
            var picker = (DateTimePicker)Editor;
            picker.ValueChanged += (s, e) =>
            {
                if (!_updating)
                {
                    SetEditValueFromEditor(picker.Checked ? (object)picker.Value : null);
                }
            };
        }

        protected override void RefreshDisplay()
        {
            var picker = (DateTimePicker)Editor;
            _updating = true;
            picker.Checked = EditValue is DateTime;
            if (EditValue is DateTime date)
            {
                picker.Value = date;
            }
            _updating = false;
        }
    }
}
