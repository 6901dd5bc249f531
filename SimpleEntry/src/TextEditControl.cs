/*
 * Adapts a TextBox: the value is its Text, read and written with no conversion.
 */
using System.Windows.Forms;

namespace SimpleEntry
{
    public class TextEditControl : IEditControl
    {
        private TextBox m_TextBox;

        public TextEditControl(TextBox tb)
        {
            m_TextBox = tb;
        }
        #region IEditControl Members

        public string Value
        {
            get { return m_TextBox.Text; }
            set { m_TextBox.Text = value; }
        }

        public Control FormControl
        {
            get { return m_TextBox; }
            // A control that is not a TextBox leaves m_TextBox null.
            set { m_TextBox = value as TextBox; }
        }
        #endregion
    }
}
