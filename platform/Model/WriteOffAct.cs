/*
 * Models acts that write off blanks. An act carries its number, dates, the inspector who wrote the
 * act, an optional region inspector and a write-off type, and it owns items. Each item covers a
 * number range StartNumber..EndNumber inside one block. Only DocumentDate and OperationDate go
 * through the base class's Set; the other properties are plain. An item's count and masked numbers
 * are derived from its range and from its block's subtype.
 */
using System;
using System.Collections.Generic;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Акт списания бланков спецпродукции.
    /// </summary>
    public class WriteOffAct : NotifyingDomainObject
    {
        private DateTime? _documentDate;
        private DateTime? _operationDate;

        public WriteOffAct()
        {
            // Starts empty so items can be added to a new act before saving; adding the same item
            // instance twice leaves one entry.
            WriteOffItem = new HashSet<WriteOffItem>();
        }

        public long? Number { get; set; }

        public DateTime? DocumentDate { get => _documentDate; set => Set(ref _documentDate, value); }

        public DateTime? OperationDate { get => _operationDate; set => Set(ref _operationDate, value); }

        public long? Inspector_Id { get; set; }

        public Inspector Inspector { get; set; }

        /// <summary>Сотрудник региона, принимающий бланки по акту «Возврат».</summary>
        public long? RegionInspector_Id { get; set; }

        public Inspector RegionInspector { get; set; }

        public long? WriteOffType_Id { get; set; }

        public WriteOffType WriteOffType { get; set; }

        public ICollection<WriteOffItem> WriteOffItem { get; set; }
    }

    /// <summary>
    /// Строка акта списания: диапазон номеров внутри блока.
    /// </summary>
    public class WriteOffItem : DomainObject
    {
        public WriteOffItem()
        {
        }

        /// <summary>
        /// Only the navigation properties are set here; SpecialDocumentBlock_Id and WriteOffAct_Id
        /// are left null by this constructor.
        /// </summary>
        public WriteOffItem(int startNumber, int endNumber, string note, WriteOffAct writeOffAct, SpecialDocumentBlock block)
        {
            StartNumber = startNumber;
            EndNumber = endNumber;
            Note = note;
            WriteOffAct = writeOffAct;
            SpecialDocumentBlock = block;
        }

        public int? StartNumber { get; set; }

        public int? EndNumber { get; set; }

        public string Note { get; set; }

        public long? SpecialDocumentBlock_Id { get; set; }

        public SpecialDocumentBlock SpecialDocumentBlock { get; set; }

        public long? WriteOffAct_Id { get; set; }

        public WriteOffAct WriteOffAct { get; set; }

        /// <summary>Количество бланков в диапазоне.</summary>
        public int Count => ModelFormat.RangeCount(StartNumber, EndNumber);

        /// <summary>
        /// Masking takes the subtype only from the block's Subtype_Id, so null is passed as the
        /// subtype when the block is not loaded or its foreign key is unset; both ends of the range
        /// use the same rule.
        /// </summary>
        public string StartNumberWithMask => ModelFormat.Mask(StartNumber, SpecialDocumentBlock?.Subtype_Id);

        public string EndNumberWithMask => ModelFormat.Mask(EndNumber, SpecialDocumentBlock?.Subtype_Id);
    }

    /// <summary>
    /// Тип (причина) списания: 3 — «Возврат», 5 — по умолчанию для нового акта.
    /// </summary>
    public class WriteOffType : DomainObject
    {
        public string Name { get; set; }
    }
}
