/*
 * Builds SQL text from a DataRow or from two field lists: single-row insert, update and upsert
 * scripts, merge append and merge update scripts between two tables, a subquery-style merge
 * update, and a key check report. Every list in a script is produced by passing a per-field
 * builder to one of two list makers, which walk the target FieldInfo array in order, drop empty
 * fragments and join the rest with a separator. Key fields (IsPKey) supply where clauses and are
 * left out of assignments, and calculated fields (IsCalc) are left out of column lists, values and
 * assignments. The instance methods pass TableName and FieldDefinitions to the static versions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace DbView
{
    public class SqlScripter
    {
        /// <summary>
        /// Takes a field and that field's value from the row and returns a SQL fragment, or "" to
        /// leave the field out of the list.
        /// </summary>
        private delegate string FieldLiteralScripter(FieldInfo fi, object data);
        /// <summary>
        /// Takes a target field and the source field that matched it, with both table names, and
        /// returns a fragment or "".
        /// </summary>
        private delegate string FieldSourceScripter(string targetTableName, FieldInfo targetFields, string sourceTableName, FieldInfo sourceFields); 

        public FieldInfo[] FieldDefinitions { get; set; }
        public string TableName { get; set; }

        public SqlScripter(string tableName, FieldInfo[] fieldInfo)
        {
            TableName = tableName;
            FieldDefinitions = fieldInfo;
        }

        public string ScriptInsert(DataRow dr)
        {
            return ScriptInsert(dr, TableName, FieldDefinitions);
        }

        /// <summary>
        /// Example: for a row with Id=5 (no quoting type) and Name O'Neil (type C, not unicode),
        /// the values list is 5, 'O''Neil'. Names and values stay aligned because both builders
        /// skip exactly the calculated fields and MakeLiteral never returns an empty string.
        /// </summary>
        public static string ScriptInsert(DataRow dr, string tableName, FieldInfo[] fields)
        {
            string sqlTemplate = "insert into {0} ({1}) values ({2});";

            string names = MakeFieldListStringWithData(fields, dr, SafeFieldName, ", ");
            string literals = MakeFieldListStringWithData(fields, dr, FieldLiteral, ", ");

            return String.Format(sqlTemplate, tableName, names, literals);
        }

        public string ScriptUpdate(DataRow dr)
        {
            return ScriptUpdate(dr, TableName, FieldDefinitions);   
        }

        public static string ScriptUpdate(DataRow dr, string tableName, FieldInfo[] fields)
        {
            string sqlTemplate = "update {0} set {1} where {2};";

            // Only key fields give a comparison; with no key field this is empty and there is no
            // where clause to script.
            string key = MakeFieldListStringWithData(fields, dr, PKCompare, " and ");
            // Uses the row's current values for key and non-key fields alike.
            string assignments = MakeFieldListStringWithData(fields, dr, UpdateWithLiteral, ", ");

            // A row with nothing but key or calculated fields has no update to script.
            if (String.IsNullOrEmpty(assignments))
            {
                // Assignments are checked before the key, so a row that has neither gets this
                // message.
                return "-- No fields found to script an update for.";
            }

            if (String.IsNullOrEmpty(key))
            {
                return "-- No key fields found to script an update for.";
            }

            return String.Format(sqlTemplate, tableName, assignments, key);
        }

        public string ScriptUpsert(DataRow dr)
        {
            return ScriptUpsert(dr, TableName, FieldDefinitions);
        }


        /// <summary>
        /// Script that updates the row when a key match exists and inserts it otherwise; there is
        /// no empty assignment list guard here, unlike ScriptUpdate.
        /// </summary>
        public static string ScriptUpsert(DataRow dr, string tableName, FieldInfo[] fields)
        {
                // Positions: {0} table, {1} assignments, {2} key comparison (used twice), {3}
                // column names, {4} values.
                string sqlTemplate = @"
if exists (select * from {0} where {2}) 
	update {0} set {1} where {2}
else
	insert into {0} ({3}) values ({4});
			";

                string names = MakeFieldListStringWithData(fields, dr, SafeFieldName, ", ");
                string literals = MakeFieldListStringWithData(fields, dr, FieldLiteral, ", ");

                string key = MakeFieldListStringWithData(fields, dr, PKCompare, " and ");
                string assignments = MakeFieldListStringWithData(fields, dr, UpdateWithLiteral, ", ");

                if (String.IsNullOrEmpty(key))
                {
                    return "-- No key fields found to script an update for.";
                }

                return String.Format(sqlTemplate, tableName, assignments, key, names, literals);
        }

    /* ------------------------------------------------------------------------------------------------
     *  Merge scripting 
     * ------------------------------------------------------------------------------------------------ */

        public static string ScriptMergeAppend(string targetTableName, FieldInfo[] targetFields, string sourceTableName, FieldInfo[] sourceFields)
        {
            // Positions: {0} target, {1} source, {2} key join, {3} target columns, {4} source
            // columns qualified by source table; source rows whose key already exists in the
            // target are skipped.
            string sqlTemplate = @"
	insert into {0} ({3})
    select {4} 
	  from {1} 
	 where not exists (select * from {0} where {2})";

                // Only target fields that Match a source field take part, and both column lists
                // skip the same calculated fields, so they line up pair by pair.
                string targetNames = MakeFieldListStringWithSourceTable(targetTableName, targetFields, sourceTableName, sourceFields, SafeTargetFieldName, ", ");
                string sourceTableNames = MakeFieldListStringWithSourceTable(targetTableName, targetFields, sourceTableName, sourceFields, SafeSourceTableFieldName, ", ");
                // Example: target T, source S, key Id gives T.Id=S.Id, with " and " between the
                // parts of a composite key.
                string key = MakeFieldListStringWithSourceTable(targetTableName, targetFields, sourceTableName, sourceFields, CompareKeyField, " and ");

                return String.Format(sqlTemplate, targetTableName, sourceTableName, key, targetNames, sourceTableNames);
        }

        public string ScriptMergeAppend(string sourceTableName, FieldInfo[] sourceFields)
        {
            return ScriptMergeAppend(TableName, this.FieldDefinitions, sourceTableName, sourceFields);
        }

    /* ------------------------------------------------------------------------------------------------
     *  Merge scripting 
     * ------------------------------------------------------------------------------------------------ */

        public static string ScriptMergeUpdate(string targetTableName, FieldInfo[] targetFields, string sourceTableName, FieldInfo[] sourceFields)
        {
            // Update joined to the source through a from clause; each assignment reads as
            // Name=S.Name, and the where clause is the key join.
            string sqlTemplate = @"
	update {0} set {3}
	  from {1} 
	 where {2}";

            string assignments = MakeFieldListStringWithSourceTable(targetTableName, targetFields, sourceTableName, sourceFields, UpdateFromSource, ", ");
            string key = MakeFieldListStringWithSourceTable(targetTableName, targetFields, sourceTableName, sourceFields, CompareKeyField, " and ");

            if (String.IsNullOrEmpty(assignments))
            {
                return "-- No fields found to script an update for.";
            }

            return String.Format(sqlTemplate, targetTableName, sourceTableName, key, assignments);
        }

        public string ScriptMergeUpdate(string sourceTableName, FieldInfo[] sourceFields)
        {
            return ScriptMergeUpdate(TableName, FieldDefinitions, sourceTableName, sourceFields);
        }

    /* ------------------------------------------------------------------------------------------------
     *  Merge scripting subquery style for sqlite
     * ------------------------------------------------------------------------------------------------ */

        public static string ScriptMergeUpdateSqlite(string targetTableName, FieldInfo[] targetFields, string sourceTableName, FieldInfo[] sourceFields)
        {
            // Each assignment is a correlated subquery; the outer exists clause limits the update
            // to target rows that have a source match.
            string sqlTemplate = @"
	update {0} set {1}
	 where exists (select * from {2} where {3})";

            // Assignments are separated by a comma and a newline, and each holds the %KEY%
            // placeholder because the key list is built in a separate pass.
            string assignments = MakeFieldListStringWithSourceTable(targetTableName, targetFields, sourceTableName, sourceFields, UpdateFromSqliteSubquery, ",\n");
            string key = MakeFieldListStringWithSourceTable(targetTableName, targetFields, sourceTableName, sourceFields, CompareKeyField, " and ");

            // Example: Name=(select Name from S where %KEY%) becomes Name=(select Name from S
            // where T.Id=S.Id).
            assignments = assignments.Replace("%KEY%", key);

            if (String.IsNullOrEmpty(assignments))
            {
                return "-- No fields found to script an update for.";
            }

            return String.Format(sqlTemplate, targetTableName, assignments, sourceTableName, key);
        }

        public string ScriptMergeUpdateSqlite(string sourceTableName, FieldInfo[] sourceFields)
        {
            return ScriptMergeUpdateSqlite(TableName, FieldDefinitions, sourceTableName, sourceFields);
        }

    /* ------------------------------------------------------------------------------------------------
     *  Key Check
     * ------------------------------------------------------------------------------------------------ */

        public static string KeyCheck(string targetTableName, FieldInfo[] targetFields, DataRow dr, 
                                      string sourceTableName, FieldInfo[] sourceFields)
        {
            string sqr = "";
            // With no row, matches are checked against sourceFields and sourceTableName is
            // reported; with a row, they are checked against the row's columns and the row's table
            // name is reported.
            string table = dr == null ? sourceTableName : dr.Table.TableName;

            bool hasPkeys = false;
            bool hasMatches = false;
            foreach (FieldInfo fi in targetFields)
            {
                // A row match is checked by looking for the column in the row's table, a field list
                // match by FieldInfo.Match returning an index.
                bool foundMatch = dr == null ? fi.Match(sourceFields) != -1 :  dr.Table.Columns.Contains(fi.Name);

                if (fi.IsPKey)
                {
                    hasPkeys = true;
                    if (!foundMatch)
                    {
                        // Each unmatched key field adds its own error line.
                        sqr += String.Format("ERROR[-1]: Key {1} from {0} not found in fields for {2}\r\n", targetTableName, fi.Name, table);
                    }
                }
                else if (!fi.IsCalc && foundMatch)
                {
                    // Any matched non-key, non-calculated target field sets this flag.
                    hasMatches = true;
                }
            }

            // Returns one CRLF-terminated line per problem found, or "" when there is none.
            if (!hasPkeys)
            {
                sqr += String.Format("WARNING[1]: Table {0} does not have a PK field defined\r\n", targetTableName);
            }

            if (!hasMatches)
            {
                sqr += String.Format("WARNING[1]: Field list of Table {0} has no non-PK matches with {1}. Update scripts will fail.\r\n", targetTableName, table);
            }

            return sqr;
        }

        public string KeyCheck(string sourceTableName, FieldInfo[] sourceFields)
        {
            return KeyCheck(TableName, FieldDefinitions, null, sourceTableName, sourceFields);
        }

        public string KeyCheck(DataRow dr)
        {
            return KeyCheck(TableName, FieldDefinitions, dr, null, null);
        }

    /* ------------------------------------------------------------------------------------------------
     *  Lists for fields and values for insert/update statements
     * ------------------------------------------------------------------------------------------------ */

        private static List<String> MakeFieldListWithData(FieldInfo[] fields, DataRow dr, FieldLiteralScripter builder)
        {
            // Result order follows the fields array, whatever the order of the row's columns.
            List<String> sqlfieldList = new List<String>();

            foreach (FieldInfo fi in fields)
            {
                // Values are taken from the row by field name; a column missing from the row skips
                // the field, while DBNull still reaches the builder.
                object dataValue = dr.Table.Columns.Contains(fi.Name) ? dr[fi.Name] : null;
                // Only a missing column gives null here; DBNull is still a value and becomes NULL
                // in MakeLiteral.
                if (dataValue != null)
                {
                    string field = builder(fi, dataValue);
                    if (!String.IsNullOrEmpty(field))
                    {
                        sqlfieldList.Add(field);
                    }
                }
            }

            return sqlfieldList;
        }

        private static string MakeFieldListStringWithData(FieldInfo[] fields, DataRow dr, FieldLiteralScripter builder, string separator)
        {
            return String.Join(separator, MakeFieldListWithData(fields, dr, builder).ToArray());
        }

        private static string SafeFieldName(FieldInfo fi, object data)
        {
            if (fi.IsCalc)
            {
                return "";
            }

            return fi.SafeName;
        }

        private static string FieldLiteral(FieldInfo fi, object data)
        {
            if (fi.IsCalc)
            {
                return "";
            }

            return MakeLiteral(fi, data);
        }

        private static string PKCompare(FieldInfo fi, object data)
        {
            if (!fi.IsPKey)
            {
                return "";
            }

            string field = MakeLiteral(fi, data);
            return string.Format("{0}={1}", fi.SafeName, field);
        }

        private static string UpdateWithLiteral(FieldInfo fi, object data)
        {
            if (fi.IsPKey) { return ""; }

            if (fi.IsCalc){ return ""; }

            string field = MakeLiteral(fi, data);
            return string.Format("{0}={1}", fi.SafeName, field);
        }

    /* ------------------------------------------------------------------------------------------------
     *  Lists for fields and values for insert/update statements from two parallel field lists
     * ------------------------------------------------------------------------------------------------ */

        private static List<String> MakeFieldListWithSourceTable(string targetTableName, FieldInfo[] targetFields, string sourceTableName, FieldInfo[] sourceFields, FieldSourceScripter builder)
        {
            // Target fields drive the order; Match returns an index into sourceFields, and -1
            // means the target field is skipped.
            List<String> sqlfieldList = new List<String>();

            foreach (FieldInfo targetFi in targetFields)
            {
                int ix = targetFi.Match(sourceFields);
                if (ix != -1)
                {
                    // The source field at the matched index is passed on, so the source name can
                    // differ from the target name.
                    string field = builder(targetTableName, targetFi, sourceTableName, sourceFields[ix]);
                    if (!String.IsNullOrEmpty(field))
                    {
                        sqlfieldList.Add(field);
                    }
                }
            }

            return sqlfieldList;
        }

        private static string MakeFieldListStringWithSourceTable(string targetTableName, FieldInfo[] targetFields, string sourceTableName, FieldInfo[] sourceFields, FieldSourceScripter builder, string separator)
        {
            return String.Join(separator, MakeFieldListWithSourceTable(targetTableName, targetFields, sourceTableName, sourceFields, builder).ToArray());
        }

        private static string SafeTargetFieldName(string targetTableName, FieldInfo targetField, string sourceTableName, FieldInfo sourceField)
        {
            if (targetField.IsCalc)
            {
                return "";
            }

            return targetField.SafeName;
        }

        private static string SafeSourceTableFieldName(string targetTableName, FieldInfo targetField, string sourceTableName, FieldInfo sourceField)
        {
            if (targetField.IsCalc)
            {
                return "";
            }

            // The source field name is qualified with the source table name, as the insert-select
            // needs.
            return String.Format("{0}.{1}", sourceTableName, sourceField.SafeName);
        }

        private static string UpdateFromSource(string targetTableName, FieldInfo targetField, string sourceTableName, FieldInfo sourceField)
        {
            if (targetField.IsPKey) { return ""; }

            if (targetField.IsCalc){ return ""; }

            return String.Format("{1}={0}.{2}", sourceTableName, targetField.SafeName, sourceField.SafeName);
        }

        private static string CompareKeyField(string targetTableName, FieldInfo targetField, string sourceTableName, FieldInfo sourceField)
        {
            if (!targetField.IsPKey)
            {
                return "";
            }

            return String.Format("{0}.{2}={1}.{3}", targetTableName, sourceTableName, targetField.SafeName, sourceField.SafeName);
        }

        private static string UpdateFromSqliteSubquery(string targetTableName, FieldInfo targetField, string sourceTableName, FieldInfo sourceField)
        {
            if (targetField.IsPKey) { return ""; }

            if (targetField.IsCalc) { return ""; }

            // %KEY% is left literal here and replaced later by ScriptMergeUpdateSqlite.
            return String.Format("{1}=(select {2} from {0} where {3})", sourceTableName, targetField.SafeName, sourceField.SafeName, "%KEY%");
        }

    /* ------------------------------------------------------------------------------------------------
     *  MAP DataClass to literals
     * ------------------------------------------------------------------------------------------------ */

        private static string MakeLiteral(FieldInfo fi, object dataItem)
        {
            // Invariant culture keeps the decimal point as "." whatever the machine's locale;
            // DBNull and an empty string both convert to "" and so become NULL.
            string literal = Convert.ToString(dataItem, CultureInfo.InvariantCulture);

            if (literal.Length == 0)
            {
                literal = "NULL";
            }
            else
            {
                switch (fi.Type)
                {
                    case "D":
                        // Cast to DateTime, then formatted as an eight-digit year-month-day, a
                        // space and hours:minutes:seconds, inside single quotes.
                        literal = MakeDateLiteral(dataItem);
                        literal = "'" + literal + "'";
                        break;

                    case "B":
                        // Bit values are written without quotes as 1 or 0.
                        literal = MakeBitInsertField(dataItem);
                        break;
                    case "C":
                        string unicode = fi.IsUnicode? "N" : "";
                        // Embedded single quotes are doubled, and an N prefix is added when the
                        // field is unicode; any other type code is written as its invariant text
                        // without quotes.
                        literal = unicode + "'" + literal.Replace("'", "''") + "'"; //# make unicode strings
                        break;
                }
            }

            return literal;
        }

        private static string MakeDateLiteral(object o)
        {
            DateTime rv = (DateTime)o;
            return rv.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Boolean and Int32 values are mapped directly, with any nonzero Int32 giving 1. Other
        /// values go through their text, matched case-insensitively against true/yes/y and
        /// false/no/n, with "1" giving 1. Any other text, such as "2", gives 0.
        /// </summary>
        private static string MakeBitInsertField(object o)
        {
            if (o.GetType() == typeof(Boolean))
            {
                return ((Boolean)o) ? "1" : "0";
            }

            if (o.GetType() == typeof(Int32))
            {
                return ((Int32)o == 0) ? "0" : "1";
            }

            string s = o.ToString();
            if (s == "1") return "1";
            if (s.ToUpper() == "TRUE") return "1";
            if (s.ToUpper() == "FALSE") return "0";
            if (s.ToUpper() == "YES") return "1";
            if (s.ToUpper() == "NO") return "0";
            if (s.ToUpper() == "Y") return "1";
            if (s.ToUpper() == "N") return "0";
            return "0";                                 
        }
    }
}
