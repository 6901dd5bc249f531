namespace SqlServerDriver
{
    partial class BrokerObjectAddForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BrokerObjectAddForm));
            this.btnOk = new System.Windows.Forms.Button();
            this.labelMessage = new System.Windows.Forms.Label();
            this.textMessage = new System.Windows.Forms.TextBox();
            this.btnPickMessage = new System.Windows.Forms.Button();
            this.btnPickContract = new System.Windows.Forms.Button();
            this.textContract = new System.Windows.Forms.TextBox();
            this.labelContract = new System.Windows.Forms.Label();
            this.checkInit = new System.Windows.Forms.CheckBox();
            this.checkTgt = new System.Windows.Forms.CheckBox();
            this.labelService = new System.Windows.Forms.Label();
            this.btnPickService = new System.Windows.Forms.Button();
            this.textService = new System.Windows.Forms.TextBox();
            this.btnPickQueue = new System.Windows.Forms.Button();
            this.textQueue = new System.Windows.Forms.TextBox();
            this.labelQueue = new System.Windows.Forms.Label();
            this.textProc = new System.Windows.Forms.TextBox();
            this.labelProc = new System.Windows.Forms.Label();
            this.btnTest = new System.Windows.Forms.Button();
            this.groupActivation = new System.Windows.Forms.GroupBox();
            this.checkActivate = new System.Windows.Forms.CheckBox();
            this.textReaders = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.checkGenerateTest = new System.Windows.Forms.CheckBox();
            this.btnCopy = new System.Windows.Forms.Button();
            this.textScript = new System.Windows.Forms.TextBox();
            this.textHelp = new System.Windows.Forms.RichTextBox();
            this.groupActivation.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnOk.Location = new System.Drawing.Point(20, 273);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 16;
            this.btnOk.Text = "&Done";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.BtnOk_Click);
            // 
            // labelMessage
            // 
            this.labelMessage.AutoSize = true;
            this.labelMessage.Location = new System.Drawing.Point(12, 14);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(98, 13);
            this.labelMessage.TabIndex = 0;
            this.labelMessage.Text = "Add Message type:";
            // 
            // textMessage
            // 
            this.textMessage.Location = new System.Drawing.Point(121, 14);
            this.textMessage.Name = "textMessage";
            this.textMessage.Size = new System.Drawing.Size(684, 20);
            this.textMessage.TabIndex = 1;
            // 
            // btnPickMessage
            // 
            this.btnPickMessage.Location = new System.Drawing.Point(811, 14);
            this.btnPickMessage.Name = "btnPickMessage";
            this.btnPickMessage.Size = new System.Drawing.Size(26, 23);
            this.btnPickMessage.TabIndex = 2;
            this.btnPickMessage.Text = "...";
            this.btnPickMessage.UseVisualStyleBackColor = true;
            this.btnPickMessage.Click += new System.EventHandler(this.BtnPickMessage_Click);
            // 
            // btnPickContract
            // 
            this.btnPickContract.Location = new System.Drawing.Point(359, 45);
            this.btnPickContract.Name = "btnPickContract";
            this.btnPickContract.Size = new System.Drawing.Size(26, 23);
            this.btnPickContract.TabIndex = 5;
            this.btnPickContract.Text = "...";
            this.btnPickContract.UseVisualStyleBackColor = true;
            this.btnPickContract.Click += new System.EventHandler(this.BtnPickContract_Click);
            // 
            // textContract
            // 
            this.textContract.Location = new System.Drawing.Point(121, 48);
            this.textContract.Name = "textContract";
            this.textContract.Size = new System.Drawing.Size(232, 20);
            this.textContract.TabIndex = 4;
            // 
            // labelContract
            // 
            this.labelContract.AutoSize = true;
            this.labelContract.Location = new System.Drawing.Point(44, 48);
            this.labelContract.Name = "labelContract";
            this.labelContract.Size = new System.Drawing.Size(66, 13);
            this.labelContract.TabIndex = 3;
            this.labelContract.Text = "To Contract:";
            // 
            // checkInit
            // 
            this.checkInit.AutoSize = true;
            this.checkInit.Location = new System.Drawing.Point(121, 75);
            this.checkInit.Name = "checkInit";
            this.checkInit.Size = new System.Drawing.Size(98, 17);
            this.checkInit.TabIndex = 6;
            this.checkInit.Text = "Sent by initiator";
            this.checkInit.UseVisualStyleBackColor = true;
            // 
            // checkTgt
            // 
            this.checkTgt.AutoSize = true;
            this.checkTgt.Location = new System.Drawing.Point(224, 75);
            this.checkTgt.Name = "checkTgt";
            this.checkTgt.Size = new System.Drawing.Size(96, 17);
            this.checkTgt.TabIndex = 7;
            this.checkTgt.Text = "Sent by Target";
            this.checkTgt.UseVisualStyleBackColor = true;
            // 
            // labelService
            // 
            this.labelService.AutoSize = true;
            this.labelService.Location = new System.Drawing.Point(34, 108);
            this.labelService.Name = "labelService";
            this.labelService.Size = new System.Drawing.Size(80, 13);
            this.labelService.TabIndex = 8;
            this.labelService.Text = "Add to Service:";
            // 
            // btnPickService
            // 
            this.btnPickService.Location = new System.Drawing.Point(359, 104);
            this.btnPickService.Name = "btnPickService";
            this.btnPickService.Size = new System.Drawing.Size(26, 23);
            this.btnPickService.TabIndex = 10;
            this.btnPickService.Text = "...";
            this.btnPickService.UseVisualStyleBackColor = true;
            this.btnPickService.Click += new System.EventHandler(this.BtnPickService_Click);
            // 
            // textService
            // 
            this.textService.Location = new System.Drawing.Point(121, 107);
            this.textService.Name = "textService";
            this.textService.Size = new System.Drawing.Size(232, 20);
            this.textService.TabIndex = 9;
            // 
            // btnPickQueue
            // 
            this.btnPickQueue.Location = new System.Drawing.Point(359, 130);
            this.btnPickQueue.Name = "btnPickQueue";
            this.btnPickQueue.Size = new System.Drawing.Size(26, 23);
            this.btnPickQueue.TabIndex = 13;
            this.btnPickQueue.Text = "...";
            this.btnPickQueue.UseVisualStyleBackColor = true;
            this.btnPickQueue.Click += new System.EventHandler(this.BtnPickQueue_Click);
            // 
            // textQueue
            // 
            this.textQueue.Location = new System.Drawing.Point(121, 133);
            this.textQueue.Name = "textQueue";
            this.textQueue.Size = new System.Drawing.Size(232, 20);
            this.textQueue.TabIndex = 12;
            this.textQueue.TextChanged += new System.EventHandler(this.TextQueue_TextChanged);
            // 
            // labelQueue
            // 
            this.labelQueue.AutoSize = true;
            this.labelQueue.Location = new System.Drawing.Point(55, 134);
            this.labelQueue.Name = "labelQueue";
            this.labelQueue.Size = new System.Drawing.Size(59, 13);
            this.labelQueue.TabIndex = 11;
            this.labelQueue.Text = "On Queue:";
            // 
            // textProc
            // 
            this.textProc.Location = new System.Drawing.Point(121, 179);
            this.textProc.Name = "textProc";
            this.textProc.Size = new System.Drawing.Size(258, 20);
            this.textProc.TabIndex = 15;
            // 
            // labelProc
            // 
            this.labelProc.AutoSize = true;
            this.labelProc.Location = new System.Drawing.Point(35, 22);
            this.labelProc.Name = "labelProc";
            this.labelProc.Size = new System.Drawing.Size(59, 13);
            this.labelProc.TabIndex = 0;
            this.labelProc.Text = "Procedure:";
            // 
            // btnTest
            // 
            this.btnTest.Location = new System.Drawing.Point(226, 273);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(75, 23);
            this.btnTest.TabIndex = 18;
            this.btnTest.Text = "&Refresh";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.BtnTest_Click);
            // 
            // groupActivation
            // 
            this.groupActivation.Controls.Add(this.checkActivate);
            this.groupActivation.Controls.Add(this.textReaders);
            this.groupActivation.Controls.Add(this.labelProc);
            this.groupActivation.Controls.Add(this.label1);
            this.groupActivation.Location = new System.Drawing.Point(20, 160);
            this.groupActivation.Name = "groupActivation";
            this.groupActivation.Size = new System.Drawing.Size(365, 82);
            this.groupActivation.TabIndex = 14;
            this.groupActivation.TabStop = false;
            this.groupActivation.Text = "Queue &Activation";
            // 
            // checkActivate
            // 
            this.checkActivate.AutoSize = true;
            this.checkActivate.Checked = true;
            this.checkActivate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkActivate.Location = new System.Drawing.Point(132, 47);
            this.checkActivate.Name = "checkActivate";
            this.checkActivate.Size = new System.Drawing.Size(113, 17);
            this.checkActivate.TabIndex = 3;
            this.checkActivate.Text = "Activate on create";
            this.checkActivate.UseVisualStyleBackColor = true;
            // 
            // textReaders
            // 
            this.textReaders.Location = new System.Drawing.Point(101, 45);
            this.textReaders.Name = "textReaders";
            this.textReaders.Size = new System.Drawing.Size(25, 20);
            this.textReaders.TabIndex = 2;
            this.textReaders.Text = "1";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 48);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(95, 26);
            this.label1.TabIndex = 1;
            this.label1.Text = "Max readers (1-10)\r\n\r\n";
            // 
            // checkGenerateTest
            // 
            this.checkGenerateTest.AutoSize = true;
            this.checkGenerateTest.Location = new System.Drawing.Point(121, 247);
            this.checkGenerateTest.Name = "checkGenerateTest";
            this.checkGenerateTest.Size = new System.Drawing.Size(225, 17);
            this.checkGenerateTest.TabIndex = 19;
            this.checkGenerateTest.Text = "&Generate a Test send message procedure";
            this.checkGenerateTest.UseVisualStyleBackColor = true;
            // 
            // btnCopy
            // 
            this.btnCopy.Location = new System.Drawing.Point(310, 273);
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(75, 23);
            this.btnCopy.TabIndex = 21;
            this.btnCopy.Text = "&Copy script";
            this.btnCopy.UseVisualStyleBackColor = true;
            this.btnCopy.Click += new System.EventHandler(this.BtnCopy_Click);
            // 
            // textScript
            // 
            this.textScript.BackColor = System.Drawing.SystemColors.Info;
            this.textScript.Location = new System.Drawing.Point(406, 48);
            this.textScript.Multiline = true;
            this.textScript.Name = "textScript";
            this.textScript.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textScript.Size = new System.Drawing.Size(431, 516);
            this.textScript.TabIndex = 23;
            // 
            // textHelp
            // 
            this.textHelp.BackColor = System.Drawing.SystemColors.Info;
            this.textHelp.Location = new System.Drawing.Point(20, 309);
            this.textHelp.Name = "textHelp";
            this.textHelp.Size = new System.Drawing.Size(365, 255);
            this.textHelp.TabIndex = 24;
            this.textHelp.Text = "";
            // 
            // BrokerObjectAddForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnOk;
            this.ClientSize = new System.Drawing.Size(849, 577);
            this.Controls.Add(this.textHelp);
            this.Controls.Add(this.textScript);
            this.Controls.Add(this.btnCopy);
            this.Controls.Add(this.checkGenerateTest);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.textProc);
            this.Controls.Add(this.btnPickQueue);
            this.Controls.Add(this.textQueue);
            this.Controls.Add(this.labelQueue);
            this.Controls.Add(this.btnPickService);
            this.Controls.Add(this.textService);
            this.Controls.Add(this.labelService);
            this.Controls.Add(this.checkTgt);
            this.Controls.Add(this.checkInit);
            this.Controls.Add(this.btnPickContract);
            this.Controls.Add(this.textContract);
            this.Controls.Add(this.labelContract);
            this.Controls.Add(this.btnPickMessage);
            this.Controls.Add(this.textMessage);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.groupActivation);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BrokerObjectAddForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add Broker Object(s)";
            this.groupActivation.ResumeLayout(false);
            this.groupActivation.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.TextBox textMessage;
        private System.Windows.Forms.Button btnPickMessage;
        private System.Windows.Forms.Button btnPickContract;
        private System.Windows.Forms.TextBox textContract;
        private System.Windows.Forms.Label labelContract;
        private System.Windows.Forms.CheckBox checkInit;
        private System.Windows.Forms.CheckBox checkTgt;
        private System.Windows.Forms.Label labelService;
        private System.Windows.Forms.Button btnPickService;
        private System.Windows.Forms.TextBox textService;
        private System.Windows.Forms.Button btnPickQueue;
        private System.Windows.Forms.TextBox textQueue;
        private System.Windows.Forms.Label labelQueue;
        private System.Windows.Forms.TextBox textProc;
        private System.Windows.Forms.Label labelProc;
        private System.Windows.Forms.Button btnTest;
        private System.Windows.Forms.GroupBox groupActivation;
        private System.Windows.Forms.CheckBox checkActivate;
        private System.Windows.Forms.TextBox textReaders;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox checkGenerateTest;
        private System.Windows.Forms.Button btnCopy;
        private System.Windows.Forms.TextBox textScript;
        private System.Windows.Forms.RichTextBox textHelp;
    }
}
