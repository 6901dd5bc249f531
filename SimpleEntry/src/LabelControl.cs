/*
 * Exposes a Label's Text as the string value, so a binding can show data in a control the user
 * cannot type into. Reading it back returns whatever was last written.
 */
using System.Windows.Forms;

namespace SimpleEntry
{
    public class LabelControl : IEditControl
    {
        private Label m_Lbl;

        public LabelControl(Label lbl)
        {
            m_Lbl = lbl;
        }

        #region IEditControl Members

        public string Value
        {
            get
            {
                return m_Lbl.Text;
            }
            set
            {
                m_Lbl.Text = value;

            }
        }

        public Control FormControl
        {
            get
            {
                return m_Lbl;
            }
            set
            {
                // A control that is not a Label leaves m_Lbl null.
                m_Lbl = value as Label;
            }
        }

        #endregion
    }
}
