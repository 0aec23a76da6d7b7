using System.ComponentModel;

namespace IS.DaldeNia.Core.Data.Enum
{
    /// <summary>
    /// Вид накладной, с которым открывается форма.
    /// </summary>
    public enum ReceiptInvoiceWayBillType
    {
        /// <summary>Выдача в инспекцию.</summary>
        Inspectorate,

        /// <summary>Приход в регион.</summary>
        Region,

        Waybill,

        /// <summary>Исходящие накладные.</summary>
        Outgoing,

        /// <summary>Блок создан в инспекции.</summary>
        Created,

        /// <summary>Получено из региона.</summary>
        GetFromRegion,

        /// <summary>Накладная по заявке на спецпродукцию.</summary>
        SpecProp
    }
}

namespace IS.DaldeNia.Core.Data.Enums
{
    /// <summary>
    /// Действие со сданной спецпродукцией.
    /// </summary>
    public enum WriteOffActionType
    {
        [Description("Уничтожить")]
        Destroy,

        [Description("Утрачена")]
        Lost,

        [Description("Похищена")]
        Stolen
    }

    /// <summary>
    /// Вид акта выданных (списанных) бланков.
    /// </summary>
    public enum SpecialDocumentPrintReportEnum
    {
        /// <summary>Списание.</summary>
        WriteOff,

        /// <summary>Использование.</summary>
        Usage
    }
}

namespace IS.DaldeNia.Platform.Core.Data.Enum
{
    /// <summary>
    /// Режим формы редактирования.
    /// </summary>
    public enum ExecuteType
    {
        Add,
        New = Add,
        Create = Add,
        Insert = Add,
        eCreate = Add,
        ExecuteForCreate = Add,
        CreateByTemplate,
        Edit,
        Modify = Edit,
        Update = Edit,
        eUpdate = Edit,
        LinkedEdit,
        Show,
        View = Show,
        Read = Show,
        eView = Show
    }

    /// <summary>
    /// Режим формы списка.
    /// </summary>
    public enum DataFormExecuteType
    {
        None,
        Add,
        CreateByTemplate = Add,
        Clone,
        Edit,
        Nothing = Edit,
        Read,
        View = Read,
        Select,
        Creating = Select,
        ExecuteForSelect = Select
    }

    /// <summary>
    /// Назначение формы выбора лица.
    /// </summary>
    public enum PersonListFormType
    {
        Получатель
    }
}
