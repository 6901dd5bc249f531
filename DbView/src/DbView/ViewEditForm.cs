/*
 * Copies a ViewDefinition into the controls, then writes the edited values back only when OK is
 * pressed with a non-blank name. The constructor fills the schema first when it is empty, so those
 * added fields stay on the definition even if the dialog is cancelled. The three checked lists
 * hold FieldItem wrappers built by FillList. Selecting a sort entry drives the Descending box, and
 * ticking that box writes the direction back into the selected entry. On OK, the SHOW, sort and
 * SEARCH sections are emptied and refilled from the checked entries, in list order.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Xml;

namespace DbView
{
    /// <summary>
    /// Edits a view definition in place: its name, the fields it displays, sorts and searches on,
    /// its filter and extra clauses and whether it is kept after the session. Each field list
    /// shows the view's fields first, in their order and checked, then the table's other fields.
    /// </summary>
    class ViewEditForm : Form
    {
        /// <summary>
        /// A list entry: the field and, in the sort list, its direction.
        /// </summary>
        private class FieldItem
        {
            public SchemaField Field;
            public bool Descending;

            /// <summary>
            /// A CheckedListBox draws each entry with ToString, so a sort entry shows its direction
            /// in its text.
            /// </summary>
            public override string ToString()
            {
                return Field.Name + (Descending ? " (descending)" : "");
            }
        }

        private ViewDefinition viewDef;

        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private TextBox textName;
        private CheckBox checkPermanent;
        private CheckedListBox listDisplay;
        private CheckedListBox listSort;
        private CheckBox checkDescending;
        private CheckedListBox listSearch;
        private TextBox textFilter;
        private TextBox textExtra;
        private Button btnOk;
        private Button btnCancel;

        public ViewEditForm(ViewDefinition viewDef, Model model)
        {
            InitializeComponent();
            this.viewDef = viewDef;
            // a view kept without its schema gets it from the table
            if (viewDef.SchemaFields.Length == 0 && model.DataSource != null)
            {
                DataTable dt;
                model.DataSource.GetTableSchema(viewDef.TableName, out dt, false);
                foreach (DataColumn col in dt.Columns)
                {
                    // The column's .NET type name, such as "System.Int32", is mapped to the
                    // program's own schema type.
                    viewDef.AddField(new SchemaField(col.ColumnName, SchemaField.TranslateSystemType(col.DataType.ToString())));
                }
            }
            this.Text = "Modify View of " + viewDef.TableName;
            textName.Text = viewDef.Name;
            checkPermanent.Checked = viewDef.IsPermanent;
            FillList(listDisplay, viewDef.DisplayFields);
            FillList(listSort, viewDef.SortFields);
            FillList(listSearch, viewDef.SearchFields);
            textFilter.Text = viewDef.FilterClause;
            textExtra.Text = viewDef.ExtraClause;
            // The box stays disabled until a sort entry is selected.
            checkDescending.Enabled = false;
        }

        /// <summary>
        /// Chosen fields come first, in their order and checked, followed by every schema field
        /// whose name is not among them, unchecked. For example, with schema A, B, C and chosen C,
        /// the list shows C checked, then A and B.
        /// </summary>
        private void FillList(CheckedListBox list, SchemaField[] chosen)
        {
            foreach (SchemaField field in chosen)
            {
                // Any field whose Ord is "D" starts as descending; only the sort list shows or
                // uses this.
                list.Items.Add(new FieldItem { Field = field, Descending = field.Ord == "D" }, true);
            }
            foreach (SchemaField field in viewDef.SchemaFields)
            {
                if (Array.FindIndex(chosen, f => f.Name == field.Name) == -1)
                {
                    list.Items.Add(new FieldItem { Field = field }, false);
                }
            }
        }

        private void listSort_SelectedIndexChanged(object sender, EventArgs e)
        {
            FieldItem item = listSort.SelectedItem as FieldItem;
            checkDescending.Enabled = item != null;
            // Setting Checked here raises checkDescending_CheckedChanged, which returns at once
            // because the value already matches the entry.
            checkDescending.Checked = item != null && item.Descending;
        }

        private void checkDescending_CheckedChanged(object sender, EventArgs e)
        {
            // The index is -1 with no selection; the item is then null and the handler returns.
            int index = listSort.SelectedIndex;
            FieldItem item = listSort.SelectedItem as FieldItem;
            if (item == null || item.Descending == checkDescending.Checked)
            {
                return;
            }
            item.Descending = checkDescending.Checked;
            // putting the item back redraws its text; its check is kept apart
            bool isChecked = listSort.GetItemChecked(index);
            // Replacing the entry can drop its selection, so the selection is set again below.
            // That raises listSort_SelectedIndexChanged, which finds the box already matching and
            // does nothing further.
            listSort.Items[index] = item;
            listSort.SetItemChecked(index, isChecked);
            listSort.SelectedIndex = index;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // A blank or all-space name keeps the dialog open, because DialogResult is left unset.
            if (textName.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Please give the view a name", "Cannot save the view",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            viewDef.Name = textName.Text.Trim();
            viewDef.SetPermanent(checkPermanent.Checked);

            // Without emptying the section first, the old display fields would stay alongside the
            // newly added ones.
            ClearSection("SHOW");
            foreach (FieldItem item in listDisplay.CheckedItems)
            {
                viewDef.AddToDisplay(item.Field);
            }
            // The sort is reset before the checked entries are added. Their list order becomes the
            // sort order, and the form gives no way to reorder them.
            viewDef.ReplaceSort(null, false);
            foreach (FieldItem item in listSort.CheckedItems)
            {
                viewDef.AddSort(item.Field, item.Descending);
            }
            ClearSection("SEARCH");
            foreach (FieldItem item in listSearch.CheckedItems)
            {
                viewDef.AddSearch(item.Field);
            }
            viewDef.FilterClause = textFilter.Text.Trim();
            viewDef.ExtraClause = textExtra.Text.Trim();
            // Setting DialogResult closes the modal dialog.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// ViewDefinition only adds fields to a list, so the old list is emptied here first.
        /// </summary>
        private void ClearSection(string tag)
        {
            // The path is relative to the view's own node. A view with no such section is left as
            // it is.
            XmlNode section = viewDef.Node.SelectSingleNode(tag);
            if (section != null)
            {
                // RemoveAll also strips the section's attributes along with its children.
                section.RemoveAll();
            }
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
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.textName = new System.Windows.Forms.TextBox();
            this.checkPermanent = new System.Windows.Forms.CheckBox();
            this.listDisplay = new System.Windows.Forms.CheckedListBox();
            this.listSort = new System.Windows.Forms.CheckedListBox();
            this.checkDescending = new System.Windows.Forms.CheckBox();
            this.listSearch = new System.Windows.Forms.CheckedListBox();
            this.textFilter = new System.Windows.Forms.TextBox();
            this.textExtra = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "&Name";
            // 
            // textName
            // 
            this.textName.Location = new System.Drawing.Point(90, 12);
            this.textName.Name = "textName";
            this.textName.Size = new System.Drawing.Size(250, 20);
            this.textName.TabIndex = 1;
            // 
            // checkPermanent
            // 
            this.checkPermanent.AutoSize = true;
            this.checkPermanent.Location = new System.Drawing.Point(356, 14);
            this.checkPermanent.Name = "checkPermanent";
            this.checkPermanent.Size = new System.Drawing.Size(160, 17);
            this.checkPermanent.TabIndex = 2;
            this.checkPermanent.Text = "&Keep this view after the session";
            this.checkPermanent.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 44);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(80, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "&Display fields";
            // 
            // listDisplay
            // 
            this.listDisplay.CheckOnClick = true;
            this.listDisplay.Location = new System.Drawing.Point(12, 62);
            this.listDisplay.Name = "listDisplay";
            this.listDisplay.Size = new System.Drawing.Size(180, 214);
            this.listDisplay.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(204, 44);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(70, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "S&ort fields";
            // 
            // listSort
            // 
            this.listSort.CheckOnClick = true;
            this.listSort.Location = new System.Drawing.Point(204, 62);
            this.listSort.Name = "listSort";
            this.listSort.Size = new System.Drawing.Size(180, 184);
            this.listSort.TabIndex = 6;
            this.listSort.SelectedIndexChanged += new System.EventHandler(this.listSort_SelectedIndexChanged);
            // 
            // checkDescending
            // 
            this.checkDescending.AutoSize = true;
            this.checkDescending.Location = new System.Drawing.Point(204, 256);
            this.checkDescending.Name = "checkDescending";
            this.checkDescending.Size = new System.Drawing.Size(150, 17);
            this.checkDescending.TabIndex = 7;
            this.checkDescending.Text = "D&escending";
            this.checkDescending.UseVisualStyleBackColor = true;
            this.checkDescending.CheckedChanged += new System.EventHandler(this.checkDescending_CheckedChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(396, 44);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(80, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Se&arch fields";
            // 
            // listSearch
            // 
            this.listSearch.CheckOnClick = true;
            this.listSearch.Location = new System.Drawing.Point(396, 62);
            this.listSearch.Name = "listSearch";
            this.listSearch.Size = new System.Drawing.Size(180, 214);
            this.listSearch.TabIndex = 9;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 291);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(29, 13);
            this.label5.TabIndex = 10;
            this.label5.Text = "&Filter";
            // 
            // textFilter
            // 
            this.textFilter.Location = new System.Drawing.Point(90, 288);
            this.textFilter.Name = "textFilter";
            this.textFilter.Size = new System.Drawing.Size(486, 20);
            this.textFilter.TabIndex = 11;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(12, 317);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(68, 13);
            this.label6.TabIndex = 12;
            this.label6.Text = "E&xtra clause";
            // 
            // textExtra
            // 
            this.textExtra.Location = new System.Drawing.Point(90, 314);
            this.textExtra.Name = "textExtra";
            this.textExtra.Size = new System.Drawing.Size(486, 20);
            this.textExtra.TabIndex = 13;
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(420, 346);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 14;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(501, 346);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 15;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // ViewEditForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(588, 380);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.textExtra);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.textFilter);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.listSearch);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.checkDescending);
            this.Controls.Add(this.listSort);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.listDisplay);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.checkPermanent);
            this.Controls.Add(this.textName);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ViewEditForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Modify View";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
