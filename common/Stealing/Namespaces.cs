namespace IS.DaldeNia.UI.Stealing.Infrastructure
{
    /// <summary>Пространство имён инфраструктуры реестра утрат и хищений.</summary>
    public static class StealingInfrastructureNamespace { }
}

namespace IS.DaldeNia.UI.Stealing.Infrastructure.Search
{
    /// <summary>Пространство имён поиска по реестру утрат и хищений.</summary>
    public static class StealingSearchNamespace { }
}
