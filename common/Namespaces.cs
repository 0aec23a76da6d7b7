namespace IS.DaldeNia.UI.Common.Reporting
{
    /// <summary>Пространство имён отчётов интерфейса.</summary>
    public static class UiReportingNamespace { }
}

namespace IS.DaldeNia.UI.Common.Resources
{
    /// <summary>Пространство имён ресурсов интерфейса.</summary>
    public static class UiResourcesNamespace { }
}

namespace IS.DaldeNia.UI.Common.Providers
{
    /// <summary>Пространство имён поставщиков данных интерфейса.</summary>
    public static class UiProvidersNamespace { }
}

namespace IS.DaldeNia.UI.Common.Models
{
    /// <summary>Пространство имён моделей интерфейса.</summary>
    public static class UiModelsNamespace { }
}

namespace IS.DaldeNia.UI.Common.Models.Dialog
{
    /// <summary>Пространство имён моделей диалогов.</summary>
    public static class UiDialogModelsNamespace { }
}

namespace IS.DaldeNia.UI.Common.Common
{
    /// <summary>Пространство имён общих типов интерфейса.</summary>
    public static class UiCommonNamespace { }
}

namespace IS.DaldeNia.UI.Common.Helpers.Data
{
    /// <summary>Пространство имён помощников данных.</summary>
    public static class UiDataHelpersNamespace { }
}

namespace IS.DaldeNia.UI.Common.Interfaces.ViewModels
{
    /// <summary>Пространство имён интерфейсов моделей представления.</summary>
    public static class UiViewModelInterfacesNamespace { }
}

namespace IS.DaldeNia.UI.Common.Services
{
    /// <summary>Пространство имён служб интерфейса.</summary>
    public static class UiServicesNamespace { }
}

namespace IS.DaldeNia.UI.SpecialDocument.ObjectsCreator
{
    /// <summary>Пространство имён создания объектов модуля.</summary>
    public static class ObjectsCreatorNamespace { }
}
