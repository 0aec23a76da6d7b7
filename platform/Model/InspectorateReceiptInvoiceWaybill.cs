/*
 * Holds a waybill header (number, dates, note, issuing and receiving inspectors) and the number
 * ranges issued under it, where each range row points back to both the waybill and its source
 * block. Only StartNumber, EndNumber and Note on a range row raise PropertyChanged, through the
 * base Set, so bindings see edits to those fields but not to the link properties. Count and the
 * masked numbers are computed on every read from the current range and the block's subtype. The
 * explicit ICountable members let range rows be tallied per subtype.
 */
using System;
using System.Collections.Generic;
using IS.DaldeNia.Core.Data;

namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>
    /// Накладная выдачи блоков со склада региона в инспекцию (или прихода в инспекцию).
    /// </summary>
    public class InspectorateReceiptInvoiceWaybill : DomainObject
    {
        public InspectorateReceiptInvoiceWaybill()
        {
            // Starts empty, so rows can be added to a freshly created waybill without a null
            // check.
            InspectorateSpecialDocumentBlock = new HashSet<InspectorateSpecialDocumentBlock>();
        }

        public string Number { get; set; }

        public DateTime? DocumentDate { get; set; }

        public DateTime? OperationDate { get; set; }

        public string Note { get; set; }

        /// <summary>Получатель, введённый текстом; если пуст, печатается выдавший сотрудник.</summary>
        public string InspectorFullName { get; set; }

        /// <summary>Получивший сотрудник.</summary>
        public long? Inspector_Id { get; set; }

        /// <summary>
        /// Navigation for Inspector_Id; the id and the object are separate properties and can
        /// disagree until the context resolves them.
        /// </summary>
        public Inspector Inspector { get; set; }

        /// <summary>Выдавший сотрудник.</summary>
        public long? IssueInspector_Id { get; set; }

        public Inspector IssueInspector { get; set; }

        public ICollection<InspectorateSpecialDocumentBlock> InspectorateSpecialDocumentBlock { get; set; }
    }

    /// <summary>
    /// Часть блока (диапазон номеров), выданная по накладной в инспекцию.
    /// </summary>
    public class InspectorateSpecialDocumentBlock : NotifyingDomainObject, ICountable
    {
        /// <summary>
        /// Backing fields for the notifying properties below, which must write through Set to raise
        /// PropertyChanged.
        /// </summary>
        private int? _startNumber;
        private int? _endNumber;
        private string _note;

        /// <summary>
        /// Leaves every field null, so Count is 0 and the masked numbers are null until a range is
        /// set.
        /// </summary>
        public InspectorateSpecialDocumentBlock()
        {
        }

        /// <summary>Копия строки накладной.</summary>
        public InspectorateSpecialDocumentBlock(int startNumber, int endNumber, string note, long inspectorateReceiptInvoiceWaybill_Id,
            long specialDocumentBlock_Id, InspectorateReceiptInvoiceWaybill waybill, SpecialDocumentBlock block)
        {
            // Fields are assigned directly rather than through the properties, so building the
            // copy raises no PropertyChanged.
            _startNumber = startNumber;
            _endNumber = endNumber;
            _note = note;
            // Both the foreign-key ids and the navigation objects are copied, so the copy carries
            // its links whether or not the objects are attached.
            InspectorateReceiptInvoiceWaybill_Id = inspectorateReceiptInvoiceWaybill_Id;
            SpecialDocumentBlock_Id = specialDocumentBlock_Id;
            InspectorateReceiptInvoiceWaybill = waybill;
            SpecialDocumentBlock = block;
        }

        /// <summary>
        /// Set ignores an equal value, so reassigning the same number raises no event.
        /// </summary>
        public int? StartNumber { get => _startNumber; set => Set(ref _startNumber, value); }

        public int? EndNumber { get => _endNumber; set => Set(ref _endNumber, value); }

        public string Note { get => _note; set => Set(ref _note, value); }

        public long? InspectorateReceiptInvoiceWaybill_Id { get; set; }

        public InspectorateReceiptInvoiceWaybill InspectorateReceiptInvoiceWaybill { get; set; }

        public long? SpecialDocumentBlock_Id { get; set; }

        public SpecialDocumentBlock SpecialDocumentBlock { get; set; }

        /// <summary>Количество бланков в диапазоне.</summary>
        public int Count => ModelFormat.RangeCount(StartNumber, EndNumber);

        /// <summary>
        /// Pads to 6 digits, or 7 for subtype 53; for example, 1234 gives "001234". Without a block
        /// the subtype id is null, so 6 digits are used. A null StartNumber gives null.
        /// </summary>
        public string StartNumberWithMask => ModelFormat.Mask(StartNumber, SpecialDocumentBlock?.Subtype_Id);

        public string EndNumberWithMask => ModelFormat.Mask(EndNumber, SpecialDocumentBlock?.Subtype_Id);

        /// <summary>Для подсчёта по подтипам: Id подтипа блока.</summary>
        long ICountable.Id => SpecialDocumentBlock?.Subtype_Id ?? SpecialDocumentBlock?.Subtype?.Id ?? 0;

        /// <summary>
        /// Null when the block or its subtype is not loaded, even though ICountable.Id may still
        /// fall back to 0.
        /// </summary>
        string ICountable.Title => SpecialDocumentBlock?.Subtype?.Name;
    }
}
