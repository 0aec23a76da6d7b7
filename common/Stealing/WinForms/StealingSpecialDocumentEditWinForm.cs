// Простая замена формы другого модуля (реестр утрат и хищений, IS.DaldeNia.UI.Stealing): только то, что вызывает этот модуль.
using System.Linq;
using System.Windows.Forms;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinControls;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.Stealing.ViewModels;

namespace IS.DaldeNia.UI.Stealing.WinForms
{
    /// <summary>
    /// Запись реестра утраченной или похищенной спецпродукции: вид утраты, тип, серия, диапазон номеров, регион.
    /// </summary>
    public class StealingSpecialDocumentEditWinForm : AbstractEditWinForm<StealingSpecialDocument>
    {
        /// <summary>
        /// The record is attached here in CreateEditViewModel, and every editor binding goes
        /// through it, so the editors stay empty until then.
        /// </summary>
        private readonly BindingSource _model = new BindingSource();
        private readonly CheckBox _isLost = new CheckBox { Text = "Утрачена (иначе похищена)", AutoSize = true };
        private readonly DataLookUpEdit _subtype = new DataLookUpEdit { Dock = DockStyle.Fill };
        private readonly DataTextEdit _serie = new DataTextEdit { Dock = DockStyle.Fill };
        private readonly SpecialDocumentNumberEdit _startNumber = new SpecialDocumentNumberEdit { Dock = DockStyle.Fill };
        private readonly SpecialDocumentNumberEdit _endNumber = new SpecialDocumentNumberEdit { Dock = DockStyle.Fill };
        private readonly DataTextEdit _region = new DataTextEdit { Dock = DockStyle.Fill };
        private readonly EditFormButtonsControl _buttons = new EditFormButtonsControl { Dock = DockStyle.Bottom, Height = 36 };

        /// <summary>Создаёт форму.</summary>
        public StealingSpecialDocumentEditWinForm()
        {
            Text = "Утраченная или похищенная спецпродукция";
            ClientSize = new System.Drawing.Size(420, 210);
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // The empty caption keeps the checkbox in the editor column, aligned with the other
            // inputs.
            AddRow(table, "", _isLost);
            AddRow(table, "Тип спецпродукции", _subtype);
            AddRow(table, "Серия", _serie);
            AddRow(table, "Номер с", _startNumber);
            AddRow(table, "Номер по", _endNumber);
            AddRow(table, "Регион", _region);
            Controls.Add(table);
            Controls.Add(_buttons);
            _subtype.Properties.DisplayMember = "Name";
            // The mask is applied once before any subtype is set, so the number editors are never
            // unmasked, and then again on every subtype change.
            ChangeMask();
            _subtype.EditValueChanged += (s, e) => ChangeMask();
            // IsLost and Subtype write to the model on each change, so the mask and validation see
            // a new subtype at once. The text and number fields use the default mode and write
            // back on validation.
            _isLost.DataBindings.Add("Checked", _model, "IsLost", true, DataSourceUpdateMode.OnPropertyChanged);
            _subtype.DataBindings.Add("EditValue", _model, "Subtype", true, DataSourceUpdateMode.OnPropertyChanged);
            _serie.DataBindings.Add("EditValue", _model, "Serie", true);
            _startNumber.DataBindings.Add("EditValue", _model, "StartNumber", true);
            _endNumber.DataBindings.Add("EditValue", _model, "EndNumber", true);
            _region.DataBindings.Add("EditValue", _model, "Region", true);
            // These are the three fields that the view model's IsValidate requires.
            MdiManager.SetMandatory(_subtype);
            MdiManager.SetMandatory(_startNumber);
            MdiManager.SetMandatory(_endNumber);
        }

        /// <inheritdoc />
        protected override IAbstractEditViewModel<StealingSpecialDocument> CreateEditViewModel(ExecuteType executeType, StealingSpecialDocument item, object[] properties)
        {
            var viewModel = new StealingSpecialDocumentEditViewModel(executeType, item, this);
            var model = viewModel.Model;
            // Subtypes are loaded through the view model's context, the same one the record uses.
            var subtypes = DaoFactory.GetDAO<SubtypeDAO>(viewModel._context).GetAll();
            // The record's subtype is swapped for the list instance with the same Id, so the
            // lookup editor can find it in its data source. The Id comes from the reference or, if
            // that is null, from Subtype_Id: a null reference with Subtype_Id 3 picks the list
            // item with Id 3. With no match, the original reference is kept.
            model.Subtype = subtypes.FirstOrDefault(x => x.Id == (model.Subtype?.Id ?? model.Subtype_Id)) ?? model.Subtype;
            _subtype.Properties.DataSource = subtypes;
            // The record is attached only after the subtype swap, so the editors show the list
            // instance from the start.
            _model.DataSource = model;
            foreach (Control control in new Control[] { _isLost, _subtype, _serie, _startNumber, _endNumber, _region })
            {
                // In read-only mode all six editors are disabled.
                control.Enabled = !viewModel.IsReadOnly;
            }
            _buttons.ViewModel = viewModel;
            return viewModel;
        }

        private void ChangeMask()
        {
            // A subtype whose Id equals ModelFormat.TaxiSubtypeId gets a seven-digit mask; any
            // other subtype, or none, gets six digits.
            var mask = (_subtype.EditValue as Subtype)?.Id == ModelFormat.TaxiSubtypeId ? "0000000" : "000000";
            foreach (var edit in new[] { _startNumber, _endNumber })
            {
                edit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
                edit.Properties.Mask.EditMask = mask;
                // The mask also formats the displayed value, so 42 shows as 000042 under the
                // six-digit mask.
                edit.Properties.Mask.UseMaskAsDisplayFormat = true;
            }
        }

        /// <summary>
        /// With two columns the table fills row by row, so the order of AddRow calls sets the row
        /// order.
        /// </summary>
        private static void AddRow(TableLayoutPanel table, string caption, Control editor)
        {
            table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(editor);
        }
    }
}
