/*
 * Lists the lookups stored in a LookupInfo for one driver and connection, and lets the user add,
 * edit or delete them. Add and edit build a LookupModel and run LookupEditForm over it through a
 * LookupEditController. On OK, the model is converted back into lookup data under a key of driver,
 * connection, table and field. Each change is saved to the config at once, and the list is then
 * reloaded from LookupInfo so it shows what was stored.
 */
using System;
using System.Windows.Forms;

using DbView.Resources;
using DbViewDriver;

namespace DbView
{
    /// <summary>
    /// Data > Manage Lookups: the lookups stored for the current driver and connection, which can
    /// be added and edited through LookupEditForm, or deleted. Each change is saved at once.
    /// Adding and editing need the driver's lookup interface for its schema.
    /// </summary>
    class ManageLookupsForm : Form
    {
        /// <summary>
        /// A list entry: one stored lookup.
        /// </summary>
        private class LookupItem
        {
            public LookupInfo.Key Key;
            public LookupInfo.Data Data;

            /// <summary>
            /// Example: Orders.CustId -&gt; Customer.Id (Name, City).
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0}.{1} -> {2}.{3} ({4})", Key.Table, Key.Field, Data.PkTable, Data.PkField,
                    string.Join(", ", Data.ReportFields));
            }
        }

        private LookupInfo lookupInfo;
        private ISchemaInfo schemaInfo;
        private string driverName;
        private string connectionName;

        private System.ComponentModel.IContainer components = null;
        private ListBox listLookups;
        private Button btnAdd;
        private Button btnEdit;
        private Button btnDelete;
        private Button btnClose;

        public ManageLookupsForm(IDataSource dataSource, string connectionName, LookupInfo lookupInfo)
        {
            InitializeComponent();
            this.lookupInfo = lookupInfo;
            this.driverName = dataSource.DriverName;
            this.connectionName = connectionName;
            ILookup lookup = dataSource.TryToGetOptionalInterface(OptionalInterface.Lookup) as ILookup;
            schemaInfo = (lookup == null) ? null : lookup.GetSchemaInfo();
            // Without the driver's lookup interface there is no schema to fill the edit form, so
            // only Delete stays usable.
            btnAdd.Enabled = schemaInfo != null;
            btnEdit.Enabled = schemaInfo != null;
            this.Text = "Lookups of " + connectionName;
            LoadList();
        }

        private void LoadList()
        {
            listLookups.Items.Clear();
            // The pattern key carries this form's driver and connection. Each key found is paired
            // with its data from FindData.
            foreach (LookupInfo.Key key in lookupInfo.FindKeysForConnection(new LookupInfo.Key(driverName, connectionName, "", "")))
            {
                listLookups.Items.Add(new LookupItem { Key = key, Data = lookupInfo.FindData(key) });
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            EditLookup(new LookupModel());
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            LookupItem item = listLookups.SelectedItem as LookupItem;
            if (item != null)
            {
                // DataTransfer builds a new model with its own report list, so Cancel leaves this
                // entry as it was.
                EditLookup(LookupModel.DataTransfer(item.Key, item.Data));
            }
        }

        private void EditLookup(LookupModel model)
        {
            LookupEditController controller = new LookupEditController(schemaInfo, model);
            using (LookupEditForm dlg = new LookupEditForm(controller))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    // The dialog wrote the choice into model, so the key comes from it. For an
                    // edit, the form keeps table and field fixed, so this key names the same
                    // column as the edited entry.
                    LookupInfo.Key key = new LookupInfo.Key(driverName, connectionName, model.Table, model.Field);
                    lookupInfo.AddLookup(key, LookupModel.DataTransfer(model, key));
                    lookupInfo.SaveConfig();
                    // Reloading rebuilds every entry, which also clears the list's selection.
                    LoadList();
                }
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            LookupItem item = listLookups.SelectedItem as LookupItem;
            if (item != null)
            {
                lookupInfo.RemoveLookup(item.Key);
                lookupInfo.SaveConfig();
                LoadList();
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

        /// <summary>
        /// btnClose returns Cancel and is the CancelButton, so Close and Escape both end the
        /// dialog; every change has already been saved by then.
        /// </summary>
        private void InitializeComponent()
        {
            this.listLookups = new System.Windows.Forms.ListBox();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnEdit = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listLookups
            // 
            this.listLookups.FormattingEnabled = true;
            this.listLookups.Location = new System.Drawing.Point(12, 12);
            this.listLookups.Name = "listLookups";
            this.listLookups.Size = new System.Drawing.Size(400, 186);
            this.listLookups.TabIndex = 0;
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(424, 12);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdd.TabIndex = 1;
            this.btnAdd.Text = "&Add...";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.Location = new System.Drawing.Point(424, 41);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(75, 23);
            this.btnEdit.TabIndex = 2;
            this.btnEdit.Text = "&Edit...";
            this.btnEdit.UseVisualStyleBackColor = true;
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(424, 70);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(75, 23);
            this.btnDelete.TabIndex = 3;
            this.btnDelete.Text = "&Delete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(424, 175);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 4;
            this.btnClose.Text = "&Close";
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // ManageLookupsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(511, 210);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.listLookups);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManageLookupsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Manage Lookups";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
