using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;

namespace IS.DaldeNia.DAL.Stealing
{
    /// <summary>
    /// DAO реестра похищенной и утраченной спецпродукции.
    /// </summary>
    public class StealingSpecialDocumentDAO : BaseDAO<StealingSpecialDocument>
    {
        public StealingSpecialDocumentDAO(UnitOfWork uow) : base(uow)
        {
        }

        public List<StealingSpecialDocument> GetProductionForOperation(long operationId) => Items.Where(x => x.Operation_Id == operationId).ToList();

        /// <summary>Отвязывает записи от операции в контексте (сохранит следующий SaveChanges).</summary>
        public void ClearOperation(List<StealingSpecialDocument> items)
        {
            foreach (var x in items)
            {
                x.Operation = null;
                x.Operation_Id = null;
            }
        }
    }
}
