/*
 * Shows the display column of a code table in a ListBox or ComboBox, while Value reads and writes
 * the matching code column. The constructor adds one item per table row in row order, so item
 * index i stands for row i. The getter and setter rely on that pairing: they look up codes by
 * index through ItemAt and select items by index. The protected virtual helpers dispatch on
 * whether the control is a ListBox or a ComboBox, and subclasses can override them.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace SimpleEntry
{
    public class CodeListControl : IEditControl
    {
        public CodeListControl(Control control, DataTable CodeListTable, int codeIndex, int displayIndex)
        {
            // The type check is exact, so classes derived from ListBox or ComboBox are rejected.
            if (control.GetType() != typeof(ListBox) && control.GetType() != typeof(ComboBox))
                throw new Exception(string.Format("{0} is not a valid control to use to initialise a CodeListControl",
                    control.GetType()));
            m_Control = control;
            m_CodeList = CodeListTable;
            m_CodeCol = codeIndex;
            m_DisplayCol = displayIndex;
            // The index-to-row pairing assumes the control starts with no items, since rows are
            // appended after any items already there.
            PopulateControl();
        }

        Control m_Control;
        DataTable m_CodeList;
        int m_CodeCol;
        int m_DisplayCol;

        #region IEditControl Members

        public string Value
        {
            get { return Selected(); }
            set { SetSelection(value); }
        }

        public Control FormControl
        {
            get { return m_Control; }
            // The setter does not repeat the constructor's type check. A different control type is
            // only caught later by the helpers' InvalidCastException.
            set { m_Control = value; }
        }

        private void PopulateControl()
        {
            string display; 
            foreach (DataRow codeRow in m_CodeList.Rows)
            {
                display = codeRow[m_DisplayCol].ToString();
                AddItem(display);
            }
        }


        /// <summary>
        /// Scans the table codes in row order for an exact, case-sensitive match. An unknown code
        /// leaves the current selection unchanged.
        /// </summary>
        private void SetSelection(string value)
        {
            for (int i = 0; i < ItemCount(); ++i)
            {
                string code = ItemAt(i);
                if (code == value) { Select(i); return; }
            }
        }

        /// <summary>
        /// With no selection, Value reads as an empty string.
        /// </summary>
        private string Selected()
        {
            int idx = SelectedIndex();
            if (idx == -1)
            {
                return "";
            }
            return ItemAt(idx);
        }

        #endregion

        /// <summary>
        /// Counts table rows, not control items. The two agree while the control holds only what
        /// PopulateControl added.
        /// </summary>
        protected virtual int ItemCount()
        {
            return m_CodeList.Rows.Count;
        }


        protected virtual string ItemAt(int idx)
        {
            DataRow dr = m_CodeList.Rows[idx];
            // A DBNull code reads as an empty string through ToString.
            return dr[m_CodeCol].ToString();
        }

        protected virtual int SelectedIndex()
        {
            ListBox lb = m_Control as ListBox;
            if (lb != null)
                return lb.SelectedIndex;

            ComboBox cb = m_Control as ComboBox;
            if (cb != null) return cb.SelectedIndex;

            // Reached only when FormControl has been replaced by a control of another type, since
            // the constructor rejects those.
            throw new InvalidCastException(string.Format("{0} is not a valid control to use with a CodeListControl",
                m_Control.GetType()));
        }

        protected virtual void Select(int idx)
        {
            ListBox lb = m_Control as ListBox;
            if (lb != null) { lb.SelectedIndex = idx; return;}

            ComboBox cb = m_Control as ComboBox;
            if (cb != null) { cb.SelectedIndex = idx; return;}
            throw new InvalidCastException(string.Format("{0} is not a valid control to use with a CodeListControl",
                m_Control.GetType()));
        }

        protected virtual void AddItem(string s)
        {

            ListBox lb = m_Control as ListBox;
            if (lb != null) { lb.Items.Add(s); return;}

            ComboBox cb = m_Control as ComboBox;
            if (cb != null) { cb.Items.Add(s); return;}
            throw new InvalidCastException(string.Format("{0} is not a valid control to use with a CodeListControl",
                m_Control.GetType()));
        }
    }
}
