/*
 * Registers the entries of the «Экраны» menu of the main window. Each entry holds a lambda that
 * runs only when it is clicked, so every click builds a fresh form and opens it with an execute
 * mode and the arguments that pick its variant. Only the QR-code entry is shown in the main window
 * instead of being opened through Execute.
 */
using IS.DaldeNia.Core.Data.Enum;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.SpecialDocument.WinForms;

namespace IS.DaldeNia.UI.SpecialDocument
{
    /// <summary>
    /// Пункты меню «Экраны» главного окна: списки модуля с режимом и параметрами, которые передаёт оболочка.
    /// </summary>
    public static class ScreensMenu
    {
        private const string Menu = "Экраны";

        /// <summary>Добавляет пункты всех экранов-списков.</summary>
        public static void Register()
        {
            // Most lists open in Edit mode. The request status types and the write-off act
            // register get View instead.
            const DataFormExecuteType edit = DataFormExecuteType.Edit;
            // The same store form serves both region and inspectorate. Only the third argument
            // differs: true here and false in the next entry.
            MdiManager.AddMenuItem(Menu, "Склад спецбланков региона", () => new SpecialDocumentStoreWinForm().Execute(edit, null, true));
            MdiManager.AddMenuItem(Menu, "Склад спецбланков инспекции", () => new SpecialDocumentStoreWinForm().Execute(edit, null, false));
            MdiManager.AddMenuItem(Menu, "Бланки инспекции", () => new SpecialDocumentInspectorateDataWinForm().Execute(edit));
            MdiManager.AddMenuItem(Menu, "Бланки с неверными статусами", () => new RegisterNotCorrectSpecialDocumentStateDataWinForm().Execute(edit));
            MdiManager.AddMenuItem(Menu, "Приходные накладные региона", () => new RegionReceiptInvoiceWaybillWinForm().Execute(edit));
            // One list form covers both waybill entries. Only the waybill type passed differs:
            // Outgoing here and Region in the next entry.
            MdiManager.AddMenuItem(Menu, "Накладные выдачи в инспекции", () => new InspectorateReceiptInvoiceWaybillWinForm().Execute(edit, null, ReceiptInvoiceWayBillType.Outgoing));
            MdiManager.AddMenuItem(Menu, "Накладные инспекции", () => new InspectorateReceiptInvoiceWaybillWinForm().Execute(edit, null, ReceiptInvoiceWayBillType.Region));
            MdiManager.AddMenuItem(Menu, "Акты на списание спецбланков", () => new WriteOffActDataWinForm().Execute(edit));
            MdiManager.AddMenuItem(Menu, "Реестр актов на списание", () => new WriteOffActMainDataWinForm().Execute(DataFormExecuteType.View));
            // DateTime.Now is read when the entry is clicked, not when it is registered, so the
            // form gets the current time.
            MdiManager.AddMenuItem(Menu, "Сданные ГРЗ", () => new SurrenderedGrzDataWinForm(System.DateTime.Now).Execute(edit));
            MdiManager.AddMenuItem(Menu, "Акты списания сданных ГРЗ", () => new SurrenderedGrzWriteOffActDataWinForm().Execute(edit));
            MdiManager.AddMenuItem(Menu, "Заявки на спецпродукцию", () => new SpecialProductionRequestDataWinForm().Execute(edit));
            MdiManager.AddMenuItem(Menu, "Типы статусов заявок", () => new SpecialProductionRequestStatusTypeDataWinForm().Execute(DataFormExecuteType.View));
            MdiManager.AddMenuItem(Menu, "Подтипы спецпродукции", () => new SubtypeDataWinForm().Execute(edit));
            MdiManager.AddMenuItem(Menu, "Поставщики", () => new SupplierDataWinForm().Execute(edit));
            MdiManager.AddMenuItem(Menu, "Формирование QR-кодов", () => MdiManager.ShowInMainWindow(new GenerateSpecialDocumentBarCodeWinForm()));
        }
    }
}
