using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.Common
{
    /// <summary>
    /// DAO региональных настроек модуля спецпродукции.
    /// </summary>
    public class RegionOptionDAO : PlatformRegionOptionDAO
    {
        public RegionOptionDAO(UnitOfWork uow) : base(uow)
        {
        }
    }
}
