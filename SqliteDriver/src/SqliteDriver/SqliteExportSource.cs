/*
 * Moves rows between one SQLite table and CSV import or export. An import goes CreateTransferTable
 * (string columns that the caller fills), then CreateStagingTable with create set, then
 * PopulateTable into the staging table, then UpdateFromStaging, and finally CreateStagingTable
 * without create to drop the staging table. An export either takes everything at once through
 * ReadData, or streams it with ReadInit, repeated ReadNext calls until it returns false, and then
 * ReadClose. Those three streaming calls share the readConnection and reader fields, so ReadInit
 * must come first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using DbView;
using DbViewDriver;

namespace SqliteDriver
{
    /// <summary>
    /// CSV import and export for one table. An import fills the staging table
    /// [table_staging], a copy of the table's columns, and then moves the imported fields
    /// into the table as the import mode says.
    /// </summary>
    class SqliteExportSource : IDatabaseExportSource
    {
        /// <summary>
        /// The open connection and reader of a streamed export. ReadInit sets them, ReadNext reads
        /// through them and ReadClose closes them. Before the first ReadInit they are null, so
        /// ReadNext would throw.
        /// </summary>
        SQLiteConnection readConnection;
        SQLiteDataReader reader;

        public string ConnectionString { get; set; }

        public FieldInfo[] GetSchema(string tableName)
        {
            return Helper.MakeSchemaFor(tableName, ConnectionString).Fields;
        }

        /// <summary>
        /// Example: "Orders" gives "Orders_staging". The result is unquoted, so callers pass it
        /// through Helper.SafeTableName before putting it in SQL.
        /// </summary>
        public static string StagingName(string tableName)
        {
            return tableName + "_staging";
        }

        /// <summary>
        /// The rows read from the file: the table's columns in schema order, all as text.
        /// </summary>
        public DataTable CreateTransferTable(string tableName)
        {
            DataTable dt = new DataTable(tableName);
            foreach (FieldInfo fi in GetSchema(tableName))
            {
                // The column names are the schema names, so the insert that PopulateTable builds
                // from these columns names real table fields.
                dt.Columns.Add(fi.Name, typeof(string));
            }
            return dt;
        }

        /// <summary>
        /// create: a new empty staging table, with the table's column affinities so that text
        /// holding numbers is stored as numbers. Otherwise the staging table is dropped.
        /// </summary>
        public void CreateStagingTable(string tableName, bool isStaging, bool create)
        {
            string staging = Helper.SafeTableName(StagingName(tableName));
            // The drop comes first so that a staging table left over from an earlier import never
            // carries its rows into this one.
            string sql = string.Format("drop table if exists {0};", staging);
            if (create)
                sql += string.Format("\ncreate table {0} as select * from {1} where 0 = 1;", staging, Helper.SafeTableName(tableName));
            Helper.ParamExecute(ConnectionString, sql);
        }

        public void PopulateTable(string tableName, DataTable data, bool isStaging)
        {
            List<string> names = new List<string>();
            List<string> values = new List<string>();
            foreach (DataColumn col in data.Columns)
            {
                names.Add(Helper.SafeSqlField(col.ColumnName));
                // Parameters are named by position. Three columns a, b, c give "insert into T (a,
                // b, c) values (@p0, @p1, @p2)".
                values.Add("@p" + values.Count);
            }
            string sql = string.Format("insert into {0} ({1}) values ({2})", Helper.SafeTableName(isStaging ? StagingName(tableName) : tableName),
                string.Join(", ", names.ToArray()), string.Join(", ", values.ToArray()));
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();
                // All rows go in under one transaction. If an insert throws, the transaction is
                // disposed without Commit and rolls back, so no partial set of rows is left
                // behind.
                using (SQLiteTransaction tx = conn.BeginTransaction())
                {
                    // One command is built with one parameter per column and reused for every row;
                    // only the values change. Values are set by index, so parameter i must match
                    // column i.
                    SQLiteCommand cmd = Helper.MakeCommand(conn, sql, new object[data.Columns.Count]);
                    foreach (DataRow dr in data.Rows)
                    {
                        for (int i = 0; i < data.Columns.Count; i++)
                        {
                            cmd.Parameters[i].Value = dr[i];
                        }
                        cmd.ExecuteNonQuery();
                    }
                    tx.Commit();
                }
            }
        }

        /// <summary>
        /// Replace empties the table and inserts the staged rows; AppendOnly inserts the rows whose
        /// key is new; UpdateOnly updates the rows whose key is there; Merge does both. All or nothing.
        /// </summary>
        public void UpdateFromStaging(string tableName, string[] importedFields, CsvImportMode mode)
        {
            string table = Helper.SafeTableName(tableName);
            string staging = Helper.SafeTableName(StagingName(tableName));
            // The table's live schema, with its key flags, is handed to the scripter so it can
            // match staged rows to table rows.
            FieldInfo[] tableFields = GetSchema(tableName);
            List<FieldInfo> stagedFields = new List<FieldInfo>();
            List<string> names = new List<string>();
            foreach (string name in importedFields)
            {
                // The staged fields are described as TEXT and cover only the imported fields, not
                // every column of the table.
                stagedFields.Add(new FieldInfo(name, "TEXT", 0));
                names.Add(Helper.SafeSqlField(name));
            }

            // The statements for the mode are wrapped in begin and commit and sent as one script,
            // so they apply together.
            string sql = "begin;\n";
            if (mode == CsvImportMode.Replace)
            {
                string fields = string.Join(", ", names.ToArray());
                // Only the imported fields are copied. With fields a and b this gives "delete from
                // T; insert into T (a, b) select a, b from T_staging;". Columns that were not
                // imported take their defaults.
                sql += string.Format("delete from {0};\ninsert into {0} ({2}) select {2} from {1};\n", table, staging, fields);
            }
            // Merge adds the update script first and the append script after it.
            if (mode == CsvImportMode.UpdateOnly || mode == CsvImportMode.Merge)
                sql += SqlScripter.ScriptMergeUpdateSqlite(table, tableFields, staging, stagedFields.ToArray()) + ";\n";
            if (mode == CsvImportMode.AppendOnly || mode == CsvImportMode.Merge)
                sql += SqlScripter.ScriptMergeAppend(table, tableFields, staging, stagedFields.ToArray()) + ";\n";
            Helper.ParamExecute(ConnectionString, sql + "commit;");
        }

        public DataTable ReadData(string tableName, string[] fields, string filterClause, string orderClause)
        {
            return Helper.GenericQuery(ConnectionString, MakeSelect(tableName, fields, filterClause, orderClause), tableName);
        }

        public int ReadInit(string tableName, string[] fields, string filterClause, string orderClause)
        {
            // The count runs as its own query before the reader opens, and the caller gets it back
            // as the expected row total.
            int count = CountRows(tableName, filterClause);
            readConnection = new SQLiteConnection(ConnectionString);
            readConnection.Open();
            // The reader stays open on readConnection until ReadClose.
            reader = new SQLiteCommand(MakeSelect(tableName, fields, filterClause, orderClause), readConnection).ExecuteReader();
            return count;
        }

        public bool ReadNext(out object[] data)
        {
            // A new array is made on each call and sized by the reader's FieldCount, so a caller
            // may keep it. At the end of the rows the array is left all null and the method
            // returns false.
            data = new object[reader.FieldCount];
            bool result = reader.Read();
            if (result)
                reader.GetValues(data);
            return result;
        }

        public void ReadClose()
        {
            // The reader is closed before the connection it reads from.
            reader.Close();
            readConnection.Close();
        }

        public int CountRows(string tableName, string filterClause)
        {
            string sql = "select count(*) from " + Helper.SafeTableName(tableName);
            if (!string.IsNullOrEmpty(filterClause))
                sql += " where " + filterClause;
            // count(*) comes back from SQLite as a 64-bit integer and is narrowed here to int.
            return Convert.ToInt32(Helper.GenericScalarQuery(ConnectionString, sql, "0"));
        }

        /// <summary>
        /// No fields select them all; the filter and order clauses come without their keywords.
        /// </summary>
        static string MakeSelect(string tableName, string[] fields, string filterClause, string orderClause)
        {
            // Example: fields {a, b}, filter "x > 1" and order "a" give "select a, b from T where
            // x > 1 order by a", with names as the Safe helpers render them. The clauses go in as
            // they are.
            string sql = "select *";
            if (fields != null && fields.Length > 0)
            {
                List<string> names = new List<string>();
                foreach (string field in fields)
                {
                    names.Add(Helper.SafeSqlField(field));
                }
                sql = "select " + string.Join(", ", names.ToArray());
            }
            sql += " from " + Helper.SafeTableName(tableName);
            if (!string.IsNullOrEmpty(filterClause))
                sql += " where " + filterClause;
            if (!string.IsNullOrEmpty(orderClause))
                sql += " order by " + orderClause;
            return sql;
        }
    }
}
