using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>
    /// DAO региональных настроек: строка настройки имеет Id, равный номеру настройки.
    /// </summary>
    public class PlatformRegionOptionDAO : BaseDAO<RegionOption>
    {
        public PlatformRegionOptionDAO(UnitOfWork uow) : base(uow)
        {
        }

        /// <summary>Настройка региона; null, если не задана.</summary>
        public RegionOption Get(long optionId) => GetById(optionId);
    }

    /// <summary>
    /// DAO типов статусов бланков.
    /// </summary>
    public class SpecialDocumentStateTypeDAO : BaseDAO<SpecialDocumentStateType>
    {
        public SpecialDocumentStateTypeDAO(UnitOfWork uow) : base(uow)
        {
        }

        /// <summary>Тип статуса без списка статусов бланков (у типа его нет).</summary>
        public SpecialDocumentStateType GetByIdWithoutItems(long id) => GetById(id);
    }

    /// <summary>
    /// DAO изготовителей бланков.
    /// </summary>
    public class SupplierDAO : BaseDAO<Supplier>
    {
        public SupplierDAO(UnitOfWork uow) : base(uow)
        {
        }
    }

    /// <summary>
    /// DAO инспекторов (списки упорядочены по ФИО).
    /// </summary>
    public class InspectorDAO : BaseDAO<Inspector>
    {
        public InspectorDAO(UnitOfWork uow) : base(uow)
        {
        }

        public override List<Inspector> GetAll() => Items.OrderBy(x => x.FullName).ToList();

        public List<Inspector> GetByInspectorateId(long inspectorateId) => GetAll().Where(x => x.Inspectorate_Id == inspectorateId).ToList();

        /// <summary>Инспекторы инспекции текущего региона с кодом code (0 — региональное управление).</summary>
        public List<Inspector> GetByInspectorateCode(int code) =>
            GetAll().Where(x => x.Inspectorate != null && x.Inspectorate.Code == code && InspectorateDAO.InRegion(x.Inspectorate, null)).ToList();

        public List<Inspector> GetRegionInspector() => GetByInspectorateCode(0);

        /// <summary>Все инспекторы, кроме инспекторов регионального управления.</summary>
        public List<Inspector> GetWithoutRegionInspector() => GetAll().Except(GetRegionInspector()).ToList();
    }

    /// <summary>
    /// DAO инспекций.
    /// </summary>
    public class InspectorateDAO : BaseDAO<Inspectorate>
    {
        public InspectorateDAO(UnitOfWork uow) : base(uow)
        {
        }

        /// <summary>Региональное управление (код 0) региона regionCode (по умолчанию — текущего).</summary>
        public Inspectorate GetZeroInspectorate(byte? regionCode = null) => Items.FirstOrDefault(x => x.Code == 0 && InRegion(x, regionCode));

        /// <summary>Инспекции региона, кроме регионального управления, по коду.</summary>
        public List<Inspectorate> GetAllWithoutZeroInspectorate(byte? regionCode = null) =>
            Items.Where(x => x.Code != 0 && InRegion(x, regionCode)).OrderBy(x => x.Code).ToList();

        /// <summary>Инспекция относится к региону (без кода региона или без входа — к любому).</summary>
        internal static bool InRegion(Inspectorate inspectorate, byte? regionCode)
        {
            var region = regionCode ?? Current.Inspectorate?.RegionCode;
            return region == null || inspectorate.RegionCode == null || inspectorate.RegionCode == region;
        }
    }
}
