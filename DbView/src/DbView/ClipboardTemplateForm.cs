/*
 * Edits the clipboard template in a fixed dialog. The constructor fills the help label and puts
 * the current template in the text box. The form stores nothing of its own, and Template returns
 * the box's text whichever button closed the dialog. The caller must check the DialogResult, which
 * OK or Cancel sets, before taking the new value.
 */
using System;
using System.Windows.Forms;

namespace DbView
{
    /// <summary>
    /// Edits the string.Format template that a right-click copy applies to each copied row.
    /// </summary>
    class ClipboardTemplateForm : Form
    {
        /// <summary>
        /// The help text for the info panel. Its {0}={1} example is plain text here and is never
        /// formatted by this form.
        /// </summary>
        private const string TITLE = "Cells copied with a right-click are placed into this template, "
            + "one row at a time: {0} is the first selected column, {1} the second and so on. "
            + "For example {0}={1} copies the cells id and 5 as id=5. Clear the template to copy cells as they are.";

        private System.ComponentModel.IContainer components = null;
        private Panel infoPanel;
        private Label lblHelp;
        private TextBox textTemplate;
        private Button btnOk;
        private Button btnCancel;

        public ClipboardTemplateForm(string currentTemplate)
        {
            InitializeComponent();
            lblHelp.Text = TITLE;
            textTemplate.Text = currentTemplate;
        }

        /// <summary>
        /// The edited template; "" turns templating off.
        /// </summary>
        public string Template
        {
            // Returns the live text box contents, so after Cancel it still holds whatever the user
            // typed.
            get { return textTemplate.Text; }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.infoPanel = new System.Windows.Forms.Panel();
            this.lblHelp = new System.Windows.Forms.Label();
            this.textTemplate = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.infoPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // infoPanel
            // 
            this.infoPanel.BackColor = System.Drawing.SystemColors.Info;
            this.infoPanel.Controls.Add(this.lblHelp);
            this.infoPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.infoPanel.Location = new System.Drawing.Point(0, 0);
            this.infoPanel.Name = "infoPanel";
            this.infoPanel.Size = new System.Drawing.Size(420, 60);
            this.infoPanel.TabIndex = 0;
            // 
            // lblHelp
            // 
            this.lblHelp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblHelp.Location = new System.Drawing.Point(0, 0);
            this.lblHelp.Name = "lblHelp";
            this.lblHelp.Padding = new System.Windows.Forms.Padding(5);
            this.lblHelp.Size = new System.Drawing.Size(420, 60);
            this.lblHelp.TabIndex = 0;
            // 
            // textTemplate
            // 
            this.textTemplate.Location = new System.Drawing.Point(12, 72);
            this.textTemplate.Name = "textTemplate";
            this.textTemplate.Size = new System.Drawing.Size(396, 20);
            this.textTemplate.TabIndex = 1;
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(252, 104);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(333, 104);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // ClipboardTemplateForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(420, 136);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.textTemplate);
            this.Controls.Add(this.infoPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ClipboardTemplateForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Clipboard Template";
            this.infoPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
