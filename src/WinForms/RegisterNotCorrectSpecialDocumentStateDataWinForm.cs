/*
 * Lists documents of the own inspection whose status history is inconsistent. Through
 * ISpecialDocumentStore it also gives the view model factories for the history, waybill and
 * password forms. Each factory property builds a new form on every read. CreateDataViewModel keeps
 * the view model in a field because OnLoad later reads its DataCollectionHistory, so the view
 * model must already exist when the form loads.
 */
using System;
using System.Drawing;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.Views;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;
using IS.DaldeNia.UI.SpecialDocument.Views;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Бланки своей инспекции с неверной историей статусов: исправление и просмотр истории.
    /// </summary>
    public class RegisterNotCorrectSpecialDocumentStateDataWinForm : AbstractDataWinForm<Platform.Core.Data.SpecialDocument>, ISpecialDocumentStore
    {
        /// <summary>
        /// Assigned only in CreateDataViewModel; null before that.
        /// </summary>
        private RegisterNotCorrectSpecialDocumentStateDataViewModel _viewModel;

        public RegisterNotCorrectSpecialDocumentStateDataWinForm()
        {
            Text = "Бланки с неверными статусами";
            Size = new Size(700, 450);
            DataGrid.SetColumns("SerieNumber", "Серия и номер", "State", "Статус", "ChangeDate", "Дата", "InspectorName", "Сотрудник");
        }

        /// <summary>История статусов бланка.</summary>
        public IExecutableDataForm<SpecialDocumentState> SpecialDocumentStateHistory => new SpecialDocumentStateHistoryDataWinForm();

        /// <summary>Форма приходной накладной региона.</summary>
        public IExecutableForm<RegionReceiptInvoiceWaybill> RegionWayBillEditForm => new RegionReceiptInvoiceWaybillEditWinForm();

        /// <summary>Форма накладной инспекции.</summary>
        public IExecutableForm<InspectorateReceiptInvoiceWaybill> InspectorateWayBillEditForm => new InspectorateReceiptInvoiceWaybillEditWinForm();

        /// <summary>Ввод пароля службы поддержки.</summary>
        public ITextForm PasswordForm => new PasswordTextForm();

        protected override object CreateDataViewModel(DataFormExecuteType executeType, object[] properties)
        {
            // The assignment is also the return value, so the base form and the field hold the
            // same instance.
            return _viewModel = new RegisterNotCorrectSpecialDocumentStateDataViewModel(executeType, this);
        }

        /// <summary>Таблица показывает строки DataCollectionHistory модели.</summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Runs after base.OnLoad, so the rows are bound once the base form has done its own
            // loading.
            DataGrid.ShowRows(_viewModel.DataCollectionHistory);
        }
    }
}
