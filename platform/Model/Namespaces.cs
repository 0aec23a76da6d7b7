namespace IS.DaldeNia.Core.Data.Attributes
{
    /// <summary>Пространство имён атрибутов данных.</summary>
    public static class CoreDataAttributesNamespace { }
}

namespace IS.DaldeNia.Core.Data.Extensions
{
    /// <summary>Пространство имён расширений данных.</summary>
    public static class CoreDataExtensionsNamespace { }
}

namespace IS.DaldeNia.Core.Data.Interfaces.View
{
    /// <summary>Пространство имён интерфейсов представлений.</summary>
    public static class CoreDataInterfacesViewNamespace { }
}

namespace IS.DaldeNia.Core.Data.Entities.Administration.Inspectorate
{
    /// <summary>Пространство имён сущностей инспекций.</summary>
    public static class EntitiesInspectorateNamespace { }
}

namespace IS.DaldeNia.Core.Data.Entities.Administration.Inspector
{
    /// <summary>Пространство имён сущностей сотрудников.</summary>
    public static class EntitiesInspectorNamespace { }
}

namespace IS.DaldeNia.Core.Data.Entities.NSI.SpecialDocumentNSI
{
    /// <summary>Пространство имён справочников спецпродукции.</summary>
    public static class EntitiesSpecialDocumentNsiNamespace { }
}

namespace IS.DaldeNia.Core.Data.Entities.Document.SpecialDocument
{
    /// <summary>Пространство имён документов спецпродукции.</summary>
    public static class EntitiesSpecialDocumentNamespace { }
}

namespace IS.DaldeNia.Core.Data.Entities.Document.ProductionBuilding
{
    /// <summary>Пространство имён документов производства.</summary>
    public static class EntitiesProductionBuildingNamespace { }
}

namespace IS.DaldeNia.Platform.Core.Data.Extension
{
    /// <summary>Пространство имён расширений платформы.</summary>
    public static class PlatformDataExtensionNamespace { }
}

namespace IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery
{
    /// <summary>Пространство имён параметров запросов.</summary>
    public static class PlatformParamQueryNamespace { }
}

namespace IS.DaldeNia.Platform.Core.Data.Interfaces.Entities
{
    /// <summary>Пространство имён интерфейсов сущностей.</summary>
    public static class PlatformEntitiesInterfacesNamespace { }
}

namespace IS.DaldeNia.Platform.Core.Result
{
    /// <summary>Пространство имён результатов.</summary>
    public static class PlatformCoreResultNamespace { }
}

namespace IS.DaldeNia.Platform.Core.Common.Utils
{
    /// <summary>Пространство имён служебных средств ядра.</summary>
    public static class PlatformCoreCommonUtilsNamespace { }
}
