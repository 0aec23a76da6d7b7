using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Domain.SpecialDocument.Views;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using static IS.DaldeNia.DAL.SpecialDocument.BlankStates;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    /// <summary>
    /// DAO актов списания бланков.
    /// </summary>
    public class WriteOffActDAO : BaseDAO<WriteOffAct>
    {
        public WriteOffActDAO(UnitOfWork uow) : base(uow)
        {
        }

        public List<WriteOffAct> GetAll(long inspectorateId) =>
            Items.Where(x => x.Inspector?.Inspectorate_Id == inspectorateId).OrderBy(x => x.OperationDate).ToList();

        /// <summary>Наибольший номер акта инспекции пользователя; 0, если актов нет.</summary>
        public int GetMaxDocumentNumber() => (int)(GetAll(Current.Inspectorate_Id).Max(x => x.Number) ?? 0);

        /// <summary>
        /// Последний ли акт: у инспекции нет более позднего сохранённого акта и бланки акта не меняли статус после списания.
        /// </summary>
        public bool IsLastWriteOffAct(long actId)
        {
            var act = GetById(actId);
            if (act == null || Context.IsNew(act))
            {
                return true;
            }
            var later = GetAll(act.Inspector?.Inspectorate_Id ?? 0).Any(x => x != act && !Context.IsNew(x)
                && (x.OperationDate > act.OperationDate || x.OperationDate == act.OperationDate && x.Id > act.Id));
            return !later && act.WriteOffItem.All(i => i.SpecialDocumentBlock == null || i.SpecialDocumentBlock.SpecialDocument
                .Where(d => d.Number >= i.StartNumber && d.Number <= i.EndNumber).All(StillWrittenOff));
        }

        /// <summary>Удаляет акт и сохраняет; бланки его строк возвращаются в статус до списания, как при удалении строки.</summary>
        public override void DeleteAndCommit(WriteOffAct item)
        {
            var act = item == null || Context.IsNew(item) ? item : GetById(item.Id) ?? item;
            foreach (var row in act?.WriteOffItem.ToList() ?? new List<WriteOffItem>())
            {
                new WriteOffItemDAO(Context).Delete(row, false, false, false);
            }
            base.DeleteAndCommit(item);
        }
    }

    /// <summary>
    /// DAO строк актов списания.
    /// </summary>
    public class WriteOffItemDAO : BaseDAO<WriteOffItem>
    {
        public WriteOffItemDAO(UnitOfWork uow) : base(uow)
        {
        }

        /// <summary>Лежит ли номер в прежнем диапазоне строки того же блока.</summary>
        public bool IsThisBlock(WriteOffItem oldItem, WriteOffItem item, int number) =>
            oldItem != null && oldItem.SpecialDocumentBlock?.Id == item.SpecialDocumentBlock?.Id && number >= oldItem.StartNumber && number <= oldItem.EndNumber;

        /// <summary>Удаляет строку, вернув её бланки в статус до списания.</summary>
        public new void Delete(WriteOffItem item, bool commit, bool b2, bool b3)
        {
            Restore(item);
            base.Delete(item, commit, b2, b3);
        }

        /// <summary>Удаляет строку, вернув её бланки в статус до списания, и сохраняет.</summary>
        public new void DeleteAndCommit(WriteOffItem item)
        {
            Restore(item);
            base.DeleteAndCommit(item);
        }

        private void Restore(WriteOffItem item)
        {
            if (item?.SpecialDocumentBlock != null && item.StartNumber.HasValue && item.EndNumber.HasValue)
            {
                new SpecialDocumentDAO(Context).ChangeStateToLast(item.StartNumber.Value, item.EndNumber.Value, item.SpecialDocumentBlock.Id, item, false, true, false);
            }
        }
    }

    /// <summary>
    /// DAO типов списания.
    /// </summary>
    public class WriteOffTypeDAO : BaseDAO<WriteOffType>
    {
        public WriteOffTypeDAO(UnitOfWork uow) : base(uow)
        {
        }
    }

    /// <summary>
    /// DAO реестра актов списания.
    /// </summary>
    public class WriteOffActViewDAO : BaseDAO<WriteOffActView>
    {
        public WriteOffActViewDAO(UnitOfWork uow) : base(uow)
        {
        }

        /// <summary>Акты инспекции (null — всех) с датой операции в периоде (акты перечитываются: их сохраняют другие формы).</summary>
        public List<WriteOffActView> Get(Inspectorate inspectorate, DateTime start, DateTime end)
        {
            Context.Reload(typeof(WriteOffAct));
            return Context.Set<WriteOffAct>().Where(x => (inspectorate == null || x.Inspector?.Inspectorate_Id == inspectorate.Id) && x.OperationDate >= start && x.OperationDate <= end)
                .OrderBy(x => x.Number).Select(x => new WriteOffActView
                {
                    Id = x.Id,
                    Number = x.Number,
                    DocumentDate = x.DocumentDate,
                    OperationDate = x.OperationDate,
                    WriteOffTypeName = x.WriteOffType?.Name,
                    InspectorateName = x.Inspector?.Inspectorate?.Name
                }).ToList();
        }
    }
}
