namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public static partial class SpecialDocumentReportManager
    {
    }
}
