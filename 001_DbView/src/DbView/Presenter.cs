using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Windows.Forms;

using DbView.Resources;

namespace DbView
{
    /// <summary>
    /// The single instance is created once by the static initializer below, so every Presenter sees
    /// the same SearchList object.
    /// </summary>
    class PresenterSharedState
    {
        // The rules for this class (and the state it carries) are
        // (a) It is created once, and created when the first Presenter is created.
        // (b) It carries state that must be shared across Presenter instances that may, 
        //     at some moment, exist all at the same time.
        // (c) At any moment, if no instance of any Presenter was instantiated (and locally bound)
        //     this singleton must appear as empty as when it was created, first time around.
        // (d) Since the application is single threaded we don't worry about scripture concerning
        //     "synchronization issues".

        internal static PresenterSharedState instance
        {
            get { return _g; }
        }

        private List<string> m_SearchList;
        public List<string> SearchList { get { return m_SearchList; } }

        private PresenterSharedState()
        {
            // Starts empty; the list reference is never replaced, so callers may keep it, and
            // clearing it restores the original empty state.
            m_SearchList = new List<string>();
        }

        private static PresenterSharedState _g = new PresenterSharedState();

    }
    class EditState
    {
        public EditState(DataTable dt) { m_DataTable = dt; }
        private DataTable m_DataTable;
        public DataTable Data { get { return m_DataTable; } }
        /// <summary>
        /// True as soon as any row is Added, Modified or Deleted; a null table or a table with no
        /// rows reports not dirty.
        /// </summary>
        public bool Dirty
        {
            get
            {
                if (m_DataTable == null)
                {
                    return false;
                }
                foreach (DataRow dr in m_DataTable.Rows)
                {
                    // Deleted rows are still in Rows with a non-Unchanged state, so deletions
                    // count as unsaved changes too.
                    if (dr.RowState != DataRowState.Unchanged) { return true; }
                }
                return false;
            }
        }
    }
}
