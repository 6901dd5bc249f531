/*
 * Chooses a conversion from a data type. For Int32 and DateTime, each constructor sets Converter
 * to an IntegerConverter or DateConverter through SetConverter, and Format and Parse delegate to
 * it. Other types use the fallback, which formats with ToString and parses through ParseValidate
 * for double, float, decimal and string. Assigning Converter afterwards overrides either path. A
 * failed fallback parse still returns a value, the type's default for the supported numeric and
 * date types, with failure reported only through the message.
 */
using System;
using System.Linq;
using System.Data;

namespace SimpleEntry
{
    public class UniversalConverter : IConverter
    {
        private const string INT_PARSE_ERROR
            = "\r\nIncorrect format for a whole number. \r\nExpected input is digits from 0-9. \r\n";

        private const string DOUBLE_PARSE_ERROR
            = "\r\nIncorrect format for a number. \r\nExpected input is digits from 0-9 or a nuber with a decimal point. \r\n";

        private const string DATE_PARSE_ERROR
            = "\r\nDATE_PARSE_ERROR try dd/mm/yyyy or mm/dd/yyyy\r\n";

        private Type m_DataType;
        

        public UniversalConverter(Type t)
        {
            m_DataType = t;
            SetConverter();
        }

        ///<summary>create a Converter based on the type of the instance o </summary>
        public UniversalConverter(Object o)
        {
            // A null o throws here.
            m_DataType = o.GetType();
            SetConverter();
        }

        public UniversalConverter(DataRow dr, int cellNo)
        {
            // The type comes from the column's declared DataType, not from the cell's current
            // value.
            DataColumn dc = dr.Table.Columns[cellNo];
            m_DataType = dc.DataType;
            SetConverter();
        }

        #region IConverter Members
        ///<summary> explicitly or implicitly set object to use if we dont support the datatype with built in</summary>
        public IConverter Converter { get; set; }

        public string Format(object o)
        {
            // A null Converter selects the built-in fallback.
            if (Converter == null) return internalFormat(o);
            else return Converter.Format(o);
        }

        public object Parse(string value, out string parseErrorMessage)
        {
            if (Converter == null) return internalParse(value, out parseErrorMessage);
            else return Converter.Parse(value, out parseErrorMessage);
        }

        #endregion

        protected virtual string internalFormat(object o)
        {
            // A null o throws, while DBNull formats as empty text.
            return o.ToString();
        }

        protected virtual object internalParse(string s, out string msg)
        {
            object retVal;
            // The value is returned whether parsing succeeded or not, so callers learn of failure
            // only through msg.
            ParseValidate(s, out retVal, out msg);
            return retVal;
        }

        protected bool ParseValidate(string value, out object o, out string message)
        {
            o = null;

            // The DateTime and Int32 branches run only when Converter has been cleared, since
            // SetConverter delegates those types.
            if (m_DataType == typeof(DateTime))
            {
                DateTime theDate;
                bool convertOK = DateTime.TryParse(value, out theDate);
                message = (convertOK) ? "" : DATE_PARSE_ERROR;
                // On failure TryParse leaves DateTime.MinValue, which is returned along with the
                // message.
                o = theDate;
                return convertOK;
            }
            else if (m_DataType == typeof(Int32))
            {
                Int32 theNumber;
                bool convertOK = Int32.TryParse(value, out theNumber);
                message = (convertOK) ? "" : INT_PARSE_ERROR;
                o = theNumber;
                return convertOK;
            }
            else if (m_DataType == typeof(Double) || m_DataType == typeof(Single) || m_DataType == typeof(Decimal))
            {
                double theNumber;
                // Single and Decimal also parse as double, so the result is always a boxed double.
                // Empty text fails here rather than meaning null, and a failure returns 0 with
                // DOUBLE_PARSE_ERROR.
                bool convertOK = double.TryParse(value, out theNumber);
                message = (convertOK) ? "" : DOUBLE_PARSE_ERROR;
                o = theNumber;
                return convertOK;
            }
            else
            {
                message = "";
                if (m_DataType == typeof(String))
                {
                    // The text is passed through unchanged, including empty text.
                    o = value;
                    return true; // all strings are presumed valid.
                }
                // For unsupported types o stays null and only the message reports the problem.
                message = string.Format("Converter cannot handle type {0} yet", m_DataType.ToString());
                return false;
            }
        }

        protected virtual string GetParseError()
        {

            if (m_DataType == typeof(Double) || m_DataType == typeof(Single) || m_DataType == typeof(Decimal))
            {
                return DOUBLE_PARSE_ERROR;
            }
            else if (m_DataType == typeof(DateTime))
            {
                return DATE_PARSE_ERROR;
            }
            else if (m_DataType == typeof(Int32))
            {
                return INT_PARSE_ERROR;
            }
            else if (m_DataType == typeof(String))
            {
                return "Error in input format";
            }
            return string.Format("UniversalConverter cannot handle type {0} yet", m_DataType.ToString());
        }

        private void SetConverter()
        {
            // Vanilla selects the date-only format.
            DateConverter.flags theFlags = DateConverter.flags.Vanilla;
            if (m_DataType == typeof(Int32)) Converter = new IntegerConverter();
            if (m_DataType == typeof(DateTime)) Converter = new DateConverter(theFlags);
            // string & doubles are handled by ParseValidate
        }
    }
}
