/*
 * An edit form for issuing a block of special documents, with lookups for subtype and series, a
 * start-and-end number range, a note and an optional "needed amount" row. The constructor builds
 * the designer controls and inverts the Enabled bindings of both lookups. CreateEditViewModel then
 * builds the view model, attaches it and its collections to the binding sources, and sets the
 * number masks. When the view model reports HasNeeded, it also adds a subtype button and tracks
 * the needed amount. Later IsTaxiType changes re-run ChangeMask, and each change to a number edit
 * triggers its validation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using IS.DaldeNia.Platform.BLL.Constants;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;
using IS.DaldeNia.Platform.BLL.Services;
using IS.DaldeNia.Platform.Common.Services;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.Converters;
using IS.DaldeNia.UI.Common.Providers;
using IS.DaldeNia.UI.Common.ViewModels;
using IS.DaldeNia.UI.SpecialDocument.ViewModels;
using IS.DaldeNia.DAL.SpecialDocument.SpecialDocumentNumberVerify;
using IS.DaldeNia.UI.Common.Resources;
using IS.DaldeNia.UI.Common.WinControls;

namespace IS.DaldeNia.UI.SpecialDocument.WinForms 
{
    public class IssueSpecialDocumentBlockEditWinForm : FakeIssueSpecialDocumentBlockEditWinForm
    {
        #region Initialize

        public IssueSpecialDocumentBlockEditWinForm()
        {
            IsEnableEscapeButton = false;
            InitializeComponent();
            // The Format handlers invert the bound IsEdit value, so the series and subtype lookups
            // are enabled only while IsEdit is false. These lines must follow InitializeComponent,
            // because the "Enabled" bindings are created there.
            cbSerie.DataBindings["Enabled"].Format += Converters.ConvertBoolToOpposite;
            leSubtype.DataBindings["Enabled"].Format += Converters.ConvertBoolToOpposite;
            MdiManager.SetMandatory(teNumberAfter);
            MdiManager.SetMandatory(teNumberFrom);
            MdiManager.SetMandatory(cbSerie);
        }

        protected override IAbstractEditViewModel<InspectorateSpecialDocumentBlock>
            CreateEditViewModel(ExecuteType executeType, InspectorateSpecialDocumentBlock item, object[] properties)
        {

            // Callers must pass the waybill first and the ValidationViewModel second. Trace.Assert
            // only reports a failure and does not stop execution, so a non-null element of the
            // wrong type makes the casts below throw InvalidCastException.
            Trace.Assert(properties.Length >= 2,
                       string.Format("Количество свойств должно быть равно 1. Количество ссвойств равно {0}.",
                                     properties.Length));
            Trace.Assert(properties[0] is InspectorateReceiptInvoiceWaybill,
                "Свойство №1 не является InspectorateReceiptInvoiceWaybill.");
            Trace.Assert(properties[1] is ValidationViewModel,
                "Свойство №2 не является ValidationViewModel.");

            var viewModel = new IssueSpecialDocumentBlockEditViewModel(executeType, item, (InspectorateReceiptInvoiceWaybill)properties[0], this,
                                                                (ValidationViewModel)properties[1]);
            // Subscribing here lets later IsTaxiType changes switch the number masks through
            // PropertyChanged.
            viewModel.PropertyChanged += PropertyChanged;
            layoutControl1.OptionsView.IsReadOnly = viewModel.IsReadOnly? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False;
            
            editFormButtonsControl1.ViewModel = viewModel;
            modelBindingSource.DataSource = viewModel.Model;
            viewModelBindingSource.DataSource = viewModel;
            // _viewModel must be assigned before ChangeMask, which reads and casts it.
            _viewModel = viewModel;
            ChangeMask();

            typeListBindingSource.DataSource = viewModel.SubTypeCollection;
            specialDocumentBlockBindingSource.DataSource = viewModel.SpecilaDocumentBlockCollection;
            // After each list change, the series lookup is rebound to SourceCollection rather than
            // the collection object bound just above.
            viewModel.SpecilaDocumentBlockCollection.ListCollectionChanged +=
                () => specialDocumentBlockBindingSource.DataSource = viewModel.SpecilaDocumentBlockCollection.SourceCollection;

            #region NeededFunction

            // The Undo button and the amount tracking exist only for view models with HasNeeded.
            // Otherwise the needed-amount row keeps its designer visibility, Never.
            if (viewModel.HasNeeded)
            {
                var findButton = new EditorButton(ButtonPredefines.Undo);
                leSubtype.Properties.Buttons.Add(findButton);
                leSubtype.ButtonClick += LeSubtype_ButtonClick;
                viewModel.AmountChanged += ViewModel_AmountChanged;
            }

            #endregion

            // With OnValidation, StartNumber and EndNumber in the model change only when the
            // editor validates, not on every keystroke.
            teNumberFrom.DataBindings[0].DataSourceUpdateMode = DataSourceUpdateMode.OnValidation;
            teNumberAfter.DataBindings[0].DataSourceUpdateMode = DataSourceUpdateMode.OnValidation;
            return viewModel;
        }

        /// <summary>
        /// A null amount hides the needed-amount row and a non-null amount shows it with the value
        /// as text. The form height changes only when the visibility actually flips, so repeated
        /// events of the same kind don't resize it twice. For example, with the designer height of
        /// 151 and a 24-pixel row, hiding gives 127 and showing again returns 151.
        /// </summary>
        void ViewModel_AmountChanged(object sender, IssueSpecialDocumentBlockEditViewModel.AmountEventArgs e)
        {
            if (e.Amount == null)
            {
                if (lcNeededAmount.Visible)
                {
                    Size = new Size(Width, Height - lcNeededAmount.Height);
                }
                lcNeededAmount.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            }
            else
            {
                if (!lcNeededAmount.Visible)
                {
                    Size = new Size(Width, Height + lcNeededAmount.Height);
                }
                lcNeededAmount.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                lcNeededAmountText.Text = e.Amount.ToString();
            }
        }
        private void LeSubtype_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            // Only the Undo button added in CreateEditViewModel triggers this; the Combo dropdown
            // button is ignored.
            if (e.Button.Kind.Equals(ButtonPredefines.Undo))
            {
                var viewmodel = _viewModel as IssueSpecialDocumentBlockEditViewModel;
                if (viewmodel == null)
                {
                    return;
                }
                viewmodel.GetNextNeeded();
            }
        }
        /// <summary>
        /// Taxi types get a seven-digit numeric mask on both number edits, and all others get six
        /// digits, as in the designer. The direct cast assumes _viewModel is an
        /// IssueSpecialDocumentBlockEditViewModel.
        /// </summary>
        public void ChangeMask()
        {
            if (((IssueSpecialDocumentBlockEditViewModel)_viewModel).IsTaxiType)
            {
                teNumberFrom.Properties.Mask.EditMask = "0000000";
                teNumberAfter.Properties.Mask.EditMask = "0000000";
            }
            else
            {
                teNumberFrom.Properties.Mask.EditMask = "000000";
                teNumberAfter.Properties.Mask.EditMask = "000000";
            }
        }
        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsTaxiType")
            {
                ChangeMask();
            }
        }
        /// <summary>
        /// Both number edits raise EditValueChanged into this handler, so each edit revalidates
        /// itself as its value changes. Senders that are not a SpecialDocumentNumberEdit are
        /// ignored.
        /// </summary>
        private void RangeFieldValueChangedEventHandler(object sender, EventArgs e)
        {
            var control = sender as SpecialDocumentNumberEdit;
            if (control == null)
            {
                return;
            }

            control.DoValidate();
        }

        #endregion
        #region Dispose

        /// <summary>
        /// Disposing the container also releases the binding sources created with it in
        /// InitializeComponent.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
        #region WindowsFormDesigner

        private IContainer components;
        private EditFormButtonsControl editFormButtonsControl1;
        private BindingSource modelBindingSource;
        private BindingSource specialDocumentBlockBindingSource;
        private BindingSource typeListBindingSource;
        private DevExpress.XtraLayout.LayoutControl layoutControl1;
        private DataTextEdit textEdit1;
        /// <summary>
        /// teNumberAfter is bound to the model's EndNumber and teNumberFrom to StartNumber, and
        /// both start with the six-digit mask.
        /// </summary>
        private SpecialDocumentNumberEdit teNumberAfter;
        private SpecialDocumentNumberEdit teNumberFrom;
        private DataLookUpEdit cbSerie;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem2;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem3;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem4;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem5;
        private BindingSource viewModelBindingSource;
        private DataLookUpEdit leSubtype;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem1;
        /// <summary>
        /// A disabled text edit that only displays the amount. Its layout item, lcNeededAmount,
        /// starts hidden.
        /// </summary>
        private DataTextEdit lcNeededAmountText;
        private DevExpress.XtraLayout.LayoutControlItem lcNeededAmount;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.editFormButtonsControl1 = new IS.DaldeNia.UI.Common.WinControls.EditFormButtonsControl();
            this.modelBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.specialDocumentBlockBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.typeListBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            this.lcNeededAmountText = new IS.DaldeNia.UI.Common.WinControls.DataTextEdit();
            this.leSubtype = new IS.DaldeNia.UI.Common.WinControls.DataLookUpEdit();
            this.viewModelBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.textEdit1 = new IS.DaldeNia.UI.Common.WinControls.DataTextEdit();
            this.teNumberAfter = new IS.DaldeNia.UI.Common.WinControls.SpecialDocumentNumberEdit();
            this.teNumberFrom = new IS.DaldeNia.UI.Common.WinControls.SpecialDocumentNumberEdit();
            this.cbSerie = new IS.DaldeNia.UI.Common.WinControls.DataLookUpEdit();
            this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItem2 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem3 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem4 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem5 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
            this.lcNeededAmount = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)(this.modelBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.specialDocumentBlockBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.typeListBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
            this.layoutControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lcNeededAmountText.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.leSubtype.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewModelBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEdit1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teNumberAfter.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teNumberFrom.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbSerie.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lcNeededAmount)).BeginInit();
            this.SuspendLayout();
            // 
            // editFormButtonsControl1
            // 
            this.editFormButtonsControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.editFormButtonsControl1.Location = new System.Drawing.Point(0, 115);
            this.editFormButtonsControl1.MaximumSize = new System.Drawing.Size(20000, 36);
            this.editFormButtonsControl1.MinimumSize = new System.Drawing.Size(0, 36);
            this.editFormButtonsControl1.Name = "editFormButtonsControl1";
            this.editFormButtonsControl1.Size = new System.Drawing.Size(374, 36);
            this.editFormButtonsControl1.TabIndex = 3;
            // 
            // modelBindingSource
            // 
            this.modelBindingSource.DataSource = typeof(IS.DaldeNia.Platform.Core.Data.InspectorateSpecialDocumentBlock);
            // 
            // specialDocumentBlockBindingSource
            // 
            this.specialDocumentBlockBindingSource.DataSource = typeof(IS.DaldeNia.Platform.Core.Data.SpecialDocumentBlock);
            // 
            // typeListBindingSource
            // 
            this.typeListBindingSource.DataSource = typeof(Subtype);
            // 
            // layoutControl1
            // 
            this.layoutControl1.Controls.Add(this.lcNeededAmountText);
            this.layoutControl1.Controls.Add(this.leSubtype);
            this.layoutControl1.Controls.Add(this.textEdit1);
            this.layoutControl1.Controls.Add(this.teNumberAfter);
            this.layoutControl1.Controls.Add(this.teNumberFrom);
            this.layoutControl1.Controls.Add(this.cbSerie);
            this.layoutControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutControl1.Location = new System.Drawing.Point(0, 0);
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.Root = this.layoutControlGroup1;
            this.layoutControl1.Size = new System.Drawing.Size(374, 115);
            this.layoutControl1.TabIndex = 4;
            this.layoutControl1.Text = "layoutControl1";
            // 
            // lcNeededAmountText
            // 
            this.lcNeededAmountText.Enabled = false;
            this.lcNeededAmountText.Location = new System.Drawing.Point(76, 59);
            this.lcNeededAmountText.Name = "lcNeededAmountText";
            this.lcNeededAmountText.Size = new System.Drawing.Size(269, 20);
            this.lcNeededAmountText.StyleController = this.layoutControl1;
            this.lcNeededAmountText.TabIndex = 9;
            // 
            // leSubtype
            // 
            this.leSubtype.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.viewModelBindingSource, "SelectedSubType", true));
            this.leSubtype.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.viewModelBindingSource, "IsEdit", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.leSubtype.Location = new System.Drawing.Point(76, -13);
            this.leSubtype.Name = "leSubtype";
            this.leSubtype.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.False;
            this.leSubtype.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.leSubtype.Properties.Columns.AddRange(new DevExpress.XtraEditors.Controls.LookUpColumnInfo[] {
            new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name", "Name", 5, DevExpress.Utils.FormatType.None, "", true, DevExpress.Utils.HorzAlignment.Near)});
            this.leSubtype.Properties.DataSource = this.typeListBindingSource;
            this.leSubtype.Properties.DisplayMember = "Name";
            this.leSubtype.Properties.ShowHeader = false;
            this.leSubtype.Size = new System.Drawing.Size(269, 20);
            this.leSubtype.StyleController = this.layoutControl1;
            this.leSubtype.TabIndex = 9;
            // 
            // viewModelBindingSource
            // 
            this.viewModelBindingSource.DataSource = typeof(IS.DaldeNia.UI.SpecialDocument.ViewModels.IssueSpecialDocumentBlockEditViewModel);
            // 
            // textEdit1
            // 
            this.textEdit1.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.modelBindingSource, "Note", true));
            this.textEdit1.Location = new System.Drawing.Point(76, 83);
            this.textEdit1.Name = "textEdit1";
            this.textEdit1.Size = new System.Drawing.Size(269, 20);
            this.textEdit1.StyleController = this.layoutControl1;
            this.textEdit1.TabIndex = 8;
            // 
            // teNumberAfter
            // 
            this.teNumberAfter.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.modelBindingSource, "EndNumber", true));
            this.teNumberAfter.Location = new System.Drawing.Point(198, 35);
            this.teNumberAfter.Name = "teNumberAfter";
            this.teNumberAfter.Properties.Mask.EditMask = "000000";
            this.teNumberAfter.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.teNumberAfter.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.teNumberAfter.Size = new System.Drawing.Size(147, 20);
            this.teNumberAfter.StyleController = this.layoutControl1;
            this.teNumberAfter.TabIndex = 7;
            this.teNumberAfter.EditValueChanged += new System.EventHandler(this.RangeFieldValueChangedEventHandler);
            // 
            // teNumberFrom
            // 
            this.teNumberFrom.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.modelBindingSource, "StartNumber", true));
            this.teNumberFrom.Location = new System.Drawing.Point(76, 35);
            this.teNumberFrom.Name = "teNumberFrom";
            this.teNumberFrom.Properties.Mask.EditMask = "000000";
            this.teNumberFrom.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.teNumberFrom.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.teNumberFrom.Size = new System.Drawing.Size(100, 20);
            this.teNumberFrom.StyleController = this.layoutControl1;
            this.teNumberFrom.TabIndex = 6;
            this.teNumberFrom.EditValueChanged += new System.EventHandler(this.RangeFieldValueChangedEventHandler);
            // 
            // cbSerie
            // 
            this.cbSerie.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.viewModelBindingSource, "IsEdit", true));
            this.cbSerie.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.viewModelBindingSource, "SelectedSpecialDocumentBlock", true));
            this.cbSerie.Location = new System.Drawing.Point(76, 11);
            this.cbSerie.Name = "cbSerie";
            this.cbSerie.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.False;
            this.cbSerie.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbSerie.Properties.Columns.AddRange(new DevExpress.XtraEditors.Controls.LookUpColumnInfo[] {
            new DevExpress.XtraEditors.Controls.LookUpColumnInfo("SerieWithNumber", "Serie With Number", 5, DevExpress.Utils.FormatType.None, "", true, DevExpress.Utils.HorzAlignment.Near)});
            this.cbSerie.Properties.DataSource = this.specialDocumentBlockBindingSource;
            this.cbSerie.Properties.DisplayMember = "SerieWithNumber";
            this.cbSerie.Properties.NullText = " ";
            this.cbSerie.Properties.ShowHeader = false;
            this.cbSerie.Size = new System.Drawing.Size(269, 20);
            this.cbSerie.StyleController = this.layoutControl1;
            this.cbSerie.TabIndex = 5;
            // 
            // layoutControlGroup1
            // 
            this.layoutControlGroup1.CustomizationFormText = "layoutControlGroup1";
            this.layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlGroup1.GroupBordersVisible = false;
            this.layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItem2,
            this.layoutControlItem3,
            this.layoutControlItem4,
            this.layoutControlItem5,
            this.layoutControlItem1,
            this.lcNeededAmount});
            this.layoutControlGroup1.Location = new System.Drawing.Point(0, -25);
            this.layoutControlGroup1.Name = "layoutControlGroup1";
            this.layoutControlGroup1.Size = new System.Drawing.Size(357, 140);
            this.layoutControlGroup1.Text = "layoutControlGroup1";
            this.layoutControlGroup1.TextVisible = false;
            // 
            // layoutControlItem2
            // 
            this.layoutControlItem2.Control = this.cbSerie;
            this.layoutControlItem2.CustomizationFormText = "Серия";
            this.layoutControlItem2.Location = new System.Drawing.Point(0, 24);
            this.layoutControlItem2.Name = "layoutControlItem2";
            this.layoutControlItem2.Size = new System.Drawing.Size(337, 24);
            this.layoutControlItem2.Text = "Серия";
            this.layoutControlItem2.TextSize = new System.Drawing.Size(61, 13);
            // 
            // layoutControlItem3
            // 
            this.layoutControlItem3.Control = this.teNumberFrom;
            this.layoutControlItem3.CustomizationFormText = "Номер от";
            this.layoutControlItem3.Location = new System.Drawing.Point(0, 48);
            this.layoutControlItem3.Name = "layoutControlItem3";
            this.layoutControlItem3.Size = new System.Drawing.Size(168, 24);
            this.layoutControlItem3.Text = "Номер от";
            this.layoutControlItem3.TextSize = new System.Drawing.Size(61, 13);
            // 
            // layoutControlItem4
            // 
            this.layoutControlItem4.Control = this.teNumberAfter;
            this.layoutControlItem4.CustomizationFormText = "до";
            this.layoutControlItem4.Location = new System.Drawing.Point(168, 48);
            this.layoutControlItem4.Name = "layoutControlItem4";
            this.layoutControlItem4.Size = new System.Drawing.Size(169, 24);
            this.layoutControlItem4.Text = "до";
            this.layoutControlItem4.TextAlignMode = DevExpress.XtraLayout.TextAlignModeItem.CustomSize;
            this.layoutControlItem4.TextSize = new System.Drawing.Size(13, 13);
            this.layoutControlItem4.TextToControlDistance = 5;
            // 
            // layoutControlItem5
            // 
            this.layoutControlItem5.Control = this.textEdit1;
            this.layoutControlItem5.CustomizationFormText = "Примечание";
            this.layoutControlItem5.Location = new System.Drawing.Point(0, 96);
            this.layoutControlItem5.Name = "layoutControlItem5";
            this.layoutControlItem5.Size = new System.Drawing.Size(337, 24);
            this.layoutControlItem5.Text = "Примечание";
            this.layoutControlItem5.TextSize = new System.Drawing.Size(61, 13);
            // 
            // layoutControlItem1
            // 
            this.layoutControlItem1.Control = this.leSubtype;
            this.layoutControlItem1.CustomizationFormText = "layoutControlItem1";
            this.layoutControlItem1.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItem1.Name = "layoutControlItem1";
            this.layoutControlItem1.Size = new System.Drawing.Size(337, 24);
            this.layoutControlItem1.Text = "Тип";
            this.layoutControlItem1.TextSize = new System.Drawing.Size(61, 13);
            // 
            // lcNeededAmount
            // 
            this.lcNeededAmount.Control = this.lcNeededAmountText;
            this.lcNeededAmount.CustomizationFormText = "layoutControlItem6";
            this.lcNeededAmount.Location = new System.Drawing.Point(0, 72);
            this.lcNeededAmount.Name = "lcNeededAmount";
            this.lcNeededAmount.Size = new System.Drawing.Size(337, 24);
            this.lcNeededAmount.Text = "Нужно ещё";
            this.lcNeededAmount.TextSize = new System.Drawing.Size(61, 13);
            this.lcNeededAmount.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // IssueSpecialDocumentBlockEditWinForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(374, 151);
            this.ControlBox = false;
            this.Controls.Add(this.layoutControl1);
            this.Controls.Add(this.editFormButtonsControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "IssueSpecialDocumentBlockEditWinForm";
            this.Text = "Выдача спецпродукции";
            ((System.ComponentModel.ISupportInitialize)(this.modelBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.specialDocumentBlockBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.typeListBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
            this.layoutControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lcNeededAmountText.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.leSubtype.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewModelBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEdit1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teNumberAfter.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teNumberFrom.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbSerie.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lcNeededAmount)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
