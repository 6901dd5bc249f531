using System;

namespace DbView
{
    /// <summary>
    /// schema details for a data column
    /// </summary>
    public class FieldInfo : ICloneable
    {
        private string name;		//!< the field name
        private string sqlType;	// underlying storage type in DB - unmodified
        private string type;		// translated underlying type either B(bool), D(datetime) I(integer), N(number), C (CHAR, NCHAR, VARCHAR, NVARCHAR)
        private int length;		// length for character field only
        private int decimalPlaces;	// number of decimal places if this is a floating point type or not specified
        private bool isPKey;		// true if this is the array key value
        private bool isFKey;		//!< true if this field is a foreign key
        private bool isIndexed;	//!< true if this field is indexed in some way
        private bool isAuto;		// true if this number is an autonumber
        private bool isUnicode;	// true if this is character data and accepts unicode values
        private bool isCalc;		//!< true if the field is calculated and not allowed for build
        private bool allowsNulls;	// true if the value is allowed to be specified as NULL
        private bool hasDefault;	// true if the update function should exclude this field in update if not explicitly set
        private int autoSeed;		// if auto data, the starting value for auto datatype
        private int autoInc;		// if auto data, the incrementor for the next write of a new value
        private string constraintName = "";        //!< CONSTRAINT name if not PK and not defined as primary key in field declaration
        private string constraintDefinition = "";  //!< CONSTRAINT definition (not bracketed) if not PK and not defined as primary key in field declaration

        /// <summary>
        /// creates a field information object
        /// </summary>
        /// <param name="name">the field name</param>
        /// <param name="sqlType">the sql field type as returned by DESC</param>
        /// <param name="len">the length of the field</param>
        public FieldInfo(string name, string sqlType, int len)
        {
            this.name = name;
            this.sqlType = sqlType;
            // Type is derived once here; changing SqlType later does not re-derive it.
            this.type = TypeFromSqlType(this.sqlType);
            this.length = len;
        }

        /// <summary>
        /// Creates a FieldInfo, duplicating the information from an existing object
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Clone builds the copy through the constructor, so Type is re-derived from SqlType
            // rather than copied; a Type set by hand on the source is lost in the copy.
            FieldInfo copyOfThis = new FieldInfo(name, sqlType, length);
            copyOfThis.decimalPlaces = decimalPlaces;
            copyOfThis.IsPKey = IsPKey;
            copyOfThis.IsFKey = IsFKey;
            copyOfThis.IsIndexed = IsIndexed;
            copyOfThis.IsAuto = IsAuto;
            copyOfThis.IsCalc = isCalc;
            copyOfThis.AllowsNulls = AllowsNulls;
            copyOfThis.IsUnicode = IsUnicode;
            copyOfThis.HasDefault = HasDefault;
            copyOfThis.autoSeed = autoSeed;
            copyOfThis.autoInc = autoInc;
            copyOfThis.ConstraintName = ConstraintName;
            copyOfThis.ConstraintDefinition = ConstraintDefinition;
            return copyOfThis;
        }

        //----------------------------------------- PUBLIC PROPERTIES

        /// <summary>
        /// the name of this field
        /// </summary>
        public string Name { get { return name; } set { name = value; } }

        /// <summary>
        /// the underlying SQL type of this field as found in the table, not translated
        /// </summary>
        public string SqlType { get { return sqlType; } set { sqlType = value; } }

        /// <summary>
        /// our translated field type, B=bool D=datetime, I=int, N=number, C=character
        /// </summary>
        public string Type { get { return type; } set { type = value; } }

        /// <summary>
        /// the length of this field
        /// </summary>
        public int Length { get { return length; } set { length = value; } }

        /// <summary>
        /// the number of decimal places in a real or double
        /// </summary>
        public int Dp { get { return decimalPlaces; } set { decimalPlaces = value; } }

        /// <summary>
        /// true if this is the primary key
        /// </summary>
        public bool IsPKey { get { return isPKey; } set { isPKey = value; } }

        /// <summary>
        /// true if this is a foreign key constraint
        /// </summary>
        public bool IsFKey { get { return isFKey; } set { isFKey = value; } }

        /// <summary>
        /// tre if this field has some sort of index
        /// </summary>
        public bool IsIndexed { get { return isIndexed; } set { isIndexed = value; } }

        /// <summary>
        /// true if this is an autonumber
        /// </summary>
        public bool IsAuto { get { return isAuto; } set { isAuto = value; } }

        /// <summary>
        /// true if this is calculated by the database and not allowed to assign
        /// </summary>
        public bool IsCalc { get { return isCalc; } set { isCalc = value; } }

        /// <summary>
        /// true if NULLs are allowed by this field
        /// </summary>
        public bool AllowsNulls { get { return allowsNulls; } set { allowsNulls = value; } }

        /// <summary>
        /// true if this is specified as explicit unicode (nvarchar) character type
        /// </summary>
        public bool IsUnicode { get { return isUnicode; } set { isUnicode = value; } }

        /// <summary>
        /// true if this field has a (constraint) default value assigned
        /// </summary>
        public bool HasDefault { get { return hasDefault; } set { hasDefault = value; } }

        /// <summary>
        /// the start point for autonumber seeding
        /// </summary>
        public int AutoSeed { get { return (isAuto == false ? 0 : (autoSeed == 0 ? 1 : autoSeed)); } set { autoSeed = value; } }

        /// <summary>
        /// the incrementor for the next autonumber value
        /// </summary>
        public int AutoInc { get { return (isAuto == false ? 0 : (autoInc == 0 ? 1 : autoInc)); } set { autoInc = value; } }

        /// <summary>
        /// The name of the constraint for indexes or foreign keys that are NOT the primary key
        /// and NOT specifed in the DDL call for table creation
        /// </summary>
        public string ConstraintName { get { return constraintName; } set { constraintName = value; } }

        /// <summary>
        /// The overall definition of the key for any constraint that is NOT the primary key
        /// and NOT specified in a table creation DDL call.
        /// </summary>
        public string ConstraintDefinition { get { return constraintDefinition; } set { constraintDefinition = value; } }


        //------------------------------ VALUE MANIPULATION

        /// <summary>
        /// the field name bracketed for safe use in SQL statements
        /// </summary>
        public string SafeName
        {   // we make sure that field names are safely bracketed or rectangled, and in
            // such a was that multiple rounds with this property on this object never 
            // results in failure
            get
            {
                // A name is returned untouched only when it both starts with '[' and ends with
                // ']', so calling SafeName on an already bracketed name never double-brackets it.
                // "Qty" becomes "[Qty]" and "[Qty]" stays "[Qty]".
                if (name.IndexOf("[") != 0)
                    return "[" + name + "]";

                if (name.IndexOf("]") != name.Length - 1)
                    return "[" + name + "]";

                return name;
            }
        }

        /// <summary>
        /// given the passed data, return this data made in a form suitable for
        /// insert or update SQL operations
        /// </summary>
        public string MakeLiteral(string data)
        {
            // An empty string always becomes NULL, whatever the type, so an empty character value
            // cannot be written as ''.
            if (data.Length == 0)
                return "NULL";

            if (Type == "D")
                return Quote(data);

            if (Type == "B")
            {
                // Only 1/TRUE/YES/Y and FALSE/NO/N are recognised, case-insensitively; any other
                // text gives "0".
                if (data == "1")
                    return "1";
                else if (data.ToUpper() == "TRUE")
                    return "1";
                else if (data.ToUpper() == "FALSE")
                    return "0";
                else if (data.ToUpper() == "YES")
                    return "1";
                else if (data.ToUpper() == "NO")
                    return "0";
                else if (data.ToUpper() == "Y")
                    return "1";
                else if (data.ToUpper() == "N")
                    return "0";

                return "0";         // all other stuff ?? return 'FALSE'
            }

            if (Type == "C")
                return Quote(data);

            return data;            // assume a numeric or integer coming in
        }

        /// <summary>
        /// does the name match any of those in the given array
        /// </summary>
        /// <returns>index of the match, -1 for no match</returns>
        public int Match(FieldInfo[] searchFields)
        {
            // Comparison goes through SafeName on both sides, so "Qty" and "[qty]" count as the
            // same field.
            string name = SafeName.ToUpper();
            for (int i = 0; i < searchFields.Length; i++)
                if (searchFields[i].SafeName.ToUpper() == name)
                    return i;

            // Returns the first match only; later duplicates in the array are never reported.
            return -1;
        }


        //--------------------------------------------- PRIVATE STUFF


        // takes a data and returns it in a quoted form suitable for Insert or Update
        // SQL statement generation.
        private string Quote(string data)
        {
            bool isUnicodeQuoted;

            // Unquoted data has embedded single quotes doubled, so O'Brien becomes 'O''Brien', or
            // N'O''Brien' for a unicode field.
            if (!IsQuoted(data, out isUnicodeQuoted))
                return (IsUnicode ? "N" : "") + "'" + data.Replace("'", "''") + "'";

            // Data that already looks quoted keeps its doubled quotes and has any other quote
            // inside doubled, so 'O''Brien' stays as it is and 'a'b' becomes 'a''b'; for a
            // non-unicode field a leading N is stripped, so N'abc' becomes 'abc'.
            int start = isUnicodeQuoted ? 2 : 1;
            string literal = "'" + data.Substring(start, data.Length - start - 1).Replace("''", "'").Replace("'", "''") + "'";
            if (isUnicodeQuoted && !IsUnicode)
                return literal;

            else
                return (IsUnicode && !isUnicodeQuoted ? "N" : "") + data.Substring(0, start - 1) + literal;
        }

        // does the data appear to be quoted and what form ad we need
        private bool IsQuoted(string data, out bool isUnicodeQuoted)
        {
            // Stays false unless the N'...' form is found, so callers can read it after any
            // return.
            isUnicodeQuoted = false;            // default for dejure type only

            // must have at least two base characters to be quoted
            if (data.Length < 2)
                return false;

            // must have a closing quote
            if (data[data.Length - 1] != '\'')
                return false;

            // must be either SQL Server unicode or standard SQL/MySQL ..
            if (data[0] == '\'')
                return true;

            // Only the first and last characters are checked, so a value such as 'a'b' is treated
            // as already quoted.
            if (data[0] == 'N' || data[0] == 'n')
                if (data[1] == '\'' && data.Length > 2)
                {
                    isUnicodeQuoted = true;
                    return true;
                }

            return false;
        }

        // translate the dbms field type data to a simplified field type
        private string TypeFromSqlType(string sqlType)
        {
            string type = sqlType.ToUpper();

            // Order matters: anything containing INT is tested first, so POINT or INTERVAL also
            // map to I. Unrecognised types, including DATE and TIMESTAMP, fall through to C.
            if
            (     type.Contains("INT"))
                  return "I";
            else if (type == "BIT")
                    return "B";
            else if (type.Contains("FLOAT"))
                    return "N";
            else if (type.Contains("REAL"))
                    return "N";
            else if (type.Contains("DOUB"))                  // catches DOUBLE and DOUBLE PRECISION)
                    return "N";
            else if (type == "DECIMAL")
                    return "N";
            else if (type == "DATETIME")
                    return "D";
            else
                return "C";
        }
    }
}
