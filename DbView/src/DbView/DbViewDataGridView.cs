/*
 * Wraps a WinForms DataGridView around a bound DataTable, adding colouring of key columns and
 * rows, text and pattern filtering, and navigation between highlighted cells. BindDataTable must
 * run first: it wraps the table in a BindingSource, which GridDataTable, GetSelectedRow and
 * DecorateTable cast back out of DataSource. Modifiability and sort state come from a
 * DataTableExtraInfoManager built over the table, and MarkSortColumn writes the grid's sort back
 * through one. ApplyRegexFilter paints matching cells with the shared match colour, and
 * CountMarked and MoveCurrentSelection find marked cells by comparing each cell's back colour with
 * that colour.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace DbView
{
    internal class DbViewDataGridView : DataGridView
    {
        /// <summary>
        /// Modifiability of the bound table as found at bind time; SetModifiable cannot turn
        /// editing on while this is false.
        /// </summary>
        private bool m_Modifiable;
        /// <summary>
        /// Captured in the constructor so SetModifiable can put back the normal selection colour
        /// after edit mode has replaced it with Firebrick.
        /// </summary>
        private Color m_HoldSelectionBackColour;
        /// <summary>
        /// Highlight for pattern matches, and also the marker CountMarked and the move methods look
        /// for, so a cell counts as marked only while its style back colour is exactly this.
        /// </summary>
        private Color m_MatchColor = Color.FromArgb(255, 255, 96);

        public DbViewDataGridView() : base()
        {
            AutoSizeMaximumWidth=700;
            // A table whose rows times columns exceeds this is bound without trimming or column
            // autosizing, e.g. 1000 rows by 31 columns is 31000 cells, so it counts as big.
            BigTableCellCount = 30000;
            m_HoldSelectionBackColour = DefaultCellStyle.SelectionBackColor;
        }

        public int AutoSizeMaximumWidth { get; set; }

        public int BigTableCellCount { get; set; }

        public void BindDataTable(DataTable sourceTable, bool isModifiable)
        {
            // some kind of binding error occurs if old DataSource is not clered first
            DataSource = null;
            // A null table leaves the grid empty and keeps the previous modifiable flag.
            if (sourceTable == null)
            {
                return;
            }
            BindingSource srcbind = new BindingSource();
            bool isBigTable = (sourceTable.Rows.Count * sourceTable.Columns.Count) > BigTableCellCount;
            if (!isBigTable)
            {
                TrimData(sourceTable);
            }
            srcbind.DataSource = sourceTable;
            DataSource = srcbind;
            // The grid always starts read-only whatever isModifiable says; only SetModifiable
            // unlocks editing.
            ReadOnly = true;
            m_Modifiable = isModifiable;

            // overwrite suggested modifiability from table with more accurate
            // local information
            DataTableExtraInfoManager einfo = new DataTableExtraInfoManager(sourceTable);
            m_Modifiable = einfo.IsModifiable();

            if (isBigTable)
            {
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            }
            else
            {
                // Columns are first autosized to their content, then any wider than
                // AutoSizeMaximumWidth gets a fixed width, e.g. a column autosized to 900 pixels
                // is cut to 700.
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
                foreach (DataGridViewColumn dgvcol in this.Columns)
                {
                    if (dgvcol.Width > AutoSizeMaximumWidth)
                    {
                        dgvcol.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                        dgvcol.Width = AutoSizeMaximumWidth;
                    }
                }
            }
            foreach (DataColumn col in sourceTable.Columns)
            {
                // IsSorted gives -1 for descending and any other nonzero value for ascending; the
                // grid sorts on one column at a time, so if several columns report a sort the last
                // one wins.
                int srtype = einfo.IsSorted(col);
                if (srtype != 0)
                {
                    ListSortDirection srtdir = srtype == -1 ? ListSortDirection.Descending : ListSortDirection.Ascending;
                    Sort(Columns[col.ColumnName], srtdir);
                }
            }
        }

        public void UnBindDataTable()
        {
            DataSource = null;
        }

        /// <summary>
        /// A key that a KeyDown handler marked handled is not acted on by the grid, as on .NET;
        /// Mono's grid would act on it regardless (Return would move the cell down).
        /// </summary>
        protected override bool ProcessDataGridViewKey(KeyEventArgs e)
        {
            return e.Handled || base.ProcessDataGridViewKey(e);
        }

        /// <summary>
        /// Casts DataSource back to the BindingSource set by BindDataTable; null after
        /// UnBindDataTable or before any bind.
        /// </summary>
        public DataTable GridDataTable
        {
            get
            {
                BindingSource bs = (BindingSource) DataSource;
                return bs == null ? null : (DataTable) bs.DataSource;
            }
        }
        
        public string DataTableName
        {
            get
            {
                DataTable dt = GridDataTable;
                return dt == null ? null : dt.TableName;
            }
        }

        public bool Modifiable
        {
            get { return m_Modifiable; }
        }

        /// <summary>
        /// Row header width plus the widths of visible columns only, e.g. 40 + 100 + 250 = 390 for
        /// a header and two visible columns.
        /// </summary>
        public int DataGridWidth {
            get {
                int dgwidth = this.RowHeadersWidth;
                foreach (DataGridViewColumn col in Columns)
                {
                    if (col.Visible)
                    {
                        dgwidth += col.Width;
                    }
                }
                return dgwidth;
            }
        }

        /// <summary>
        /// Returns the current row's position in the source table's Rows, which differs from its
        /// grid position once the grid is sorted; 0 is also returned when there is no current row,
        /// no bound item, or no reference match.
        /// </summary>
        public int GetSelectedRow(out DataRow selectedRow)
        {
            DataGridViewRow curRow = CurrentRow;
            if (curRow == null)
            {
                selectedRow = null;
                return 0;
            }
            DataRowView bdata = (DataRowView)curRow.DataBoundItem;
            if (bdata == null)
            {
                selectedRow = null;
                return 0;
            } else {
                selectedRow = bdata.Row;
                BindingSource bs = (BindingSource)DataSource;
                DataTable srcTable = (DataTable)bs.DataSource;
                for (int i = 0; i < srcTable.Rows.Count; i++)
                {
                    // mysql GUI tools can generate instances that satisfy ==, as opposed to .Equals()
                    if (srcTable.Rows[i] == selectedRow)
                        return i;
                }
                return 0;
            }
        }

        public void SelectAllRows()
        {
            foreach(DataGridViewRow dgr in Rows)
            {
                dgr.Selected = true;
            }
        }

        /// <summary>
        /// Stores the grid's sort column and direction in the table's extra info and returns them
        /// as a signed name, e.g. "-Price" when descending and "+Price" when ascending; an unsorted
        /// grid gives an empty string.
        /// </summary>
        public string MarkSortColumn()
        {
            DataGridViewColumn sortedCol = SortedColumn;
            if (sortedCol == null)
            {
                return "";
            }
            DataTable data = GridDataTable;
            DataColumn dataCol = data.Columns[sortedCol.DataPropertyName];
            DataTableExtraInfoManager dmi = new DataTableExtraInfoManager(data);
            dmi.SetSorted(dataCol, SortOrder == SortOrder.Descending);
            return (SortOrder == SortOrder.Descending ? "-" : "+") + dataCol.ColumnName; 
        }

        public void ResizeRowsToSelectedRowHeight()
        {
            DataGridViewRow dgvr = CurrentRow;
            if (dgvr == null)
            {
                return;
            }
            // The current row's height becomes the height of every row.
            int dgvrHeight = dgvr.Height;
            SuspendLayout();
            // if no all rows are set to the same height, column autoresize and
            // vertical scrollbar appearance can enter unstable fluctuation
            DataGridViewAutoSizeColumnsMode oldAutoSizeMode = AutoSizeColumnsMode;
            this.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            foreach (DataGridViewRow dgv in Rows)
            {
                dgv.Height = dgvrHeight;
            }
            AutoSizeColumnsMode = oldAutoSizeMode;
            ResumeLayout();
        }

        /// <summary>
        /// Returns null when no cell is current; otherwise a snapshot of that cell.
        /// </summary>
        public GridCellInfo GetCurrentCell()
        {
            if (CurrentCell == null)
            {
                return null;
            }
            return new GridCellInfo(CurrentCell);
        }

        /// <summary>
        /// The bound table's modifiability caps the request, so asking for true on a non-modifiable
        /// table still leaves it read-only; the return value is the state actually applied.
        /// </summary>
        public bool SetModifiable(bool modifiable)
        {
            if (!Modifiable)
            {
                modifiable = false;
            }
            ReadOnly = !modifiable;
            AllowUserToAddRows = modifiable;
            AllowUserToDeleteRows = modifiable;
            // A Firebrick selection signals edit mode; read-only brings back the colour saved in
            // the constructor.
            DefaultCellStyle.SelectionBackColor = modifiable ? Color.Firebrick : m_HoldSelectionBackColour;
            return modifiable;
        }

        /// <summary>
        /// Colours key columns with priority primary, foreign, lookup, then indexed, matching grid
        /// columns to table columns by header text, then sets row fore colours from the table's
        /// extra info.
        /// </summary>
        public void DecorateTable(bool fixPkeys, bool colourKeys)
        {
            DataTableExtraInfoManager dmi = new DataTableExtraInfoManager(GridDataTable);
            int frozenColumnRow = -1;
            int columnCount = 0;
            foreach (DataGridViewColumn dgcol in Columns)
            {
                string label = dgcol.HeaderText;
                DataColumn dbcol = GridDataTable.Columns[label];
                if (dbcol != null)
                {
                    if (dmi.IsPkey(dbcol))
                    {
                        dgcol.DefaultCellStyle.BackColor = Color.Bisque;
                        // Only primary-key columns in an unbroken run from the first matched
                        // column are frozen: keys at positions 0 and 1 freeze, but a key at 3
                        // after a plain column at 2 does not.
                        if (columnCount == (frozenColumnRow + 1))
                        {
                            dgcol.Frozen = true;
                            frozenColumnRow++;
                        }
                    } else if (dmi.IsFkey(dbcol)) {
                        dgcol.DefaultCellStyle.BackColor = Color.Tan;
                    } else if (!string.IsNullOrEmpty(dmi.GetLookupKeyField(dbcol))) {
                        dgcol.DefaultCellStyle.BackColor = Color.LightSkyBlue;
                    } else if (dmi.IsIndexed(dbcol)) {
                        dgcol.DefaultCellStyle.BackColor = Color.PaleGoldenrod;
                    }
                    columnCount++;
                }
            }
            string[] colours = dmi.GetRowColours();
            if (colours.GetLength(0) > 0)
            {
                // Maps each source-table row index to its grid position, because the colour lists
                // name table rows while sorting may reorder the grid.
                Dictionary<int, int> rowMap = new Dictionary<int, int>();
                int dgrowcount = 0;
                int dbrowindex = 0;
                foreach (DataGridViewRow dgrow in Rows)
                {
                    DataRowView dbdata = dgrow.DataBoundItem as DataRowView;
                    DataRow dbrow = dbdata.Row;
                    dbrowindex = dbrow.Table.Rows.IndexOf(dbrow);
                    rowMap.Add(dbrowindex, dgrowcount);
                    dgrowcount++;
                }
                foreach (string colour in colours)
                {
                    Color rowColour = Color.FromName(colour);
                    // Rows coloured Blue are also compared cell by cell with the grid row right
                    // after them.
                    bool rowsDouble = rowColour == Color.Blue;
                    int[] dgjrows = dmi.GetColourRows(colour);
                    foreach (int dgjrow in dgjrows)
                    {
                        if (rowMap.ContainsKey(dgjrow))
                        {
                            int dgirow = rowMap[dgjrow];
                            Rows[dgirow].DefaultCellStyle.ForeColor = rowColour;
                            // The last grid row has no following row to compare with.
                            if ( rowsDouble && (dgirow < Rows.Count - 1) )
                            {
                                ColourCellDiffs(Rows[dgirow], Rows[dgirow + 1]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks cells that differ between a row and the row after it; rows with fewer than four
        /// cells are left alone.
        /// </summary>
        private void ColourCellDiffs(DataGridViewRow srcData, DataGridViewRow tgtData)
        {
            if (srcData.Cells.Count < 4)
            {
                return;
            }
            // Starts at column 1, so the first column never takes part in the comparison.
            for (int col = 1; col < srcData.Cells.Count; col++)
            {
                object src = srcData.Cells[col].Value;
                object tgt = tgtData.Cells[col].Value;
                if ( !(src.Equals(tgt)) )
                {
                    // An empty source cell shows the target as LightCoral; otherwise the source is
                    // LawnGreen when the target is empty and LightBlue when both hold different
                    // values, and the other side is greyed.
                    if (IsEmpty(src))
                    {
                        tgtData.Cells[col].Style.BackColor = Color.LightCoral;
                        srcData.Cells[col].Style.BackColor = Color.LightGray;
                    } else {
                        srcData.Cells[col].Style.BackColor = IsEmpty(tgt) ? Color.LawnGreen : Color.LightBlue;
                        tgtData.Cells[col].Style.BackColor = Color.LightGray;
                    }
                }
            }
        }

        private bool IsEmpty(Object o)
        {
            return o.ToString().Length == 0;
        }

        /// <summary>
        /// Trims only string values longer than their column's name that end in a space, e.g. in
        /// column "Name" the value "Bob   " (6 chars) becomes "Bob", while "ab " (3 chars) stays;
        /// Trim also strips leading whitespace.
        /// </summary>
        public void TrimData(DataTable dt)
        {
            foreach (DataColumn col in dt.Columns)
            {
                if (col.DataType == typeof(string))
                {
                    int collen = col.ColumnName.Length;
                    foreach (DataRow row in dt.Rows)
                    {
                        string dat = row[col].ToString();
                        if (dat.Length > collen)
                        {
                            if (dat[(dat.Length - 1)] == ' ')
                            {
                                row[col] = row[col].ToString().Trim();
                            }
                        }
                    }
                }
            }
            // Accepts the trimmed values so they are not left as pending row changes.
            dt.AcceptChanges();
        }

        /// <summary>
        /// Shows only rows where some cell contains the text, ignoring case through upper-casing
        /// both sides.
        /// </summary>
        public void ApplyFilter(string filterString)
        {
            CurrentCell = null;  // because otherwise CurrentCell can stay invisible
            string searchFor = filterString.ToUpper();
            foreach (DataGridViewRow dgvr in Rows)
            {
                // The new-row line of an editable grid holds no values and cannot be hidden.
                if (dgvr.IsNewRow) continue;
                // An empty filter shows every row.
                bool visible = searchFor.Length == 0;
                if (!visible)
                {
                    foreach (DataGridViewCell cell in dgvr.Cells)
                    {
                        string searchIn = cell.Value.ToString().ToUpper();
                        if (searchIn.IndexOf(searchFor) != -1)
                        {
                            visible = true;
                            break;
                        }
                    }
                }
                dgvr.Visible = visible;
            }
        }

        /// <summary>
        /// Paints cells matching the pattern with the match colour and resets every other cell to
        /// its column's default colour; a pattern shorter than minEffectivePatternLength counts as
        /// empty, which clears all highlights.
        /// </summary>
        public void ApplyRegexFilter(string patternIn, int minEffectivePatternLength)
        {
            string searchFor = patternIn.Length < minEffectivePatternLength ? "" : patternIn;
            Color matchColour = m_MatchColor;
            SimpleRegex searchPattern = new SimpleRegex(searchFor);
            bool noMatchYet = true;
            bool appliedColours = false;
            foreach (DataGridViewRow gridRow in Rows)
            {
                foreach (DataGridViewCell gridCell in gridRow.Cells)
                {
                    // Each cell starts from its column's default colour, so highlights from the
                    // previous pattern are removed.
                    Color cellBackColour = gridCell.OwningColumn.DefaultCellStyle.BackColor;
                    if (searchFor.Length > 0)
                    {
                        String searchIn = Convert.ToString(gridCell.Value);
                        if (searchPattern.IsMatch(searchIn))
                        {
                            cellBackColour = matchColour;
                            if (noMatchYet)
                            {
                                // The first match in row order is scrolled into view and made
                                // current.
                                FirstDisplayedScrollingRowIndex = gridCell.OwningRow.Index;
                                CurrentCell = gridCell;
                                noMatchYet = false;
                            }
                        }
                    }
                    // Only cells whose colour changes are written, and any change is noted.
                    if (gridCell.Style.BackColor != cellBackColour)
                    {
                        gridCell.Style.BackColor = cellBackColour;
                        appliedColours = true;
                    }
                }
            }
            // With no match but changed colours, e.g. after clearing old highlights, the view goes
            // back to the top-left cell.
            if (noMatchYet && RowCount > 0)
            {
                if (appliedColours)
                {
                    FirstDisplayedScrollingRowIndex = 0;
                    CurrentCell = Rows[0].Cells[0];
                }
            }
        }

        /// <summary>
        /// Counts cells that still carry the match colour, i.e. the matches of the last
        /// ApplyRegexFilter.
        /// </summary>
        internal int CountMarked()
        {
            int num = 0;
            foreach (DataGridViewRow dgvr in Rows)
            {
                foreach (DataGridViewCell cell in dgvr.Cells)
                {
                    if (cell.Style.BackColor == m_MatchColor)
                    {
                        num += 1;
                    }
                }
            }
            return num;
        }

        /// <summary>
        /// Negative direction searches backward; zero or positive searches forward.
        /// </summary>
        public void MoveCurrentSelection(int direction)
        {
            if (direction < 0)
            {
                MoveCurrentToPreviousSelection();
                return;
            }
            MoveCurrentToNextSelection();
        }

        /// <summary>
        /// Pass one scans from the cell after the current one to the end; pass two wraps to row 0
        /// and stops after the start row, e.g. starting at row 5 column 2 it scans row 5 from
        /// column 3, rows 6 onward, then rows 0 to 5.
        /// </summary>
        private void MoveCurrentToNextSelection()
        {
            int firstRow = this.CurrentCell == null ? 0 : this.CurrentCell.RowIndex;
            int firstCol = this.CurrentCell == null ? 0 : this.CurrentCell.ColumnIndex + 1;
            int lastRow = this.RowCount;
            for (int pass = 0; pass < 2; ++pass)
            {
                for (int rix = firstRow; rix < lastRow; ++rix)
                {
                    for (int cix = firstCol; cix < this.ColumnCount; ++cix)
                    {
                        if (this[cix, rix].Style.BackColor == m_MatchColor)
                        {
                            this.CurrentCell = this[cix, rix];
                            return;
                        }
                    }
                    firstCol = 0;
                }
                // Row bound for the wrapped pass includes the start row, so matches earlier in
                // that row are found.
                lastRow = firstRow + 1;
                firstRow = 0;
            }
        }

        /// <summary>
        /// Pass one scans left of the current cell and upward to row 0; pass two wraps to the last
        /// row and goes down to the start row; with no current cell it begins at the whole last
        /// row.
        /// </summary>
        private void MoveCurrentToPreviousSelection()
        {
            int firstRow = this.CurrentCell == null ? this.RowCount - 1 : this.CurrentCell.RowIndex;
            int firstCol = this.CurrentCell == null ? this.ColumnCount : this.CurrentCell.ColumnIndex;
            int lastRow = 0;
            for (int pass = 0; pass < 2; ++pass)
            {
                for (int rix = firstRow; rix >= lastRow; --rix)
                {
                    for (int cix = firstCol - 1; cix >= 0; --cix)
                    {
                        if (this[cix, rix].Style.BackColor == m_MatchColor)
                        {
                            this.CurrentCell = this[cix, rix];
                            return;
                        }
                    }
                    firstCol = this.ColumnCount;
                }
                // The wrapped pass stops at the start row inclusive, reaching matches to the right
                // of the current cell.
                lastRow = firstRow;
                firstRow = RowCount - 1;
            }
        }

    }
}
