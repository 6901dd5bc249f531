/*
 * Modal dialog that lists the DriverName of each plugin PluginManager holds under the
 * DbViewDriver.IDataSource key. On Select or a double-click, it hands the matching plugin object
 * to model.SetDriver. The constructor fills the list after InitializeComponent and preselects the
 * model's current driver. OnSelect sets DialogResult to OK, so ShowDialog returns OK for both the
 * button and the double-click paths.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace DbView
{
    public class SelectDriverForm : Form
    {
        private System.ComponentModel.IContainer components;

        private Model model;

        private Button btnOk;
        private Button btnCancel;
        private ListBox listDrivers;


        public SelectDriverForm(Model model)
        {
            InitializeComponent();
            // model must be set before LoadList, which reads model.DataSource.DriverName to
            // preselect the current driver.
            this.model = model;
            LoadList();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }


        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectDriverForm));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.listDrivers = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(124, 108);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "Select";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(208, 108);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // listDrivers
            // 
            this.listDrivers.FormattingEnabled = true;
            this.listDrivers.Location = new System.Drawing.Point(8, 8);
            this.listDrivers.Name = "listDrivers";
            this.listDrivers.Size = new System.Drawing.Size(276, 95);
            this.listDrivers.TabIndex = 0;
            this.listDrivers.DoubleClick += new System.EventHandler(this.listDrivers_DoubleClick);
            // 
            // SelectDriverForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(295, 136);
            this.Controls.Add(this.listDrivers);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SelectDriverForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Database System";
            this.ResumeLayout(false);

        }

        #endregion

        void LoadList()
        {
            // This must match the key Program passes to PluginLoader.LoadPlugins, or GetPlugins
            // returns an empty list and the dialog shows nothing.
            string interfaceTypeName = "DbViewDriver.IDataSource";

            foreach (Object p in PluginManager.Instance.GetPlugins(interfaceTypeName))
            {

                DbViewDriver.IDataSource ds = p as DbViewDriver.IDataSource;

                // list supported drivers
                this.listDrivers.Items.Add(ds.DriverName);


            }

            // in case it gets reloaded with new driver selected
            this.listDrivers.SelectedItem = model.DataSource.DriverName;

        }

        void btnOk_Click(object sender, EventArgs e)
        {
            OnSelect();
            
        }

        void OnSelect()
        {
            // With no driver selected there is nothing to choose, so the dialog stays open.
            if (listDrivers.SelectedItem == null)
            {
                return;
            }

            // get the model setup to the new dataset
            this.DialogResult = DialogResult.OK; // need this in case the user double-clicks

            string driverName = listDrivers.SelectedItem.ToString();

            string interfaceTypeName = "DbViewDriver.IDataSource";
            foreach (Object p in PluginManager.Instance.GetPlugins(interfaceTypeName))
            {

                DbViewDriver.IDataSource ds = p as DbViewDriver.IDataSource;
                
                // If names are duplicated, SetDriver is called once per match, in list order.
                if (ds.DriverName ==  driverName)
                {
                    model.SetDriver(ds);
                }


            }

            this.DialogResult = DialogResult.OK;

        }

        void listDrivers_DoubleClick(object sender, EventArgs e)
        {
            OnSelect();
            // With nothing selected, OnSelect returns early, yet Close still dismisses the dialog
            // without setting OK.
            this.Close();

        }
    }


}
