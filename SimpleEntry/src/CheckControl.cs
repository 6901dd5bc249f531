/*
 * Adapts a CheckBox to the string-valued edit interface. It reads as TrueText or FalseText ("1"
 * and "0" by default) and accepts loosely written text when set.
 */
using System;
using System.Windows.Forms;

namespace SimpleEntry
{
    public class CheckControl : IEditControl
    {
        private CheckBox m_Chk;

        public CheckControl(CheckBox chk)
        {
            m_Chk = chk;
            TrueText = "1";
            FalseText = "0";
        }
        public CheckControl(CheckBox chk, string trueText, string falseText )
        {
            m_Chk = chk;
            TrueText = trueText;
            FalseText = falseText;
        }
        #region IEditControl Members

        public string Value
        {
            get
            {
                return m_Chk.Checked ? TrueText : FalseText;
            }
            set
            {
                // A null value throws here, on Trim.
                string v = value.Trim().ToUpper();
                
                // Matching against TrueText and FalseText ignores case and surrounding whitespace.
                // Any other text checks the box only if it starts with T, Y or 1. For example,
                // "yes" or "true" checks it, while "N", "" or "2" clears it.
                m_Chk.Checked = ( v == TrueText.Trim().ToUpper() || v == FalseText.Trim().ToUpper())
                                ? (v == TrueText.Trim().ToUpper())
                                : ((v.Length > 0) ? ((v[0] == 'T' || v[0] == 'Y' || v[0] == '1') ? true : false) : false);
            }
        }

        public Control FormControl
        {
            get
            {
                return m_Chk;
            }
            set
            {
                // A control that is not a CheckBox leaves m_Chk null.
                m_Chk = value as CheckBox;
            }
        }

        public string TrueText { get; set; }
        public string FalseText { get; set; }


        public void SetTrueFalseText(string trueText, string falseText)
        {
            TrueText = trueText;
            FalseText = falseText;
        }
        #endregion
    }
}
