/*
 * Adapts a ListBox so that Value is the text of the selected item.
 */
using System.Windows.Forms;

namespace SimpleEntry
{
    public class ListEditControl : IEditControl
    {
        private ListBox m_ListBox;

        public ListEditControl(ListBox lb)
        {
            m_ListBox = lb;
        }

        #region IEditControl Members

        public string Value
        {
            get
            {
               return Selected();
            }
            set
            {
                SetSelection(value);
            }
        }

        public Control FormControl
        {
            get
            {
                return m_ListBox;
            }
            set
            {
                // A control that is not a ListBox leaves m_ListBox null.
                m_ListBox = value as ListBox;
            }
        }

        #endregion

        /// <summary>
        /// Matches item text exactly and is case-sensitive. With no match, the current selection is
        /// kept, not cleared.
        /// </summary>
        private void SetSelection(string value)
        {
            for (int i = 0; i < m_ListBox.Items.Count; ++i)
            {
                string item = m_ListBox.Items[i].ToString();
                if (item == value) { m_ListBox.SelectedIndex = i; return;}
            }
        }

        private string Selected()
        {
            // With nothing selected, Value reads as empty text.
            if (m_ListBox.SelectedIndex == -1)
            {
                return "";
            } 
            return m_ListBox.Items[m_ListBox.SelectedIndex].ToString();
        }
    }
}
