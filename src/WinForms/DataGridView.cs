using DevExpress.XtraGrid.Views.Grid;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>Табличное представление форм модуля (объявлено здесь, а не в WinControls: иначе имя неоднозначно с System.Windows.Forms.DataGridView).</summary>
    public class DataGridView : GridView
    {
    }
}
