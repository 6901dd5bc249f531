/*
 * Lets the user load a CSV file beside a database table, map file columns to table fields, and
 * import the file in one of four modes. SetupControls reads the first lines into an input grid of
 * text columns and builds a preview grid with one column per table field. The Mappings list ties
 * the two grids together: it is indexed by input column and holds a preview column index or -1.
 * AutoMap and the header context menus edit it. On Import, IsOkToStart checks the mapping against
 * the table schema. A background thread then parses the whole file, passes rows through the
 * database's staging methods, and reports back through the Progress delegate, which answers with
 * the user's cancel choice.
 */
using Csv;
using DbViewDriver;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace DbView
{
    public partial class ImportCsvForm : Form
    {
        /// <summary>
        /// Help text for the banner label at the top of the form; the constructor assigns it to
        /// lblHelp.
        /// </summary>
        const string TITLE = "Import data from a file into a table. "
            + "The file contents are previewed in the top grid. "
            + "Check the box if there is a header row as this map help to "
            + "map the columns. "
            + "Map columns before importing. Press Automap either "
            + "to use the import file header row or make a sequential "
            + "mapping (column 1 -> field 1). "
            + "For custom mapping right-click on the column headings of "
            + "either grid to map or ummap items. "
            + "Select the import mode, which gives you various options to completely "
            + "replace data in the table or update it."
            + "Press Import to begin."
            ;

        /// <summary>
        /// DoImport picks one CONFIRM_ text by the selected mode, fills {0} with the table name and
        /// embeds it in the Yes/No confirmation.
        /// </summary>
        const string CONFIRM_REPLACE = "All rows in table {0} will be deleted and replaced with the data from the CSV file";
        const string CONFIRM_MERGE = "Data from the CSV file will add new rows and update existing rows in table {0}.";
        const string CONFIRM_UPDATE = "Data from the CSV file will be used to update existing rows in table {0}, " +
            "but no new rows will be added";
        const string CONFIRM_APPEND = "Data from the CSV file will add new rows to table {0}, but no existing rows " +
            "in the table will be updated.";
        /// <summary>
        /// Shown by the FormClosing handler when the user tries to close the form while an import
        /// is running.
        /// </summary>
        const string CANT_CLOSE = "Program is still working. Please cancel the current operation " +
            "before closing";

        /// <summary>
        /// DoImport binds this to Progress before the worker starts. The worker passes it to
        /// Invoke, so Progress runs on the UI thread and its bool result reaches the worker.
        /// </summary>
        private ProgDelegate d;
        /// <summary>
        /// Set by DoCancel and read by Progress, and both run on the UI thread; the worker learns
        /// of it only through the value Progress returns.
        /// </summary>
        private bool userCancel;
        /// <summary>
        /// A new worker is created for each import run; it is a background thread, so it does not
        /// keep the process alive when the application exits.
        /// </summary>
        private Thread importWorkerThread;
        /// <summary>
        /// Changed only by UpdateImportMode when Import is pressed. SetupControls reads it to
        /// restore the combo, and the worker reads it for the final update step.
        /// </summary>
        private CsvImportMode m_ImportMode;

        /// <summary>
        /// Stores the source, table and file path and fills the labels. The file may be an empty
        /// string, in which case SetupControls, run on Load, shows a prompt instead of data.
        /// Mappings starts empty and is sized later by ClearMappings.
        /// </summary>
        public ImportCsvForm(IDatabaseExportSource database, string table, string file)
        {
            InitializeComponent();
            Database = database;
            TableName = table;
            InputCsvFile = file;
            Mappings = new List<int>();
            lblInFile.Text = file;
            lblTable.Text = table;
            lblHelp.Text = TITLE;
        }

        /// <summary>
        /// Supplies the schema, row counts and staging calls; both the UI thread and the worker use
        /// it.
        /// </summary>
        private IDatabaseExportSource Database { get; set; }
        private string Connection { get; set; }
        private string TableName { get; set; }
        private string InputCsvFile { get; set; }
        /// <summary>
        /// Each value is a preview column index, which equals a field's position in GetSchema
        /// order, or -1 for unmapped. The context menus only offer preview columns that no entry
        /// already holds.
        /// </summary>
        private List<int> Mappings { get; set; } // contains column indices from the imported data table which are mapped to columns

        /// <summary>
        /// Cells of the first valid line of the most recently loaded file.
        /// </summary>
        private string[] HeaderCells { get; set; }

        /// <summary>
        /// Read live from the checkbox, so its state at the moment of reading decides whether row 0
        /// is skipped, both in the preview copy and in the worker's parse.
        /// </summary>
        private bool HasHeader
        {
            get { return chkHeader.Checked; }
        }

        //
        // UI events
        //

        private void ImportCsvForm_Load(object sender, EventArgs e)
        {
            SetupControls();
        }

        /// <summary>
        /// Close button; FormClosing still refuses while an import is running.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The Import button doubles as Cancel while the worker runs, because SetUI swaps its
        /// caption and IsWorking tests that caption.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            if (IsWorking())
            {
                DoCancel();
                return;
            }
            DoImport();
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            SelectInputFile();
        }

        /// <summary>
        /// Only renames the input columns and shows or hides row 0; existing mappings keep their
        /// indices and are not recomputed.
        /// </summary>
        private void chkHeader_CheckedChanged(object sender, EventArgs e)
        {
            DisplayImportData(chkHeader.Checked);
        }

        private void chkHide_CheckedChanged(object sender, EventArgs e)
        {
            HideUnhideMapped(sender as CheckBox);
        }

        //
        // support functions
        //

        private void SetupControls()
        {
            string message = "";
            // Probing the table first means that a bad connection or table name closes the form
            // before any file is read.
            if (!ConnectionAndRowCountCheckOk(TableName, out message))
            {
                MessageBox.Show(this, message, "Cannot proceed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Close();
                return;
            }
            // An empty path means no file was passed in: the controls are disabled and the file
            // label becomes a prompt.
            bool isFileSelected = InputCsvFile.Length > 0;
            SetInputFileControls(isFileSelected);

            if (!isFileSelected)
            {
                return;
            }

            // A path that does not exist leaves the controls enabled but loads no data, so the
            // grids stay as they were.
            if (!File.Exists(InputCsvFile))
            {
                MessageBox.Show(this, "Please select a valid CSV file", "Input file not found",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Restores the mode chosen at the last import. A mode outside the four maps to -1,
            // which leaves the combo with no selection.
            comboMode.SelectedIndex = MapModeToIndex(m_ImportMode);

            // Declared outside the try so the catch can close the reader if parsing or table work
            // fails.
            StreamReader sr = null;
            try
            {
                // Only these first lines are read here; the worker parses the full file again.
                int previewRows = 10;
                List<string> fields = GetFieldNames(TableName);
                DataTable importDataTable = null;
                // The encoding comes from the byte-order mark, falling back to Encoding.Default;
                // the worker makes the same choice.
                Encoding filecode = GetFileEncoding(InputCsvFile);
                sr = new StreamReader(InputCsvFile, filecode);
                string line;
                Csv.CsvReader csv = new Csv.CsvReader();
                csv.FieldPadding = false;
                bool validLine = true;
                int readLines = 0;
                string[] lineData;

                // readLines counts every line read, valid or not. The post-increment lets the body
                // run at most ten times, and when an eleventh line exists, the failing test still
                // raises readLines to 11.
                while ((line = sr.ReadLine()) != null && readLines++ < previewRows)
                {
                    // Lines the parser rejects are counted in readLines but add no row, so the
                    // input grid can hold fewer rows than the preview grid.
                    validLine = csv.ParseCsvLine(line);
                    if (validLine)
                    {
                        lineData = csv.Data;
                        // The first valid line fixes the import table's column count. A later line with
                        // more cells makes Rows.Add throw ArgumentException, which lands in the
                        // catch below and closes the form. A line with fewer cells leaves the rest
                        // DBNull, which reads as empty text.
                        if (importDataTable == null)
                        {
                            HeaderCells = lineData;
                            importDataTable = MakeImportTable(lineData.GetLength(0));
                        }
                        importDataTable.Rows.Add(lineData);
                    }

                }

                sr.Close();

                // Binding has to happen before ClearMappings, which sizes Mappings from the grid's
                // generated column count.
                dgvInput.DataSource = importDataTable;

                ClearMappings();

                // One preview row per counted line, all blank until a mapping copies values in.
                DataTable previewDataTable = MakePreviewTable(readLines);
                dgvPreview.DataSource = previewDataTable;

                // The grids regenerate their columns on each binding, so sorting is switched off
                // again for both.
                DisableSorting(dgvInput);
                DisableSorting(dgvPreview);

                // header state can only be displayed if all values can possibly be used
                // as headers (non-empty)
                if (!IsHeaderPossible(importDataTable))
                {
                    // Setting Checked raises CheckedChanged when the value changes, which resets
                    // the input column names to Column n.
                    chkHeader.Checked = false;
                    chkHeader.Enabled = false;
                }
                else
                {
                    chkHeader.Enabled = true;
                    // The guess sees the input columns still named Column n, because only
                    // DisplayImportData renames them.
                    chkHeader.Checked = GuessHeaderState(importDataTable, previewDataTable);
                    // Called explicitly because CheckedChanged fires only when the value actually
                    // changes, as it may not on a reload with the same guess.
                    DisplayImportData(chkHeader.Checked);
                    if (chkHeader.Checked)
                    {
                        // A detected header triggers name-based AutoMap at once; without one, the
                        // user presses AutoMap or maps columns by hand.
                        DoAutoMatch(true);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure in reading, schema lookup or grid setup reports the exception
                // message and closes the form.
                if (sr != null) sr.Close();
                string text = "Error preparing form for import configuration.\r\nThere was a problem accessing either the file \r\nor the table. Please check the message that follows\r\nand make the appropriate adjustments\r\n{0}";
                MessageBox.Show(string.Format(text, ex.Message), "Error loading data",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }

        }

        /// <summary>
        /// With no file, the label turns red and right-aligned toward the browse button, and the
        /// mode, Import, AutoMap and header controls are disabled. With a file, the label copies
        /// the table label's colour and alignment back.
        /// </summary>
        private void SetInputFileControls(bool isFileSelected)
        {
            lblInFile.ForeColor = (!isFileSelected) ? System.Drawing.Color.Red : lblTable.ForeColor;
            lblInFile.TextAlign = (!isFileSelected) ? ContentAlignment.TopRight : lblTable.TextAlign;
            if (!isFileSelected)
            {
                lblInFile.Text = "Select the CSV file to import ->";
            }
            comboMode.Enabled = isFileSelected;
            btnImport.Enabled = isFileSelected;
            btnMatch.Enabled = isFileSelected;
            chkHeader.Enabled = isFileSelected;
        }

        /// <summary>
        /// The combo items are ordered Replace, Merge, Append, Update; this method and
        /// MapIndexToMode must change together if the items change.
        /// </summary>
        private int MapModeToIndex(CsvImportMode importMode)
        {

            switch (importMode)
            {
                case CsvImportMode.Replace:
                    return 0;
                case CsvImportMode.Merge:
                    return 1;
                case CsvImportMode.AppendOnly:
                    return 2;
                case CsvImportMode.UpdateOnly:
                    return 3;
            } // switch theIndex
            return -1;
        }

        /// <summary>
        /// Inverse of MapModeToIndex. An index of -1, meaning no selection, falls through to
        /// AppendOnly.
        /// </summary>
        private CsvImportMode MapIndexToMode(int index)
        {
            switch (index)
            {
                case 3:
                    return CsvImportMode.UpdateOnly;
                case 2:
                    return CsvImportMode.AppendOnly;
                case 1:
                    return CsvImportMode.Merge;
                case 0:
                    return CsvImportMode.Replace;
            } // switch theIndex

            return CsvImportMode.AppendOnly;
        }
        /// <summary>
        /// Affects only the grid's current columns, so callers repeat it after each rebind.
        /// </summary>
        private void DisableSorting(DataGridView dgv)
        {
            foreach (DataGridViewColumn col in dgv.Columns)
            {
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
        }

        /// <summary>
        /// Code from http://msdn.microsoft.com/en-us/library/74cx9sca%28v=vs.110%29.aspx
        /// </summary>
        public static Encoding GetFileEncoding(string srcFile)
        {
            // Reads up to five leading bytes and compares them with byte-order marks. Bytes past
            // the end of a shorter file stay zero, and a file with no mark gets Encoding.Default.
            Encoding r = Encoding.Default;
            Byte[] buffer = new Byte[5];
            FileStream fs = new FileStream(srcFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            fs.Read(buffer, 0, 5);
            // The stream is closed before the caller opens its own StreamReader on the same path.
            fs.Close();
            // The checks run in order and the first match wins.
            if (buffer[0] == 0xef && buffer[1] == 0xbb && buffer[2] == 0xbf)
            {
                r = Encoding.UTF8;
            }
            else if (buffer[0] == 0xfe && buffer[1] == 0xff)
            {
                r = Encoding.Unicode;
            }
            else if (buffer[0] == 0 && buffer[1] == 0 && buffer[2] == 0xfe && buffer[3] == 0xff)
            {
                r = Encoding.UTF32;
            }
            else if (buffer[0] == 0x2b && buffer[1] == 0x2f && buffer[2] == 0x76)
            {
                r = Encoding.UTF7;
            }
            return r;
        }

        /// <summary>
        /// Called only from DoImport, so changing the combo has no effect until Import is pressed.
        /// </summary>
        private void UpdateImportMode()
        {
            m_ImportMode = MapIndexToMode(comboMode.SelectedIndex);
        }

        private bool IsHeaderPossible(DataTable importDataTable)
        {
            // A header is only possible when a first row exists and none of its cells is empty or
            // repeats another regardless of case, since DisplayImportData turns those cells into
            // column names.
            if (importDataTable.Rows.Count == 0)
            {
                return false;
            }
            DataRow firstRow = importDataTable.Rows[0];
            List<string> names = new List<string>();
            foreach (object cell in firstRow.ItemArray)
            {
                // Example: the cells Id, NAME, id fail at the third, because both Id and id
                // uppercase to ID.
                string temp = cell.ToString().ToUpper();
                if (temp.Length == 0 || names.Contains(temp)) return false;
                names.Add(temp);
            }
            return true;
        }

        /// <summary>
        /// Decides the initial header tick. Returns false if any first-row cell is empty, a number
        /// or a date. Returns true if the first-row cells that name a table field are as many as
        /// the fields, or as many as the cells. Otherwise returns true only if some column holds
        /// nothing but numbers or dates below row 0.
        /// </summary>
        private bool GuessHeaderState(DataTable importDataTable, DataTable previewDataTable)
        {
            // A first row exists here because SetupControls calls this only after
            // IsHeaderPossible, which returns false for an empty table.
            DataRow firstRow = importDataTable.Rows[0];

            double temp_num;
            DateTime temp_date;

            // any values that are numbers or dates are assumed not to be valid header strings
            int checkCount = 0;
            foreach (object cell in firstRow.ItemArray)
            {
                string cellString = cell.ToString().ToUpper();
                if (cellString.Length == 0) return false;
                // Example: a first row of Name, 42 stops at the second cell, which parses as a
                // double.
                if (double.TryParse(cellString, out temp_num)) return false;
                if (DateTime.TryParse(cellString, out temp_date)) return false;
                // check if string is the name of a field or the import cell, as one of these may be 
                // used for the header test, so feed this into the test to see if there are headers in the 
                // import file
                if (previewDataTable.Columns.Contains(cell.ToString()))
                {
                    // DataColumnCollection.Contains ignores case, so a cell NAME counts for a
                    // field called Name.
                    checkCount += 1;
                }                
            }

            // if we have not returned yet then the first row COULD be a header, but it may be just 
            // normal data. 
            // criteria to check header existence:
            // - all cells are non-empty - checked above
            // - contents do not contain both a number and a string (no checks whether the string is a valid 
            //   alphanumeric string)
            // Presently implement checking against the name of fields in the table and the mapping tables
            if (checkCount == previewDataTable.Columns.Count ||
                checkCount == importDataTable.Columns.Count)
            {
                // Example: with fields Id, Name and Email and a first row of id, name, checkCount
                // is 2, which equals the two input columns, so a header is assumed even though
                // Email is not named.
                return true;
            }

            // check for columns that contain numbers - first assume they have headers and
            // convert first cell to it.
            // This check needs at least three rows, a header, and two data rows to check its non header
            // values. If the table has only two rows there is no way it can have a header
            // and it will be left with its default checked = false
            if (importDataTable.Rows.Count > 2)
            {
                foreach (DataColumn theColumn in importDataTable.Columns)
                {
                    // Row 0 is the candidate header and is already known to be neither a number
                    // nor a date, so only the rows after it are inspected.
                    bool skipFirstRow = true;
                    bool hasNonString = false;
                    // hasString stays true only while every non-empty cell below row 0 parses as a
                    // number or a date; a single text cell makes it false.
                    bool hasString = true;
                    foreach (DataRow row in importDataTable.Rows)
                    {
                        if (skipFirstRow)
                        {
                            skipFirstRow = false;
                            continue;
                        }
                        string theCell = row[theColumn].ToString();
                        if (theCell.Length > 0)
                        {
                            if (double.TryParse(theCell, out temp_num) ||
                                DateTime.TryParse(theCell, out temp_date))
                            {
                                hasNonString = true;
                            }
                            else
                            {
                                hasString = false;
                            }
                        }
                    } // foreach import table row
                    // A column whose lower cells are all numbers or dates, with at least one
                    // present, under a text first cell counts as proof of a header. Example: Age
                    // over 31 and 45 returns true, while an all-empty column sets neither flag.
                    if (hasNonString)
                    {
                        if (hasString)
                        {
                            return true;
                        }
                    }
                } // foreach 
            }

            // if we got this far the chances of us having headers are rather remote. 
            return false;
        }

        /// <summary>
        /// Make a table with the same number of columns as the csv import file, and populate it
        /// with nothing but text column 'strings' for the moment, as we will not yet know what to expect 
        /// inside it
        /// Its columns are  named as per settings
        /// </summary>
        /// <param name="cellCount"></param>
        /// <returns></returns>
        private DataTable MakeImportTable(int cellCount)
        {
            string columnNames = "";
            string columnTypes = "";

            int c = 0;
            // For cellCount 3 this builds the names Column 1|Column 2|Column 3 and the types SSS,
            // one S per column, for DataTableHelpers.MakeDataTable.
            for (c = 0; c < cellCount; c++)
            {
                if (columnNames.Length > 0) columnNames += "|";
                columnNames += string.Format("Column {0}", c + 1);
                columnTypes += "S";
            }
            return DataTableHelpers.MakeDataTable(TableName, columnNames, columnTypes);
        }

        /// <summary>
        /// Renames every input column to its row-0 cell or back to Column n, then hides or shows
        /// row 0. The row stays in the table, so UpdateMapDisplay and the worker skip it by offset.
        /// </summary>
        private void DisplayImportData(bool hasHeader)
        {
            // Returns quietly before any file has been bound.
            DataTable dt = dgvInput.DataSource as DataTable;
            if (dt == null) return;
            int cc = 0;
            foreach (DataColumn col in dt.Columns)
            {
                string theName = string.Format("Column {0}", cc + 1);
                if (hasHeader)
                {
                    // These names become the DataColumn names that DoAutoMatch compares with field
                    // names.
                    theName = dt.Rows[0][cc].ToString();
                }
                col.ColumnName = theName;
                cc++;
            }
            if (hasHeader)
            {
                // A DataGridView cannot hide the row that holds the current cell, so the current
                // cell is cleared before row 0 is hidden.
                dgvInput.CurrentCell = null;
                // Mono also refuses while the binding's position is on the row, so it moves on.
                if (dgvInput.Rows.Count > 1)
                {
                    BindingContext[dgvInput.DataSource].Position = 1;
                }
                dgvInput.Rows[0].Visible = false;
            }
            else
            {
                dgvInput.Rows[0].Visible = true;
            }
            DisableSorting(dgvInput);
        }

        /// <summary>
        /// Builds one text column per table field in GetSchema order, so a preview column index
        /// equals the field's schema position, which IsOkToStart relies on.
        /// </summary>
        private DataTable MakePreviewTable(int previewRowCount)
        {
            string[] theNames = GetFieldNames(TableName).ToArray();
            string columnNames = string.Join("|", theNames);
            string columnTypes = new string('S', theNames.GetLength(0));
            DataTable dt = DataTableHelpers.MakeDataTable("Preview", columnNames, columnTypes);
            // The names array is reused as the row template: it is blanked, and Rows.Add copies
            // the values into each new row, so one array serves all previewRowCount rows.
            for (int n = 0; n < theNames.GetLength(0); n++) theNames[n] = "";
            for (int r = 0; r < previewRowCount; r++) dt.Rows.Add(theNames);

            return dt;
        }

        /// <summary>
        /// Calls GetSchema on each use and returns the field names in schema order.
        /// </summary>
        private List<string> GetFieldNames(string tableName)
        {
            FieldInfo[] theSchema = Database.GetSchema(TableName);
            List<string> theList = new List<string>();

            foreach (FieldInfo col in theSchema)
            {
                theList.Add(col.Name);
            }

            return theList;
        }

        /// <summary>
        /// A zero-length file is refused with a message, and the previous file stays selected. Any
        /// other pick becomes the input file, and SetupControls rebuilds both grids and clears
        /// every mapping.
        /// </summary>
        private void SelectInputFile()
        {
            OpenFileDialog theSelectInputCsvDialog = new OpenFileDialog();
            theSelectInputCsvDialog.FileName = InputCsvFile;
            theSelectInputCsvDialog.Filter = "CSV Files (*.csv)|*.csv";
            theSelectInputCsvDialog.RestoreDirectory = true;


            if (theSelectInputCsvDialog.ShowDialog() == DialogResult.OK)
            {
                FileInfo theInputFileSelected = new FileInfo(theSelectInputCsvDialog.FileName);
                if (theInputFileSelected.Length == 0)
                {
                    MessageBox.Show(this, "There is no data in " + theSelectInputCsvDialog.FileName + " to import", "Input file is empty",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                InputCsvFile = theSelectInputCsvDialog.FileName;
                lblInFile.Text = InputCsvFile;
                // SetupControls also re-probes the table and closes the form if that fails.
                SetupControls();
            }

        }

        private void btnMatch_Click(object sender, EventArgs e)
        {
            DoAutoMatch(chkHeader.Checked);
        }

        /// <summary>
        /// With hasHeader, each input column maps to the first preview column whose name matches
        /// ignoring case. Without it, input column n maps to field n while fields last. Example:
        /// five input columns and three fields give 0-0, 1-1 and 2-2 and leave 3 and 4 unmapped.
        /// </summary>
        private void DoAutoMatch(bool hasHeader)
        {
            // Starting from a cleared map discards earlier manual mappings and sizes Mappings to
            // the current input column count before it is indexed.
            ClearMappings();
            DataTable theImportTable = dgvInput.DataSource as DataTable;
            DataTable thePreviewTable = dgvPreview.DataSource as DataTable;
            if (theImportTable == null) return;

            for (int cii = 0; cii < theImportTable.Columns.Count; cii++)
            {
                if (hasHeader)
                {
                    string importName = theImportTable.Columns[cii].ColumnName;
                    bool foundMatch = false;
                    for (int cpi = 0; cpi < thePreviewTable.Columns.Count && !foundMatch; cpi++)
                    {
                        if (thePreviewTable.Columns[cpi].ColumnName.ToUpper() ==
                                importName.ToUpper())
                        {
                            Mappings[cii] = cpi;
                            foundMatch = true;
                        }
                    }
                }
                else
                {
                    if (cii < thePreviewTable.Columns.Count)
                    {
                        Mappings[cii] = cii;
                    }
                }
                // Called for every input column; UpdateMapDisplay copies nothing when the target
                // is -1.
                UpdateMapDisplay(cii);
            }

            // clear any unmapped columns in the preview data table
            for (int c = 0; c < thePreviewTable.Columns.Count; c++)
            {
                // Preview columns that received no input are blanked, so text from an earlier
                // mapping does not linger.
                if (!Mappings.Contains(c))
                {
                    ClearDisplay(c);
                }
            }
        }

        /// <summary>
        /// Resets every entry to -1 and grows the list to the input grid's column count. The list
        /// never shrinks, so extra entries from a wider earlier file stay at -1.
        /// </summary>
        private void ClearMappings()
        {
            for (int i = 0; i < Mappings.Count; i++)
            {
                Mappings[i] = -1;
            }
            while (Mappings.Count < dgvInput.Columns.Count)
            {
                Mappings.Add(-1);
            }
        }

        /// <summary>
        /// When the box is ticked, both the input column and its preview column are hidden for
        /// every mapping; unticking shows them again. Unmapped entries are skipped.
        /// </summary>
        private void HideUnhideMapped(System.Windows.Forms.CheckBox checkBox)
        {
            bool beVisible = !checkBox.Checked;
            {
                for (int c = 0; c < Mappings.Count; c++)
                {
                    if (Mappings[c] != -1)
                    {
                        dgvInput.Columns[c].Visible = beVisible;
                        dgvPreview.Columns[Mappings[c]].Visible = beVisible;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the mapped input column into its preview column row by row, starting at input row
        /// 1 when there is a header. Example: with a header, 11 preview rows and 10 input rows,
        /// preview rows 0 to 8 receive input rows 1 to 9, and the rest keep their old text.
        /// </summary>
        private void UpdateMapDisplay(int sourceColumn)
        {
            if (sourceColumn == -1) return;

            int destinationColumn = Mappings[sourceColumn];
            DataTable theImportTable = dgvInput.DataSource as DataTable;
            DataTable thePreviewTable = dgvPreview.DataSource as DataTable;

            int offset = (HasHeader) ? 1 : 0; // skip header row in input data

            foreach (DataRow aRow in thePreviewTable.Rows)
            {
                if (offset < theImportTable.Rows.Count && destinationColumn != -1)
                {
                    // offset advances only when a value is copied, pairing preview row k with
                    // input row k plus the header offset.
                    aRow[destinationColumn] = theImportTable.Rows[offset++][sourceColumn].ToString();
                }
            }
            // Reapplies the hide setting, so a newly mapped pair disappears at once when the hide
            // box is ticked.
            HideUnhideMapped(chkHide);
        }

        /// <summary>
        /// Blanks every cell of one preview column; -1 is ignored, so callers can pass an unmapped
        /// target directly.
        /// </summary>
        private void ClearDisplay(int previewColumn)
        {
            if (previewColumn == -1) return;

            DataTable thePreviewTable = dgvPreview.DataSource as DataTable;

            foreach (DataRow aRow in thePreviewTable.Rows)
            {
                aRow[previewColumn] = "";
            }
        }

        //
        // datagrid events
        //

        private void dgvInput_MouseClick(object sender, MouseEventArgs e)
        {
            // Only a right-click on a column header opens a menu; clicks on cells do nothing.
            DataGridView theDgv = sender as DataGridView;
            var hitTest = theDgv.HitTest(e.X, e.Y);

            if (e.Button == MouseButtons.Right && hitTest.Type == DataGridViewHitTestType.ColumnHeader)
            {
                MakeInputColumnPopup(hitTest.ColumnIndex).Show(theDgv, new Point(e.X, e.Y));
            }
        }

        /// <summary>
        /// For an unmapped input column, lists every preview column not yet targeted, each item
        /// tagged input index,preview index for MapColumn_Click. For a mapped column, offers a
        /// single Unmap item tagged with the input index.
        /// </summary>
        public ContextMenu MakeInputColumnPopup(int hitColumnIndex)
        {
            ContextMenu theMenu = new ContextMenu();
            if (Mappings[hitColumnIndex] == -1)
            {
                foreach (DataGridViewColumn aColumn in dgvPreview.Columns)
                {
                    // check that the preview/export/destination column is currently not mapped
                    if (!Mappings.Contains(aColumn.Index))
                    {
                        MenuItem aMenuItem = new MenuItem("Map to " + aColumn.Name);
                        aMenuItem.Tag = string.Format("{0},{1}",
                            hitColumnIndex, aColumn.Index);
                        aMenuItem.Click += new EventHandler(MapColumn_Click);
                        theMenu.MenuItems.Add(aMenuItem);
                    }
                }
            }
            else // the column is already mapped, allow unmapping
            {
                MenuItem unmapMenuItem = new MenuItem("Unmap");
                unmapMenuItem.Tag = string.Format("{0}", hitColumnIndex);
                unmapMenuItem.Click += new EventHandler(UnmapInputColumn_Click);
                theMenu.MenuItems.Add(unmapMenuItem);
            }

            return theMenu;
        }

        private void dgvPreview_MouseClick(object sender, MouseEventArgs e)
        {
            DataGridView dgv = sender as DataGridView;
            var hitTest = dgv.HitTest(e.X, e.Y);

            if (e.Button == MouseButtons.Right && hitTest.Type == DataGridViewHitTestType.ColumnHeader)
            {
                MakePreviewColumnPopup(hitTest.ColumnIndex).Show(dgv, new Point(e.X, e.Y));
            }
        }

        /// <summary>
        /// The same from the preview side. An untargeted preview column lists every unmapped input
        /// column, tagged preview index,input index; a targeted one offers Unmap tagged with the
        /// preview index.
        /// </summary>
        public ContextMenu MakePreviewColumnPopup(int hitColumnIndex)
        {
            ContextMenu theMenu = new ContextMenu();
            if (!Mappings.Contains(hitColumnIndex))
            {
                foreach (DataGridViewColumn aColumn in dgvInput.Columns)
                {
                    // check that the input/source column is currently not mapped
                    if (Mappings[aColumn.Index] == -1)
                    {
                        MenuItem aMenuItem = new MenuItem("Map to " + aColumn.Name);
                        aMenuItem.Tag = string.Format("{0},{1}",
                            hitColumnIndex, aColumn.Index);
                        aMenuItem.Click += new EventHandler(MapColumnToImport_Click);
                        theMenu.MenuItems.Add(aMenuItem);
                    }
                }
            }
            else // the column is already mapped, allow unmapping
            {
                MenuItem unmapMenuItem = new MenuItem("Unmap");
                unmapMenuItem.Tag = string.Format("{0}", hitColumnIndex);
                unmapMenuItem.Click += new EventHandler(UnmapColumn_Click);
                theMenu.MenuItems.Add(unmapMenuItem);
            }

            return theMenu;
        }

        /// <summary>
        /// The tag holds the input index, then the preview index, as written by
        /// MakeInputColumnPopup; the mapping is stored and the preview column is filled.
        /// </summary>
        private void MapColumn_Click(object sender, EventArgs e)
        {
            MenuItem button = sender as MenuItem;
            string csv = button.Tag.ToString();
            string[] strs = csv.Split(',');

            int sourceColumn = System.Convert.ToInt32(strs[0]);
            int destinationColumn = System.Convert.ToInt32(strs[1]);

            Mappings[sourceColumn] = destinationColumn;
            UpdateMapDisplay(sourceColumn);
        }

        private void MapColumnToImport_Click(object sender, EventArgs e)
        {
            MenuItem button = sender as MenuItem;
            string csv = button.Tag.ToString();
            string[] strs = csv.Split(',');

            // The tag is written as preview index then input index.
            int previewColumn = System.Convert.ToInt32(strs[0]);
            int inputColumn = System.Convert.ToInt32(strs[1]);

            Mappings[inputColumn] = previewColumn;
            UpdateMapDisplay(inputColumn);
        }


        /// <summary>
        /// Finds the input column that targets this preview column. IndexOf gives -1 when none
        /// does, and the preview column is blanked either way.
        /// </summary>
        private void UnmapColumn_Click(object sender, EventArgs e)
        {
            MenuItem button = sender as MenuItem;
            string strCol = button.Tag.ToString();

            int destinationColumn = System.Convert.ToInt32(strCol);
            int sourceColumn = Mappings.IndexOf(destinationColumn);
            if (sourceColumn > -1)
            {
                Mappings[sourceColumn] = -1;
            }
            ClearDisplay(destinationColumn);
        }

        /// <summary>
        /// Reads the preview target before clearing the entry, because ClearDisplay needs it
        /// afterwards.
        /// </summary>
        private void UnmapInputColumn_Click(object sender, EventArgs e)
        {
            MenuItem button = sender as MenuItem;
            string strCol = button.Tag.ToString();

            int sourceColumn = System.Convert.ToInt32(strCol);
            int destinationColumn = Mappings[sourceColumn];
            if (sourceColumn > -1)
            {
                Mappings[sourceColumn] = -1;
            }
            ClearDisplay(destinationColumn);
        }

        //
        //
        // UI helpers
        //
        //

        private void SetUI(int state)
        {
            // State 1 marks a running import by showing Cancel; state 0 restores Import. IsWorking
            // reads this caption, so the text is the form's only running flag.
            switch (state)
            {
                case 0:
                    btnImport.Text = "Import";
                    break;
                case 1:
                    btnImport.Text = "Cancel";
                    break;
            }
        }

        /// <summary>
        /// Only raises the flag; the worker stops at its next progress call, which can come up to
        /// 100 lines later.
        /// </summary>
        private void DoCancel()
        {
            DialogResult choice = MessageBox.Show(this, "Cancel Import", "Cancel",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (choice == DialogResult.Yes)
            {
                userCancel = true;
            }
        }

        /// <summary>
        /// Runs on the UI thread. Reads the mode, validates the mappings against the schema, asks
        /// the user to confirm the mode, then starts the worker with this form as its argument.
        /// </summary>
        private void DoImport()
        {
            // The mode is read before IsOkToStart because the primary key and required field
            // checks depend on it.
            UpdateImportMode();
            string confirmMessage = "";
            // MapIndexToMode always returns one of the four modes, so the empty fallback is not
            // reached through the combo.
            string confirmMessageText =
                m_ImportMode == CsvImportMode.Replace ? CONFIRM_REPLACE :
                m_ImportMode == CsvImportMode.Merge ? CONFIRM_MERGE :
                m_ImportMode == CsvImportMode.UpdateOnly ? CONFIRM_UPDATE :
                m_ImportMode == CsvImportMode.AppendOnly ? CONFIRM_APPEND : "";


            string message;

            if (!IsOkToStart(out message))
            {
                MessageBox.Show(this, message, "Cannot proceed",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            confirmMessage = string.Format("Please read the description of the import operation and " +
                "confirm that is is suitable:\r\n\r\n{0}\r\n\r\nProceed with import. " +
                "Press No to select a different import mode", string.Format(confirmMessageText, TableName));

            // Answering No returns to the form with the mappings intact, so another mode can be
            // chosen.
            if (MessageBox.Show(this, confirmMessage, "Comfirm import",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
            {
                return;
            }

            // The static DoImport overload receives the form as an object and reaches Mappings,
            // Database and the other members through it.
            importWorkerThread = new Thread(new ParameterizedThreadStart(ImportCsvForm.DoImport));
            importWorkerThread.IsBackground = true;
            SetUI(1);
            // d and userCancel are set before Start, because the worker invokes d both for
            // progress and for errors.
            d = new ProgDelegate(Progress);
            userCancel = false;
            importWorkerThread.Start(this);
        }

        /// <summary>
        /// Returns false with the first problem found, in this order: no primary key outside
        /// Replace mode, a mapped required field whose column has empty cells, nothing mapped, an
        /// unmapped key field, unmapped required fields outside UpdateOnly, and finally the table
        /// probe.
        /// </summary>
        private bool IsOkToStart(out string message)
        {
            message = "OK";

            // check that at least one column is selected for import
            bool isMappedForImport = false;

            // Key fields go into one list; other fields that reject nulls and have no default go
            // into the required list. Both lists shrink as mapped fields are found, so whatever
            // remains is unmapped.
            FieldInfo[] theSchema = Database.GetSchema(TableName);
            List<string> thePrimaryFields = new List<string>();
            List<string> theNonNullOrDefaultFields = new List<string>();
            foreach (FieldInfo info in theSchema)
            {
                if (info.IsPKey)
                {
                    thePrimaryFields.Add(info.Name);
                }
                else if (!info.AllowsNulls && !info.HasDefault)
                {
                    theNonNullOrDefaultFields.Add(info.Name);
                }
            }

            // Example: a table with no primary key passes this check only in Replace mode.
            if (thePrimaryFields.Count == 0 && m_ImportMode != CsvImportMode.Replace)
            {
                message = string.Format("You have selected an import mode that requires the target table to possess " +
                    "a primary key. However table {0} does not have " +
                    "a primary key. The only data import option available for {0} is replacement, where " +
                    "the current data is deleted and replaced with data from the CSV file. " +
                    "Please adjust the import mode to Replace or cancel the operation.",
                    TableName);
                return false;
            }

            for (int imi = 0; imi < Mappings.Count; imi++)
            {
                int mappingFieldIndex = Mappings[imi];
                if (mappingFieldIndex != -1)
                {
                    // The preview index doubles as the schema position here.
                    string fieldName = theSchema[mappingFieldIndex].Name;
                    isMappedForImport = true;
                    thePrimaryFields.Remove(fieldName);
                    // Only required non-key fields are tested for empty cells, and
                    // hasNullsInImportData sees only the preview lines, not the rest of the file.
                    if (theNonNullOrDefaultFields.IndexOf(fieldName) != -1
                        && hasNullsInImportData(imi))
                    {
                        message = string.Format("Field [ {0} ] does not allow nulls, but is mapped to a column \n" +
                            "in the import file that contains empty values. This will cause \nthe import to fail. ", fieldName);
                        return false;
                    }
                    theNonNullOrDefaultFields.Remove(fieldName);
                }
            }

            if (!isMappedForImport)
            {
                message = "Please map at least one input column before importing CSV data";
                return false;
            }

            // We cannot be sure that destination table contains a primary key. If it does NOT
            // you cannot use an UPDATE query for updating and importing to the same time on a particular
            // row by its primary key (which does not exist). This leads to the situation that a user
            // CANNOT conduct an UPDATE operation on a table unless it has a primary key
            // because we cannot uniquely indentify a row to update.
            // Any field not assigned a value BUT flagged as 
            // not null or not having a default value will cause an insert or update to fail

            if (thePrimaryFields.Count > 0)
            {
                message = string.Format("You need to map Primay key field(s) {0} or the import will fail",
                    string.Join(", ", thePrimaryFields.ToArray()));
                return false;

            }

            // Example: with key Id, required Name and only Id mapped, Merge, Append and Replace
            // are refused with Name in the message, while UpdateOnly passes.
            if (theNonNullOrDefaultFields.Count > 0 // some fields are not mapped, don't allow nulls, so don't let this continue
                && m_ImportMode != CsvImportMode.UpdateOnly) // only a concern for insert or replace
            {
                string template = "You need to map field(s): {0} or the import will fail. A field\n" +
                    "that does not allow nulls and has no default will cause an insert\n" +
                    "to fail if it is not included. To remedy this either:\n" +
                    "  a. Map the field(s): {0} to import data or \n  b. Switch import mode to Update only\n" +
                    "whichever seems more suitable";

                message = string.Format(template, string.Join(", ", theNonNullOrDefaultFields.ToArray()));
                return false;
            }
            // A final probe of the table; its exception text becomes the message.
            if (!ConnectionAndRowCountCheckOk(TableName, out message))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Scans the input grid's table, which holds only the preview lines; an empty string counts
        /// as a null.
        /// </summary>
        private bool hasNullsInImportData(int importCol)
        {
            DataTable theImportTable = dgvInput.DataSource as DataTable;
            foreach (DataRow dr in theImportTable.Rows)
            {
                if (dr[importCol].ToString().Length == 0) return true;
            }
            return false; // no nulls found.
        }

        /// <summary>
        /// Calls CountRows and discards the count; only whether it throws matters, and the
        /// exception message becomes the out message.
        /// </summary>
        private bool ConnectionAndRowCountCheckOk(string tableName, out string message)
        {
            message = "OK";
            try
            {
                Database.CountRows(TableName, "");
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Worker body, run on a background thread with the form as its argument. It prepares the
        /// staging table, streams the file through the CSV parser into the transfer table, and
        /// flushes that table to the database in batches. It then asks the database to apply the
        /// staged data to the target in the chosen mode. UI updates go through Invoke with the
        /// form's delegate. After the try and catch, CreateStagingTable is called again with false,
        /// on success, cancel and caught error alike.
        /// </summary>
        public static void DoImport(object caller)
        {
            ImportCsvForm me = caller as ImportCsvForm;

            // States sent to Progress: 1 while reading, 2 when cancelled, 0 when finished, -1 on
            // error.
            int progState = 1; // operation state - see Progress Delegate for behaviour
            bool stagingColumnTypesAreAllStrings = true;
            // The flush threshold counts characters of line text, not rows or bytes: about ten
            // million characters are batched before each PopulateTable.
            int bigTableFlushFactor = 10000000;
            StreamReader theStreamReader = null;

            try
            {

                // create staging table, populate it, allowing schema check to detect dodgy column mappings
                // Don't create a unique inde because the staging table widens the data first (e.g. everything is a string)
                me.Database.CreateStagingTable(me.TableName, stagingColumnTypesAreAllStrings, true);

                // The file length in bytes is the progress maximum, while the step counts
                // characters without line breaks, so the bar is an estimate.
                long inputFileSize = new FileInfo(me.InputCsvFile).Length;


                // transfer table has SAME columns as staging table
                // to simplify the logic and minimise errors
                // we add only the mapped columns, but copy values for all mapped columns
                DataTable transferTable = me.Database.CreateTransferTable(me.TableName);


                // Make DataColumn array of columnmappings
                // comne from me.Mappings
                int[] theColumnMappings = me.Mappings.ToArray();

                me.Database.GetSchema(me.TableName);

                // The file is read with the encoding GetFileEncoding chose for the preview.
                theStreamReader = new StreamReader(me.InputCsvFile, GetFileEncoding(me.InputCsvFile));
                Csv.CsvReader csv = new Csv.CsvReader();
                csv.FieldPadding = false;
                string line;
                bool validLine = false;
                // The first valid line is dropped when the header box is ticked; an invalid line
                // never counts as the header.
                bool skipHeaderRow = me.HasHeader;
                int offset = 0;
                int updateInterval = 100;
                int theLoopCount = 0;
                int progressAccumulator = 0;

                while ((line = theStreamReader.ReadLine()) != null)
                {
                    // Rejected lines add no row but still count toward progress and toward the
                    // flush threshold.
                    validLine = csv.ParseCsvLine(line);
                    if (validLine)
                    {
                        if (skipHeaderRow)
                        {
                            skipHeaderRow = false;
                        }
                        else
                        {
                            string[] theLineData = csv.Data;
                            // DataTableHelpers.AddRow receives every parsed cell plus the mapping
                            // snapshot, which was copied once before the loop, so later menu
                            // changes do not affect this run.
                            DataTableHelpers.AddRow(transferTable, theLineData, theColumnMappings);
                        }
                    }
                    offset += line.Length;
                    progressAccumulator += line.Length;

                    if ((++theLoopCount % updateInterval) == 1)
                    {
                        // Invoke blocks until Progress finishes on the UI thread and returns its
                        // bool; true means the user confirmed cancel.
                        if ((bool)me.Invoke(me.d,
                            new object[] { "Read Csv file ...", offset, (int)inputFileSize, progState }))
                        {
                            progState = 2; // cancel
                            break;
                        }
                    }

                    // Writing the batch and clearing its rows keeps the in-memory transfer table
                    // bounded for large files.
                    if (progressAccumulator > bigTableFlushFactor)
                    {
                        me.Database.PopulateTable(me.TableName, transferTable, stagingColumnTypesAreAllStrings);
                        transferTable.Rows.Clear();
                        progressAccumulator = 0;
                    }

                } // while read file

                theStreamReader.Close();

                if (progState != 2) // cancel so we  do not do anything further
                {
                    // do a final flush - might have missed one
                    if (progressAccumulator > 0) //
                    {
                        // Writes the rows added since the last flush; the accumulator is zero only
                        // when no line was read after that flush.
                        me.Database.PopulateTable(me.TableName, transferTable, stagingColumnTypesAreAllStrings);
                    }

                    // Set before the final database step, so the closing report signals completion
                    // with state 0.
                    progState = 0;

                    // The names come from the transfer table's columns at the mapped positions, in
                    // input-column order.
                    string[] mappedFieldNames = GetMappedFields(theColumnMappings, transferTable);

                    // create final import query here - checks for existing rows by primary key
                    // with a UPDATE command. 
                    me.Database.UpdateFromStaging(me.TableName, mappedFieldNames, me.m_ImportMode);

                } // no issue, do final populate statement

                // notify
                me.Invoke(me.d,
                            new object[] { "Completed",
                            (progState == 2) ? 0 : (int)inputFileSize,
                            (int)inputFileSize,
                            progState });
            }
            catch (Exception ex)
            {
                // Any exception from the database calls or the parse lands here; the message
                // reaches the user through Progress with state -1 and a step of 0 out of 1.
                if (theStreamReader != null) theStreamReader.Close();
                progState = -1; // send cancel/error code to progress monitor
                me.Invoke(me.d,
                            new object[] { ex.GetType().ToString() + ": " + ex.Message, 0, 1, progState });
            }


            // do not drop table - dropping the staging table is a bad move, for it does not allow correction 
            // of column name errors, i.e., CSV file format problems.
            me.Database.CreateStagingTable(me.TableName, stagingColumnTypesAreAllStrings, 
                                    false);
        }

        /// <summary>
        /// Example: mappings {2, -1, 0} give the names of the table's columns 2 and 0, in that
        /// order; -1 entries are skipped.
        /// </summary>
        private static string[] GetMappedFields(int[] mappings, DataTable dt)
        {
            List<string> theFieldNames = new List<string>();
            foreach (int fieldMapping in mappings)
            {
                if (fieldMapping != -1)
                {
                    theFieldNames.Add(dt.Columns[fieldMapping].ColumnName);
                }
            }
            return theFieldNames.ToArray();
        }

        /// <summary>
        /// Runs on the UI thread through Invoke. Returns true only in state 1 after the user has
        /// confirmed cancel, which tells the worker to stop; every other case returns false.
        /// </summary>
        private bool Progress(string op, int step, int steps, int state)
        {
            // Maximum is set before Value because ProgressBar throws when Value falls outside
            // Minimum to Maximum.
            if (ImportProgress.Maximum != steps)
            {
                ImportProgress.Maximum = steps;
            }
            ImportProgress.Value = step;

            switch (state)
            {
                // An error restores the Import caption, so another attempt can be made.
                case -1:
                    MessageBox.Show(this, op, "Error in import",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    SetUI(0);
                    break;
                case 1:
                    if (userCancel)
                    {
                        MessageBox.Show(this, "Import Cancelled by user action", "Cancelled",
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        ImportProgress.Value = 0;
                        return true;
                    }
                    break;
                case 0:
                    // The caption is restored before Close, so IsWorking is false when FormClosing
                    // runs.
                    SetUI(0);
                    MessageBox.Show(this, "Import to " + TableName + " complete", "CSV Import",
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Close();
                    break;
                // The final report after the loop breaks on cancel arrives here; only the caption
                // is reset, since the message was already shown in state 1.
                case 2:
                    SetUI(0);
                    break;
            }
            return false;
        }

        /// <summary>
        /// True while the button shows Cancel: SetUI sets it at the start, and Progress resets it
        /// on completion, error or cancel.
        /// </summary>
        private bool IsWorking()
        {
            return btnImport.Text == "Cancel";
        }

        private void Form6_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only user-initiated closes are blocked while an import runs; closes for other
            // reasons proceed.
            if (e.CloseReason == CloseReason.UserClosing && IsWorking())
            {
                MessageBox.Show(this, CANT_CLOSE, "Cannot close right now",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Progress matches this signature; the bool result carries the cancel request back to the
        /// worker.
        /// </summary>
        private delegate bool ProgDelegate(string operation, int step, int steps, int state);
    }
}
