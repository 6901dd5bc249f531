/*
 * Adapts a ComboBox so that Value is the text of the selected item, falling back to free text when
 * the box's style allows typing.
 */
using System.Windows.Forms;

namespace SimpleEntry
{
    public class ComboEditControl : IEditControl
    {
        private ComboBox m_ComboBox;

        public ComboEditControl(ComboBox cb)
        {
            m_ComboBox = cb;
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
                return m_ComboBox;
            }
            set
            {
                // A control that is not a ComboBox leaves m_ComboBox null.
                m_ComboBox = value as ComboBox;
            }
        }

        #endregion

        /// <summary>
        /// Selects the first item whose text equals value exactly. If none matches, the editable
        /// styles take the raw text, while DropDownList keeps its current selection.
        /// </summary>
        private void SetSelection(string value)
        {
            for (int i = 0; i < m_ComboBox.Items.Count; ++i)
            {
                string item = m_ComboBox.Items[i].ToString();
                if (item == value) { m_ComboBox.SelectedIndex = i; return; }
            }
            if(m_ComboBox.DropDownStyle != ComboBoxStyle.DropDownList)
            {
                m_ComboBox.Text = value;
            }
        }

        private string Selected()
        {
            // With no item selected, DropDownList reads as empty and the editable styles return
            // whatever text is in the box.
            if (m_ComboBox.SelectedIndex == -1)
            {
                if (m_ComboBox.DropDownStyle != ComboBoxStyle.DropDownList)
                {
                    return m_ComboBox.Text;
                }
                return "";
            } 
            return m_ComboBox.Items[m_ComboBox.SelectedIndex].ToString();
        }
    }
}
