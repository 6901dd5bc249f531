/*
 * Runs a cancellable CSV export on a background thread. The constructor and TakeView fix the
 * fields, filter and sort. btnExport_Click starts the static DoExport on a new thread, and
 * DoExport reads rows from the driver through ReadInit, ReadNext and ReadClose. The worker never
 * touches controls: each report goes through Invoke to Progress on the UI thread, and the bool
 * that Progress returns carries a cancel request back. The Export button's caption is the busy
 * flag that SetUI writes and IsWorking reads.
 */
using Csv;
using DbViewDriver;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace DbView
{
    /// <summary>
    /// Writes a table's rows to a CSV file, a header row of field names first. When the view is
    /// of the same table, its display fields, filter, extra clause and sort are used; otherwise
    /// every field of the table is written unfiltered. The rows are read on a worker thread that
    /// reports progress to the form, and OK closes the form when the file is complete.
    /// </summary>
    class ExportCsvForm : Form
    {
        /// <summary>
        /// Shown by FormClosing when the user tries to close the form while the worker is still
        /// running.
        /// </summary>
        const string CANT_CLOSE = "Program is still working. Please cancel the current operation " +
            "before closing";

        /// <summary>
        /// The Progress delegate that the worker hands to Invoke. It is created before each thread
        /// starts.
        /// </summary>
        private ProgDelegate d;
        /// <summary>
        /// Written only on the UI thread, by the Cancel click and at start. The worker learns of it
        /// through the value Progress returns, not by reading it directly.
        /// </summary>
        private bool userCancel;
        private Thread exportWorkerThread;

        /// <summary>
        /// These are set on the UI thread before the worker starts and are only read by DoExport.
        /// btnExport_Click changes Fields only while no export runs.
        /// </summary>
        private IDatabaseExportSource Database { get; set; }
        private string TableName { get; set; }
        private string[] Fields { get; set; }
        private string FilterClause { get; set; }
        private string OrderClause { get; set; }
        private string OutputCsvFile { get; set; }

        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private Label label2;
        private Label lblTable;
        private TextBox textFile;
        private Button btnBrowse;
        private ProgressBar ExportProgress;
        private Button btnExport;
        private Button btnClose;

        /// <summary>
        /// Filter and order start empty, and an empty Fields means the table's schema supplies the
        /// fields at export time.
        /// </summary>
        public ExportCsvForm(IDatabaseExportSource source, string tableName, string fileName, ViewDefinition viewDef)
        {
            InitializeComponent();
            Database = source;
            TableName = tableName;
            lblTable.Text = tableName;
            textFile.Text = fileName;
            FilterClause = "";
            OrderClause = "";
            Fields = new string[0];
            // The table names are compared with an ordinal, case-sensitive ==, so a view of
            // "Orders" is ignored for a table named "orders".
            if (viewDef != null && viewDef.TableName == tableName)
            {
                TakeView(viewDef);
            }
        }

        /// <summary>
        /// With filter "a=1", extra clause "b&gt;2" and sort fields x and y (y with Ord "D"), this
        /// gives FilterClause "(a=1) and (b&gt;2)" and OrderClause "x, y desc".
        /// </summary>
        private void TakeView(ViewDefinition viewDef)
        {
            List<string> fields = new List<string>();
            foreach (SchemaField field in viewDef.DisplayFields)
            {
                fields.Add(field.Name);
            }
            Fields = fields.ToArray();

            List<string> clauses = new List<string>();
            if (viewDef.FilterClause.Length > 0)
            {
                // The parentheses keep an "or" inside one clause from binding across the joining
                // "and".
                clauses.Add("(" + viewDef.FilterClause + ")");
            }
            if (viewDef.ExtraClause.Length > 0)
            {
                clauses.Add("(" + viewDef.ExtraClause + ")");
            }
            FilterClause = string.Join(" and ", clauses.ToArray());

            List<string> sorts = new List<string>();
            foreach (SchemaField field in viewDef.SortFields)
            {
                // Only Ord "D" sorts descending; any other value sorts ascending.
                sorts.Add(field.SqlSafeName + (field.Ord == "D" ? " desc" : ""));
            }
            OrderClause = string.Join(", ", sorts.ToArray());
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = textFile.Text;
            dialog.Filter = "CSV Files (*.csv)|*.csv";
            dialog.RestoreDirectory = true;
            // The text box changes only when the user confirms a file in the dialog.
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                textFile.Text = dialog.FileName;
            }
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            // The same button starts an export and, while one runs, cancels it.
            if (IsWorking())
            {
                // The worker notices this flag only at its next progress report, which can be up
                // to 100 rows later.
                userCancel = true;
                return;
            }
            OutputCsvFile = textFile.Text.Trim();
            if (OutputCsvFile.Length == 0)
            {
                MessageBox.Show(this, "Please enter the name of the CSV file to write", "Cannot proceed",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // with no view fields every field of the table is written
            if (Fields.Length == 0)
            {
                List<string> fields = new List<string>();
                foreach (FieldInfo field in Database.GetSchema(TableName))
                {
                    fields.Add(field.Name);
                }
                Fields = fields.ToArray();
            }
            // DoExport is static and receives the form as its thread argument through Start(this).
            exportWorkerThread = new Thread(new ParameterizedThreadStart(ExportCsvForm.DoExport));
            // As a background thread it does not keep the process alive if the program exits
            // during an export.
            exportWorkerThread.IsBackground = true;
            // SetUI(1) runs before the thread starts, so IsWorking is already true when the first
            // report arrives and Close is refused from then on.
            SetUI(1);
            d = new ProgDelegate(Progress);
            userCancel = false;
            exportWorkerThread.Start(this);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Every report and the final outcome reach the form through Invoke, which blocks this
        /// thread until Progress returns on the UI thread.
        /// </summary>
        public static void DoExport(object caller)
        {
            ExportCsvForm me = caller as ExportCsvForm;

            // Codes passed to Progress: 1 writing, 2 cancelled, 0 finished, -1 error.
            int progState = 1;
            int rowCount = 0;
            int rows = 0;
            int updateInterval = 100;
            try
            {
                // The count from ReadInit only sets the progress maximum. ReadClose is guaranteed
                // only once ReadInit has returned.
                rowCount = me.Database.ReadInit(me.TableName, me.Fields, me.FilterClause, me.OrderClause);
                try
                {
                    // The false argument overwrites an existing file. Encoding.UTF8 makes the
                    // StreamWriter write a byte order mark first.
                    using (StreamWriter writer = new StreamWriter(me.OutputCsvFile, false, Encoding.UTF8))
                    {
                        // The field names form the header row; the string[] passes as object[]
                        // through array covariance.
                        writer.WriteLine(CsvLine(me.Fields));
                        object[] data;
                        while (me.Database.ReadNext(out data))
                        {
                            writer.WriteLine(CsvLine(data));
                            // The pre-increment reports at rows 1, 101, 201 and so on, so the
                            // first row updates the bar immediately.
                            if ((++rows % updateInterval) == 1)
                            {
                                // true means the user asked to cancel
                                if ((bool)me.Invoke(me.d, new object[] { "Writing ...", rows, rowCount, progState }))
                                {
                                    // On cancel, break leaves the using block, which closes the
                                    // file holding the header and the rows written so far.
                                    progState = 2;
                                    break;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Runs on cancel and also when opening or writing the file throws.
                    me.Database.ReadClose();
                }
                if (progState != 2)
                {
                    progState = 0;
                }
                // Passing rows as both step and steps fills the bar. A cancelled export also
                // reports "Completed", but with state 2.
                me.Invoke(me.d, new object[] { "Completed", rows, rows, progState });
            }
            catch (Exception ex)
            {
                // This catches failures from ReadInit, the file, the writes or ReadClose. Passing
                // 0 of 1 empties the bar.
                progState = -1;
                me.Invoke(me.d, new object[] { ex.GetType().ToString() + ": " + ex.Message, 0, 1, progState });
            }
        }

        /// <summary>
        /// Null becomes an empty field; dates are written as yyyy-MM-dd HH:mm:ss and numbers with
        /// a decimal point whatever the culture.
        /// </summary>
        internal static string CsvLine(object[] data)
        {
            // With the values 3.5 and null, the line is "3.5," under any culture. Each field
            // passes through CsvWriter.CsvField before the fields are joined with commas.
            string[] fields = new string[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                object value = data[i];
                // DateTime is handled first, because the invariant Convert.ToString would give
                // month/day/year order instead of this sortable form.
                string text = (value is DateTime)
                    ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                    : Convert.ToString(value, CultureInfo.InvariantCulture);
                fields[i] = CsvWriter.CsvField(text ?? "");
            }
            return string.Join(",", fields);
        }

        /// <summary>
        /// Runs on the UI thread through Invoke. Only state 1 can return true, which asks the
        /// worker to stop.
        /// </summary>
        private bool Progress(string op, int step, int steps, int state)
        {
            // a table that grew since ReadInit counted it would pass the maximum
            ExportProgress.Maximum = Math.Max(steps, step);
            ExportProgress.Value = step;
            switch (state)
            {
                // After an error the form stays open, so the user can change the file and export
                // again.
                case -1:
                    SetUI(0);
                    MessageBox.Show(this, op, "Error in export",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case 1:
                    return userCancel;
                case 0:
                    // SetUI(0) runs before DialogResult closes the modal form, so FormClosing no
                    // longer sees IsWorking and lets it close.
                    SetUI(0);
                    this.DialogResult = DialogResult.OK;
                    break;
                case 2:
                    // After a cancel the form stays open, and the partly written file stays on
                    // disk.
                    SetUI(0);
                    break;
            }
            return false;
        }

        /// <summary>
        /// State 1 means busy and 0 means idle. Any other value shows "Export" but leaves the file
        /// box and Browse disabled.
        /// </summary>
        private void SetUI(int state)
        {
            btnExport.Text = (state == 1) ? "Cancel" : "Export";
            textFile.Enabled = state == 0;
            btnBrowse.Enabled = state == 0;
        }

        private bool IsWorking()
        {
            // The busy test relies on the caption, so it must stay in step with the text that
            // SetUI sets.
            return btnExport.Text == "Cancel";
        }

        private void ExportCsvForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // the worker still calls back into the form, so it must not close under it
            if (e.CloseReason == CloseReason.UserClosing && IsWorking())
            {
                MessageBox.Show(this, CANT_CLOSE, "Cannot close right now",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The argument order matches the object arrays that DoExport passes to Invoke: text, step,
        /// steps and state.
        /// </summary>
        private delegate bool ProgDelegate(string operation, int step, int steps, int state);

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
            this.lblTable = new System.Windows.Forms.Label();
            this.textFile = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.ExportProgress = new System.Windows.Forms.ProgressBar();
            this.btnExport = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(34, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Table";
            // 
            // lblTable
            // 
            this.lblTable.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTable.Location = new System.Drawing.Point(80, 13);
            this.lblTable.Name = "lblTable";
            this.lblTable.Size = new System.Drawing.Size(400, 18);
            this.lblTable.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 43);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(58, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Output &File";
            // 
            // textFile
            // 
            this.textFile.Location = new System.Drawing.Point(80, 40);
            this.textFile.Name = "textFile";
            this.textFile.Size = new System.Drawing.Size(368, 20);
            this.textFile.TabIndex = 3;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(454, 38);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(26, 23);
            this.btnBrowse.TabIndex = 4;
            this.btnBrowse.Text = "...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // ExportProgress
            // 
            this.ExportProgress.Location = new System.Drawing.Point(12, 72);
            this.ExportProgress.Name = "ExportProgress";
            this.ExportProgress.Size = new System.Drawing.Size(468, 23);
            this.ExportProgress.TabIndex = 5;
            // 
            // btnExport
            // 
            this.btnExport.Location = new System.Drawing.Point(324, 105);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(75, 23);
            this.btnExport.TabIndex = 6;
            this.btnExport.Text = "Export";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(405, 105);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 7;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // ExportCsvForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(492, 138);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.ExportProgress);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.textFile);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lblTable);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportCsvForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Export Data to a Csv File";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ExportCsvForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
