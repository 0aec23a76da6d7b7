/*
 * Lays out an edit window for the names, posts, commission details and dates printed on write-off
 * acts and requisition slips. InitializeComponent turns the Fields table into one editor per
 * property, each bound through a BindingSource typed by the view model. CreateEditViewModel then
 * builds WriteOffActPersonEditViewModel and points that source at a proxy over it. It also hands
 * the model to the buttons and takes its title.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.Common.WinControls;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// Подписи и комиссия печатных форм актов и накладных (хранятся в настройках клиента, а не в акте).
    /// </summary>
    public class WriteOffActPersonEditWinForm : FakeWriteOffActPersonEditWinForm
    {
        /// <summary>
        /// Each pair is a property name followed by its caption: even indexes are bound paths and
        /// odd ones are labels. The array must keep an even length or the loop reads past its end;
        /// its 46 strings give 23 fields.
        /// </summary>
        private static readonly string[] Fields =
        {
            "RequestedPost", "Затребовал: должность", "RequestedName", "Затребовал: ФИО",
            "PermittedPost", "Разрешил: должность", "PermittedName", "Разрешил: ФИО",
            "ReleasedPost", "Отпустил: должность", "ReleasedName", "Отпустил: ФИО",
            "ResponsiblePerformerPost", "Исполнитель: должность", "ResponsiblePerformerName", "Исполнитель: ФИО",
            "ReceivedPost", "Получил: должность", "ReceivedName", "Получил: ФИО",
            "InspectorateDirector", "Начальник инспекции",
            "ComissionChiefPost", "Председатель комиссии: должность", "ComissionChiefName", "Председатель комиссии: ФИО",
            "ComissionFirstMemberPost", "Член комиссии: должность", "ComissionFirstMemberName", "Член комиссии: ФИО",
            "ComissionSecondMemberPost", "Второй член комиссии: должность", "ComissionSecondMemberName", "Второй член комиссии: ФИО",
            "ComissionEstablismentOrderNumber", "Номер приказа о комиссии", "ComissionEstablishmentDate", "Дата приказа о комиссии",
            "WriteOffResponsiblePerson", "Ответственный за списание",
            "WriteOffStartDate", "Начало периода списания", "WriteOffEndDate", "Конец периода списания",
            "LastWorkingDay", "Последний рабочий день"
        };

        /// <summary>
        /// The source is bound by type first so the editors can be created in the constructor.
        /// CreateEditViewModel later replaces it with the live model proxy.
        /// </summary>
        private readonly BindingSource _viewModelSource = new BindingSource { DataSource = typeof(WriteOffActPersonEditViewModel) };
        private EditFormButtonsControl _buttons;

        public WriteOffActPersonEditWinForm()
        {
            InitializeComponent();
        }

        /// <summary>properties — лица, предлагаемые для подписи (передаются модели).</summary>
        protected override IAbstractEditViewModel<WriteOffAct> CreateEditViewModel(ExecuteType executeType, WriteOffAct item, object[] properties)
        {
            var viewModel = new WriteOffActPersonEditViewModel(executeType, item, this, properties);
            // Форма правит только подписи; пустой акт, созданный базовой моделью, не должен попасть в хранилище при сохранении.
            if (item == null)
            {
                viewModel._context.Remove(viewModel.Model);
            }
            _viewModelSource.DataSource = BindingProxy.Of(viewModel);
            _buttons.ViewModel = viewModel;
            // A null model title keeps the one set in InitializeComponent.
            Text = viewModel.Title ?? Text;
            return viewModel;
        }

        private void InitializeComponent()
        {
            _buttons = new EditFormButtonsControl();
            var fields = EditFormHelper.CreateLayout(this, _buttons, 560, 640);
            for (var i = 0; i < Fields.Length; i += 2)
            {
                var isDate = Fields[i].EndsWith("Date") || Fields[i] == "LastWorkingDay";
                fields.AddField(Fields[i + 1], isDate ? new DateEdit { Dock = DockStyle.Fill } : (Control)new TextEdit { Dock = DockStyle.Fill },
                    "EditValue", _viewModelSource, Fields[i]);
            }
            Text = "Подписи и комиссия";
        }
    }
}
