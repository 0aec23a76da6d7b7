namespace IS.DaldeNia.UI.SpecialDocument.WinForms
{
    partial class SpecialProductionRequestEditWinForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.editFormButtonsControl1 = new IS.DaldeNia.UI.Common.WinControls.EditFormButtonsControl();
            this.layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            this.wcSpecialProductionRequestBlockData = new IS.DaldeNia.UI.SpecialDocument.WinForms.SpecialProductionRequestBlockDataWinControl();
            this.teNote = new DevExpress.XtraEditors.MemoEdit();
            this.modelBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.dtRequestDate = new IS.DaldeNia.UI.Common.WinControls.CurrentDateWithTimeEdit();
            this.teRequestNumber = new IS.DaldeNia.UI.Common.WinControls.SpecialDocumentNumberEdit();
            this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.lcRequestDate = new DevExpress.XtraLayout.LayoutControlItem();
            this.lcRequestNumber = new DevExpress.XtraLayout.LayoutControlItem();
            this.lcNote = new DevExpress.XtraLayout.LayoutControlItem();
            this.lcSpecialProductionBlockData = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
            this.layoutControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.teNote.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.modelBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teRequestNumber.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lcRequestDate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lcRequestNumber)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lcNote)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lcSpecialProductionBlockData)).BeginInit();
            this.SuspendLayout();
            // 
            // editFormButtonsControl1
            // 
            this.editFormButtonsControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.editFormButtonsControl1.Location = new System.Drawing.Point(0, 414);
            this.editFormButtonsControl1.MaximumSize = new System.Drawing.Size(20000, 36);
            this.editFormButtonsControl1.MinimumSize = new System.Drawing.Size(0, 36);
            this.editFormButtonsControl1.Name = "editFormButtonsControl1";
            this.editFormButtonsControl1.Size = new System.Drawing.Size(800, 36);
            this.editFormButtonsControl1.TabIndex = 2;
            // 
            // layoutControl1
            // 
            this.layoutControl1.Controls.Add(this.wcSpecialProductionRequestBlockData);
            this.layoutControl1.Controls.Add(this.teNote);
            this.layoutControl1.Controls.Add(this.dtRequestDate);
            this.layoutControl1.Controls.Add(this.teRequestNumber);
            this.layoutControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutControl1.Location = new System.Drawing.Point(0, 0);
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.Root = this.layoutControlGroup1;
            this.layoutControl1.Size = new System.Drawing.Size(800, 414);
            this.layoutControl1.TabIndex = 3;
            this.layoutControl1.Text = "layoutControl1";
            // 
            // wcSpecialProductionRequestBlockData
            // 
            this.wcSpecialProductionRequestBlockData.Location = new System.Drawing.Point(12, 52);
            this.wcSpecialProductionRequestBlockData.Name = "wcSpecialProductionRequestBlockData";
            this.wcSpecialProductionRequestBlockData.Size = new System.Drawing.Size(776, 256);
            this.wcSpecialProductionRequestBlockData.TabIndex = 18;
            this.wcSpecialProductionRequestBlockData.ViewModel = null;
            // 
            // teNote
            // 
            this.teNote.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.modelBindingSource, "Note", true));
            this.teNote.Location = new System.Drawing.Point(12, 328);
            this.teNote.Name = "teNote";
            this.teNote.Properties.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.teNote.Size = new System.Drawing.Size(776, 74);
            this.teNote.StyleController = this.layoutControl1;
            this.teNote.TabIndex = 8;
            // 
            // modelBindingSource
            // 
            this.modelBindingSource.DataSource = typeof(IS.DaldeNia.Core.Data.SpecialProductionRequest);
            // 
            // dtRequestDate
            // 
            this.dtRequestDate.DataBindings.Add(new System.Windows.Forms.Binding("EditValueWithTime", this.modelBindingSource, "Date", true));
            this.dtRequestDate.EditValueWithTime = new System.DateTime(2019, 5, 20, 11, 42, 0, 0);
            this.dtRequestDate.Location = new System.Drawing.Point(485, 12);
            this.dtRequestDate.Name = "dtRequestDate";
            this.dtRequestDate.Size = new System.Drawing.Size(303, 20);
            this.dtRequestDate.TabIndex = 17;
            // 
            // teRequestNumber
            // 
            this.teRequestNumber.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.modelBindingSource, "Number", true));
            this.teRequestNumber.Location = new System.Drawing.Point(95, 12);
            this.teRequestNumber.Name = "teRequestNumber";
            this.teRequestNumber.Properties.Mask.EditMask = "000000";
            this.teRequestNumber.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.teRequestNumber.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.teRequestNumber.Size = new System.Drawing.Size(303, 20);
            this.teRequestNumber.StyleController = this.layoutControl1;
            this.teRequestNumber.TabIndex = 5;
            // 
            // layoutControlGroup1
            // 
            this.layoutControlGroup1.CustomizationFormText = "Root";
            this.layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlGroup1.GroupBordersVisible = false;
            this.layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.lcRequestDate,
            this.lcRequestNumber,
            this.lcNote,
            this.lcSpecialProductionBlockData});
            this.layoutControlGroup1.Location = new System.Drawing.Point(0, 0);
            this.layoutControlGroup1.Name = "Root";
            this.layoutControlGroup1.Size = new System.Drawing.Size(800, 414);
            this.layoutControlGroup1.Text = "Root";
            this.layoutControlGroup1.TextVisible = false;
            // 
            // lcRequestDate
            // 
            this.lcRequestDate.Control = this.dtRequestDate;
            this.lcRequestDate.CustomizationFormText = "Дата заявки";
            this.lcRequestDate.Location = new System.Drawing.Point(390, 0);
            this.lcRequestDate.Name = "lcRequestDate";
            this.lcRequestDate.Size = new System.Drawing.Size(390, 24);
            this.lcRequestDate.Text = "Дата заявки";
            this.lcRequestDate.TextSize = new System.Drawing.Size(80, 13);
            // 
            // lcRequestNumber
            // 
            this.lcRequestNumber.Control = this.teRequestNumber;
            this.lcRequestNumber.CustomizationFormText = "Номер заявки";
            this.lcRequestNumber.Location = new System.Drawing.Point(0, 0);
            this.lcRequestNumber.Name = "lcRequestNumber";
            this.lcRequestNumber.Size = new System.Drawing.Size(390, 24);
            this.lcRequestNumber.Text = "Номер заявки";
            this.lcRequestNumber.TextSize = new System.Drawing.Size(80, 13);
            // 
            // lcNote
            // 
            this.lcNote.Control = this.teNote;
            this.lcNote.CustomizationFormText = "Примечание";
            this.lcNote.Location = new System.Drawing.Point(0, 300);
            this.lcNote.Name = "lcNote";
            this.lcNote.Size = new System.Drawing.Size(780, 94);
            this.lcNote.Text = "Примечание";
            this.lcNote.TextLocation = DevExpress.Utils.Locations.Top;
            this.lcNote.TextSize = new System.Drawing.Size(80, 13);
            // 
            // lcSpecialProductionBlockData
            // 
            this.lcSpecialProductionBlockData.Control = this.wcSpecialProductionRequestBlockData;
            this.lcSpecialProductionBlockData.CustomizationFormText = "Спецпродукция";
            this.lcSpecialProductionBlockData.Location = new System.Drawing.Point(0, 24);
            this.lcSpecialProductionBlockData.Name = "lcSpecialProductionBlockData";
            this.lcSpecialProductionBlockData.Size = new System.Drawing.Size(780, 276);
            this.lcSpecialProductionBlockData.Text = "Спецпродукция";
            this.lcSpecialProductionBlockData.TextLocation = DevExpress.Utils.Locations.Top;
            this.lcSpecialProductionBlockData.TextSize = new System.Drawing.Size(80, 13);
            // 
            // SpecialProductionRequestEditWinForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.layoutControl1);
            this.Controls.Add(this.editFormButtonsControl1);
            this.Name = "SpecialProductionRequestEditWinForm";
            this.Text = "Заявка на спецпродукцию";
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
            this.layoutControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.teNote.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.modelBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teRequestNumber.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lcRequestDate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lcRequestNumber)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lcNote)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lcSpecialProductionBlockData)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private global::IS.DaldeNia.UI.Common.WinControls.EditFormButtonsControl editFormButtonsControl1;
        private DevExpress.XtraLayout.LayoutControl layoutControl1;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;
        private global::IS.DaldeNia.UI.Common.WinControls.SpecialDocumentNumberEdit teRequestNumber;
        private DevExpress.XtraLayout.LayoutControlItem lcRequestNumber;
        private global::IS.DaldeNia.UI.Common.WinControls.CurrentDateWithTimeEdit dtRequestDate;
        private DevExpress.XtraLayout.LayoutControlItem lcRequestDate;
        private DevExpress.XtraEditors.MemoEdit teNote;
        private DevExpress.XtraLayout.LayoutControlItem lcNote;
        private System.Windows.Forms.BindingSource modelBindingSource;
        private SpecialProductionRequestBlockDataWinControl wcSpecialProductionRequestBlockData;
        private DevExpress.XtraLayout.LayoutControlItem lcSpecialProductionBlockData;

    }
}
