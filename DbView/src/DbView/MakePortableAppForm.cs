/*
 * Dialog that builds a portable copy of the program in a folder the user picks. The Generate
 * button reads the folder text and the two check boxes. Generate then passes them, with
 * ApplicationCopier.DataFolderName, to ApplicationCopier.Copy. A true result shows the launch path
 * from ApplicationCopier.PortableExeName; false shows the message Copy returned through its out
 * parameter.
 */
using System;
using System.Windows.Forms;

namespace DbView
{
    public class MakePortableAppForm : Form
    {
        private const string TITLE = @"Use this dialog to create a portable version of DbViewSharp on a USB stick. Enter the name of an existing folder or browse to it. Check the top box to copy the current database connections to the new location. Check the lower box if you need to acceess the documenation. When you press [ Generate ] the program will attempt to create a new DBVIEW subfolder and copy the required program files into it. Once this is complete you should be able to browse to that folder and execute DbView3.exe to launch DbViewSharp. ";

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel infoPanel;
        private System.Windows.Forms.Label lblHelp;
        private System.Windows.Forms.TextBox txtFolderName;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnGo;
        private System.Windows.Forms.CheckBox checkConnections;
        private System.Windows.Forms.CheckBox checkDocs;
        private System.Windows.Forms.Label label1;
 
        public MakePortableAppForm()
        {
            InitializeComponent();
            // This replaces the designer's placeholder text, so it must follow
            // InitializeComponent, which creates lblHelp.
            lblHelp.Text = TITLE;
            // Connections are copied unless the user unticks this box; the documentation box
            // starts unchecked.
            checkConnections.Checked = true;

        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog ();
            fbd.Description = "Select the folder that will contain the portable version of DbViewSharp";
            // With no new-folder button, browsing can only pick a folder that already exists.
            fbd.ShowNewFolderButton = false;
            fbd.RootFolder = Environment.SpecialFolder.Desktop;

            DialogResult dr = fbd.ShowDialog(this);
            // Cancelling leaves whatever was already typed in the text box.
            if (dr == DialogResult.OK)
            {
                txtFolderName.Text = fbd.SelectedPath;
            }

        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // btnClose already carries DialogResult.Cancel and is the form's CancelButton, so Esc
            // or a click ends a modal ShowDialog; Close also handles the form when it is shown
            // modelessly.
            Close();
        }

        private void btnGo_Click(object sender, EventArgs e)
        {

            string folderName = txtFolderName.Text;
            // Only an empty box is refused; any other text, even a path that does not exist, is
            // handed to Generate.
            if (folderName.Length == 0)
            {
                MessageBox.Show("You need to select the folder that will contain the portable version of DbViewSharp"
                    , "Cannot proceed"
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Warning
                    );

                return;
            }

            bool copyCons = checkConnections.Checked;
            bool copyDocs = checkDocs.Checked;

            // This runs on the UI thread, so the dialog does not respond until copying finishes.
            Generate( folderName, copyCons, copyDocs );

            
        }

        private void Generate (string folderName, bool copyConnections, bool copyDocs)
        {
            string  msg;

            // The name is computed once, so Copy and PortableExeName receive the same data folder
            // name.
            string dataFolderName = ApplicationCopier.DataFolderName();
            bool generated = ApplicationCopier.Copy(folderName, dataFolderName, copyConnections, copyDocs, out msg );

            if (generated)
            {
                string portableExeName = ApplicationCopier.PortableExeName(folderName, dataFolderName);

                // On success, Copy's out message is discarded and replaced; only the failure
                // branch shows it.
                msg = "Portable copy created sucessfully. The program to launch is:\n" + portableExeName;
                MessageBox.Show(msg, "Finished", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            else
                MessageBox.Show(msg, "Failed to create portable DbViewSharp", MessageBoxButtons.OK, MessageBoxIcon.Error);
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
            this.txtFolderName = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnGo = new System.Windows.Forms.Button();
            this.checkConnections = new System.Windows.Forms.CheckBox();
            this.checkDocs = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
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
            this.infoPanel.Size = new System.Drawing.Size(500, 95);
            this.infoPanel.TabIndex = 0;
            // 
            // lblHelp
            // 
            this.lblHelp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblHelp.Location = new System.Drawing.Point(0, 0);
            this.lblHelp.Name = "lblHelp";
            this.lblHelp.Padding = new System.Windows.Forms.Padding(5);
            this.lblHelp.Size = new System.Drawing.Size(500, 95);
            this.lblHelp.TabIndex = 0;
            this.lblHelp.Text = "label1";
            // 
            // txtFolderName
            // 
            this.txtFolderName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFolderName.Location = new System.Drawing.Point(12, 133);
            this.txtFolderName.Name = "txtFolderName";
            this.txtFolderName.Size = new System.Drawing.Size(392, 20);
            this.txtFolderName.TabIndex = 1;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowse.Location = new System.Drawing.Point(413, 133);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnBrowse.TabIndex = 5;
            this.btnBrowse.Text = "&Browse...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(413, 101);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 4;
            this.btnClose.Text = "&Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnGo
            // 
            this.btnGo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnGo.Location = new System.Drawing.Point(413, 183);
            this.btnGo.Name = "btnGo";
            this.btnGo.Size = new System.Drawing.Size(75, 23);
            this.btnGo.TabIndex = 6;
            this.btnGo.Text = "&Generate";
            this.btnGo.UseVisualStyleBackColor = true;
            this.btnGo.Click += new System.EventHandler(this.btnGo_Click);
            // 
            // checkConnections
            // 
            this.checkConnections.AutoSize = true;
            this.checkConnections.Location = new System.Drawing.Point(12, 164);
            this.checkConnections.Name = "checkConnections";
            this.checkConnections.Size = new System.Drawing.Size(161, 17);
            this.checkConnections.TabIndex = 2;
            this.checkConnections.Text = "Copy &Database Connections";
            this.checkConnections.UseVisualStyleBackColor = true;
            // 
            // checkDocs
            // 
            this.checkDocs.AutoSize = true;
            this.checkDocs.Location = new System.Drawing.Point(12, 187);
            this.checkDocs.Name = "checkDocs";
            this.checkDocs.Size = new System.Drawing.Size(125, 17);
            this.checkDocs.TabIndex = 3;
            this.checkDocs.Text = "Copy Docu&mentation";
            this.checkDocs.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 111);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(269, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Enter the Location of new portable DbViewSharp below";
            // 
            // MakePortableAppForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(500, 218);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.checkDocs);
            this.Controls.Add(this.checkConnections);
            this.Controls.Add(this.btnGo);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.txtFolderName);
            this.Controls.Add(this.infoPanel);
            this.Name = "MakePortableAppForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create a Portable DbViewSharp";
            this.infoPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
