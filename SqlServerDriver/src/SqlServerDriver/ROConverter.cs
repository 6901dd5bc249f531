using System;
using SimpleEntry;

namespace SqlServerDriver
{
    /// <summary>
    /// Converter class for using with _Entry class
    /// </summary>
    class ROConverter : IConverter
    {
        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="template">template - string where {0} will be replaced with control value</param>
        internal ROConverter(string template)
        {
            // The template is stored as given; a null or malformed template only fails later when
            // Format calls string.Format.
            Template = template;
        }

        /// <summary>
        /// Format string where {0} is replaced with the value
        /// </summary>
        public string Template;

        /// <summary>
        /// Converts the object to the text to show in the control
        /// </summary>
        public string Format(object o)
        {
            // A template without {0} ignores the value, and a null value formats as an empty
            // string in its place.
            return string.Format(Template, o);
        }

        /// <summary>
        /// Parse the text object to create object from it
        /// </summary>
        public object Parse(string value, out string parseErrorMessage)
        {
            // Parsing always fails with this message and a null result, so the field stays
            // display-only.
            parseErrorMessage = "ROConverter does not support parsing from control text to object";
            return null;
        }
    }
}
