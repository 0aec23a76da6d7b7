using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    /// <summary>
    /// DAO заявок инспекций на спецпродукцию.
    /// </summary>
    public class SpecialProductionRequestDAO : BaseDAO<SpecialProductionRequest>
    {
        public SpecialProductionRequestDAO(UnitOfWork uow) : base(uow)
        {
        }

        /// <summary>Заявки инспекции; null — всех инспекций (заявки, их статусы и накладные перечитываются из хранилища).</summary>
        public List<SpecialProductionRequest> GetByInspectorateId(long? inspectorateId)
        {
            Context.Reload(typeof(Platform.Core.Data.InspectorateReceiptInvoiceWaybill));
            Load();
            Context.Reload(typeof(SpecialProductionRequestStatus));
            return Items.Where(x => inspectorateId == null || x.Inspector?.Inspectorate_Id == inspectorateId).OrderByDescending(x => x.Date).ToList();
        }

        /// <summary>Заявка, по которой создана накладная; null, если нет.</summary>
        public SpecialProductionRequest GetByInspectorateReceiptWayBillId(long waybillId) =>
            Items.FirstOrDefault(x => (x.InspectorateReceiptInvoiceWaybill?.Id ?? x.InspectorateReceiptInvoiceWaybill_Id) == waybillId);

        /// <summary>Следующий свободный номер заявки.</summary>
        public long GetNewNumber() => Items.Select(x => x.Number).DefaultIfEmpty(0).Max() + 1;
    }

    /// <summary>
    /// DAO строк заявок.
    /// </summary>
    public class SpecialProductionRequestBlockDAO : BaseDAO<SpecialProductionRequestBlock>
    {
        public SpecialProductionRequestBlockDAO(UnitOfWork uow) : base(uow)
        {
        }

        /// <summary>Удаляет строку из хранилища сразу, не сохраняя прочих изменений контекста.</summary>
        public new void Delete(long id)
        {
            base.Delete(id);
            using (var uow = new UnitOfWork(false))
            {
                new SpecialProductionRequestBlockDAO(uow).DeleteAndCommit(id);
            }
        }
    }

    /// <summary>
    /// DAO статусов заявок.
    /// </summary>
    public class SpecialProductionRequestStatusDAO : BaseDAO<SpecialProductionRequestStatus>
    {
        public SpecialProductionRequestStatusDAO(UnitOfWork uow) : base(uow)
        {
        }
    }

    /// <summary>
    /// DAO типов статусов заявок.
    /// </summary>
    public class SpecialProductionRequestStatusTypeDAO : BaseDAO<SpecialProductionRequestStatusType>
    {
        public SpecialProductionRequestStatusTypeDAO(UnitOfWork uow) : base(uow)
        {
        }
    }
}
