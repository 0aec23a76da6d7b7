/*
 * Edits a special production request. CreateEditViewModel builds the view model, giving it this
 * form and the block-data child control. It assigns the view model through the private ViewModel
 * setter. The setter stores it in the base field _viewModel and binds its Model to the editors. It
 * also passes it to the buttons control, applies its read-only state and hands its nested block
 * view model to the child control.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.SpecialDocument.ViewModels.SpecialProductionRequestModels;


namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Заявка на спецпродкцию
    /// </summary>
    public partial class SpecialProductionRequestEditWinForm : FakeSpecialProductionRequestEditWinForm
    {
        /// <summary>
        /// Создать модель представления формы
        /// </summary>
        /// <param name="executeType">Тип работы с формой</param>
        /// <param name="item">Исходный объект</param>
        /// <param name="properties">Параметры</param>
        /// <returns>Модель представления</returns>
        protected override IAbstractEditViewModel<SpecialProductionRequest> CreateEditViewModel(ExecuteType executeType, SpecialProductionRequest item, object[] properties)
        {
            // Assigning through the property, not the field, runs the binding and read-only setup
            // before the base class receives the result.
            ViewModel = new SpecialProductionRequestEditViewModel(executeType, item, null, this, wcSpecialProductionRequestBlockData);
            return _viewModel;
        }

        private SpecialProductionRequestEditViewModel ViewModel
        {
            get { return _viewModel as SpecialProductionRequestEditViewModel; }
            set
            {
                _viewModel = value;
                // Replaces the designer's type-only data source, so the editors bound to Number,
                // Date and Note show this model's values.
                modelBindingSource.DataSource = value.Model;
                editFormButtonsControl1.ViewModel = value;
                // ViewModel reads back the just-assigned _viewModel, so it is the same object as
                // value.
                layoutControl1.OptionsView.IsReadOnly = ViewModel.IsReadOnly
                                                            ? DevExpress.Utils.DefaultBoolean.True
                                                            : DevExpress.Utils.DefaultBoolean.False;
                // The date editor gets its own ReadOnly flag in addition to the layout-wide
                // setting.
                dtRequestDate.ReadOnly = ViewModel.IsReadOnly;

                var blockData = value.SpecialProductionRequestsViewModel;
                wcSpecialProductionRequestBlockData.ViewModel = blockData;

            }
        }

        public SpecialProductionRequestEditWinForm()
        {
            InitializeComponent();
        }
    }


    /// <summary>
    /// Класс-пустышка, для нормальной работы дизайнера
    /// </summary>
    public class FakeSpecialProductionRequestEditWinForm : AbstractEditWinForm<SpecialProductionRequest>
    {
    }
}
