namespace SqlServerDriver {
  partial class MetaDataEditorForm {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MetaDataEditorForm));
      this.btnClose = new System.Windows.Forms.Button();
      this.labelField = new System.Windows.Forms.Label();
      this.textInfo = new System.Windows.Forms.TextBox();
      this.btnCancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // btnClose
      // 
      this.btnClose.Location = new System.Drawing.Point(420, 152);
      this.btnClose.Name = "btnClose";
      this.btnClose.Size = new System.Drawing.Size(86, 23);
      this.btnClose.TabIndex = 3;
      this.btnClose.Text = "&Save && Close";
      this.btnClose.UseVisualStyleBackColor = true;
      this.btnClose.Click += new System.EventHandler(this.BtnClose_Click);
      // 
      // labelField
      // 
      this.labelField.Location = new System.Drawing.Point(12, 17);
      this.labelField.Name = "labelField";
      this.labelField.Size = new System.Drawing.Size(402, 23);
      this.labelField.TabIndex = 0;
      this.labelField.Text = "Field Name";
      // 
      // textInfo
      // 
      this.textInfo.AcceptsReturn = true;
      this.textInfo.Location = new System.Drawing.Point(15, 43);
      this.textInfo.Multiline = true;
      this.textInfo.Name = "textInfo";
      this.textInfo.Size = new System.Drawing.Size(491, 103);
      this.textInfo.TabIndex = 1;
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(328, 153);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(86, 23);
      this.btnCancel.TabIndex = 2;
      this.btnCancel.Text = "&Close";
      this.btnCancel.UseVisualStyleBackColor = true;
      this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
      // 
      // MetaDataEditorForm
      // 
      this.AcceptButton = this.btnClose;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(518, 188);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.textInfo);
      this.Controls.Add(this.labelField);
      this.Controls.Add(this.btnClose);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "MetaDataEditorForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Add/Change field information";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private System.Windows.Forms.Button btnClose;
    private System.Windows.Forms.Label labelField;
    private System.Windows.Forms.TextBox textInfo;
    private System.Windows.Forms.Button btnCancel;
  }
}
