namespace IS.DaldeNia.DAL.Common.ViewModels
{
    /// <summary>Пространство имён представлений DAL.</summary>
    public static class DalCommonViewModelsNamespace { }
}

namespace IS.DaldeNia.Platform.DAL.Common.Managment
{
    /// <summary>Пространство имён управления платформы.</summary>
    public static class PlatformDalManagmentNamespace { }
}
