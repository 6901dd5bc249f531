using System;
using System.Drawing;
using System.Windows.Forms;

namespace DbView
{
    /// <summary>
    /// Modeless window showing the source of an object or a long cell value, with every
    /// occurrence of the search term highlighted.
    /// </summary>
    class SourceForm2 : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Panel panel1;
        private Button btnClose;
        private RichTextBox textSource;
        private string searchTerm;

        public SourceForm2(string objectName, string source, string searchTerm)
        {
            InitializeComponent();
            // an empty name means a cell value rather than an object's source
            this.Text = (objectName.Length > 0) ? "Source of " + objectName : "Data";
            textSource.Text = source;
            this.searchTerm = searchTerm;
        }

        /// <summary>
        /// Mono drops the text's formatting when the window is created, so it is applied here.
        /// </summary>
        private void SourceForm2_Load(object sender, EventArgs e)
        {
            HighlightTerm(searchTerm);
        }

        /// <summary>
        /// Matches ignore case and are shown bold red on yellow; Mono draws no back colour, and no
        /// colour at all in a read-only box, so the text stays editable. The first match is
        /// scrolled into view; with no match the text stays at its start.
        /// </summary>
        private void HighlightTerm(string searchTerm)
        {
            if (string.IsNullOrEmpty(searchTerm))
            {
                return;
            }
            string text = textSource.Text;
            int first = -1;
            int pos = text.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase);
            while (pos != -1)
            {
                if (first == -1)
                {
                    first = pos;
                }
                textSource.Select(pos, searchTerm.Length);
                textSource.SelectionBackColor = Color.Yellow;
                textSource.SelectionColor = Color.Red;
                textSource.SelectionFont = new Font(textSource.Font, FontStyle.Bold);
                pos = text.IndexOf(searchTerm, pos + searchTerm.Length, StringComparison.OrdinalIgnoreCase);
            }
            textSource.Select((first == -1) ? 0 : first, 0);
            textSource.ScrollToCaret();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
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
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnClose = new System.Windows.Forms.Button();
            this.textSource = new System.Windows.Forms.RichTextBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Info;
            this.panel1.Controls.Add(this.btnClose);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(600, 29);
            this.panel1.TabIndex = 0;
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(3, 3);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "&Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // textSource
            // 
            this.textSource.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textSource.Font = new System.Drawing.Font("Courier New", 9F);
            this.textSource.Location = new System.Drawing.Point(0, 29);
            this.textSource.Name = "textSource";
            this.textSource.Size = new System.Drawing.Size(600, 421);
            this.textSource.TabIndex = 0;
            this.textSource.WordWrap = false;
            // 
            // SourceForm2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(600, 450);
            this.Controls.Add(this.textSource);
            this.Controls.Add(this.panel1);
            this.Name = "SourceForm2";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Source";
            this.Load += new System.EventHandler(this.SourceForm2_Load);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
