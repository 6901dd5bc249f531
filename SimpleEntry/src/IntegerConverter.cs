/*
 * Converts between int values and text. Empty text or NullText becomes DBNull, and commas in input
 * are ignored. A failed parse returns null with the message from the overridable
 * GetParseErrorMessage. internalFormat is also overridable, which is how
 * CommaDisplayIntegerConverter adds digit grouping.
 */
using System;
using System.Linq;

namespace SimpleEntry
{
    public class IntegerConverter : IConverter
    {
        private const string INT_PARSE_ERROR
            = "\r\nIncorrect format for a whole number. \r\nExpected input is digits from 0-9. \r\n";


        public string Format(object o) { return internalFormat(o); }

        public object Parse(string value, out string parseErrorMessage) { return internalParse(value, out parseErrorMessage); }

        public bool Validate(object o, out string errorMessage) { return internalValidate(o, out errorMessage); }

        /// <summary>
        /// NullText defaults to empty, so DBNull formats as empty text.
        /// </summary>
        public IntegerConverter() { NullText = ""; }

        public string NullText {get;set;}


        protected virtual string internalFormat(object o)
        {
            // Null and DBNull both display as NullText.
            return IsObjectNull(o) ? NullText : o.ToString();
        }

        protected virtual object internalParse(string value, out string parseErrorMessage)
        {
            parseErrorMessage = "";
            // Surrounding whitespace and case are ignored on the input but not on NullText. With
            // NullText "n/a", " N/A " matches. A null value throws on Trim.
            if (value.Trim().Length == 0 || value.Trim().ToUpper() == NullText.ToUpper())
                return DBNull.Value;
            
            // Commas are removed wherever they appear, so "1,2,3" parses as 123, just as "1,234"
            // parses as 1234.
            value = value.Replace(",", "");

            int retVal;
            // int.TryParse accepts surrounding whitespace and a leading sign. Values outside the
            // Int32 range fail and take the error path.
            if (int.TryParse(value, out retVal))
                return retVal;

            parseErrorMessage = GetParseErrorMessage();

            return null;
        }

        protected virtual string GetParseErrorMessage()
        {
            return INT_PARSE_ERROR;
        }

        protected virtual bool internalValidate(object o, out string errorMessage)
        {
            errorMessage = "";
            
            // The type check is exact, and a null o throws here.
            if(o.GetType() != typeof(int))
            {
                errorMessage = string.Format("Internal validation error: type {0} is wrong for an integer", o.GetType());
                return false;
            }
           
            errorMessage = "";
            return true;
        }

        protected bool IsObjectNull(object o)
        {
            if (o == null) return true;
            if (o.GetType() == typeof(DBNull))
                return true;

            return false;
        }
        
    }
}
