using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data.Domain.SpecialDocument.Views;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using static IS.DaldeNia.DAL.SpecialDocument.BlankStates;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    /// <summary>
    /// DAO блоков бланков.
    /// </summary>
    public class SpecialDocumentBlockDAO : BaseDAO<SpecialDocumentBlock>
    {
        public SpecialDocumentBlockDAO(UnitOfWork uow) : base(uow)
        {
        }

        /// <summary>Блоки подтипа, в которых остались бланки на складе региона (статус 1), и редактируемый блок.</summary>
        public List<SpecialDocumentBlock> GetRegionBlock(long subtypeId, long? alsoIncludeBlockId) =>
            Items.Where(b => (b.Subtype_Id ?? b.Subtype?.Id) == subtypeId && (b.Id == alsoIncludeBlockId || b.SpecialDocument.Any(d => TypeOf(d.CurrentState) == Received)))
                .OrderBy(b => b.Serie).ThenBy(b => b.StartNumber).ToList();

        /// <summary>Блоки подтипа с бланками склада региона (статус 1 или 5), которые можно списать.</summary>
        public List<SpecialDocumentBlock> GetRegionBlockForWriteOff(long subtypeId, long? alsoIncludeBlockId) =>
            ForWriteOff(subtypeId, Current.Inspectorate_Id, Received, alsoIncludeBlockId);

        /// <summary>Блоки подтипа с бланками инспекции (статус 2 или 5), которые можно списать.</summary>
        public List<SpecialDocumentBlock> GetRegionBlockForWriteOff(long subtypeId, long inspectorateId, long? alsoIncludeBlockId) =>
            ForWriteOff(subtypeId, inspectorateId, InspectorateReceived, alsoIncludeBlockId);

        public bool GetIsCreatedInspectorate(long blockId) => GetById(blockId)?.IsCreatedInInspectorate ?? false;

        /// <summary>
        /// Заполняет InspectorateStartNumber..InspectorateEndNumber — диапазон бланков блока, прошедших через инспекцию
        /// (для склада региона — весь блок).
        /// </summary>
        private List<SpecialDocumentBlock> ForWriteOff(long subtypeId, long inspectorateId, long receipt, long? alsoIncludeBlockId)
        {
            var region = receipt == Received;
            long? OwnerOf(SpecialDocumentState s) => Owner(s) ?? (region ? inspectorateId : (long?)null);
            var blocks = Items.Where(b => (b.Subtype_Id ?? b.Subtype?.Id) == subtypeId && (b.Id == alsoIncludeBlockId || b.SpecialDocument.Any(d =>
                (TypeOf(d.CurrentState) == receipt || TypeOf(d.CurrentState) == Spoiled) && OwnerOf(d.CurrentState) == inspectorateId)))
                .OrderBy(b => b.Serie).ThenBy(b => b.StartNumber).ToList();
            foreach (var b in blocks)
            {
                var held = b.SpecialDocument.Where(d => region || d.SpecialDocumentState.Any(s => OwnerOf(s) == inspectorateId)).Select(d => d.Number).ToList();
                b.InspectorateStartNumber = region ? b.StartNumber : held.Min();
                b.InspectorateEndNumber = region ? b.EndNumber : held.Max();
            }
            return blocks;
        }
    }

    /// <summary>
    /// DAO диапазонов блоков, выданных по накладной в инспекцию.
    /// </summary>
    public class InspectorateSpecialDocumentBlockDAO : BaseDAO<InspectorateSpecialDocumentBlock>
    {
        public InspectorateSpecialDocumentBlockDAO(UnitOfWork uow) : base(uow)
        {
        }

        /// <summary>
        /// Убирает диапазон из контекста. При выдаче в инспекцию (isInspectorateType) снимает добавленные ею статусы 2
        /// бланков диапазона; у блока, созданного в инспекции, — все статусы его бланков (бланки уходят вместе с блоком).
        /// </summary>
        public void DeleteBlockFromLocal(InspectorateSpecialDocumentBlock block, bool isInspectorateType, bool commit)
        {
            var blanks = block.SpecialDocumentBlock?.SpecialDocument.Where(d => d.Number >= block.StartNumber && d.Number <= block.EndNumber).ToList()
                ?? new List<Platform.Core.Data.SpecialDocument>();
            foreach (var d in blanks)
            {
                var states = isInspectorateType
                    ? Chronological(d).Where(s => TypeOf(s) == InspectorateReceived).Reverse().Take(1).ToList()
                    : d.SpecialDocumentState.ToList();
                states.ForEach(Context.Remove);
            }
            Context.Remove(block);
            if (commit)
            {
                Context.SaveChanges();
            }
        }
    }

    /// <summary>
    /// DAO статусов бланков и их истории.
    /// </summary>
    public class SpecialDocumentStateDAO : BaseDAO<SpecialDocumentState>
    {
        public SpecialDocumentStateDAO(UnitOfWork uow) : base(uow)
        {
        }

        /// <summary>История статусов бланка от старых к новым.</summary>
        public List<SpecialDocumentStateHistoryView> GetHistory(long specialDocumentId) =>
            Blank(specialDocumentId).Select(s => Row(s, s.Id, Owner(s))).ToList();

        public SpecialDocumentStateHistoryView GetByIdHistory(long specialDocumentId, long stateId) =>
            GetHistory(specialDocumentId).FirstOrDefault(x => x.Id == stateId);

        private List<SpecialDocumentState> Blank(long specialDocumentId)
        {
            var d = Context.Set<Platform.Core.Data.SpecialDocument>().FirstOrDefault(x => x.Id == specialDocumentId);
            return d == null ? new List<SpecialDocumentState>() : Chronological(d);
        }
    }

    /// <summary>
    /// DAO подтипов бланков.
    /// </summary>
    public class SubtypeDAO : BaseDAO<Subtype>
    {
        public SubtypeDAO(UnitOfWork uow) : base(uow)
        {
        }
    }

    /// <summary>
    /// DAO видов спецпродукции.
    /// </summary>
    public class SpecialDocumentTypeDAO : BaseDAO<SpecialDocumentType>
    {
        public SpecialDocumentTypeDAO(UnitOfWork uow) : base(uow)
        {
        }
    }
}
