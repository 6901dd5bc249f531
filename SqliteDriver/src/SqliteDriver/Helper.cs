/*
 * Static helpers the SQLite driver uses to quote names and values, build search clauses and run
 * SQL through System.Data.SQLite. Each query or command opens its own connection from the given
 * connection string and closes it before returning, so no connection is shared between calls.
 * Query results come back as DataTables loaded from a reader, and the scalar and document helpers
 * build on GenericQuery. MakeSchemaFor and MakeDataTable turn schema information and compact type
 * codes into tables.
 */
using System;
using System.Windows.Forms;
using DbView;
using System.Data;
using System.Data.SQLite;

namespace SqliteDriver
{
    class Helper
    {
        public Helper() { }


        /// <summary>
        /// Turns a user search string into a comparison suffix: ^abc$ gives = 'abc', ^abc gives
        /// like 'abc%', abc$ gives like '%abc', and anything else gives like '%abc%'. Quotes are
        /// doubled through SafeData.
        /// </summary>
        public static string MakeSearchClause(string seek)
        {
            string search = string.Format("like '%{0}%'", SafeData(seek.Trim()));
            // An empty string stops here, before seek[0] would be read, and yields like '%%'.
            if (seek.Length == 0)
                return search;
            
            char fc = seek[0];
            char lc = seek[seek.Length - 1];

            // Both anchors mean an exact match; the two marker characters are cut off, so ^$
            // compares with an empty string.
            if ((fc == '^') && (lc == '$'))
            {
                return string.Format("= '{0}'", SafeData(seek.Substring(1, seek.Length - 2)));
            }
            else
            {
                if (fc == '^')
                {
                    return string.Format("like '{0}%'", SafeData(seek.Substring(1, seek.Length - 1).Trim()));
                }

                if (lc == '$')
                {
                    return string.Format("like '%{0}'", SafeData(seek.Substring(0, seek.Length - 1)));
                }
            }

            return search;
        }

        /// <summary>
        /// Wraps a bare column name in brackets but leaves already bracketed and dotted names as
        /// they are, e.g. Qty becomes [Qty] while t.Qty is returned unchanged.
        /// </summary>
        public static string SafeSqlField(string field)
        {
            if (field.Length == 0)
                return field;

            if ((field[0] == '[') && (field[field.Length - 1] == ']'))
                return field;

            // IndexOf greater than 0 means a dot that is not the first character; a name with a
            // leading dot still gets bracketed.
            if (field.IndexOf('.') > 0)
            {
                return field;
            }

            return "[" +field.Trim() + "]";
        }


        /// <summary>
        /// Brackets each dotted part, e.g. main.Orders becomes [main].[Orders]; empty, already
        /// bracketed and subquery text is returned unchanged.
        /// </summary>
        public static string SafeTableName(string tableName)
        {
            if (tableName.Length  == 0)
                return tableName;

            if ((tableName[0] == '[') && (tableName[tableName.Length - 1] == ']'))
                return tableName;
            // Spaces and line breaks are removed and the text upper-cased before the search, so (
            // select and (Select split over lines are also recognised.
            if (tableName.Replace(" ", "").Replace("\n", "").Replace("\r", "").ToUpper().IndexOf("(SELECT") != -1)
            {   // its a subQuery
                return tableName;
            }

            if (tableName.IndexOf('.') == -1) // single table
                return "[" + tableName + "]";

            return "[" + tableName.Replace(".", "].[") + "]";

        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil.
        /// </summary>
        public static string SafeData(string dataValue)
        {
            return dataValue.Replace("'", "''");
        }

        internal static bool TableIsSubQuery(string tableName)
        {
            // SafeTableName returns subquery text unchanged, so after removing spaces a subquery
            // starts with an opening parenthesis while a table name starts with a bracket.
            if (SafeTableName(tableName).Replace(" ", "").IndexOf('(') == 0)
                return true;
            return false;

        }

        /// <summary>
        /// Opens a connection, loads the whole reader into a DataTable and closes it. On any
        /// failure the connection is closed and a new Exception is thrown whose message holds the
        /// original message, the connection string cut by Depassword, and the SQL.
        /// </summary>
        public static DataTable GenericQuery(string strConnectionString, string sql, string strTableName)
        {
            DataTable dt = new DataTable();
            SQLiteConnection conn = null;

            try
            {
                conn = new SQLiteConnection(strConnectionString);

                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(conn);
                cmd.CommandText = sql;
                SQLiteDataReader rdr = cmd.ExecuteReader();
                dt.Load(rdr);
                rdr.Close();
                conn.Close();
            }
            catch (Exception e)
            {
                if (conn != null)
                    conn.Close();
                string err = string.Format("Sql Error: {0}\nconnection: {1}\nSql: {2}\n",
                    e.Message, Depassword(strConnectionString), sql);
                throw new Exception(err);
            }

            return dt;
        }


        public static void GenericMakeDset(string strConnectionString, string sql, string strTableName, out DataSet dset)
        {
            dset = new DataSet();
            // GenericQuery's table becomes the first and only table of the new set, which
            // GenericQuery(string, string) and GenericScalarQuery read as Tables[0].
            dset.Tables.Add(GenericQuery(strConnectionString, sql, strTableName));
        }

        /// <summary>
        /// Drops everything from ;password= onwards, e.g. Data Source=a.db;password=x;Version=3
        /// becomes Data Source=a.db. The match is case-sensitive and needs the leading semicolon.
        /// </summary>
        private static string Depassword(string strConnectionString)
        {
            int index = strConnectionString.IndexOf(";password=");
            if (index == -1)
                return strConnectionString;

            return strConnectionString.Substring(0, index);
        }

        public static DataTable GenericQuery(string strConnectionString, string sql)
        {
            System.Data.DataSet ds = null;

            GenericMakeDset(strConnectionString, sql, "DATA", out ds);
            return ds.Tables[0];

        }

        /// <summary>
        /// Returns the first column of the first row as text, or defaultIfEmpty when there are no
        /// rows or that cell is DBNull. Query errors propagate from GenericQuery.
        /// </summary>
        public static string GenericScalarQuery(string strConnectionString, string sql, string defaultIfEmpty)
        {
            System.Data.DataSet ds = null;

            GenericMakeDset(strConnectionString, sql, "DATA", out ds);
            DataTable dt = ds.Tables[0];
            if (dt == null)
                return defaultIfEmpty;
            if (dt.Rows.Count == 0)
                return defaultIfEmpty;
            if (dt.Rows[0][0] == DBNull.Value)
                return defaultIfEmpty;

            return dt.Rows[0][0].ToString();

        }

        /// <summary>
        /// Executes a query on the given database connection ignoring success or failure.
        /// </summary>
        /// <param name="strConnectionString">connectstring</param>
        /// <param name="sql">command</param>
        /// <returns>any message from the query (including error messages)</returns>
        public static string GenericExecute(string strConnectionString, string sql)
        {
            bool ignored;
            return GenericExecute(strConnectionString, sql, out ignored);
        }

        /// <summary>
        /// Executes a query on the given database connection reporting success or failure.
        /// </summary>
        /// <param name="strConnectionString">connectstring</param>
        /// <param name="sql">command</param>
        /// <param name="succeeded">reports false if an exception occurred</param>
        /// <returns>any message from the query (including error messages)</returns>
        public static string GenericExecute(string strConnectionString, string sql, out bool succeeded)
        {
            string message = "";

            // Starts as true and is set false only in the catch, so the caller can tell an error
            // message from a success message.
            succeeded = true;

            SQLiteConnection conn = new SQLiteConnection(strConnectionString);

            try
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(conn);
                cmd.CommandText = sql;
                int rows = cmd.ExecuteNonQuery();
                message = "Command completed";
                // A count of -1 is left out of the message; any other count, including 0, is
                // appended.
                if (rows != -1)
                {
                    message += string.Format("\n{0} rows affected", rows);
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                succeeded = false;
            }
            finally
            {
                // Runs whether or not the command threw, so the connection is closed on both
                // paths.
                conn.Close();
            }
            return message;
        }

        public static bool TestConnection(string strConnectionString, out string message)
        {
            message = "";
            bool result = true;
            try
            {
                string sql = "PRAGMA user_version";
                using (SQLiteConnection conn = new SQLiteConnection(strConnectionString))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand(conn);
                    cmd.CommandText = sql;
                    object res = cmd.ExecuteScalar();
                    conn.Close();
                    message = string.Format("Connect tested OK.\n User version = {0}", res.ToString());
                }
            }
            catch (SQLiteException e)
            {
                message = string.Format("{0}", e.Message);
                // A connection string containing PASSWORD in any case gets an extra hint appended
                // to the message.
                if (strConnectionString.ToUpper().Contains("PASSWORD"))
                {
                    message += "\n\n..or you have set a password on a non-protected database";
                }
                result = false;
            }

            return result;


        }
        /// <summary>
        /// Opens the database with the current connection string and changes its password to
        /// newPassword; it returns true whenever no exception is thrown.
        /// </summary>
        public static bool ResetPassword(string strConnectionString, string newPassword)
        {
            using (SQLiteConnection conn = new SQLiteConnection(strConnectionString))
            {
                conn.Open();
                conn.ChangePassword(newPassword);
                conn.Close();
            }
            return true;
        }

        /// <summary>
        /// Runs a query whose values are passed as the parameters @p0, @p1, ...
        /// </summary>
        public static DataTable ParamQuery(string strConnectionString, string sql, params object[] values)
        {
            // The connection is disposed when the block ends, after the reader has been fully
            // loaded into the table.
            using (SQLiteConnection conn = new SQLiteConnection(strConnectionString))
            {
                conn.Open();
                DataTable dt = new DataTable();
                using (SQLiteDataReader rdr = MakeCommand(conn, sql, values).ExecuteReader())
                {
                    dt.Load(rdr);
                }
                return dt;
            }
        }

        public static int ParamExecute(string strConnectionString, string sql, params object[] values)
        {
            using (SQLiteConnection conn = new SQLiteConnection(strConnectionString))
            {
                conn.Open();
                return MakeCommand(conn, sql, values).ExecuteNonQuery();
            }
        }

        public static SQLiteCommand MakeCommand(SQLiteConnection conn, string sql, object[] values)
        {
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);
            for (int i = 0; i < values.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            }
            return cmd;
        }

        /// <summary>
        /// Joins column sourceCol of every row into one string, adding a newline after each row
        /// when addNewLine is set; a DBNull cell adds nothing.
        /// </summary>
        public static string DocFromDset(string strConnectionString, string sql, int sourceCol, bool addNewLine)
        {
            DataTable dt = GenericQuery(strConnectionString, sql);
            string script = "";

            foreach (DataRow dr in dt.Rows)
            {
                script = script + dr[sourceCol];
                if (addNewLine)
                    script += "\n";
            }

            return script;
        }


        /// <summary>
        /// Reads the stored CREATE text for the named object from sqlite_master; column 1 of the
        /// result is the sql column, and the name is quote-escaped before it goes into the literal.
        /// </summary>
        public static string GetSourceCode(string strConnectionString, string strSelectedObject)
        {

            string fmt = @"
SELECT name, sql 
  FROM sqlite_master 
WHERE name = '{0}'
";

            string sql = string.Format(fmt, SafeData(strSelectedObject));

            return DocFromDset(strConnectionString, sql, 1, false);

        }

        /// <summary>
        /// Splits on dots and swaps the first two parts, so schema.table becomes {table, schema}; a
        /// name without a dot comes back as one element, and parts after the second keep their
        /// places.
        /// </summary>
        public static string[] ParseTableName(String tableName)
        {
            string[] tableParts = tableName.Split('.');
            if (tableParts.GetLength(0) > 1)
            {
                string tmp = tableParts[1];
                tableParts[1] = tableParts[0];
                tableParts[0] = tmp;
            }

            return tableParts;
        }

        /// <summary>
        /// Always reports version three; the connection string is not read.
        /// </summary>
        public static SqliteTemplates.Version DetermineSqlVersion(string connStr)
        {
            return SqliteTemplates.Version.Three;
        }


        /// <summary>
        /// Builds the field-information table for the named table and has Populate read it through
        /// the listed column headings.
        /// </summary>
        public static SqlTableSchema MakeSchemaFor(string tableName, string connStr)
        {
            DataTable schemaInfo = SqlTableSchema.MakeFieldInfoTable(connStr, tableName);
            SqlTableSchema schema = new SqlTableSchema();
            schema.Populate(schemaInfo, "Field Name", "Type", "Length", "Dp", "PKey?", "Auto?",
                "FKey?", "Index?", "Calc?", "Def?", "Default/Computed", "nulls?");

            return schema;
        }

        /// <summary>
        /// Builds an empty table from a pipe-separated name list and one type letter per column,
        /// e.g. Id|Name with IS gives an Int32 column Id and a String column Name. A count mismatch
        /// throws before any column is made.
        /// </summary>
        public static DataTable MakeDataTable(string name, string columnNames, string columnTypes)
        {

            string[] colNames = columnNames.Split(new char[] { '|' });

            if (colNames.GetLength(0) != columnTypes.Length)
            {
                int countNames = colNames.GetLength(0);
                int countChars = columnTypes.Length;

                string err = string.Format("Invalid table specification for MakeDataTable\n" +
                     "The number of columns must equal the number of column type characters.\n" +
                     "There are {0} names in {1}\n" +
                     "There are {2} chars in {3}",
                     countNames, columnNames, countChars, columnTypes);

                throw new Exception(err);
            }

            DataTable dt = new DataTable(name);

            for (int i = 0; i < colNames.GetLength(0); i++)
            {
                string columnName = colNames[i];
                string colTypeName = ResolveType(columnTypes[i]);

                DataColumn column = new DataColumn();
                column.ColumnName = columnName;
                column.DataType = Type.GetType(colTypeName);
                dt.Columns.Add(column);

            }

            return dt;

        }

        /// <summary>
        /// Copies the rows into a clone of source's schema in sorted order; Select with an empty
        /// filter takes every row, and field DESC reverses the order when asc is false.
        /// </summary>
        public static DataTable MakeSortedTable(DataTable source, string field, bool asc)
        {
            DataTable dest = source.Clone();
            string filter = string.Format("{0} {1}", field, (!asc) ? "DESC" : "");
            DataRow[] rows = source.Select("", filter);
            foreach (DataRow dr in rows)
            {
                dest.ImportRow(dr);
            }

            return dest;
       }

        /// <summary>
        /// Maps a type letter to a .NET type name for Type.GetType; any letter other than S, I, J,
        /// N or D throws.
        /// </summary>
        private static string ResolveType(char c)
        {
            switch (c)
            {
                case 'S': return "System.String";

                case 'I': return "System.Int32";

                case 'J': return "System.Int64";

                case 'N': return "System.Double";

                case 'D': return "System.DateTime";
            }

            throw new Exception(string.Format("Invalid Type code {0} - expecting S,I,J, N,D", c));
        }



    }
}
