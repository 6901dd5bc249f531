/*
 * Exposes schema and lookup information for an SQLite data source to the host through ISchemaInfo
 * and ILookup. Every query runs through Helper against the data source's connection string, with
 * SQL taken from the SQLite templates. GetSchema keeps the last field list in the fields property.
 * BuildLookupCommand produces the SELECT that fetches primary-key rows for a set of key values,
 * ordered to match those values when there are few enough.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;

using DbViewDriver;
using DbView;
using SqliteTemplates;
using System.Drawing.Design;


namespace SqliteDriver
{
    public class SqliteOptionInterfaceImplementations : ISchemaInfo, ILookup
    {
        /// <summary>
        /// Source of the connection string and SQL version read by the queries below.
        /// </summary>
        SqliteDataSource datasource;

        private List<FieldInfo> fields
        {
            get;
            set;
        }

        string table = "";
        public SqliteOptionInterfaceImplementations(SqliteDataSource ds)
        {
            datasource = ds;
        }

        #region ISchemaInfo Members
        public string ConnectionString
        {
           get { return datasource.ConnectionString; }
        }

        public FieldInfo[] GetSchema(string tableName)
        {
            // Reuses the stored list only when it has been filled and tableName equals table;
            // otherwise the schema is rebuilt and replaces it.
            if ((fields != null) && tableName == table)
                return fields.ToArray();

            SqlTableSchema schema = Helper.MakeSchemaFor(tableName, ConnectionString);
            fields = new List<FieldInfo>();
            for (int i = 0; i < schema.Count; i++)
            {
                fields.Add(schema[i]);
            }

            return fields.ToArray();   
        }

        public Dictionary<string, FieldInfo[]> GetBasicSchemas(string[] tableNames)
        {
            // Dictionary.Add throws if tableNames holds the same name twice.
            Dictionary<string, FieldInfo[]> dset = new Dictionary<string, FieldInfo[]>();
            foreach (string table in tableNames)
            {
                SqlTableSchema schema = datasource.MakeSchemaFor(table);
                dset.Add(table, schema.Fields);            
            }
            return dset;
        }

        string DataFromCell(DataRow dr, string columnName)
        {
            if (!dr.Table.Columns.Contains(columnName))
                return "";

            return dr[columnName].ToString();
        }

        /// <summary>
        /// Reads a yes/no flag from its first character: empty or starting with 0 gives false, Y, T
        /// or 1 gives true, N gives false unless the text is longer than two characters (No is
        /// false, None is true), and anything else gives true.
        /// </summary>
        bool TfFromData(string data)
        {
             if (data.Length == 0)
                return false;

             switch (data[0])
            {
                case 'Y':    case 'y':
                case 'T':    case 't':
                case '1':
                    { return true; }

                case '0':
                    { return false; }

                case 'N': case 'n':
                    {
                        if (data.Length > 2)
                            return true;
                        return false;
                    }

            }
             return true;
        }

        public string[] GetTables()
        {
            string filter = "";
            // Uses the version-three tables template with an empty filter; the first column of
            // each row is taken as the table name.
            string fetch = Templates.FetchTemplate((int)SqliteTemplates.Version.Three, DbView.Commands.Cmnd.Tables);           
            string queryCmnd = Templates.ProcessFilterClause(fetch, filter);
            DataTable data = Helper.GenericQuery(this.ConnectionString, queryCmnd, "TABLES");

            List<string> tableInfo = new List<string>();
            foreach (DataRow dr in data.Rows)
            {
                tableInfo.Add(dr[0].ToString());
            }

            return tableInfo.ToArray();
        }
        public DataTable GetFkInfo()
        {
            
            // Unlike GetTables, this picks the template for the data source's own SqlVersion
            // before TableCommandProcessor reshapes the rows.
            string fmt = Templates.FetchTemplate(this.datasource.SqlVersion, DbView.Commands.Cmnd.ForeignKeys);
            string sql = Templates.ProcessFilterClause(fmt, "");

            DataTable dt = Helper.GenericQuery(this.ConnectionString, sql, "FK");
            return TableCommandProcessor.GetTableFKInfo(this.ConnectionString, dt);
        }

        #endregion

        #region ILookup Members

        public ISchemaInfo GetSchemaInfo()
        {
            return this;
        }

        #endregion


        #region ILookup Members

        /// <summary>
        /// For pkFields Id and Name, key Id and lookupData 3,1 this builds select [Id],[Name] from
        /// [Orders] where [Id] in (3,1). lookupData is inserted verbatim into the IN list.
        /// </summary>
        public string BuildLookupCommand(string pkTable, string[] pkFields, string keyField, string lookupData)
        {
             string cmnd = "select [{0}] from {1} where {2} in ({3})";

             string names = string.Join("],[", pkFields);

             string commandString = string.Format(cmnd, names, Helper.SafeTableName(pkTable),
                Helper.SafeSqlField(keyField), lookupData);

            if (lookupData.Contains(","))
            {
                string[] indexes = lookupData.Split(',');

                // With fewer than 40 comma-separated values, a CASE ordering keeps rows in the
                // order of lookupData: 3,1 adds order by case [Id] when 3 then 0 when 1 then 1
                // end. A single value, or 40 or more, adds no ordering.
                if (indexes.Length < 40)
                {
                    string args = "";

                    for (int i = 0; i < indexes.Length; i++)
                    {
                        args += string.Format("when {0} then {1} ", indexes[i], i);
                    }

                    string orderBy = string.Format(" order by case {0} {1} end", Helper.SafeSqlField(keyField), args);
                    commandString += orderBy;
                }
            }

            return commandString;
        }

        #endregion
    }
}
