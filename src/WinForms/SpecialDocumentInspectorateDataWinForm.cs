/*
 * Shows the documents held by one inspectorate, chosen in a combo box that starts on the current
 * inspectorate. CreateDataViewModel loads the inspectorates and gives the same list to the view
 * model's collection view and to the combo. It also adds a toolbar with a single refresh command.
 * Choosing an inspectorate moves the collection view's current item and rebuilds the document
 * list. The refresh command first reloads documents and their statuses from the store.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Data;
using System.Windows.Forms;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.ViewModels.Controls;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Бланки, числящиеся за выбранной инспекцией (по умолчанию — своей).
    /// </summary>
    public class SpecialDocumentInspectorateDataWinForm : FakeSpecialDocumentInspectorateDataWinForm
    {
        private readonly ComboBox _inspectorate = new ComboBox { Width = 300, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" };
        private SpecialDocumentInspectorateDataViewModel _viewModel;

        public SpecialDocumentInspectorateDataWinForm()
        {
            Text = "Бланки инспекции";
            Size = new Size(800, 500);
            this.AddFieldsPanel().AddField("Инспекция", _inspectorate);
            DataGrid.SetColumns("SpecialDocumentBlock.InternalSubtype.Name", "Наименование", "SerieNumber", "Серия и номер",
                "CurrentState.SpecialDocumentStateType.Name", "Статус", "CurrentState.ChangeDate", "Дата статуса", "NoUsmt", "Не передавать в УСМТ");
        }

        protected override object CreateDataViewModel(DataFormExecuteType executeType, object[] properties)
        {
            _viewModel = new SpecialDocumentInspectorateDataViewModel(executeType, this);
            // The same list object feeds both the collection view and the combo. Because of this,
            // the combo's SelectedItem is an element that MoveCurrentTo can find.
            var inspectorates = DaoFactory.GetDAO<InspectorateDAO>(_viewModel._context).GetAll();
            _viewModel.InspectorateListCollectionView = new ListCollectionView(inspectorates);
            _inspectorate.DataSource = inspectorates;
            // Список только читается: на панели одно «Обновить» показанного списка (команды основы действуют на список всех бланков).
            var refresh = new MyCommand(ReloadFromStore, true) { Caption = "Обновить", SmallGlyph = BarIconHelper.GetGlyph("/Images/Icons16/replace2_16.png") };
            _viewModel.Bars.Add(new BarModel { Commands = { refresh } });
            return _viewModel;
        }

        /// <summary>Таблица показывает SpecialDocumentListCollectionView; выбор инспекции перечитывает её бланки.</summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            DataGrid.ShowRows(_viewModel.SpecialDocumentListCollectionView);
            // Null when the current inspectorate is not in the list; Reload then does nothing
            // until the user picks one.
            _inspectorate.SelectedItem = _viewModel.InspectorateListCollectionView.Cast<Inspectorate>().FirstOrDefault(i => i.Id == Current.Inspectorate_Id);
            // Attached after the preselection, so setting SelectedItem above does not reload. The
            // explicit call below does the first load.
            _inspectorate.SelectedIndexChanged += (s, a) => Reload();
            Reload();
        }

        /// <summary>«Обновить»: перечитывает из хранилища бланки и их статусы (их меняют другие формы) и бланки выбранной инспекции.</summary>
        private void ReloadFromStore()
        {
            // Documents are reloaded before their statuses, and both before the list is rebuilt,
            // so the rebuilt list sees current data.
            DaoFactory.GetDAO<SpecialDocumentDAO>(_viewModel._context).Load();
            DaoFactory.GetDAO<SpecialDocumentStateDAO>(_viewModel._context).Load();
            Reload();
        }

        private void Reload()
        {
            // SelectedItem can be null, for example when the own inspectorate was not found; no
            // list is built then.
            if (_inspectorate.SelectedItem != null)
            {
                _viewModel.InspectorateListCollectionView.MoveCurrentTo(_inspectorate.SelectedItem);
                _viewModel.RefreshSpecialDocumentListCollectionView();
            }
        }
    }
}
