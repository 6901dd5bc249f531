/*
 * Manages the bindings of a form. Once bindings are added, SetControls pushes each data value into
 * its control and UpdateData pulls each control back into its data. DoValidation runs every
 * binding's ValidateInput and, only if all pass, an optional form-level FormValidation delegate;
 * failures are collected for the Error properties. Immediate validation hooks each control's Enter
 * event, so moving focus between bound controls validates the one left behind. A failure is
 * reported through a callback; otherwise the control's text is rewritten in the converter's
 * format. The control-keyed indexer finds the binding for that check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SimpleEntry
{
    public class EntryBindings
    {
        #region public  methods for defining bindings between data and control
        public void Add(Control editControl, object o, string name)
        { Add(editControl, o, name, new BaseValidater()); }

        public void Add(Control editControl, object o, string name, IValidater validater)
        {
            // The converter is later chosen from o's runtime type, so o must not be null.
            DataElement data = new DataElement(o, name);
            // Only the exact control types handled by MakeEditControl are accepted.
            IEditControl tbc = MakeEditControl(editControl);
            DataBindingList.Add(new EntryBinding(data, tbc, validater, null));
        }

        public void Add(IDataElement data, IEditControl control, IValidater validater, IConverter converter)
        {
            EntryBinding bind = new EntryBinding(data, control, validater, converter);
            DataBindingList.Add(bind);
        }
        public void Add(EntryBinding bind) { DataBindingList.Add(bind); }

        #endregion

        #region Data loading and retrieval
        public void SetControls()
        {
            foreach (EntryBinding bind in DataBindingList)
                bind.DataExchange(EntryBinding.BindingDirection.ToControl);
        }
        public void UpdateData() { 
            // Runs in insertion order. An exception from one binding stops the rest, leaving
            // earlier data already updated.
            foreach (EntryBinding bind in DataBindingList) 
                bind.DataExchange(EntryBinding.BindingDirection.FromControl);
        }

        public bool IsDirty()
        {
            bool dirty = false;
            foreach (EntryBinding bind in DataBindingList)
            {
                //compare incoming values rather than directly converted to catch typos
                string controlValue = bind.Control.Value;
                string errMsg;
                // The integer and date converters return null for unparseable text, which never
                // equals a stored value, so such text marks the form dirty.
                object formValue = bind.Converter.Parse(controlValue, out errMsg);
                // Equals is called on the stored value, so a null data value throws. A boxed int
                // matches only another boxed int. DBNull matches the DBNull that empty text parses
                // to. There is no early exit, so every binding is parsed.
                if (!bind.Data.Value.Equals(formValue))
                {
                    dirty = true;
                }
            }
            return dirty;
        }
        #endregion

        #region Validation

        /// <summary>
        /// Returns false to fail the form, naming the offending binding and the message to report.
        /// </summary>
        public delegate bool FormValidate(EntryBindings bindings, out EntryBinding errorBinding, out string errorMessage);
        public delegate void ImmediateValidationError(EntryBinding errorBinding);

        public enum OnInputError { Stop, Continue }
        public FormValidate FormValidation { get; set; }
        
        public bool DoValidation(OnInputError errorAction)
        {
            // Results of any earlier run are discarded, so after a full pass ErrorCount is zero.
            m_ErrorMessages.Clear();
            m_ErrorBindings.Clear();

            bool retval = true;
            foreach (EntryBinding bind in DataBindingList)
            {
                if (!bind.ValidateInput())
                {
                    m_ErrorMessages.Add(string.Format("Input Error in {0}\n\n{1}", bind.Data.Name, bind.GetLastError()));
                    m_ErrorBindings.Add(bind);
                    retval = false;
                    // Stop returns at the first failure, leaving exactly one error. Continue
                    // records one entry per failing binding.
                    if (errorAction == OnInputError.Stop)
                        return false;
                }
            }

            // The form-level check runs only when every binding passed, so it can rely on the
            // input being parseable.
            if (retval && FormValidation != null)
            {
                EntryBinding badBind;
                string badMsg;
                retval = FormValidation(this, out badBind, out badMsg);
                if (retval == false)
                {
                    m_ErrorMessages.Add(badMsg);
                    m_ErrorBindings.Add(badBind);
                }
            }

            return retval;
        }

        #endregion

        #region Immediate Validation

        public void SetImmediateValidation(ImmediateValidationError callback)
        {
            foreach (EntryBinding bind in DataBindingList)
            {
                // Only bindings present at this call are hooked; bindings added later get no
                // handler.
                bind.Control.FormControl.Enter += new EventHandler(gotFocus);
            }
            m_Callback = callback;
        }
        
        public void ClearImmediateValidation()
        {
            foreach (EntryBinding bind in DataBindingList)
            {
                // Removing the handler from each bound control is what stops gotFocus from being
                // called.
                bind.Control.FormControl.Enter -= gotFocus;
            }
            m_Callback = null;
        }

        #endregion


        public static IEditControl MakeEditControl(Control control)
        {
            // Matching is by exact type, so subclasses of these controls throw. RadioGroup and
            // CodeListControl are not built here and must be created directly and passed through
            // the IEditControl overload of Add.
            if (control.GetType() == typeof(TextBox)) return new TextEditControl(control as TextBox);
            else if (control.GetType() == typeof(Label)) return new LabelControl(control as Label);
            else if (control.GetType() == typeof(ComboBox)) return new ComboEditControl(control as ComboBox);
            else if (control.GetType() == typeof(ListBox)) return new ListEditControl(control as ListBox);
            else if (control.GetType() == typeof(CheckBox)) return new CheckControl(control as CheckBox);
            else throw new Exception(string.Format("Cant a control of type {0}" , control.GetType().ToString()));
        }

        #region members
        List<string> m_ErrorMessages = new List<string>();
       List<EntryBinding> m_ErrorBindings = new List<EntryBinding>();
    
        /// <summary>
        /// Meaningful only after a failed DoValidation. With no errors, the list indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string ErrorMessage {get{ return m_ErrorMessages[0];}}

        /// <summary>
        /// Returns whatever binding the first failure recorded, including what FormValidation
        /// supplied.
        /// </summary>
        public EntryBinding ErrorBinding { get { return m_ErrorBindings[0]; } }

        public int ErrorCount { get { return m_ErrorMessages.Count; } }

        public string[] ErrorMessages { get { return m_ErrorMessages.ToArray(); } }

        public EntryBinding[] ErrorBindings { get { return m_ErrorBindings.ToArray(); } }

        List<EntryBinding> DataBindingList = new List<EntryBinding>();

        public EntryBinding this[Control control] 
        {
            get
            {
                foreach (EntryBinding Bind in DataBindingList)
                {
                    // Compares control references, and the first matching binding wins.
                    if (Bind.Control.FormControl == control) {return Bind;}
                }
                return null;
            }
        }

        ImmediateValidationError m_Callback;
        /// <summary>
        /// The hooked control that last received focus. It is the one validated when focus moves
        /// elsewhere.
        /// </summary>
        Control m_LastKnownControl;

        #endregion

        private void gotFocus(object sender, EventArgs e)
        {
            Control currentControl = sender as Control;
            // Nothing is validated on the first focus event or when the same control is entered
            // again.
            if( m_LastKnownControl != null && m_LastKnownControl != currentControl)
            {
                EntryBinding bind = this[m_LastKnownControl];
                if (bind != null)
                {
                    if (!bind.ValidateInput())
                    {
                        if (m_Callback != null) m_Callback(bind);
                    }
                    else
                    {
                        string s = bind.Control.Value;
                        string errorMsg;
                        // Round-trips the text through the converter into its canonical form. For
                        // example, CommaDisplayIntegerConverter turns 1234567 into 1,234,567. The
                        // text is written back only when it changed.
                        string reformattedS = bind.Converter.Format(bind.Converter.Parse(s, out errorMsg));
                        if (reformattedS != s)
                        {
                            bind.Control.Value = reformattedS;
                        }
                    }
                }
            }
            // Updated whether validation passed or not. Focus stays where the user moved it, and
            // the callback decides what to do about the failure.
            m_LastKnownControl = currentControl;

        }
    }
}
