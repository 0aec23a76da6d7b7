using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using static IS.DaldeNia.DAL.SpecialDocument.BlankStates;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    /// <summary>
    /// DAO накладных прихода на склад региона.
    /// </summary>
    public class RegionReceiptInvoiceWaybillDAO : BaseDAO<RegionReceiptInvoiceWaybill>
    {
        public RegionReceiptInvoiceWaybillDAO(UnitOfWork uow) : base(uow)
        {
        }

        /// <summary>Накладные склада региона (без созданных в инспекциях), перечитанные с блоками: их меняют другие формы.</summary>
        public List<RegionReceiptInvoiceWaybill> GetAllRegion()
        {
            Load();
            Context.Reload(typeof(SpecialDocumentBlock));
            return Items.Where(x => !x.SpecialDocumentBlock.Any(b => b.IsCreatedInInspectorate)).OrderBy(x => x.OperationDate).ToList();
        }

        /// <summary>Выданы ли блоки накладной в инспекции (по перечитанным выдачам: их сохраняют другие формы).</summary>
        public bool GetChildWayBill(long regionWaybillId) => new SpecialDocumentDAO(Context).Fresh(() =>
            Context.Set<InspectorateSpecialDocumentBlock>().Any(x => x.SpecialDocumentBlock?.ReceiptInvoiceWaybill?.Id == regionWaybillId));

        public RegionReceiptInvoiceWaybill GetByIdOnSpecBlock(long specialDocumentBlockId) =>
            Context.Set<SpecialDocumentBlock>().FirstOrDefault(x => x.Id == specialDocumentBlockId)?.ReceiptInvoiceWaybill;

        /// <summary>Удаляет накладную с её блоками, бланками и их статусами и сохраняет.</summary>
        public new void DeleteAndCommit(RegionReceiptInvoiceWaybill item)
        {
            var waybill = item == null ? null : GetById(item.Id);
            foreach (var block in waybill?.SpecialDocumentBlock.ToList() ?? new List<SpecialDocumentBlock>())
            {
                foreach (var d in block.SpecialDocument.ToList())
                {
                    d.SpecialDocumentState.ToList().ForEach(Context.Remove);
                    Context.Remove(d);
                }
                Context.Remove(block);
            }
            base.DeleteAndCommit(waybill);
        }
    }

    /// <summary>
    /// DAO накладных выдачи (прихода) в инспекцию.
    /// </summary>
    public class InspectorateReceiptInvoiceWayBillDAO : BaseDAO<InspectorateReceiptInvoiceWaybill>
    {
        public InspectorateReceiptInvoiceWayBillDAO(UnitOfWork uow) : base(uow)
        {
        }

        /// <summary>Накладные выдачи со склада региона.</summary>
        public List<InspectorateReceiptInvoiceWaybill> GetAllForRegion() => Fresh().Where(IsCentral).OrderBy(x => x.OperationDate).ToList();

        /// <summary>Накладные инспекции, созданные в ней самой (без выданных централизованно со склада региона).</summary>
        public List<InspectorateReceiptInvoiceWaybill> GetAllWitoutCentralControl(long inspectorateId) =>
            Fresh().Where(x => x.Inspector?.Inspectorate_Id == inspectorateId && !IsCentral(x)).OrderBy(x => x.OperationDate).ToList();

        /// <summary>Есть ли среди бланков накладной выданные, списанные или испорченные.</summary>
        public bool GetBusy(long waybillId) => GetById(waybillId)?.InspectorateSpecialDocumentBlock.Any(b => b.SpecialDocumentBlock != null
            && b.SpecialDocumentBlock.SpecialDocument.Any(d => d.Number >= b.StartNumber && d.Number <= b.EndNumber && BusyInInspectorate(d))) ?? false;

        /// <summary>Накладная для просмотра.</summary>
        public InspectorateReceiptInvoiceWaybill GetByIdForShow(long id) => GetById(id);

        /// <summary>Накладные, перечитанные с блоками и строками: их сохраняют другие формы.</summary>
        private List<InspectorateReceiptInvoiceWaybill> Fresh()
        {
            Context.Reload(typeof(SpecialDocumentBlock));
            Load();
            Context.Reload(typeof(InspectorateSpecialDocumentBlock));
            return Items;
        }

        private static bool IsCentral(InspectorateReceiptInvoiceWaybill x) => x.InspectorateSpecialDocumentBlock.Any(b => b.SpecialDocumentBlock?.IsCreatedInInspectorate == false);
    }
}
