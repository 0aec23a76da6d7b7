using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    /// <summary>
    /// DAO сданной на уничтожение спецпродукции (ГРЗ, бланков).
    /// </summary>
    public class SurrenderedGrzDAO : BaseDAO<SurrenderedGrz>
    {
        public SurrenderedGrzDAO(UnitOfWork uow) : base(uow)
        {
        }

        /// <summary>Не списанные актом и сданные не позже даты списания.</summary>
        public List<SurrenderedGrz> GetNotWriteOff(DateTime writeOffDate) =>
            Items.Where(x => !IsWrittenOff(x) && (x.SurrenderDate == null || x.SurrenderDate < writeOffDate.Date.AddDays(1))).OrderBy(x => x.SurrenderDate).ToList();

        public List<SurrenderedGrz> GetByWriteOffAct(long actId) => Items.Where(x => (x.WriteOffAct?.Id ?? x.WriteOffAct_Id) == actId).ToList();

        /// <summary>Добавляет запись, если такой (серия, номер, подтип) ещё нет.</summary>
        public void AddWithCheck(SurrenderedGrz item)
        {
            var subtypeId = item.Subtype?.Id ?? item.Subtype_Id;
            if (!Items.Any(x => string.Equals(x.Serie, item.Serie, StringComparison.OrdinalIgnoreCase) && x.Number == item.Number && (x.Subtype?.Id ?? x.Subtype_Id) == subtypeId))
            {
                Context.Add(item);
            }
        }

        /// <summary>
        /// Удаляет несписанные записи операции и возвращает списанные (с актом); если удаление не запрещено,
        /// списанные отвязываются от удаляемой операции. Сохраняет (вместе с прочими изменениями контекста);
        /// если удаление операции будет запрещено (есть списанные при запрете), ничего не меняет и не сохраняет.
        /// </summary>
        public List<SurrenderedGrz> RetrieveDocumentsByOperation(long operationId, bool protectedFromDeleting)
        {
            var items = Items.Where(x => x.Operation_Id == operationId).ToList();
            var writtenOff = items.Where(IsWrittenOff).ToList();
            if (protectedFromDeleting && writtenOff.Count > 0)
            {
                return writtenOff;
            }
            items.Except(writtenOff).ToList().ForEach(Context.Remove);
            if (!protectedFromDeleting)
            {
                writtenOff.ForEach(x =>
                {
                    x.Operation = null;
                    x.Operation_Id = null;
                });
            }
            Context.SaveChanges();
            return writtenOff;
        }

        private static bool IsWrittenOff(SurrenderedGrz x) => x.WriteOffAct != null || x.WriteOffAct_Id != null;
    }

    /// <summary>
    /// DAO актов списания сданной спецпродукции.
    /// </summary>
    public class SurrenderedGrzWriteOffActDAO : BaseDAO<SurrenderedGrzWriteOffAct>
    {
        public SurrenderedGrzWriteOffActDAO(UnitOfWork uow) : base(uow)
        {
        }

        /// <summary>Номер нового акта инспекции: наибольший её номер плюс один.</summary>
        public long GetMaxNumberOnInspectorateId(long inspectorateId) =>
            (Items.Where(x => x.Inspector?.Inspectorate_Id == inspectorateId).Max(x => x.Number) ?? 0) + 1;
    }
}
