using System;


namespace DbView
{
    /// <summary>
    /// DbViewState acts as a light weight connection to display a certain set of data
    /// in the view grid.  It is truely stateless as it is only a memento for the 
    /// view layer to use.  By keeping a track of the history of states, the application 
    /// can go back and forth in the history of view states and can also redo a given view 
    /// name, type of view, connection, and whatever filter was in place at the time.
    /// </summary>
    class DbViewState
    {
        /// <summary>
        /// Scroll position of the view. It is not part of equality, so revisiting a view at another
        /// row still matches.
        /// </summary>
        private int rowIndex;
        /// <summary>
        /// Zero-based stack position set by StateFromMemoString. It is also excluded from equality.
        /// </summary>
        private int sequence;
        
        /// <summary>
        /// Stored as text and translated into a Command on every read.
        /// </summary>
        private string command = "";
        private string connectionTag = "";
        private string filter = "";
        private string viewDefinitionName = "";

        public DbViewState(string command, string connectionTag, string filter,
            string viewDefName, int rowIndex)
        {
            this.command = command;
            this.connectionTag = connectionTag;
            this.filter = filter;
            this.viewDefinitionName = viewDefName;
            this.rowIndex = rowIndex;
        }

        public Command Command
        {
            get { return DbView.Command.Translate(command); }
        }

        public string ConnectionTag
        {
            get { return connectionTag; }
        }

        public string Filter
        {
            get { return filter; }
        }

        public string ViewDefName
        {
            get { return viewDefinitionName; }
        }
        public int RowIndex
        {
            get { return this.rowIndex; }
            set { this.rowIndex = value; }
        }

        public int Sequence
        {
            get { return sequence; }
            set { this.sequence = value; }
        }

        /// <summary>
        /// Built from the fields that Equals compares, with an empty view name read as the
        /// command's text as Equals reads it. RowIndex and Sequence are left out.
        /// </summary>
        public override int GetHashCode()
        {
            return String.Format("{0}{1}{2}{3}", Command, ConnectionTag, Filter, ViewDefName.Length == 0 ? Command.ToString() : ViewDefName).GetHashCode();
        }

        public override bool Equals(object other)
        {
            bool returnValue = false;

            if (other is DbViewState)
            {
                DbViewState that = (DbViewState)other;
                returnValue = this.InternalEquals(that);
            }

            return returnValue;
        }

        private bool InternalEquals(DbViewState that)
        {
            return this.Command.IsSameAs(that.Command, true)
                && this.ConnectionTag == that.ConnectionTag
                && this.Filter == that.Filter
                && this.CommandViewNameIsEqual(that);
        }

        /// <summary>
        /// An empty view name stands for the command itself. So a state without a view name equals
        /// one whose view name is the command's text.
        /// </summary>
        private bool CommandViewNameIsEqual(DbViewState that)
        {
            string thisViewOrCmd = ViewDefName.Length == 0 ? this.Command.ToString() : this.ViewDefName;
            string thatViewOrCmd = that.ViewDefName.Length == 0 ? that.Command.ToString() : that.ViewDefName;

            return thisViewOrCmd == thatViewOrCmd;
        }
    }
}
