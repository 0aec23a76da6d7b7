using System;
using System.Collections.Generic;
using System.Linq;

namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>
    /// Накладная прихода спецпродукции на склад региона.
    /// </summary>
    public class RegionReceiptInvoiceWaybill : DomainObject
    {
        public RegionReceiptInvoiceWaybill()
        {
            // Форма блока добавляет в накладную и уже входящий в неё блок (при изменении): повтор не добавляется.
            SpecialDocumentBlock = new HashSet<SpecialDocumentBlock>();
        }

        public string Number { get; set; }

        public DateTime? DocumentDate { get; set; }

        public DateTime? OperationDate { get; set; }

        public string Note { get; set; }

        /// <summary>Сопроводительный документ.</summary>
        public string CoveringDocument { get; set; }

        public long? Inspector_Id { get; set; }

        public Inspector Inspector { get; set; }

        public long? Supplier_Id { get; set; }

        public Supplier Supplier { get; set; }

        public ICollection<SpecialDocumentBlock> SpecialDocumentBlock { get; set; }
    }

    /// <summary>
    /// Блок бланков спецпродукции: серия и диапазон номеров StartNumber..EndNumber.
    /// </summary>
    public class SpecialDocumentBlock : NotifyingDomainObject
    {
        private string _serie;
        private string _note;
        private decimal? _price;
        private int? _startNumber;
        private int? _endNumber;
        private long? _subtype_Id;
        private Subtype _subtype;

        public SpecialDocumentBlock()
        {
            SpecialDocument = new HashSet<SpecialDocument>();
        }

        /// <summary>Копия блока (снимок перед редактированием).</summary>
        public SpecialDocumentBlock(string serie, string note, decimal price, int startNumber, int endNumber, bool isCreatedInInspectorate,
            long subtype_Id, Subtype subtype, RegionReceiptInvoiceWaybill receiptInvoiceWaybill) : this()
        {
            _serie = serie;
            _note = note;
            _price = price;
            _startNumber = startNumber;
            _endNumber = endNumber;
            IsCreatedInInspectorate = isCreatedInInspectorate;
            _subtype_Id = subtype_Id;
            _subtype = subtype;
            ReceiptInvoiceWaybill = receiptInvoiceWaybill;
        }

        public string Serie { get => _serie; set => Set(ref _serie, value); }

        public string Note { get => _note; set => Set(ref _note, value); }

        /// <summary>Цена одного бланка.</summary>
        public decimal? Price { get => _price; set => Set(ref _price, value); }

        public int? StartNumber { get => _startNumber; set => Set(ref _startNumber, value); }

        public int? EndNumber { get => _endNumber; set => Set(ref _endNumber, value); }

        /// <summary>Начало части блока, находящейся в инспекции (заполняет DAO, не хранится).</summary>
        public int? InspectorateStartNumber { get; set; }

        /// <summary>Конец части блока, находящейся в инспекции (заполняет DAO, не хранится).</summary>
        public int? InspectorateEndNumber { get; set; }

        /// <summary>Блок создан в инспекции.</summary>
        public bool IsCreatedInInspectorate { get; set; }

        public long? Subtype_Id { get => _subtype_Id; set => Set(ref _subtype_Id, value); }

        public Subtype Subtype { get => _subtype; set => Set(ref _subtype, value); }

        /// <summary>Подтип для отображения.</summary>
        public Subtype InternalSubtype => Subtype;

        public long? ReceiptInvoiceWaybill_Id { get; set; }

        public RegionReceiptInvoiceWaybill ReceiptInvoiceWaybill { get; set; }

        public ICollection<SpecialDocument> SpecialDocument { get; set; }

        /// <summary>Количество бланков в блоке.</summary>
        public int Count => ModelFormat.RangeCount(StartNumber, EndNumber);

        public string StartNumberWithMask => ModelFormat.Mask(StartNumber, Subtype_Id ?? Subtype?.Id);

        public string EndNumberWithMask => ModelFormat.Mask(EndNumber, Subtype_Id ?? Subtype?.Id);

        /// <summary>Серия и диапазон номеров для выбора в списке.</summary>
        public string SerieWithNumber => string.Format("{0} {1}-{2}", Serie, StartNumberWithMask, EndNumberWithMask);
    }

    /// <summary>
    /// Бланк спецпродукции с историей статусов.
    /// </summary>
    public class SpecialDocument : DomainObject
    {
        public SpecialDocument()
        {
            SpecialDocumentState = new HashSet<SpecialDocumentState>();
        }

        public int? Number { get; set; }

        /// <summary>Не передавать в УСМТ.</summary>
        public bool NoUsmt { get; set; }

        public long? SpecialDocumentBlock_Id { get; set; }

        public SpecialDocumentBlock SpecialDocumentBlock { get; set; }

        public ICollection<SpecialDocumentState> SpecialDocumentState { get; set; }

        /// <summary>Серия и номер бланка.</summary>
        public string SerieNumber => string.Format("{0} {1}", SpecialDocumentBlock?.Serie, ModelFormat.Mask(Number, SpecialDocumentBlock?.Subtype_Id)).Trim();

        /// <summary>Текущий статус: последний по дате изменения, затем по уровню типа и Id.</summary>
        public SpecialDocumentState CurrentState => Ordered().FirstOrDefault();

        /// <summary>Последний статус только по дате изменения (при равных датах — добавленный позже).</summary>
        public SpecialDocumentState CurrentStateByChangedate => ByChangeDate().FirstOrDefault();

        /// <summary>Статус, предшествующий текущему.</summary>
        public SpecialDocumentState PreviousState => Ordered().Skip(1).FirstOrDefault();

        /// <summary>Предыдущий по дате изменения статус — «испорчен» (5).</summary>
        public bool IsSpoiledPreviousStateByChangedate => ByChangeDate().Skip(1).FirstOrDefault()?.SpecialDocumentStateType_Id == 5;

        /// <summary>Статусы последней операции возврата: [0] — новый статус 1, [1] — статус 7.</summary>
        public IList<SpecialDocumentState> ReturnStates => Ordered().Take(2).ToList();

        private IOrderedEnumerable<SpecialDocumentState> ByChangeDate()
        {
            return SpecialDocumentState.Reverse().OrderByDescending(x => x.ChangeDate);
        }

        private IEnumerable<SpecialDocumentState> Ordered()
        {
            return ByChangeDate().ThenByDescending(x => x.SpecialDocumentStateType?.Level ?? 0).ThenByDescending(x => x.Id);
        }
    }

    /// <summary>
    /// Статус бланка в истории.
    /// </summary>
    public class SpecialDocumentState : DomainObject
    {
        public SpecialDocumentState()
        {
        }

        public SpecialDocumentState(DateTime changeDate, long specialDocumentStateType_Id, long? inspector_Id, SpecialDocumentStateType specialDocumentStateType, Inspector inspector)
        {
            ChangeDate = changeDate;
            SpecialDocumentStateType_Id = specialDocumentStateType_Id;
            Inspector_Id = inspector_Id;
            SpecialDocumentStateType = specialDocumentStateType;
            Inspector = inspector;
        }

        public DateTime? ChangeDate { get; set; }

        public long? Inspector_Id { get; set; }

        public Inspector Inspector { get; set; }

        public long? SpecialDocument_Id { get; set; }

        public SpecialDocument SpecialDocument { get; set; }

        public long? SpecialDocumentStateType_Id { get; set; }

        public SpecialDocumentStateType SpecialDocumentStateType { get; set; }
    }
}
