/*
 * Converts between DateTime values and text using the current thread culture's short date format,
 * optionally followed by the long time format. Empty text maps to DBNull. Parse reports failure by
 * returning null, with a message that quotes the expected pattern from the same culture.
 */
using System;
using System.Threading;
using System.Globalization;

namespace SimpleEntry
{
    public class DateConverter : IConverter
    {
        private const string DATE_PARSE_ERROR
            = "\r\nIncorrect format for a Date or invalid day, month or year value.\r\nExpected format is: {0}\r\n";

        /// <summary>
        /// The DateAndTime bit adds the long time to formatted text and to the expected-format
        /// message.
        /// </summary>
        [Flags]
        public enum flags { Vanilla = 0, DateAndTime = 0x01 };

        private flags m_Flags;

        #region IConverter Members

        public string Format(object o)
        {
            return internalFormat(o);
        }

        public object Parse(string value, out string parseErrorMessage)
        {
            return internalParse(value, out parseErrorMessage);
        }


        public DateConverter() { init(flags.Vanilla); }

        public DateConverter(flags flagsIn) { init(flagsIn); }


        private void init(flags flagsIn) { m_Flags = flagsIn; }

        private string internalFormat(object o)
        {
            // Null and DBNull format as empty text, which is what parses back to DBNull.
            if (IsObjectNull(o)) return "";
            // Any other value must be a boxed DateTime, otherwise the cast throws.
            DateTime theDate = (DateTime)o;
            if ((m_Flags & flags.DateAndTime) == flags.DateAndTime)
            {
                return theDate.ToShortDateString() + " " + theDate.ToLongTimeString();
            }
            else
            {
                return theDate.ToShortDateString();
            }
        }

        private object internalParse(string value, out string parseErrorMessage)
        {
            parseErrorMessage = "";
            // Whitespace-only text counts as empty. A null value throws on Trim.
            if (value.Trim().Length == 0)
                return DBNull.Value;

            DateTime theDate;
            // Parsing uses the current culture and does not check the flags, so text with a time
            // is accepted even in date-only mode.
            if (DateTime.TryParse(value, out theDate))
                return theDate;

            parseErrorMessage = string.Format(DATE_PARSE_ERROR, GetRequiredDateFormat());
            // Null signals failure, and callers must check parseErrorMessage to tell it apart from
            // a date.
            return null;
        }
        #endregion

        private bool IsObjectNull(object o)
        {
            if (o == null) return true;
            if (o.GetType() == typeof(DBNull))
                return true;

            return false;
        }

        private string GetRequiredDateFormat()
        {
            // The culture is read at call time, so the message follows the thread's current
            // culture.
            DateTimeFormatInfo dateTimeFormatInfo = Thread.CurrentThread.CurrentCulture.DateTimeFormat;
            if ((m_Flags & flags.DateAndTime) == flags.DateAndTime)
            {
                return dateTimeFormatInfo.ShortDatePattern + " " + dateTimeFormatInfo.LongTimePattern;
            }
            else
            {
                return dateTimeFormatInfo.ShortDatePattern;
            }
        }
    }
}
