/*
 * Builds one condition into a filter clause and can join it onto the view's existing filter. The
 * constructor fills both combos, picks defaults and builds the clause once. Only after that does
 * it attach the change handlers, so setup does not rebuild the clause repeatedly. Each later
 * change to the field, condition, value or And box rebuilds the whole clause text, which discards
 * any hand edits made before it. OK copies whatever text is showing.
 */
using System;
using System.Windows.Forms;

namespace DbView
{
    /// <summary>
    /// Builds the view's FilterClause from a field, a Condition and a value. The clause is shown
    /// as it is built and may be edited before OK sets it on the view.
    /// </summary>
    class ViewFilterForm : Form
    {
        private ViewDefinition currentView;
        private string currentFilter;

        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private ComboBox comboField;
        private ComboBox comboCondition;
        private TextBox textValue;
        private CheckBox checkAnd;
        private TextBox textFilter;
        private Button btnOk;
        private Button btnCancel;

        public ViewFilterForm(ViewDefinition currentView, string fieldName, string value)
        {
            InitializeComponent();
            this.currentView = currentView;
            // The view's filter is captured once, so repeated rebuilds never nest the clause
            // inside itself.
            currentFilter = currentView.FilterClause;

            foreach (SchemaField field in currentView.SchemaFields)
            {
                comboField.Items.Add(field.Name);
            }
            // A field not found in the schema is still offered, and FindField then treats it as
            // text.
            if (fieldName.Length > 0 && !comboField.Items.Contains(fieldName))
            {
                comboField.Items.Add(fieldName);
            }
            // One entry is added per enum value, in enum order; the first entry is the default
            // chosen below.
            foreach (Condition.op op in Enum.GetValues(typeof(Condition.op)))
            {
                comboCondition.Items.Add(new Condition(op));
            }
            textValue.Text = value;
            // the new condition is anded to a filter already on the view unless the box is cleared
            checkAnd.Enabled = currentFilter.Length > 0;
            checkAnd.Checked = checkAnd.Enabled;
            comboCondition.SelectedIndex = 0;
            // If the name is not in the list, for instance when it is empty, nothing gets selected
            // and the first field is used instead.
            comboField.SelectedItem = fieldName;
            if (comboField.SelectedIndex == -1 && comboField.Items.Count > 0)
            {
                comboField.SelectedIndex = 0;
            }
            BuildFilter();

            comboField.SelectedIndexChanged += new EventHandler(this.Condition_Changed);
            comboCondition.SelectedIndexChanged += new EventHandler(this.Condition_Changed);
            textValue.TextChanged += new EventHandler(this.Condition_Changed);
            checkAnd.CheckedChanged += new EventHandler(this.Condition_Changed);
        }

        private void Condition_Changed(object sender, EventArgs e)
        {
            BuildFilter();
        }

        private void BuildFilter()
        {
            Condition condition = (Condition)comboCondition.SelectedItem;
            // Is Null and Is Not Null take no value
            textValue.Enabled = condition.Op != Condition.op.Empty && condition.Op != Condition.op.NotEmpty;
            // With an empty schema and no field name, no clause is built and the text stays empty.
            if (comboField.SelectedIndex == -1)
            {
                return;
            }
            SchemaField field = FindField(comboField.SelectedItem.ToString());
            string clause = string.Format("{0} {1} {2}", field.SqlSafeName, condition.Sql.Trim(),
                condition.FormatRhs(textValue.Text, field));
            if (checkAnd.Checked)
            {
                // For example, an existing filter "x > 1" with the box checked gives "(x > 1) and
                // " followed by the new condition.
                clause = "(" + currentFilter + ") and " + clause;
            }
            textFilter.Text = clause;
        }

        /// <summary>
        /// A field missing from the view's schema is treated as text.
        /// </summary>
        private SchemaField FindField(string name)
        {
            foreach (SchemaField field in currentView.SchemaFields)
            {
                if (field.Name == name)
                {
                    return field;
                }
            }
            // The new field is used only for this clause and is not added to the view.
            return new SchemaField(name, SchemaField.SCHEMA_TYPE_STRING);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // An empty box clears the view's filter.
            currentView.FilterClause = textFilter.Text.Trim();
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

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.comboField = new System.Windows.Forms.ComboBox();
            this.comboCondition = new System.Windows.Forms.ComboBox();
            this.textValue = new System.Windows.Forms.TextBox();
            this.checkAnd = new System.Windows.Forms.CheckBox();
            this.textFilter = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "&Field";
            // 
            // comboField
            // 
            this.comboField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboField.Location = new System.Drawing.Point(80, 12);
            this.comboField.Name = "comboField";
            this.comboField.Size = new System.Drawing.Size(200, 21);
            this.comboField.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(51, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "C&ondition";
            // 
            // comboCondition
            // 
            this.comboCondition.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboCondition.Location = new System.Drawing.Point(80, 39);
            this.comboCondition.Name = "comboCondition";
            this.comboCondition.Size = new System.Drawing.Size(200, 21);
            this.comboCondition.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 69);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(34, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "&Value";
            // 
            // textValue
            // 
            this.textValue.Location = new System.Drawing.Point(80, 66);
            this.textValue.Name = "textValue";
            this.textValue.Size = new System.Drawing.Size(300, 20);
            this.textValue.TabIndex = 5;
            // 
            // checkAnd
            // 
            this.checkAnd.AutoSize = true;
            this.checkAnd.Location = new System.Drawing.Point(80, 92);
            this.checkAnd.Name = "checkAnd";
            this.checkAnd.Size = new System.Drawing.Size(160, 17);
            this.checkAnd.TabIndex = 6;
            this.checkAnd.Text = "&And with the current filter";
            this.checkAnd.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 118);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(29, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Filte&r";
            // 
            // textFilter
            // 
            this.textFilter.Location = new System.Drawing.Point(80, 115);
            this.textFilter.Multiline = true;
            this.textFilter.Name = "textFilter";
            this.textFilter.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textFilter.Size = new System.Drawing.Size(300, 60);
            this.textFilter.TabIndex = 8;
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(224, 185);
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
            this.btnCancel.Location = new System.Drawing.Point(305, 185);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // ViewFilterForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(392, 218);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.textFilter);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.checkAnd);
            this.Controls.Add(this.textValue);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.comboCondition);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboField);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ViewFilterForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Filter";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
