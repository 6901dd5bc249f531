/*
 * Copies a table's rows to a chosen connection on a background thread and keeps the dialog in step
 * with the copy. A non-null copier is the copying state: the Copy click creates it and starts
 * RunCopy, and CopyDone clears it. RunCopy always ends by posting CopyDone to the window's thread,
 * with an error message or null. While the copy runs, the Close button and closing the window both
 * cancel it instead of closing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

using DbView;

namespace SqlServerDriver
{
    /// <summary>
    /// The progress CopyThreadClass reports: the source's row count and the rows copied so far.
    /// </summary>
    delegate void CopyProgressDelegate(int total, int done);

    /// <summary>
    /// Copies a table's rows to a table of the same name, or another, in one of the Sql Server
    /// connections, showing progress; Cancel stops the copy after the current batch.
    /// </summary>
    class CopyTableForm : Form
    {
        private Label labelTarget;
        private ComboBox comboConnection;
        private Label labelTable;
        private TextBox textTable;
        private ProgressBar progressCopy;
        private Label labelStatus;
        private Button btnCopy;
        private Button btnClose;

        private string sourceConnectionString;
        private string sourceTable;
        /// <summary>
        /// Indexes match the combo's items, since the combo is filled from this list in the same
        /// order.
        /// </summary>
        private List<ConnectionInfo> targets;
        private CopyThreadClass copier;
        private bool cancelled;
        private int copied;

        public CopyTableForm(string connectionString, string table, List<ConnectionInfo> connections)
        {
            InitializeComponent();
            sourceConnectionString = connectionString;
            sourceTable = table;
            targets = connections;
            Text = "Copy " + table;
            textTable.Text = table;
            foreach (ConnectionInfo ci in targets)
            {
                comboConnection.Items.Add(ci.Name);
            }
            // Stays disabled until Target_Changed sees both a connection and a table name.
            btnCopy.Enabled = false;
        }

        private bool IsCopying
        {
            get { return copier != null; }
        }

        private void BtnCopy_Click(object sender, EventArgs e)
        {
            // The index is never -1 here, because Copy is only enabled once a connection is
            // chosen.
            ConnectionInfo target = targets[comboConnection.SelectedIndex];
            copier = new CopyThreadClass(this, new CopyProgressDelegate(ShowProgress), sourceConnectionString,
                SqlServerDataSource.MakeConnectionString(target), Helper.SafeTableName(sourceTable), Helper.SafeTableName(textTable.Text.Trim()));
            // The flags are reset before the thread starts, so a new copy does not inherit the
            // last copy's cancellation or count.
            cancelled = false;
            copied = 0;
            comboConnection.Enabled = false;
            textTable.Enabled = false;
            btnCopy.Enabled = false;
            btnClose.Text = "Cancel";
            labelStatus.Text = "Copying...";
            Thread thread = new Thread(new ThreadStart(RunCopy));
            // A background thread does not keep the process alive if the application exits
            // mid-copy.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// On the copying thread: a failure (such as no server) is reported on the window's
        /// thread.
        /// </summary>
        private void RunCopy()
        {
            string error = null;
            try
            {
                copier.RunProcess();
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            // BeginInvoke runs CopyDone on the window's thread; a null error means the copy
            // finished or was cancelled.
            BeginInvoke(new Action<string>(CopyDone), error);
        }

        private void ShowProgress(int total, int done)
        {
            // The maximum is at least 1, and the value is kept within it; for example, total 0 and
            // done 0 give maximum 1 and value 0.
            progressCopy.Maximum = Math.Max(total, 1);
            progressCopy.Value = Math.Min(done, progressCopy.Maximum);
            copied = done;
            labelStatus.Text = string.Format("{0} of {1} rows copied", done, total);
        }

        private void CopyDone(string error)
        {
            // The copying state ends here, so the Close button closes again afterwards.
            copier = null;
            comboConnection.Enabled = true;
            textTable.Enabled = true;
            btnCopy.Enabled = true;
            btnClose.Text = "Close";
            // An error takes precedence over a cancellation in the final status.
            if (error != null)
            {
                labelStatus.Text = "The copy failed";
                MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (cancelled)
            {
                labelStatus.Text = "The copy was cancelled";
            }
            else
            {
                labelStatus.Text = string.Format("{0} rows copied", copied);
            }
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            if (IsCopying)
            {
                // Setting the flag before the cancel call lets CopyDone report a cancellation; the
                // window stays open.
                cancelled = true;
                copier.CancelCopy(sender, e);
                return;
            }
            Close();
        }

        private void CopyTableForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // the copy runs on: it is cancelled first
            if (IsCopying)
            {
                cancelled = true;
                copier.CancelCopy(sender, e);
                // Keeps the window open; it can be closed once CopyDone has ended the copy.
                e.Cancel = true;
            }
        }

        private void Target_Changed(object sender, EventArgs e)
        {
            // A table name of only spaces does not count.
            btnCopy.Enabled = comboConnection.SelectedIndex != -1 && textTable.Text.Trim().Length > 0;
        }

        private void InitializeComponent()
        {
            labelTarget = new Label();
            comboConnection = new ComboBox();
            labelTable = new Label();
            textTable = new TextBox();
            progressCopy = new ProgressBar();
            labelStatus = new Label();
            btnCopy = new Button();
            btnClose = new Button();
            SuspendLayout();

            labelTarget.Text = "To connection";
            labelTarget.SetBounds(12, 15, 90, 20);
            comboConnection.Name = "comboConnection";
            comboConnection.DropDownStyle = ComboBoxStyle.DropDownList;
            comboConnection.SetBounds(108, 12, 264, 21);
            comboConnection.SelectedIndexChanged += new EventHandler(Target_Changed);
            labelTable.Text = "Table";
            labelTable.SetBounds(12, 44, 90, 20);
            textTable.Name = "textTable";
            textTable.SetBounds(108, 41, 264, 20);
            textTable.TextChanged += new EventHandler(Target_Changed);
            progressCopy.Name = "progressCopy";
            progressCopy.SetBounds(12, 72, 360, 18);
            labelStatus.Name = "labelStatus";
            labelStatus.SetBounds(12, 96, 360, 20);
            btnCopy.Name = "btnCopy";
            btnCopy.Text = "Copy";
            btnCopy.SetBounds(216, 124, 75, 23);
            btnCopy.Click += new EventHandler(BtnCopy_Click);
            btnClose.Name = "btnClose";
            btnClose.Text = "Close";
            btnClose.SetBounds(297, 124, 75, 23);
            btnClose.Click += new EventHandler(BtnClose_Click);

            ClientSize = new System.Drawing.Size(384, 159);
            Controls.AddRange(new Control[] { labelTarget, comboConnection, labelTable, textTable, progressCopy, labelStatus, btnCopy, btnClose });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            FormClosing += new FormClosingEventHandler(CopyTableForm_FormClosing);
            ResumeLayout(false);
        }
    }
}
