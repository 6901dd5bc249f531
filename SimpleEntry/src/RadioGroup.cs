/*
 * Treats an array of radio buttons as one edit control. Its value is the string paired with the
 * checked button, by default that button's index as text ("0", "1" and so on). m_Controls and
 * m_Values are parallel arrays indexed by button position.
 */
using System;
using System.Windows.Forms;

namespace SimpleEntry
{
    public class RadioGroup : IEditControl
    {
        private RadioButton[] m_Controls;
        private string[] m_Values;

        public RadioGroup(RadioButton[] radioControls)
        {
            m_Controls = radioControls;
            m_Values = new string[m_Controls.GetLength(0)];
            for (int i = 0; i < m_Values.GetLength(0); ++i)
                m_Values[i] = i.ToString();
        }

        public RadioGroup(RadioButton[] radioControls, string[] values)
        {
            m_Controls = radioControls;
            // values needs at least as many entries as radioControls, since both Value accessors
            // index it by button position.
            m_Values = values;
        }

        #region IEditControl Members

        public string Value
        {
            get
            {
                for (int i = 0; i < m_Controls.GetLength(0); ++i)
                {
                    // The first checked button decides the value. If no button is checked, it
                    // reads as empty.
                    if (m_Controls[i].Checked) return m_Values[i];
                }
                return "";
            }
            set
            {
                // Matching ignores case and surrounding whitespace. Every button is assigned, so
                // text that matches no value unchecks them all.
                string v = value.Trim().ToUpper();

                for (int i = 0; i < m_Controls.GetLength(0); ++i)
                {
                    bool isChecked = m_Values[i].Trim().ToUpper() == v;
                    m_Controls[i].Checked = isChecked;
                }
            }
        }

        public Control FormControl
        {
            get
            {
                // The first button stands for the whole group, so focus hooks and control lookup
                // in EntryBindings see only that button.
                return m_Controls[0];
            }
            set
            {
                m_Controls[0] = value as RadioButton;
            }
        }

        #endregion
    }
}
