/*
 * Edits a list of special production items being written off. A DevExpress grid shows each item's
 * series, number and product type, plus an editable action column whose values come from a lookup.
 * CreateEditViewModel builds the view model, binds the grid and the buttons control to it, and
 * wires the lookup's data source and display handlers. Action values are shown as GetDescription
 * text, both in the edited cell and in the lookup popup rows.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using IS.DaldeNia.Core.Data.Enums;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Domain.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common.Enums;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.Common.WinForms;
using IS.DaldeNia.UI.Common.WinControls;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    /// <summary>
    /// The base class fixes the edited item type as SurrenderedGrz; IEditView marks this as an edit
    /// view.
    /// </summary>
    public class SpecialProductionWritingOffForm : FakeSpecialProductionWritingOffForm, IEditView
    {
        private IContainer components;
        private LayoutControlGroup layoutControlGroup3;
        private DataGridControl gcData;
        private DataGridView gvData;
        private LayoutControlItem layoutControlItem6;
        private LayoutControlItem layoutControlItem1;
        private SimpleLabelItem simpleLabelItem1;
        private SimpleLabelItem simpleLabelItem2;
        private LayoutControl layoutControl1;
        private LayoutControlGroup layoutControlGroup1;
        private LayoutControlItem layoutControlItem2;
        private BindingSource productionBindingSource;
        private GridColumn colSerie;
        private GridColumn colNumber;
        private GridColumn colSpecialDocumentType;
        private EditFormButtonsControl editFormButtonsControl1;
        private RepositoryItemGridLookUpEdit repositoryItemGridLookUpEdit1;
        private GridView repositoryItemGridLookUpEdit1View;
        private GridColumn colWriteOffType;

        public SpecialProductionWritingOffForm()
        {
            InitializeComponent();
        }

        public IExecutableForm<SurrenderedGrz> EditForm { get; }

        protected override IAbstractEditViewModel<SurrenderedGrz> CreateEditViewModel(
            ExecuteType executeType, SurrenderedGrz item, params object[] properties)
        {
            var viewModel = new SpecialProductionWritingOffViewModel(executeType, null, this, properties);
            // Stored in the inherited field and also returned, so the base class and this form
            // share one instance.
            _viewModel = viewModel;
            gcData.DataSource = viewModel.Production;
            // DataCollection wraps the same Production list that DataSource points at, replacing
            // the designer's typed binding source.
            gcData.DataCollection = new RangeListCollectionView(viewModel.Production);
            editFormButtonsControl1.ViewModel = viewModel;
            // The editor is looked up by name in the grid's repository; if it is not a grid
            // lookup, the cast gives null and no wiring happens.
            var actionTypeEditor = gcData.RepositoryItems[colWriteOffType.ColumnEdit.Name] as RepositoryItemGridLookUpEdit;
            if (actionTypeEditor != null)
            {
                actionTypeEditor.DataSource = viewModel.WriteOffActionTypes;
                actionTypeEditor.CustomDisplayText += ActionTypeEditor_CustomDisplayText;
                actionTypeEditor.View.CustomDrawCell += View_CustomDrawCell;
                actionTypeEditor.Popup += ActionTypeEditor_Popup;                
            }
            return _viewModel;
        }

        private void ActionTypeEditor_Popup(object sender,EventArgs e)
        {
            var lookUp = sender as GridLookUpEdit;
            var view = lookUp?.Properties.View;
            var cols = view?.Columns;
            // Null propagation makes this comparison false when the sender, its view or its
            // columns are missing, so those popups are left alone.
            if (cols?.Count > 0)
            {
                cols[0].Caption = "Действие";                
            }
        }

        void View_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
        {
            // Values that are not WriteOffActionType, such as null, keep their default display
            // text.
            if (!(e.CellValue is WriteOffActionType))
                return;
            e.DisplayText = ((WriteOffActionType)e.CellValue).GetDescription();
        }

        void ActionTypeEditor_CustomDisplayText(object sender, CustomDisplayTextEventArgs e)
        {
            if (!(e.Value is WriteOffActionType))
                return;
            e.DisplayText = ((WriteOffActionType)e.Value).GetDescription();
        }

        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on an explicit dispose, not from a finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Every control is created and put in BeginInit before any property is set, and EndInit
        /// runs only after all of them are configured.
        /// </summary>
        private void InitializeComponent()
        {
            layoutControlGroup3 = new LayoutControlGroup();
            gcData = new DataGridControl();
            productionBindingSource = new BindingSource();
            gvData = new DataGridView();
            colSerie = new GridColumn();
            colNumber = new GridColumn();
            colSpecialDocumentType = new GridColumn();
            colWriteOffType = new GridColumn();
            repositoryItemGridLookUpEdit1 = new RepositoryItemGridLookUpEdit();
            repositoryItemGridLookUpEdit1View = new DataGridView();
            layoutControlItem6 = new LayoutControlItem();
            layoutControlItem1 = new LayoutControlItem();
            simpleLabelItem1 = new SimpleLabelItem();
            simpleLabelItem2 = new SimpleLabelItem();
            layoutControl1 = new LayoutControl();
            layoutControlGroup1 = new LayoutControlGroup();
            layoutControlItem2 = new LayoutControlItem();
            editFormButtonsControl1 = new EditFormButtonsControl();
            ((ISupportInitialize)layoutControlGroup3).BeginInit();
            ((ISupportInitialize)gcData).BeginInit();
            ((ISupportInitialize)productionBindingSource).BeginInit();
            ((ISupportInitialize)gvData).BeginInit();
            ((ISupportInitialize)repositoryItemGridLookUpEdit1).BeginInit();
            ((ISupportInitialize)repositoryItemGridLookUpEdit1View).BeginInit();
            ((ISupportInitialize)layoutControlItem6).BeginInit();
            ((ISupportInitialize)layoutControlItem1).BeginInit();
            ((ISupportInitialize)simpleLabelItem1).BeginInit();
            ((ISupportInitialize)simpleLabelItem2).BeginInit();
            ((ISupportInitialize)layoutControl1).BeginInit();
            layoutControl1.SuspendLayout();
            ((ISupportInitialize)layoutControlGroup1).BeginInit();
            ((ISupportInitialize)layoutControlItem2).BeginInit();
            SuspendLayout();
            // 
            // layoutControlGroup3
            // 
            layoutControlGroup3.CustomizationFormText = "layoutControlGroup3";
            layoutControlGroup3.Location = new Point(0, 374);
            layoutControlGroup3.Name = "layoutControlGroup3";
            layoutControlGroup3.Size = new Size(1002, 355);
            layoutControlGroup3.Text = "Список машин";
            // 
            // gcData
            // 
            gcData.DataCollection = null;
            gcData.DataSource = productionBindingSource;
            gcData.Location = new Point(12, 12);
            gcData.MainView = gvData;
            gcData.Name = "gcData";
            gcData.RepositoryItems.AddRange(new RepositoryItem[] { repositoryItemGridLookUpEdit1 });
            gcData.Size = new Size(776, 401);
            gcData.TabIndex = 16;
            gcData.ViewCollection.AddRange(new BaseView[] { gvData });
            // 
            // productionBindingSource
            // 
            productionBindingSource.DataSource = typeof(SpecialProductionWriteOff);
            productionBindingSource.Sort = "";
            // 
            // gvData
            // 
            gvData.Columns.AddRange(new GridColumn[] { colSerie, colNumber, colSpecialDocumentType, colWriteOffType });
            gvData.GridControl = gcData;
            gvData.GroupFooterShowMode = GroupFooterShowMode.VisibleAlways;
            gvData.Name = "gvData";
            gvData.OptionsBehavior.Editable = true;
            gvData.OptionsBehavior.ReadOnly = false;
            gvData.OptionsView.ColumnAutoWidth = true;
            gvData.OptionsView.ShowDetailButtons = false;
            // 
            // colSerie
            // 
            colSerie.Caption = "Серия";
            colSerie.FieldName = "Production.Serie";
            colSerie.Name = "colSerie";
            colSerie.Visible = true;
            colSerie.VisibleIndex = 2;
            colSerie.Width = 235;
            // 
            // colNumber
            // 
            colNumber.Caption = "Номер";
            colNumber.FieldName = "Production.NumberWithMask";
            colNumber.Name = "colNumber";
            colNumber.Visible = true;
            colNumber.VisibleIndex = 3;
            colNumber.Width = 798;
            // 
            // colSpecialDocumentType
            // 
            colSpecialDocumentType.Caption = "Вид продукции";
            colSpecialDocumentType.FieldName = "Production.SpecialDocumentType.Name";
            colSpecialDocumentType.Name = "colSpecialDocumentType";
            colSpecialDocumentType.Visible = true;
            colSpecialDocumentType.VisibleIndex = 1;
            colSpecialDocumentType.Width = 409;
            // 
            // colWriteOffType
            // 
            colWriteOffType.Caption = "Действие";
            colWriteOffType.ColumnEdit = repositoryItemGridLookUpEdit1;
            colWriteOffType.FieldName = "WriteOffType";
            colWriteOffType.Fixed = FixedStyle.Left;
            colWriteOffType.Name = "colWriteOffType";
            colWriteOffType.Visible = true;
            colWriteOffType.VisibleIndex = 0;
            colWriteOffType.Width = 290;
            // 
            // repositoryItemGridLookUpEdit1
            // 
            repositoryItemGridLookUpEdit1.AutoHeight = false;
            repositoryItemGridLookUpEdit1.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            repositoryItemGridLookUpEdit1.Name = "repositoryItemGridLookUpEdit1";
            repositoryItemGridLookUpEdit1.View = repositoryItemGridLookUpEdit1View;
            // 
            // repositoryItemGridLookUpEdit1View
            // 
            repositoryItemGridLookUpEdit1View.FocusRectStyle = DrawFocusRectStyle.RowFocus;
            repositoryItemGridLookUpEdit1View.Name = "repositoryItemGridLookUpEdit1View";
            repositoryItemGridLookUpEdit1View.OptionsSelection.EnableAppearanceFocusedCell = false;
            repositoryItemGridLookUpEdit1View.OptionsView.ShowGroupPanel = false;
            // 
            // layoutControlItem6
            // 
            layoutControlItem6.CustomizationFormText = "Выбрать нарушения для отмеченного оборудования";
            layoutControlItem6.Location = new Point(0, 33);
            layoutControlItem6.Name = "layoutControlItem6";
            layoutControlItem6.Size = new Size(996, 24);
            layoutControlItem6.Text = "Выбрать нарушения для отмеченных машин";
            layoutControlItem6.TextAlignMode = TextAlignModeItem.AutoSize;
            layoutControlItem6.TextSize = new Size(225, 13);
            layoutControlItem6.TextToControlDistance = 5;
            // 
            // layoutControlItem1
            // 
            layoutControlItem1.CustomizationFormText = "Выбрать нарушения для отмеченного оборудования";
            layoutControlItem1.Location = new Point(0, 33);
            layoutControlItem1.Name = "layoutControlItem6";
            layoutControlItem1.Size = new Size(996, 24);
            layoutControlItem1.Text = "Выбрать нарушения для отмеченных машин";
            layoutControlItem1.TextAlignMode = TextAlignModeItem.AutoSize;
            layoutControlItem1.TextSize = new Size(225, 13);
            layoutControlItem1.TextToControlDistance = 5;
            // 
            // simpleLabelItem1
            // 
            simpleLabelItem1.AllowHotTrack = false;
            simpleLabelItem1.CustomizationFormText = "LabelsimpleLabelItem1";
            simpleLabelItem1.Location = new Point(0, 33);
            simpleLabelItem1.Name = "simpleLabelItem1";
            simpleLabelItem1.Size = new Size(996, 17);
            simpleLabelItem1.Text = "LabelsimpleLabelItem1";
            simpleLabelItem1.TextSize = new Size(107, 13);
            // 
            // simpleLabelItem2
            // 
            simpleLabelItem2.AllowHotTrack = false;
            simpleLabelItem2.CustomizationFormText = "LabelsimpleLabelItem1";
            simpleLabelItem2.Location = new Point(0, 33);
            simpleLabelItem2.Name = "simpleLabelItem1";
            simpleLabelItem2.Size = new Size(996, 17);
            simpleLabelItem2.Text = "LabelsimpleLabelItem1";
            simpleLabelItem2.TextSize = new Size(107, 13);
            // 
            // layoutControl1
            // 
            layoutControl1.Controls.Add(gcData);
            layoutControl1.Dock = DockStyle.Fill;
            layoutControl1.Location = new Point(0, 0);
            layoutControl1.Name = "layoutControl1";
            layoutControl1.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new Rectangle(605, 263, 250, 350);
            layoutControl1.Root = layoutControlGroup1;
            layoutControl1.Size = new Size(800, 425);
            layoutControl1.TabIndex = 17;
            layoutControl1.Text = "layoutControl1";
            // 
            // layoutControlGroup1
            // 
            layoutControlGroup1.CustomizationFormText = "layoutControlGroup1";
            layoutControlGroup1.EnableIndentsWithoutBorders = DefaultBoolean.True;
            layoutControlGroup1.GroupBordersVisible = false;
            layoutControlGroup1.Items.AddRange(new BaseLayoutItem[] { layoutControlItem2 });
            layoutControlGroup1.Location = new Point(0, 0);
            layoutControlGroup1.Name = "layoutControlGroup1";
            layoutControlGroup1.Size = new Size(800, 425);
            layoutControlGroup1.Text = "layoutControlGroup1";
            layoutControlGroup1.TextVisible = false;
            // 
            // layoutControlItem2
            // 
            layoutControlItem2.Control = gcData;
            layoutControlItem2.CustomizationFormText = "layoutControlItem2";
            layoutControlItem2.Location = new Point(0, 0);
            layoutControlItem2.Name = "layoutControlItem2";
            layoutControlItem2.Size = new Size(780, 405);
            layoutControlItem2.Text = "layoutControlItem2";
            layoutControlItem2.TextSize = new Size(0, 0);
            layoutControlItem2.TextToControlDistance = 0;
            layoutControlItem2.TextVisible = false;
            // 
            // editFormButtonsControl1
            // 
            editFormButtonsControl1.Dock = DockStyle.Bottom;
            editFormButtonsControl1.Location = new Point(0, 425);
            editFormButtonsControl1.MaximumSize = new Size(20000, 36);
            editFormButtonsControl1.MinimumSize = new Size(0, 36);
            editFormButtonsControl1.Name = "editFormButtonsControl1";
            editFormButtonsControl1.Size = new Size(800, 36);
            editFormButtonsControl1.TabIndex = 22;
            // 
            // SpecialProductionWritingOffForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 461);
            Controls.Add(layoutControl1);
            Controls.Add(editFormButtonsControl1);
            Name = "SpecialProductionWritingOffForm";
            Text = "Сдача спецпродукции";
            ((ISupportInitialize)layoutControlGroup3).EndInit();
            ((ISupportInitialize)gcData).EndInit();
            ((ISupportInitialize)productionBindingSource).EndInit();
            ((ISupportInitialize)gvData).EndInit();
            ((ISupportInitialize)repositoryItemGridLookUpEdit1).EndInit();
            ((ISupportInitialize)repositoryItemGridLookUpEdit1View).EndInit();
            ((ISupportInitialize)layoutControlItem6).EndInit();
            ((ISupportInitialize)layoutControlItem1).EndInit();
            ((ISupportInitialize)simpleLabelItem1).EndInit();
            ((ISupportInitialize)simpleLabelItem2).EndInit();
            ((ISupportInitialize)layoutControl1).EndInit();
            layoutControl1.ResumeLayout(false);
            ((ISupportInitialize)layoutControlGroup1).EndInit();
            ((ISupportInitialize)layoutControlItem2).EndInit();
            ResumeLayout(false);
        }
    }

    /// <summary>
    /// Closes AbstractEditWinForm over SurrenderedGrz without adding members; the form above
    /// derives from this class.
    /// </summary>
    public class FakeSpecialProductionWritingOffForm : AbstractEditWinForm<SurrenderedGrz>
    {
    }
}
