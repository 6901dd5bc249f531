namespace SqlServer.Profiler
{
    partial class ProfileConfigurationForm
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfileConfigurationForm));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabEvents = new System.Windows.Forms.TabPage();
            this.lblEventHelp = new System.Windows.Forms.Label();
            this.btnClearEvents = new System.Windows.Forms.Button();
            this.btnDeleteEvent = new System.Windows.Forms.Button();
            this.btnAddEvent = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.listSelectedEvents = new System.Windows.Forms.ListBox();
            this.listEvents = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.comboEventCategory = new System.Windows.Forms.ComboBox();
            this.tabColumns = new System.Windows.Forms.TabPage();
            this.lblHelp = new System.Windows.Forms.Label();
            this.btnColumnDown = new System.Windows.Forms.Button();
            this.btnColumnUp = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.btnColumnsClear = new System.Windows.Forms.Button();
            this.btnDeleteColumn = new System.Windows.Forms.Button();
            this.btnAddColumn = new System.Windows.Forms.Button();
            this.listSelectedColumns = new System.Windows.Forms.ListBox();
            this.listColumns = new System.Windows.Forms.ListBox();
            this.tabFilters = new System.Windows.Forms.TabPage();
            this.label8 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.btnClearAllFilters = new System.Windows.Forms.Button();
            this.textFilter = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.listFilterColumns = new System.Windows.Forms.ListBox();
            this.groupFilter = new System.Windows.Forms.GroupBox();
            this.lblFilterHelp = new System.Windows.Forms.Label();
            this.comboCondition = new System.Windows.Forms.ComboBox();
            this.btnClearFilter = new System.Windows.Forms.Button();
            this.lblSelected = new System.Windows.Forms.Label();
            this.btnAddFilter = new System.Windows.Forms.Button();
            this.textRHS = new System.Windows.Forms.TextBox();
            this.btnOk2 = new System.Windows.Forms.Button();
            this.btnCancel2 = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblNameHint = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.textConfigName = new System.Windows.Forms.TextBox();
            this.tabControl1.SuspendLayout();
            this.tabEvents.SuspendLayout();
            this.tabColumns.SuspendLayout();
            this.tabFilters.SuspendLayout();
            this.groupFilter.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabEvents);
            this.tabControl1.Controls.Add(this.tabColumns);
            this.tabControl1.Controls.Add(this.tabFilters);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 52);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(790, 468);
            this.tabControl1.TabIndex = 0;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.TabControl1_SelectedIndexChanged);
            // 
            // tabEvents
            // 
            this.tabEvents.BackColor = System.Drawing.SystemColors.Control;
            this.tabEvents.Controls.Add(this.lblEventHelp);
            this.tabEvents.Controls.Add(this.btnClearEvents);
            this.tabEvents.Controls.Add(this.btnDeleteEvent);
            this.tabEvents.Controls.Add(this.btnAddEvent);
            this.tabEvents.Controls.Add(this.label2);
            this.tabEvents.Controls.Add(this.listSelectedEvents);
            this.tabEvents.Controls.Add(this.listEvents);
            this.tabEvents.Controls.Add(this.label1);
            this.tabEvents.Controls.Add(this.comboEventCategory);
            this.tabEvents.Location = new System.Drawing.Point(4, 22);
            this.tabEvents.Name = "tabEvents";
            this.tabEvents.Padding = new System.Windows.Forms.Padding(3);
            this.tabEvents.Size = new System.Drawing.Size(782, 442);
            this.tabEvents.TabIndex = 0;
            this.tabEvents.Text = "Events";
            // 
            // lblEventHelp
            // 
            this.lblEventHelp.BackColor = System.Drawing.SystemColors.Info;
            this.lblEventHelp.Location = new System.Drawing.Point(18, 407);
            this.lblEventHelp.Name = "lblEventHelp";
            this.lblEventHelp.Size = new System.Drawing.Size(736, 23);
            this.lblEventHelp.TabIndex = 3;
            this.lblEventHelp.Text = "Event Description (tba)";
            this.lblEventHelp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnClearEvents
            // 
            this.btnClearEvents.Location = new System.Drawing.Point(353, 153);
            this.btnClearEvents.Name = "btnClearEvents";
            this.btnClearEvents.Size = new System.Drawing.Size(75, 23);
            this.btnClearEvents.TabIndex = 6;
            this.btnClearEvents.Text = "C&lear";
            this.btnClearEvents.UseVisualStyleBackColor = true;
            this.btnClearEvents.Click += new System.EventHandler(this.BtnClearEvents_Click);
            // 
            // btnDeleteEvent
            // 
            this.btnDeleteEvent.Location = new System.Drawing.Point(353, 95);
            this.btnDeleteEvent.Name = "btnDeleteEvent";
            this.btnDeleteEvent.Size = new System.Drawing.Size(75, 23);
            this.btnDeleteEvent.TabIndex = 5;
            this.btnDeleteEvent.Text = "&Remove";
            this.btnDeleteEvent.UseVisualStyleBackColor = true;
            this.btnDeleteEvent.Click += new System.EventHandler(this.BtnDeleteEvent_Click);
            // 
            // btnAddEvent
            // 
            this.btnAddEvent.Location = new System.Drawing.Point(353, 66);
            this.btnAddEvent.Name = "btnAddEvent";
            this.btnAddEvent.Size = new System.Drawing.Size(75, 23);
            this.btnAddEvent.TabIndex = 4;
            this.btnAddEvent.Text = "&Add";
            this.btnAddEvent.UseVisualStyleBackColor = true;
            this.btnAddEvent.Click += new System.EventHandler(this.BtnAddEvent_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(431, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(49, 13);
            this.label2.TabIndex = 7;
            this.label2.Text = "Selected";
            // 
            // listSelectedEvents
            // 
            this.listSelectedEvents.FormattingEnabled = true;
            this.listSelectedEvents.Location = new System.Drawing.Point(434, 49);
            this.listSelectedEvents.Name = "listSelectedEvents";
            this.listSelectedEvents.Size = new System.Drawing.Size(323, 355);
            this.listSelectedEvents.TabIndex = 8;
            // 
            // listEvents
            // 
            this.listEvents.FormattingEnabled = true;
            this.listEvents.Location = new System.Drawing.Point(19, 49);
            this.listEvents.Name = "listEvents";
            this.listEvents.Size = new System.Drawing.Size(323, 355);
            this.listEvents.TabIndex = 2;
            this.listEvents.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.ListEvents_MouseDoubleClick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(18, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(82, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Event Selection";
            // 
            // comboEventCategory
            // 
            this.comboEventCategory.FormattingEnabled = true;
            this.comboEventCategory.Location = new System.Drawing.Point(18, 27);
            this.comboEventCategory.Name = "comboEventCategory";
            this.comboEventCategory.Size = new System.Drawing.Size(324, 21);
            this.comboEventCategory.TabIndex = 1;
            this.comboEventCategory.SelectedIndexChanged += new System.EventHandler(this.ComboEventCategory_SelectedIndexChanged);
            this.comboEventCategory.TextChanged += new System.EventHandler(this.ComboEventCategory_SelectedIndexChanged);
            // 
            // tabColumns
            // 
            this.tabColumns.BackColor = System.Drawing.SystemColors.Control;
            this.tabColumns.Controls.Add(this.lblHelp);
            this.tabColumns.Controls.Add(this.btnColumnDown);
            this.tabColumns.Controls.Add(this.btnColumnUp);
            this.tabColumns.Controls.Add(this.label4);
            this.tabColumns.Controls.Add(this.label3);
            this.tabColumns.Controls.Add(this.btnColumnsClear);
            this.tabColumns.Controls.Add(this.btnDeleteColumn);
            this.tabColumns.Controls.Add(this.btnAddColumn);
            this.tabColumns.Controls.Add(this.listSelectedColumns);
            this.tabColumns.Controls.Add(this.listColumns);
            this.tabColumns.Location = new System.Drawing.Point(4, 22);
            this.tabColumns.Name = "tabColumns";
            this.tabColumns.Padding = new System.Windows.Forms.Padding(3);
            this.tabColumns.Size = new System.Drawing.Size(782, 442);
            this.tabColumns.TabIndex = 1;
            this.tabColumns.Text = "Columns";
            // 
            // lblHelp
            // 
            this.lblHelp.BackColor = System.Drawing.SystemColors.Info;
            this.lblHelp.Location = new System.Drawing.Point(18, 409);
            this.lblHelp.Name = "lblHelp";
            this.lblHelp.Size = new System.Drawing.Size(736, 23);
            this.lblHelp.TabIndex = 2;
            this.lblHelp.Text = "Column Description";
            this.lblHelp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnColumnDown
            // 
            this.btnColumnDown.Location = new System.Drawing.Point(353, 145);
            this.btnColumnDown.Name = "btnColumnDown";
            this.btnColumnDown.Size = new System.Drawing.Size(75, 23);
            this.btnColumnDown.TabIndex = 6;
            this.btnColumnDown.Text = "&Down";
            this.btnColumnDown.UseVisualStyleBackColor = true;
            this.btnColumnDown.Click += new System.EventHandler(this.BtnColumnDown_Click);
            // 
            // btnColumnUp
            // 
            this.btnColumnUp.Location = new System.Drawing.Point(353, 116);
            this.btnColumnUp.Name = "btnColumnUp";
            this.btnColumnUp.Size = new System.Drawing.Size(75, 23);
            this.btnColumnUp.TabIndex = 5;
            this.btnColumnUp.Text = "&Up";
            this.btnColumnUp.UseVisualStyleBackColor = true;
            this.btnColumnUp.Click += new System.EventHandler(this.BtnColumnUp_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(431, 14);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(92, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Selected Columns";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(18, 14);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(47, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Columns";
            // 
            // btnColumnsClear
            // 
            this.btnColumnsClear.Location = new System.Drawing.Point(353, 189);
            this.btnColumnsClear.Name = "btnColumnsClear";
            this.btnColumnsClear.Size = new System.Drawing.Size(75, 23);
            this.btnColumnsClear.TabIndex = 7;
            this.btnColumnsClear.Text = "&Clear all";
            this.btnColumnsClear.UseVisualStyleBackColor = true;
            this.btnColumnsClear.Click += new System.EventHandler(this.BtnColumnsClear_Click);
            // 
            // btnDeleteColumn
            // 
            this.btnDeleteColumn.Location = new System.Drawing.Point(353, 84);
            this.btnDeleteColumn.Name = "btnDeleteColumn";
            this.btnDeleteColumn.Size = new System.Drawing.Size(75, 23);
            this.btnDeleteColumn.TabIndex = 4;
            this.btnDeleteColumn.Text = "&Remove";
            this.btnDeleteColumn.UseVisualStyleBackColor = true;
            this.btnDeleteColumn.Click += new System.EventHandler(this.BtnDeleteColumn_Click);
            // 
            // btnAddColumn
            // 
            this.btnAddColumn.Location = new System.Drawing.Point(353, 55);
            this.btnAddColumn.Name = "btnAddColumn";
            this.btnAddColumn.Size = new System.Drawing.Size(75, 23);
            this.btnAddColumn.TabIndex = 3;
            this.btnAddColumn.Text = "&Add";
            this.btnAddColumn.UseVisualStyleBackColor = true;
            this.btnAddColumn.Click += new System.EventHandler(this.BtnAddColumn_Click);
            // 
            // listSelectedColumns
            // 
            this.listSelectedColumns.FormattingEnabled = true;
            this.listSelectedColumns.Location = new System.Drawing.Point(434, 38);
            this.listSelectedColumns.Name = "listSelectedColumns";
            this.listSelectedColumns.Size = new System.Drawing.Size(323, 368);
            this.listSelectedColumns.TabIndex = 9;
            this.listSelectedColumns.SelectedIndexChanged += new System.EventHandler(this.ListSelectedColumns_SelectedIndexChanged);
            // 
            // listColumns
            // 
            this.listColumns.FormattingEnabled = true;
            this.listColumns.Location = new System.Drawing.Point(19, 38);
            this.listColumns.Name = "listColumns";
            this.listColumns.Size = new System.Drawing.Size(323, 368);
            this.listColumns.TabIndex = 1;
            this.listColumns.SelectedIndexChanged += new System.EventHandler(this.ListColumns_SelectedIndexChanged);
            this.listColumns.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ListColumns_KeyPress);
            this.listColumns.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.ListColumns_MouseDoubleClick);
            // 
            // tabFilters
            // 
            this.tabFilters.BackColor = System.Drawing.SystemColors.Control;
            this.tabFilters.Controls.Add(this.label8);
            this.tabFilters.Controls.Add(this.label6);
            this.tabFilters.Controls.Add(this.btnClearAllFilters);
            this.tabFilters.Controls.Add(this.textFilter);
            this.tabFilters.Controls.Add(this.label5);
            this.tabFilters.Controls.Add(this.listFilterColumns);
            this.tabFilters.Controls.Add(this.groupFilter);
            this.tabFilters.Location = new System.Drawing.Point(4, 22);
            this.tabFilters.Name = "tabFilters";
            this.tabFilters.Size = new System.Drawing.Size(782, 442);
            this.tabFilters.TabIndex = 2;
            this.tabFilters.Text = "Filters";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(369, 13);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(74, 13);
            this.label8.TabIndex = 9;
            this.label8.Text = "Filter definition";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(369, 212);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(48, 13);
            this.label6.TabIndex = 2;
            this.label6.Text = "All Filters";
            // 
            // btnClearAllFilters
            // 
            this.btnClearAllFilters.Location = new System.Drawing.Point(683, 207);
            this.btnClearAllFilters.Name = "btnClearAllFilters";
            this.btnClearAllFilters.Size = new System.Drawing.Size(75, 23);
            this.btnClearAllFilters.TabIndex = 4;
            this.btnClearAllFilters.Text = "&Clear all";
            this.btnClearAllFilters.UseVisualStyleBackColor = true;
            this.btnClearAllFilters.Click += new System.EventHandler(this.BtnClearAllFilters_Click);
            // 
            // textFilter
            // 
            this.textFilter.Location = new System.Drawing.Point(363, 236);
            this.textFilter.Multiline = true;
            this.textFilter.Name = "textFilter";
            this.textFilter.Size = new System.Drawing.Size(395, 171);
            this.textFilter.TabIndex = 5;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(17, 13);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(127, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "Selected Report Columns";
            // 
            // listFilterColumns
            // 
            this.listFilterColumns.Location = new System.Drawing.Point(20, 39);
            this.listFilterColumns.Name = "listFilterColumns";
            this.listFilterColumns.Size = new System.Drawing.Size(323, 368);
            this.listFilterColumns.TabIndex = 1;
            this.listFilterColumns.SelectedIndexChanged += new System.EventHandler(this.ListFilterColumns_SelectedIndexChanged);
            // 
            // groupFilter
            // 
            this.groupFilter.Controls.Add(this.lblFilterHelp);
            this.groupFilter.Controls.Add(this.comboCondition);
            this.groupFilter.Controls.Add(this.btnClearFilter);
            this.groupFilter.Controls.Add(this.lblSelected);
            this.groupFilter.Controls.Add(this.btnAddFilter);
            this.groupFilter.Controls.Add(this.textRHS);
            this.groupFilter.Location = new System.Drawing.Point(363, 32);
            this.groupFilter.Name = "groupFilter";
            this.groupFilter.Size = new System.Drawing.Size(407, 169);
            this.groupFilter.TabIndex = 3;
            this.groupFilter.TabStop = false;
            // 
            // lblFilterHelp
            // 
            this.lblFilterHelp.BackColor = System.Drawing.SystemColors.Info;
            this.lblFilterHelp.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblFilterHelp.Location = new System.Drawing.Point(7, 115);
            this.lblFilterHelp.Name = "lblFilterHelp";
            this.lblFilterHelp.Size = new System.Drawing.Size(388, 51);
            this.lblFilterHelp.TabIndex = 6;
            // 
            // comboCondition
            // 
            this.comboCondition.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboCondition.FormattingEnabled = true;
            this.comboCondition.Location = new System.Drawing.Point(6, 53);
            this.comboCondition.Name = "comboCondition";
            this.comboCondition.Size = new System.Drawing.Size(121, 21);
            this.comboCondition.TabIndex = 5;
            // 
            // btnClearFilter
            // 
            this.btnClearFilter.Location = new System.Drawing.Point(320, 24);
            this.btnClearFilter.Name = "btnClearFilter";
            this.btnClearFilter.Size = new System.Drawing.Size(75, 23);
            this.btnClearFilter.TabIndex = 3;
            this.btnClearFilter.Text = "&Clear";
            this.btnClearFilter.UseVisualStyleBackColor = true;
            this.btnClearFilter.Click += new System.EventHandler(this.BtnClearFilter_Click);
            // 
            // lblSelected
            // 
            this.lblSelected.AutoSize = true;
            this.lblSelected.Location = new System.Drawing.Point(6, 29);
            this.lblSelected.Name = "lblSelected";
            this.lblSelected.Size = new System.Drawing.Size(112, 13);
            this.lblSelected.TabIndex = 0;
            this.lblSelected.Text = "Selected Filter Column";
            // 
            // btnAddFilter
            // 
            this.btnAddFilter.Location = new System.Drawing.Point(320, 54);
            this.btnAddFilter.Name = "btnAddFilter";
            this.btnAddFilter.Size = new System.Drawing.Size(75, 23);
            this.btnAddFilter.TabIndex = 4;
            this.btnAddFilter.Text = "&Set";
            this.btnAddFilter.UseVisualStyleBackColor = true;
            this.btnAddFilter.Click += new System.EventHandler(this.BtnFilter_Click);
            // 
            // textRHS
            // 
            this.textRHS.Location = new System.Drawing.Point(6, 88);
            this.textRHS.Name = "textRHS";
            this.textRHS.Size = new System.Drawing.Size(389, 20);
            this.textRHS.TabIndex = 2;
            this.textRHS.Enter += new System.EventHandler(this.TextRHS_Enter);
            this.textRHS.Leave += new System.EventHandler(this.TextRHS_Leave);
            // 
            // btnOk2
            // 
            this.btnOk2.Location = new System.Drawing.Point(619, 13);
            this.btnOk2.Name = "btnOk2";
            this.btnOk2.Size = new System.Drawing.Size(75, 23);
            this.btnOk2.TabIndex = 9;
            this.btnOk2.Text = "OK";
            this.btnOk2.UseVisualStyleBackColor = true;
            this.btnOk2.Click += new System.EventHandler(this.BtnOk_Click);
            // 
            // btnCancel2
            // 
            this.btnCancel2.Location = new System.Drawing.Point(700, 13);
            this.btnCancel2.Name = "btnCancel2";
            this.btnCancel2.Size = new System.Drawing.Size(75, 23);
            this.btnCancel2.TabIndex = 10;
            this.btnCancel2.Text = "Cancel";
            this.btnCancel2.UseVisualStyleBackColor = true;
            this.btnCancel2.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lblNameHint);
            this.panel1.Controls.Add(this.label7);
            this.panel1.Controls.Add(this.textConfigName);
            this.panel1.Controls.Add(this.btnOk2);
            this.panel1.Controls.Add(this.btnCancel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(790, 52);
            this.panel1.TabIndex = 1;
            // 
            // lblNameHint
            // 
            this.lblNameHint.AutoSize = true;
            this.lblNameHint.ForeColor = System.Drawing.Color.Red;
            this.lblNameHint.Location = new System.Drawing.Point(317, 18);
            this.lblNameHint.Name = "lblNameHint";
            this.lblNameHint.Size = new System.Drawing.Size(288, 13);
            this.lblNameHint.TabIndex = 13;
            this.lblNameHint.Text = "<- You can change the name to something more memorable";
            this.lblNameHint.Visible = false;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(22, 18);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(103, 13);
            this.label7.TabIndex = 12;
            this.label7.Text = "Configuration Name:";
            // 
            // textConfigName
            // 
            this.textConfigName.Location = new System.Drawing.Point(131, 15);
            this.textConfigName.Name = "textConfigName";
            this.textConfigName.Size = new System.Drawing.Size(180, 20);
            this.textConfigName.TabIndex = 11;
            // 
            // ProfileConfigurationForm
            // 
            this.AcceptButton = this.btnOk2;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(790, 520);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ProfileConfigurationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configure Profiler Report";
            this.tabControl1.ResumeLayout(false);
            this.tabEvents.ResumeLayout(false);
            this.tabEvents.PerformLayout();
            this.tabColumns.ResumeLayout(false);
            this.tabColumns.PerformLayout();
            this.tabFilters.ResumeLayout(false);
            this.tabFilters.PerformLayout();
            this.groupFilter.ResumeLayout(false);
            this.groupFilter.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabEvents;
        private System.Windows.Forms.TabPage tabColumns;
        private System.Windows.Forms.Button btnCancel2;
        private System.Windows.Forms.Button btnClearEvents;
        private System.Windows.Forms.Button btnDeleteEvent;
        private System.Windows.Forms.Button btnAddEvent;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ListBox listSelectedEvents;
        private System.Windows.Forms.ListBox listEvents;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboEventCategory;
        private System.Windows.Forms.Button btnColumnsClear;
        private System.Windows.Forms.Button btnDeleteColumn;
        private System.Windows.Forms.Button btnAddColumn;
        private System.Windows.Forms.ListBox listSelectedColumns;
        private System.Windows.Forms.ListBox listColumns;
        private System.Windows.Forms.Button btnOk2;
        private System.Windows.Forms.Button btnColumnDown;
        private System.Windows.Forms.Button btnColumnUp;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lblHelp;
        private System.Windows.Forms.TabPage tabFilters;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button btnClearAllFilters;
        private System.Windows.Forms.TextBox textFilter;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ListBox listFilterColumns;
        private System.Windows.Forms.GroupBox groupFilter;
        private System.Windows.Forms.Button btnClearFilter;
        private System.Windows.Forms.Label lblSelected;
        private System.Windows.Forms.Button btnAddFilter;
        private System.Windows.Forms.TextBox textRHS;
        private System.Windows.Forms.Label lblEventHelp;
        private System.Windows.Forms.ComboBox comboCondition;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label lblFilterHelp;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox textConfigName;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label lblNameHint;
    }
}
