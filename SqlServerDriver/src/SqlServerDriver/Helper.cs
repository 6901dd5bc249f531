/*
 * Static helpers for a Sql Server driver: bracket-quoting names, turning search text into LIKE
 * patterns, and running SQL through SqlClient. Each query method opens its own connection, runs a
 * command from MakeCommand and closes it before returning; GenericMakeDset and GenericScalarQuery
 * build on GenericQuery. Query failures are rethrown by MakeSqlError with the connection string
 * minus its password and the SQL, while GenericExecute and TestConnection return the error text
 * instead.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace SqlServerDriver
{
    class Helper
    {
        /// <summary>
        /// The LIKE pattern for a search text: ^ anchors it at the start, $ at the end, both make
        /// it match the whole value, e.g. "^abc" gives "abc%" and "abc" gives "%abc%".
        /// </summary>
        public static string MakeSearchPattern(string seek)
        {
            // Surrounding blanks are trimmed first, so "  ^abc " is read as "^abc"; empty or blank
            // text matches everything.
            seek = seek.Trim();
            if (seek.Length == 0)
                return "%";

            bool atStart = seek[0] == '^';
            // The length check keeps a lone "$" as literal text: "$" gives "%$%", while "abc$"
            // gives "%abc". A lone "^" is empty after the strip and gives "%".
            bool atEnd = seek.Length > 1 && seek[seek.Length - 1] == '$';
            if (atStart)
                seek = seek.Substring(1);
            if (atEnd)
                seek = seek.Substring(0, seek.Length - 1);

            return (atStart ? "" : "%") + seek + (atEnd ? "" : "%");
        }

        /// <summary>
        /// Wraps a column name in brackets, trimmed: " Name " gives "[Name]". Empty text, bracketed
        /// text and text with a dot after its first character such as "t.Name" come back unchanged;
        /// ".x" has its dot at index 0 and gives "[.x]".
        /// </summary>
        public static string SafeSqlField(string field)
        {
            if (field.Length == 0)
                return field;

            if ((field[0] == '[') && (field[field.Length - 1] == ']'))
                return field;

            if (field.IndexOf('.') > 0)
            {
                return field;
            }

            return "[" +field.Trim() + "]";
        }


        /// <summary>
        /// Brackets each dotted part: "dbo.Orders" gives "[dbo].[Orders]" and "Orders" gives
        /// "[Orders]"; empty or bracketed names come back unchanged.
        /// </summary>
        public static string SafeTableName(string tableName)
        {
            if (tableName.Length  == 0)
                return tableName;

            if ((tableName[0] == '[') && (tableName[tableName.Length - 1] == ']'))
                return tableName;
            // Spaces and line breaks are removed and case is ignored before the search, so "(
            // select" and "(\nSELECT" both count as a subquery.
            if (tableName.Replace(" ", "").Replace("\n", "").Replace("\r", "").ToUpper().IndexOf("(SELECT") != -1)
            {   // its a subQuery
                return tableName;
            }

            if (tableName.IndexOf('.') == -1) // single table
                return "[" + tableName + "]";

            return "[" + tableName.Replace(".", "].[") + "]";

        }

        /// <summary>
        /// True when the text, after SafeTableName and with spaces removed, starts with "("; a
        /// plain name comes back starting with "[" instead.
        /// </summary>
        internal static bool TableIsSubQuery(string tableName)
        {
            if (SafeTableName(tableName).Replace(" ", "").IndexOf('(') == 0)
                return true;
            return false;

        }

        public static DataTable GenericQuery(string strConnectionString, string sql, params SqlParameter[] parameters)
        {
            DataTable dt = new DataTable();
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(strConnectionString);

                conn.Open();
                SqlCommand cmd = MakeCommand(conn, sql, parameters);
                SqlDataReader rdr = cmd.ExecuteReader();
                dt.Load(rdr);
                rdr.Close();
                conn.Close();
            }
            catch (Exception e)
            {
                // conn is still null when the SqlConnection constructor itself threw.
                if (conn != null)
                    conn.Close();
                throw MakeSqlError(e, strConnectionString, sql);
            }

            return dt;
        }

        public static void GenericMakeDset(string strConnectionString, string sql, string strTableName, out DataSet dset)
        {
            dset = new DataSet();
            DataTable dt = GenericQuery(strConnectionString, sql);
            dt.TableName = strTableName;
            dset.Tables.Add(dt);
        }

        /// <summary>
        /// Runs a batch and returns its last result set with columns, or an empty table. The rows
        /// each statement affected and server messages (PRINT) are returned in message; an error
        /// throws.
        /// </summary>
        public static DataTable GenericBatchQuery(string strConnectionString, string sql, out string message)
        {
            DataSet ds = new DataSet();
            StringBuilder messages = new StringBuilder();
            using (SqlConnection conn = new SqlConnection(strConnectionString))
            {
                try
                {
                    // Both handlers are attached before the command runs, so every info or PRINT
                    // message and each completed statement's row count is collected.
                    conn.InfoMessage += delegate(object sender, SqlInfoMessageEventArgs e) { messages.AppendLine(e.Message); };
                    SqlCommand cmd = MakeCommand(conn, sql, new SqlParameter[0]);
                    cmd.StatementCompleted += delegate(object sender, StatementCompletedEventArgs e) { messages.AppendFormat("({0} rows affected)\n", e.RecordCount); };
                    // Fill opens the closed connection itself and adds one table per result set;
                    // the using block disposes the connection.
                    new SqlDataAdapter(cmd).Fill(ds);
                }
                catch (Exception e)
                {
                    throw MakeSqlError(e, strConnectionString, sql);
                }
            }
            message = messages.ToString();
            // Scans from the last table back, so for "select 1; select 2" the table of "select 2"
            // is returned.
            for (int i = ds.Tables.Count - 1; i >= 0; i--)
            {
                if (ds.Tables[i].Columns.Count > 0)
                    return ds.Tables[i];
            }
            return new DataTable();
        }

        /// <summary>
        /// Only builds the command; callers open the connection. Callers without parameters pass an
        /// empty array here.
        /// </summary>
        private static SqlCommand MakeCommand(SqlConnection conn, string sql, SqlParameter[] parameters)
        {
            SqlCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddRange(parameters);
            return cmd;
        }

        private static Exception MakeSqlError(Exception e, string strConnectionString, string sql)
        {
            string err = string.Format("Sql Error: {0}\nconnection: {1}\nSql: {2}\n",
                e.Message, Depassword(strConnectionString), sql);
            return new Exception(err);
        }

        /// <summary>
        /// Removes the Password entry so the password is left out of the error text; other keys are
        /// kept as the builder writes them.
        /// </summary>
        private static string Depassword(string strConnectionString)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(strConnectionString);
            builder.Remove("Password");
            return builder.ConnectionString;
        }

        /// <summary>
        /// Returns the first column of the first row as text, or defaultIfEmpty when there is no
        /// row or that value is NULL; "select count(*) from T" over 5 rows gives "5".
        /// </summary>
        public static string GenericScalarQuery(string strConnectionString, string sql, string defaultIfEmpty, params SqlParameter[] parameters)
        {
            DataTable dt = GenericQuery(strConnectionString, sql, parameters);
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
            // Runs without parameters and discards the success flag, so a failure shows only in
            // the returned text.
            bool ignored;
            return GenericExecute(strConnectionString, sql, out ignored, new SqlParameter[0]);
        }

        /// <summary>
        /// Executes a query on the given database connection reporting success or failure.
        /// </summary>
        /// <param name="strConnectionString">connectstring</param>
        /// <param name="sql">command</param>
        /// <param name="succeeded">reports false if an exception occurred</param>
        /// <param name="parameters">values the command refers to as @name</param>
        /// <returns>any message from the query (including error messages)</returns>
        public static string GenericExecute(string strConnectionString, string sql, out bool succeeded, params SqlParameter[] parameters)
        {
            string message = "";

            succeeded = true;

            SqlConnection conn = new SqlConnection(strConnectionString);

            try
            {
                conn.Open();
                // ExecuteNonQuery gives -1 when no row count applies, such as for a CREATE TABLE,
                // leaving just "Command completed"; 3 updated rows give "Command completed\n3 rows
                // affected".
                int rows = MakeCommand(conn, sql, parameters).ExecuteNonQuery();
                message = "Command completed";
                if (rows != -1)
                {
                    message += string.Format("\n{0} rows affected", rows);
                }
            }
            catch (Exception e)
            {
                // The error is returned as its message rather than thrown; finally closes the
                // connection on both paths.
                message = e.Message;
                succeeded = false;
            }
            finally
            {
                conn.Close();
            }
            return message;
        }

        public static bool TestConnection(string strConnectionString, out string message)
        {
            bool result = true;
            try
            {
                using (SqlConnection conn = new SqlConnection(strConnectionString))
                {
                    conn.Open();
                    message = string.Format("Connect tested OK.\n Server version = {0}", conn.ServerVersion);
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Splits on dots and swaps the first two parts, so "dbo.Orders" gives { "Orders", "dbo" }
        /// and "db.dbo.T" gives { "dbo", "db", "T" }; a name without a dot gives one element.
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

        public static SqlTableSchema MakeSchemaFor(string tableName, string connStr)
        {
            DataTable schemaInfo = SqlTableSchema.MakeFieldInfoTable(connStr, tableName);
            SqlTableSchema schema = new SqlTableSchema();
            schema.Populate(schemaInfo, "Field Name", "Type", "Length", "Dp", "PKey?", "Auto?",
                "FKey?", "Index?", "Calc?", "Def?", "Default/Computed", "nulls?");

            return schema;
        }
    }
}
