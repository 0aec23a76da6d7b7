using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using IS.DaldeNia.UI.Common.WinForms;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Подписи с редакторами, привязанными к свойствам модели, и колонки таблиц форм модуля.
    /// </summary>
    public static class FormFieldsHelper
    {
        /// <summary>Добавляет в panel подпись и editor; editorProperty привязывается к dataMember источника source.</summary>
        public static T AddField<T>(this Control panel, string caption, T editor, string editorProperty = null, object source = null, string dataMember = null)
            where T : Control
        {
            panel.Controls.Add(new Label { Text = caption, AutoSize = true, Margin = new Padding(6, 6, 0, 0) });
            if (source != null)
            {
                editor.DataBindings.Add(editorProperty, BindingProxy.Of(source), dataMember, true, DataSourceUpdateMode.OnPropertyChanged);
            }
            panel.Controls.Add(editor);
            return editor;
        }

        /// <summary>Панель полей над таблицей.</summary>
        public static FlowLayoutPanel AddFieldsPanel(this Control parent)
        {
            var panel = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            parent.Controls.Add(panel);
            return panel;
        }

        /// <summary>Задаёт колонки таблицы парами «поле (допускается путь A.B), подпись».</summary>
        public static GridView SetColumns(this GridControl grid, params string[] fieldsAndCaptions)
        {
            var view = grid.MainView as GridView ?? new GridView { OptionsBehavior = { Editable = false } };
            view.Columns.Clear();
            for (var i = 0; i + 1 < fieldsAndCaptions.Length; i += 2)
            {
                view.Columns.Add(new GridColumn { FieldName = fieldsAndCaptions[i], Caption = fieldsAndCaptions[i + 1], VisibleIndex = i / 2 });
            }
            grid.MainView = view;
            return view;
        }
    }
}
