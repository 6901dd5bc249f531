/*
 * Ties one data element to one edit control through a converter and a validator chain.
 * DataExchange moves a value in either direction. ValidateInput parses the control text and runs
 * the validators without touching the data, keeping the message for GetLastError. A missing
 * converter is chosen from the data value's runtime type through UniversalConverter, and a missing
 * validator becomes a BaseValidater that accepts anything.
 */
using System;

namespace SimpleEntry
{
    public class EntryBinding
    {
        public enum BindingDirection { ToControl, FromControl };

        private IDataElement m_Data;
        private IEditControl m_Control;
        private IConverter m_Converter;
        private IValidater m_Validater;

        public EntryBinding(IDataElement data, IEditControl control, IValidater validator, IConverter converter)
        {
            initialise(data, control, validator, converter);
        }

        public EntryBinding(IDataElement data, IEditControl control)
        {

            initialise(data, control, null, null);
        }

        #region Properties
        public IDataElement Data
        {
            get { return m_Data; }
            set { m_Data = value; }
        }
        public IEditControl Control
        {
            get { return m_Control; }
            set { m_Control = value; }
        }
        public IConverter Converter
        {
            get { return m_Converter; }
            set { m_Converter = value; }
        }
        public IValidater Validater
        {
            get { return m_Validater; }
            set { m_Validater = value; }
        }
        #endregion

        /// <summary>
        /// Formats the data into the control, or parses the control into the data. Parse failures
        /// are not checked here, so a bad entry stores null, or the converter's default value.
        /// Validate first. A value the data refuses throws to the caller.
        /// </summary>
        public void DataExchange(BindingDirection direction)
        {
            if (direction == BindingDirection.ToControl)
            {
                object objectVal = m_Data.Value;
                // The converter decides the display text, for example empty text for DBNull with
                // the integer and date converters.
                string controlVal = m_Converter.Format(objectVal);
                m_Control.Value = controlVal;
            }
            else if(direction == BindingDirection.FromControl)
            {
                string controlVal = m_Control.Value;
                try
                {
                    string parseError;
                    object objectVal = m_Converter.Parse(controlVal, out parseError);
                    m_Data.Value = objectVal;
                }
                catch (Exception ex) { Console.WriteLine(ex.Message); throw; }
            }
        }

        private string lastError = "";

        public bool ValidateInput()
        {
            string controlVal = m_Control.Value;
            // lastError is overwritten on every call, first by the converter's parse message and
            // then, if parsing succeeded, by the validator's.
            object o = m_Converter.Parse(controlVal, out lastError);

            // A parse failure stops here, so validators never see the null or default value a
            // failed parse returns.
            if (lastError.Length > 0)
                return false;
            // Validators receive the parsed object, such as a boxed int or DBNull, not the control
            // text.
            if (m_Validater.Validate(o)) return true;
            lastError = m_Validater.LastError;
            return false;
        }

        public string GetLastError() {
            return lastError; 
        }

        private void initialise(IDataElement data, IEditControl control, IValidater validator, IConverter converter)
        {
            m_Data = data;
            m_Control = control;
            m_Converter = converter;
            m_Validater = validator;
            // data.Value must not be null here, or reading its type throws.
            if (m_Converter == null) m_Converter = new UniversalConverter(data.Value.GetType());
            if (m_Validater == null) m_Validater = new BaseValidater();
        }
    }
}
