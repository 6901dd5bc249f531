namespace SqlServerDriver
{
    partial class SqlServerConnectionForm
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
            this.listConnections = new System.Windows.Forms.ListBox();
            this.buttonNew = new System.Windows.Forms.Button();
            this.buttonDelete = new System.Windows.Forms.Button();
            this.labelName = new System.Windows.Forms.Label();
            this.textName = new System.Windows.Forms.TextBox();
            this.labelServer = new System.Windows.Forms.Label();
            this.textServer = new System.Windows.Forms.TextBox();
            this.labelDatabase = new System.Windows.Forms.Label();
            this.textDatabase = new System.Windows.Forms.TextBox();
            this.checkIntegrated = new System.Windows.Forms.CheckBox();
            this.labelUser = new System.Windows.Forms.Label();
            this.textUser = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textPassword = new System.Windows.Forms.TextBox();
            this.checkDevelopment = new System.Windows.Forms.CheckBox();
            this.buttonTest = new System.Windows.Forms.Button();
            this.labelTestResult = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listConnections
            // 
            this.listConnections.Location = new System.Drawing.Point(12, 12);
            this.listConnections.Name = "listConnections";
            this.listConnections.Size = new System.Drawing.Size(160, 232);
            this.listConnections.TabIndex = 0;
            this.listConnections.SelectedIndexChanged += new System.EventHandler(this.ListConnections_SelectedIndexChanged);
            // 
            // buttonNew
            // 
            this.buttonNew.Location = new System.Drawing.Point(12, 252);
            this.buttonNew.Name = "buttonNew";
            this.buttonNew.Size = new System.Drawing.Size(75, 23);
            this.buttonNew.TabIndex = 1;
            this.buttonNew.Text = "&New";
            this.buttonNew.Click += new System.EventHandler(this.ButtonNew_Click);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Location = new System.Drawing.Point(97, 252);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(75, 23);
            this.buttonDelete.TabIndex = 2;
            this.buttonDelete.Text = "&Delete";
            this.buttonDelete.Click += new System.EventHandler(this.ButtonDelete_Click);
            // 
            // labelName
            // 
            this.labelName.Location = new System.Drawing.Point(185, 15);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(100, 20);
            this.labelName.TabIndex = 3;
            this.labelName.Text = "Name";
            // 
            // textName
            // 
            this.textName.Location = new System.Drawing.Point(290, 12);
            this.textName.Name = "textName";
            this.textName.Size = new System.Drawing.Size(220, 20);
            this.textName.TabIndex = 4;
            this.textName.TextChanged += new System.EventHandler(this.Field_Changed);
            // 
            // labelServer
            // 
            this.labelServer.Location = new System.Drawing.Point(185, 43);
            this.labelServer.Name = "labelServer";
            this.labelServer.Size = new System.Drawing.Size(100, 20);
            this.labelServer.TabIndex = 5;
            this.labelServer.Text = "Server";
            // 
            // textServer
            // 
            this.textServer.Location = new System.Drawing.Point(290, 40);
            this.textServer.Name = "textServer";
            this.textServer.Size = new System.Drawing.Size(220, 20);
            this.textServer.TabIndex = 6;
            this.textServer.TextChanged += new System.EventHandler(this.Field_Changed);
            // 
            // labelDatabase
            // 
            this.labelDatabase.Location = new System.Drawing.Point(185, 71);
            this.labelDatabase.Name = "labelDatabase";
            this.labelDatabase.Size = new System.Drawing.Size(100, 20);
            this.labelDatabase.TabIndex = 7;
            this.labelDatabase.Text = "Database";
            // 
            // textDatabase
            // 
            this.textDatabase.Location = new System.Drawing.Point(290, 68);
            this.textDatabase.Name = "textDatabase";
            this.textDatabase.Size = new System.Drawing.Size(220, 20);
            this.textDatabase.TabIndex = 8;
            this.textDatabase.TextChanged += new System.EventHandler(this.Field_Changed);
            // 
            // checkIntegrated
            // 
            this.checkIntegrated.Location = new System.Drawing.Point(290, 96);
            this.checkIntegrated.Name = "checkIntegrated";
            this.checkIntegrated.Size = new System.Drawing.Size(220, 20);
            this.checkIntegrated.TabIndex = 9;
            this.checkIntegrated.Text = "Windows (integrated) security";
            this.checkIntegrated.CheckedChanged += new System.EventHandler(this.Field_Changed);
            // 
            // labelUser
            // 
            this.labelUser.Location = new System.Drawing.Point(185, 127);
            this.labelUser.Name = "labelUser";
            this.labelUser.Size = new System.Drawing.Size(100, 20);
            this.labelUser.TabIndex = 10;
            this.labelUser.Text = "Login";
            // 
            // textUser
            // 
            this.textUser.Location = new System.Drawing.Point(290, 124);
            this.textUser.Name = "textUser";
            this.textUser.Size = new System.Drawing.Size(220, 20);
            this.textUser.TabIndex = 11;
            this.textUser.TextChanged += new System.EventHandler(this.Field_Changed);
            // 
            // labelPassword
            // 
            this.labelPassword.Location = new System.Drawing.Point(185, 155);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(100, 20);
            this.labelPassword.TabIndex = 12;
            this.labelPassword.Text = "Password";
            // 
            // textPassword
            // 
            this.textPassword.Location = new System.Drawing.Point(290, 152);
            this.textPassword.Name = "textPassword";
            this.textPassword.Size = new System.Drawing.Size(220, 20);
            this.textPassword.TabIndex = 13;
            this.textPassword.UseSystemPasswordChar = true;
            this.textPassword.TextChanged += new System.EventHandler(this.Field_Changed);
            // 
            // checkDevelopment
            // 
            this.checkDevelopment.Location = new System.Drawing.Point(290, 180);
            this.checkDevelopment.Name = "checkDevelopment";
            this.checkDevelopment.Size = new System.Drawing.Size(220, 20);
            this.checkDevelopment.TabIndex = 14;
            this.checkDevelopment.Text = "Development database: allow changes";
            this.checkDevelopment.CheckedChanged += new System.EventHandler(this.Field_Changed);
            // 
            // buttonTest
            // 
            this.buttonTest.Location = new System.Drawing.Point(290, 208);
            this.buttonTest.Name = "buttonTest";
            this.buttonTest.Size = new System.Drawing.Size(75, 23);
            this.buttonTest.TabIndex = 15;
            this.buttonTest.Text = "&Test";
            this.buttonTest.Click += new System.EventHandler(this.ButtonTest_Click);
            // 
            // labelTestResult
            // 
            this.labelTestResult.Location = new System.Drawing.Point(185, 238);
            this.labelTestResult.Name = "labelTestResult";
            this.labelTestResult.Size = new System.Drawing.Size(325, 40);
            this.labelTestResult.TabIndex = 16;
            this.labelTestResult.Text = "";
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(354, 290);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 17;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.ButtonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(435, 290);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 18;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            // 
            // SqlServerConnectionForm
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(522, 325);
            this.Controls.Add(this.listConnections);
            this.Controls.Add(this.buttonNew);
            this.Controls.Add(this.buttonDelete);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.textName);
            this.Controls.Add(this.labelServer);
            this.Controls.Add(this.textServer);
            this.Controls.Add(this.labelDatabase);
            this.Controls.Add(this.textDatabase);
            this.Controls.Add(this.checkIntegrated);
            this.Controls.Add(this.labelUser);
            this.Controls.Add(this.textUser);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.textPassword);
            this.Controls.Add(this.checkDevelopment);
            this.Controls.Add(this.buttonTest);
            this.Controls.Add(this.labelTestResult);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SqlServerConnectionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Sql Server Connections";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ListBox listConnections;
        private System.Windows.Forms.Button buttonNew;
        private System.Windows.Forms.Button buttonDelete;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.TextBox textName;
        private System.Windows.Forms.Label labelServer;
        private System.Windows.Forms.TextBox textServer;
        private System.Windows.Forms.Label labelDatabase;
        private System.Windows.Forms.TextBox textDatabase;
        private System.Windows.Forms.CheckBox checkIntegrated;
        private System.Windows.Forms.Label labelUser;
        private System.Windows.Forms.TextBox textUser;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.TextBox textPassword;
        private System.Windows.Forms.CheckBox checkDevelopment;
        private System.Windows.Forms.Button buttonTest;
        private System.Windows.Forms.Label labelTestResult;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
    }
}
