using System.Linq;
using IS.DaldeNia.Core.Data;

namespace IS.DaldeNia.DAL.Common
{
    /// <summary>
    /// DAO настроек инспекций.
    /// </summary>
    public class OptionDAO : BaseDAO<InspectorateOption>
    {
        public OptionDAO(UnitOfWork uow) : base(uow)
        {
        }

        /// <summary>
        /// Настройка optionId инспекции; null, если не задана.
        /// </summary>
        public InspectorateOption Get(long inspectorateId, long optionId) =>
            Items.FirstOrDefault(x => x.Inspectorate_Id == inspectorateId && x.OptionId == optionId);
    }
}
