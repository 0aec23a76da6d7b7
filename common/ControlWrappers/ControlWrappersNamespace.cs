namespace IS.DaldeNia.UI.Common.ControlWrappers
{
    /// <summary>Пространство имён обёрток элементов управления.</summary>
    public static class UiControlWrappersNamespace { }
}
