/*
 * Shows the status history of one document, whose id comes as the first Execute argument. The id
 * is kept for each new status edit form. CreateDataViewModel adds a panel with a masked password
 * box bound to PasswordAdmin and a login button. The login compares the typed text with the
 * password derived from the current time. On a match it turns on admin mode, hides the panel and
 * refreshes the toolbar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.Encryption;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// История статусов бланка (id бланка — первый параметр Execute); добавление и удаление статусов —
    /// после ввода пароля службы поддержки.
    /// </summary>
    public class SpecialDocumentStateHistoryDataWinForm : AbstractDataWinForm<SpecialDocumentState>
    {
        private readonly FlowLayoutPanel _admin;
        private SpecialDocumentStateHistoryDataViewModel _viewModel;
        /// <summary>
        /// Zero until CreateDataViewModel runs; EditForm passes it to every new edit form.
        /// </summary>
        private long _specialDocumentId;

        public SpecialDocumentStateHistoryDataWinForm()
        {
            Text = "История статусов бланка";
            Size = new Size(700, 400);
            _admin = this.AddFieldsPanel();
            DataGrid.SetColumns("SerieNumber", "Серия и номер", "State", "Статус", "ChangeDate", "Дата", "InspectorName", "Сотрудник");
        }

        /// <summary>Форма статуса.</summary>
        public override IExecutableForm<SpecialDocumentState> EditForm => new SpecialDocumentStateHistoryEditWinForm { SpecialDocumentId = _specialDocumentId };

        protected override object CreateDataViewModel(DataFormExecuteType executeType, object[] properties)
        {
            _viewModel = new SpecialDocumentStateHistoryDataViewModel(executeType, this, properties);
            // Unboxing needs a boxed long exactly; a boxed int here throws InvalidCastException.
            _specialDocumentId = (long)properties[0];
            // The text box writes straight into the view model's PasswordAdmin, which EnterAdmin
            // then reads.
            _admin.AddField("Пароль администратора", new TextBox { Width = 150, UseSystemPasswordChar = true }, "Text", _viewModel, "PasswordAdmin");
            _admin.AddButton("Войти", EnterAdmin);
            return _viewModel;
        }

        /// <summary>Таблица показывает строки истории (DataCollectionHistory), а не DataCollection модели.</summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            DataGrid.ShowRows(_viewModel.DataCollectionHistory);
        }

        private void EnterAdmin()
        {
            // The expected value is computed from DateTime.Now on each attempt, so it depends on
            // the moment of the check.
            if (KeyDecoder.MakeUsmtPassword(DateTime.Now) != _viewModel.PasswordAdmin)
            {
                ShowMessage("Неверный пароль. Для ввода пароля обратитесь в службу технической поддержки.");
                return;
            }
            // The flag is set before RefreshToolBar so the rebuilt toolbar reflects admin mode.
            _viewModel.IsVisibleAdmin = true;
            _admin.Visible = false;
            _viewModel.RefreshToolBar();
        }
    }
}
