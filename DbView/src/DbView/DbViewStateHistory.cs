/*
 * Wraps a History of DbViewState objects to give the view layer back navigation, a list of memo
 * strings for the navigable stack, and a DataTable of every visited state. Memo strings start with
 * a 1-based stack position and a colon, and table rows carry a 1-based visit-order id.
 * StateFromMemoString and StateFromHistoryRow read those numbers back to find the stored state.
 * UpdateRowIndex writes a grid row into the current stack entry when the command matches.
 */
using System;
using System.Collections.Generic;
using System.Data;


namespace DbView
{
    /// <summary>
    /// DbViewStateHistory is a class which composes a generic history class and adds
    /// specific functionality for the database view.  The history contains a collection
    /// of DbViewState classes.  The DbViewState class is a lightweight state holder which
    /// can describe all the attributes of a given view query.
    /// DbViewStateHistory can convert its collection of DbViewState items into a datatable.
    /// </summary>
    class DbViewStateHistory
    {
        /// <summary>
        /// Moves one entry toward older states and returns it. If the last recorded state was
        /// unwanted, or the stack is already at its oldest entry, the current entry is returned
        /// instead.
        /// </summary>
        public DbViewState NavigateBack(bool uselessParam)
        {
            return this.history.Back();
        }

        public bool IsEmpty
        {
            get { return this.history.IsEmpty; }
        }

        /// <summary>
        /// An unwanted state is kept in the history list, so it appears in the table, but it is not
        /// put on the navigable stack.
        /// </summary>
        public void Add(DbViewState state, bool isWanted)
        {
            this.history.UpdateHistory(state, isWanted);
        }

        public DataTable GetHistory()
        {
            return this.MakeHistoryTable();
        }

        /// <summary>
        /// For example, a memo "3:..." selects stack index 2. StateFromMemoString stores that index
        /// in Sequence, and NavigateTo makes it the current entry.
        /// </summary>
        public DbViewState NavigateBackTo(string memo, bool uselessParam)
        {
            DbViewState state = StateFromMemoString(memo);
            this.history.NavigateTo(state.Sequence);

            return state;
        }

        public DataTable MakeHistoryTable()
        {
            // Eight columns: an id, four state fields and up to three command parameters in P1 to
            // P3.
            DataTable table = DataTableHelpers.MakeDataTable("History", 
                "id|Connection|Type|View|Text|P1|P2|P3", "ISSSSSSS");

            // Rows follow visit order, so id 1 is the state returned most recently.
            // StateFromHistoryRowAlt reads this id back.
            for (int index = 0; index < this.history.Count(History<DbViewState>.IndexType.visitorder); index++)
            {
                DbViewState state = this.history.GetAt(index, History<DbViewState>.IndexType.visitorder);

                DataRow dr = table.NewRow();

                MakeHistorydataRow(state, dr);

                dr[0] = index + 1;
                table.Rows.Add(dr);
            }

            return DataTableHelpers.MakeSortedTable(table, "id", true);
        }

        private static void MakeHistorydataRow(DbViewState state, DataRow dr)
        {
            dr[1] = state.ConnectionTag;
            dr[2] = state.Command.ToString();
            // The View column is blank when the view name only repeats the command text, as in
            // MakeMemoString.
            dr[3] = state.ViewDefName == state.Command.ToString() ? "" : state.ViewDefName;
            dr[4] = state.Filter;

            int index = 5;
            // Parameters fill columns 5, 6 and 7. Index reaches 8, the column count, after the
            // third one, so any further parameters are dropped.
            foreach (string param in state.Command.GetParamInfo())
            {
                dr[index++] = param;
                if (index >= dr.ItemArray.GetLength(0))
                {
                    break;
                }
            }
        }

        public DbViewState StateFromHistoryRow(DataRow dr)
        {
            // The id column is used first. If it is not an integer, a state is rebuilt from the
            // text columns and matched against stored states; if nothing matches, the rebuilt
            // state is returned with row 0.
            DbViewState state = StateFromHistoryRowAlt(dr);
            if (state != null)
            {
                return state;
            }

            string connection = dr[1].ToString();
            string cmd = dr[2].ToString();
            string viewName = dr[3].ToString();
            string filter = dr[4].ToString();

            DbViewState testState = new DbViewState(cmd, connection, filter, viewName, 0);
            state = FindMatchingState(testState);
            if (state != null)
            {
                return state;
            }
            return testState;
        }

        private DbViewState StateFromHistoryRowAlt(DataRow dr)
        {
            int index;
            if (!Int32.TryParse(dr[0].ToString(), out index))
            {
                return null;
            }

            return this.history.GetAt(index - 1, History<DbViewState>.IndexType.visitorder);
        }

        private DbViewState FindMatchingState(DbViewState target)
        {
            // Equals ignores RowIndex and Sequence, so the first stored state with the same
            // command, connection, filter and view name is returned.
            foreach (DbViewState state in this.history.GetHistory())
            {
                if (state.Equals(target))
                {
                    return state;
                }
            }

            return null;
        }

        public void UpdateRowIndex(Command currentCommand, int indexValue)
        {
            if (this.history.IsEmpty)
            {
                return;
            }

            DbViewState state = this.history.GetAt(this.history.StackPointer, History<DbViewState>.IndexType.stack);

            // The row is stored only when the current entry has the same Cmd and, for TableData,
            // the same Name. This keeps a row from one table out of another table's entry.
            if (this.IsSameTypeOfCommand(state.Command, currentCommand))
            {
                state.RowIndex = indexValue;
            }
        }

        private bool IsSameTypeOfCommand(Command command, Command currentCommand)
        {
            if (command.Cmd != currentCommand.Cmd)
            {
                return false;
            }

            if (command.Cmd == Commands.Cmnd.TableData)
            {
                return (command.Name == currentCommand.Name);
            }
            return true;
        }

        public string[] GetHistoryMemoStrings(out int currentItem)
        {
            // currentItem is zero-based, while the memo numbers are 1-based.
            currentItem = this.history.StackPointer;
    
            List<string> returnValue = new List<string>();
            for ( int index = 0, count = this.history.Count(History<DbViewState>.IndexType.stack); index <count; index++)
            {
                returnValue.Add(this.MakeMemoString(this.history.GetAt(index, History<DbViewState>.IndexType.stack), index+1));
            }
            return returnValue.ToArray();
        }

        public DbViewState StateFromMemoString(string memoString)
        {
            // The memo must start with the number that MakeMemoString writes, followed by a colon.
            int index = memoString.IndexOf(":");
            string indexString = memoString.Substring(0, index);
            int seq = Convert.ToInt32(indexString);

            DbViewState state = this.history.GetAt(seq - 1, History<DbViewState>.IndexType.stack);
            // Sequence holds the zero-based stack index, which NavigateBackTo passes to
            // NavigateTo.
            state.Sequence = seq-1;
            return state;
        }

        private string MakeMemoString(DbViewState state, int stackIndex)
        {
            string type = state.Command.ToString() == state.ViewDefName ? "" : state.ViewDefName;
            string filter = state.Filter.Length > 0 ? "(" + state.Filter + ")" : "";
            // For example, stack index 2, connection db, command Tables, view Mine and filter x
            // give "2:db.Tables[Mine(x)]". If the view name repeats the command, the result is
            // "2:db.Tables(x)".
            string details = type.Length > 0 ? string.Format("[{0}{1}]", type, filter) : filter;

            return string.Format("{3}:{0}.{1}{2}", state.ConnectionTag, state.Command, details, stackIndex);
        }

        /// <summary>
        /// Owns every recorded state. GetAt returns the stored instances, so setting RowIndex or
        /// Sequence changes the history's own entries.
        /// </summary>
        History<DbViewState> history = new History<DbViewState>();
    }
}
