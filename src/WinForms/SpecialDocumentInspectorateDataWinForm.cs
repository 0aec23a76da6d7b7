using System;
using System.Drawing;
using System.Linq;
using System.Windows.Data;
using System.Windows.Forms;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Бланки, числящиеся за выбранной инспекцией (по умолчанию — своей или с id из первого параметра Execute).
    /// </summary>
    public class SpecialDocumentInspectorateDataWinForm : FakeSpecialDocumentInspectorateDataWinForm
    {
        private readonly ComboBox _inspectorate = new ComboBox { Width = 300, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" };
        private SpecialDocumentInspectorateDataViewModel _viewModel;
        private long _inspectorateId;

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
            _inspectorateId = properties.Length > 0 ? (long)properties[0] : Current.Inspectorate_Id;
            _viewModel = properties.Length > 0
                ? new SpecialDocumentInspectorateDataViewModel(executeType, this, _inspectorateId)
                : new SpecialDocumentInspectorateDataViewModel(executeType, this);
            var inspectorates = DaoFactory.GetDAO<InspectorateDAO>(_viewModel._context).GetAll();
            _viewModel.InspectorateListCollectionView = new ListCollectionView(inspectorates);
            _inspectorate.DataSource = inspectorates;
            return _viewModel;
        }

        /// <summary>Таблица показывает SpecialDocumentListCollectionView; выбор инспекции перечитывает её бланки.</summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            DataGrid.DataSource = _viewModel.SpecialDocumentListCollectionView.SourceCollection;
            DataGrid.SetCollection(_viewModel.SpecialDocumentListCollectionView);
            _inspectorate.SelectedItem = _viewModel.InspectorateListCollectionView.Cast<Inspectorate>().FirstOrDefault(i => i.Id == _inspectorateId);
            _inspectorate.SelectedIndexChanged += (s, a) => Reload();
            Reload();
        }

        private void Reload()
        {
            if (_inspectorate.SelectedItem != null)
            {
                _viewModel.InspectorateListCollectionView.MoveCurrentTo(_inspectorate.SelectedItem);
                _viewModel.RefreshSpecialDocumentListCollectionView();
            }
        }
    }
}
