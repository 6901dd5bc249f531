/*
 * Lets the user choose where a lookup points and what it reports, and writes the choice into the
 * controller's model only when OK passes the controller's check. The source table and field can be
 * chosen only for a new lookup; there, picking a table fills the field list. Choosing a lookup
 * table refills the key field and report lists from the model or the controller. The model stays
 * untouched until OK, so switching tables back and forth never loses its stored choice.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DbView
{
    /// <summary>
    /// Chooses a lookup's target table, its key field and the fields to report. The source
    /// column is fixed for an existing lookup and chosen for a new one. OK writes the choice into
    /// the controller's model; the caller stores it.
    /// </summary>
    class LookupEditForm : Form
    {
        private LookupEditController controller;

        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private ComboBox comboTable;
        private ComboBox comboField;
        private ComboBox comboLookupTable;
        private ComboBox comboLookupField;
        private CheckedListBox listReport;
        private Button btnOk;
        private Button btnCancel;

        public LookupEditForm(LookupEditController controller)
        {
            InitializeComponent();
            // Must be set before the selections below, because setting SelectedIndex or
            // SelectedItem raises the change handlers, which read controller.
            this.controller = controller;
            LookupModel model = controller.Model;
            string[] tables = controller.GetTables();
            if (controller.IsNewLookup)
            {
                comboTable.Items.AddRange(tables);
            }
            else
            {
                // an existing lookup keeps its column
                comboTable.Items.Add(model.Table);
                comboField.Items.Add(model.Field);
                comboTable.SelectedIndex = 0;
                comboField.SelectedIndex = 0;
                comboTable.Enabled = false;
                comboField.Enabled = false;
                this.Text = string.Format("Lookup for {0}.{1}", model.Table, model.Field);
            }
            comboLookupTable.Items.AddRange(tables);
            // When the model's lookup table is in the list, this selection fills the key field and
            // report lists through comboLookupTable_SelectedIndexChanged. Otherwise nothing is
            // selected, and both lists stay empty until the user picks a table.
            comboLookupTable.SelectedItem = model.LookupTable;
        }

        private void comboTable_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (controller.IsNewLookup)
            {
                comboField.Items.Clear();
                comboField.Items.AddRange(controller.GetFields(comboTable.Text));
            }
        }

        /// <summary>
        /// The model's key and report fields are kept when its own table is chosen; another table
        /// starts from its primary key with nothing reported.
        /// </summary>
        private void comboLookupTable_SelectedIndexChanged(object sender, EventArgs e)
        {
            LookupModel model = controller.Model;
            string table = comboLookupTable.Text;
            bool isModelTable = table == model.LookupTable;
            string[] fields = controller.GetFields(table);
            comboLookupField.Items.Clear();
            comboLookupField.Items.AddRange(fields);
            // Example: the model holds Customer with key Id and reports Name. Choosing Orders
            // selects the controller's key field for Orders and checks nothing. Going back to
            // Customer selects Id and checks Name again.
            comboLookupField.SelectedItem = isModelTable ? model.LookupField : controller.GetKeyField(table);
            listReport.Items.Clear();
            foreach (string field in fields)
            {
                listReport.Items.Add(field, isModelTable && model.SelectedFields.Contains(field));
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            List<string> reportFields = new List<string>();
            // CheckedItems keeps the list's order, which is the order GetFields returned, not the
            // order of clicking.
            foreach (object item in listReport.CheckedItems)
            {
                reportFields.Add(item.ToString());
            }
            string message = controller.Check(comboTable.Text, comboField.Text, comboLookupTable.Text, comboLookupField.Text, reportFields);
            // DialogResult is not set here, so a failed check keeps the dialog open with the
            // user's choices intact.
            if (message.Length > 0)
            {
                MessageBox.Show(this, message, "Cannot save the lookup", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            controller.Apply(comboTable.Text, comboField.Text, comboLookupTable.Text, comboLookupField.Text, reportFields);
            this.DialogResult = DialogResult.OK;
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

        /// <summary>
        /// btnOk has no DialogResult of its own, so Enter through AcceptButton still runs
        /// btnOk_Click and its check. Cancel and Escape close with DialogResult.Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.comboTable = new System.Windows.Forms.ComboBox();
            this.comboField = new System.Windows.Forms.ComboBox();
            this.comboLookupTable = new System.Windows.Forms.ComboBox();
            this.comboLookupField = new System.Windows.Forms.ComboBox();
            this.listReport = new System.Windows.Forms.CheckedListBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(42, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "&Column";
            // 
            // comboTable
            // 
            this.comboTable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboTable.Location = new System.Drawing.Point(100, 12);
            this.comboTable.Name = "comboTable";
            this.comboTable.Size = new System.Drawing.Size(150, 21);
            this.comboTable.TabIndex = 1;
            this.comboTable.SelectedIndexChanged += new System.EventHandler(this.comboTable_SelectedIndexChanged);
            // 
            // comboField
            // 
            this.comboField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboField.Location = new System.Drawing.Point(256, 12);
            this.comboField.Name = "comboField";
            this.comboField.Size = new System.Drawing.Size(150, 21);
            this.comboField.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Lookup &table";
            // 
            // comboLookupTable
            // 
            this.comboLookupTable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboLookupTable.Location = new System.Drawing.Point(100, 39);
            this.comboLookupTable.Name = "comboLookupTable";
            this.comboLookupTable.Size = new System.Drawing.Size(306, 21);
            this.comboLookupTable.TabIndex = 4;
            this.comboLookupTable.SelectedIndexChanged += new System.EventHandler(this.comboLookupTable_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 69);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(49, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "&Key field";
            // 
            // comboLookupField
            // 
            this.comboLookupField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboLookupField.Location = new System.Drawing.Point(100, 66);
            this.comboLookupField.Name = "comboLookupField";
            this.comboLookupField.Size = new System.Drawing.Size(306, 21);
            this.comboLookupField.TabIndex = 6;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 96);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(70, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "&Report fields";
            // 
            // listReport
            // 
            this.listReport.CheckOnClick = true;
            this.listReport.Location = new System.Drawing.Point(100, 96);
            this.listReport.Name = "listReport";
            this.listReport.Size = new System.Drawing.Size(306, 154);
            this.listReport.TabIndex = 8;
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(250, 262);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 9;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(331, 262);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // LookupEditForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(418, 296);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.listReport);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.comboLookupField);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.comboLookupTable);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboField);
            this.Controls.Add(this.comboTable);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LookupEditForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "New Lookup";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
