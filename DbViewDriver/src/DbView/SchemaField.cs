using System;
using System.Security;
using System.Xml;

namespace DbView
{
    /// <summary>
    /// defines a table column for display or selection in SQL views 
    /// </summary>
    public class SchemaField
    {
        private string name;        //!< the queried name of the field
        private string type;        //!< the field type as transalted

        private string order = "";  //!< if a sort, then the order for this field in the sort criteria

        /// <summary>
        /// the base type codes of our SQL schema fields
        /// </summary>
        public const string SCHEMA_TYPE_STRING = "S";

        /// <summary>
        /// mysql uses 4-byte signed int
        /// </summary>
        public const string SCHEMA_TYPE_INTEGER = "I";

        /// <summary>
        /// mysql uses 8-byte signed int
        /// </summary>
        public const string SCHEMA_TYPE_BBIGINTEGER = "J";

        /// <summary>
        /// for floating, decimal and long double
        /// </summary>
        public const string SCHEMA_TYPE_NUMBER = "N";

        /// <summary>
        /// for dates, triedately data values
        /// </summary>
        public const string SCHEMA_TYPE_DATE = "D";

        /// <summary>
        /// for bools, single bit values
        /// </summary>
        public const string SCHEMA_TYPE_BOOL = "B";

        /// <summary>
        /// constructor for this field entry
        /// </summary>
        public SchemaField(string name, string type)
        {
            this.name = name;
            this.type = type;
        }

        /// <summary>
        /// the name of this field as it was queried from the underlying table and as presented by the view
        /// </summary>
        public string Name { get { return name; } }

        /// <summary>
        /// the SchemaField type for this data
        /// </summary>
        public string Type { get { return type; } }

        /// <summary>
        /// the current sorting order for this field - empty or 'A' for ascending, 'D' for descending
        /// </summary>
        public string Ord
        {
            get
            {
                // Any stored value other than "D", including empty or lowercase "d", reads as
                // ascending.
                return (order == "D" ? "D" : "A");
            }
            set
            {
                // The raw value is kept, so ToXml writes Ord only when exactly "D" was set.
                this.order = value;
            }
        }

        /// <summary>
        /// the field quoted for safe inclusion in an SQL query in MS SQL Server style (square brackets for delimiters)
        /// </summary>
        public string SqlSafeName { get { return string.Format("[{0}]", name); } }

        /// <summary>
        /// a double-quoted name to be included in SQLite statements with reserved field names ('date of birth')
        /// </summary>
        public string DoubleQuotedName { get { return '"' + name + '"'; } }

        /// <summary>
        /// given the system name of a data type, translate it to one of the driver defined simplified
        /// schema type identifiers.
        /// </summary>
        static public string TranslateSystemType(string systemTypeName)
        {
            if (systemTypeName == typeof(System.Int32).ToString())
                    return SCHEMA_TYPE_INTEGER;

            if (systemTypeName == typeof(System.Int16).ToString())
                return SCHEMA_TYPE_INTEGER;

            if (systemTypeName == typeof(System.Int64).ToString())
                return SCHEMA_TYPE_BBIGINTEGER;

            if (systemTypeName == typeof(System.Double).ToString())
                return SCHEMA_TYPE_NUMBER;

            if (systemTypeName == typeof(System.Decimal).ToString())
                    return SCHEMA_TYPE_NUMBER;

            if (systemTypeName == typeof(System.Single).ToString())
                    return SCHEMA_TYPE_NUMBER;

            if (systemTypeName == typeof(System.DateTime).ToString())
                return SCHEMA_TYPE_DATE;

            if (systemTypeName == typeof(System.DateTimeOffset).ToString())
                    return SCHEMA_TYPE_DATE;

            if (systemTypeName == typeof(System.Boolean).ToString())
                        return SCHEMA_TYPE_BOOL;

            // Byte maps to "X", which is none of the declared type codes; callers that test
            // against the constants will treat it as no known type.
            if (systemTypeName == typeof(System.Byte).ToString())
                return "X";

            else
                return SCHEMA_TYPE_STRING;
        }

        /// <summary>
        /// true if the specified type is one of the integer types and can be sorted or sreached with bigassed numbers
        /// </summary>
        static public bool IsIntegerType(string type)
        {
            // Despite the name, this also returns true for N, so floating and decimal columns
            // count as searchable numbers.
            return (type == SCHEMA_TYPE_INTEGER || type == SCHEMA_TYPE_BBIGINTEGER || type == SCHEMA_TYPE_NUMBER);
        }

        /// <summary>
        /// write this field as located at some level of a viewDef XML document that we read
        /// </summary>
        /// <returns></returns>
        public string ToXml()
        {
            string ord = (order == "D" ? " Ord=\"D\"" : "");
            // Name and Type are escaped, so a name holding a double quote or & still reloads.
            return string.Format("<FIELD Name=\"{0}\" Type=\"{1}\"{2}/>", SecurityElement.Escape(Name), SecurityElement.Escape(Type), ord);
        }

        /// <summary>
        /// create one hence
        /// </summary>
        public SchemaField(XmlNode fieldNode)
        {
            // already check for the field: name type must be specified else
            // this constructor isn't even called
            name = fieldNode.Attributes["Name"].Value;
            // Name and Type must both exist on the node, or this throws a NullReferenceException;
            // only Ord is optional.
            type = fieldNode.Attributes["Type"].Value;

            XmlAttribute ordAttrib = fieldNode.Attributes["Ord"];
            if (ordAttrib != null)
                order = ordAttrib.Value;
        }
    }
}
