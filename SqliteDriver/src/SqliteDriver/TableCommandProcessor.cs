using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using DbView;

namespace SqliteDriver
{
    /// <summary>
    /// The commands that work on the rows of one table or view: table data through a view
    /// definition, the aggregates, the profile of a row, ad hoc SQL, and the FK summary.
    /// </summary>
    class TableCommandProcessor
    {
        /// <summary>
        /// From the ForeignKeys list to the TABLE, FIELD, TARGET (the referenced table) summary.
        /// </summary>
        public static DataTable GetTableFKInfo(string connStr, DataTable fkInfo)
        {
            DataTable dt = Helper.MakeDataTable("FK", "TABLE|FIELD|TARGET", "SSS");
            foreach (DataRow dr in fkInfo.Rows)
            {
                dt.Rows.Add(dr["Table Name"], dr["Field Name"], dr["Target Table"]);
            }
            return dt;
        }

        public static DataTable TableData(string connStr, ViewContext context)
        {
            ViewDefinition viewDef = context.ViewDef;
            string table = viewDef.TableName;
            List<string> fields = new List<string>();
            foreach (SchemaField sf in viewDef.DisplayFields)
            {
                fields.Add(Helper.SafeSqlField(sf.Name));
            }
            List<string> sorts = new List<string>();
            foreach (SchemaField sf in viewDef.SortFields)
            {
                sorts.Add(Helper.SafeSqlField(sf.Name) + ((sf.Ord == "D") ? " desc" : ""));
            }
            string sql = string.Format("select {0}\n  from {1}{2}", (fields.Count == 0) ? "*" : string.Join(", ", fields.ToArray()),
                Helper.SafeTableName(table), MakeWhereClause(viewDef, context.FilterString));
            if (sorts.Count > 0)
                sql += "\n order by " + string.Join(", ", sorts.ToArray());

            DataTable dt = Helper.GenericQuery(connStr, sql, table);
            dt.TableName = table;
            DataTableExtraInfoManager info = new DataTableExtraInfoManager(dt);
            info.Command = sql;
            if (!Helper.TableIsSubQuery(table))
            {
                // rows are saved by their key, so they are editable only with all of it shown
                bool keyShown = false;
                bool keyMissing = false;
                foreach (FieldInfo fi in Helper.MakeSchemaFor(table, connStr).Fields)
                {
                    DataColumn col = dt.Columns[fi.Name];
                    if (col == null)
                    {
                        keyMissing |= fi.IsPKey;
                        continue;
                    }
                    if (fi.IsPKey)
                    {
                        info.SetPkey(col);
                        keyShown = true;
                    }
                    if (fi.IsFKey)
                        info.SetFkey(col);
                    if (fi.IsIndexed)
                        info.SetIndexed(col);
                }
                if (keyShown && !keyMissing
                    && Helper.ParamQuery(connStr, "select name from sqlite_master where type = 'table' and name = @p0", table).Rows.Count > 0)
                    info.SetModifiable();
            }
            return dt;
        }

        /// <summary>
        /// The view's filter and extra clauses, and the search text matched over its search fields.
        /// </summary>
        public static string MakeWhereClause(ViewDefinition viewDef, string searchText)
        {
            List<string> clauses = new List<string>();
            if (viewDef.FilterClause.Trim().Length > 0)
                clauses.Add("(" + viewDef.FilterClause + ")");
            if (viewDef.ExtraClause.Trim().Length > 0)
                clauses.Add("(" + viewDef.ExtraClause + ")");
            if (searchText.Trim().Length > 0 && viewDef.SearchFields.Length > 0)
            {
                List<string> tests = new List<string>();
                foreach (SchemaField sf in viewDef.SearchFields)
                {
                    tests.Add(Helper.SafeSqlField(sf.Name) + " " + Helper.MakeSearchClause(searchText));
                }
                clauses.Add("(" + string.Join(" or ", tests.ToArray()) + ")");
            }
            if (clauses.Count == 0)
                return "";
            return "\n where " + string.Join("\n   and ", clauses.ToArray());
        }

        /// <summary>
        /// Aggregate (a count per value), RowCount, MinMax, Average (sum and average) and
        /// LongShort of the FIELD parameter over the rows of the current view.
        /// </summary>
        public static DataTable Aggregate(string connStr, Command command, ViewContext context)
        {
            string table = (command["TABLE"].Length > 0) ? command["TABLE"] : context.ViewDef.TableName;
            string fmt = "";
            switch (command.Cmd)
            {
                case Commands.Cmnd.Aggregate:
                    fmt = "select {0}, count(*) as [Count]\n  from {1}{2}\n group by {0}\n order by {0}";
                    break;
                case Commands.Cmnd.RowCount:
                    fmt = "select count(*) as [Row Count]\n  from {1}{2}";
                    break;
                case Commands.Cmnd.MinMax:
                    fmt = "select min({0}) as [Minimum], max({0}) as [Maximum]\n  from {1}{2}";
                    break;
                case Commands.Cmnd.Average:
                    fmt = "select sum({0}) as [Sum], avg({0}) as [Average]\n  from {1}{2}";
                    break;
                case Commands.Cmnd.LongShort:
                    fmt = "select max(length({0})) as [Longest], min(length({0})) as [Shortest]\n  from {1}{2}";
                    break;
            }
            string sql = string.Format(fmt, Helper.SafeSqlField(command["FIELD"]), Helper.SafeTableName(table),
                MakeWhereClause(context.ViewDef, context.FilterString));
            DataTable dt = Helper.GenericQuery(connStr, sql, table);
            dt.TableName = table;
            new DataTableExtraInfoManager(dt).Command = sql;
            return dt;
        }

        /// <summary>
        /// The selected row (the COLUMNn parameters) turned to one row per column. The names come
        /// from the view's display fields, or from the table when it shows all of them.
        /// </summary>
        public static DataTable Profile(string connStr, Command command, ViewContext context)
        {
            string table = (command["TABLE"].Length > 0) ? command["TABLE"] : context.ViewDef.TableName;
            List<string> names = new List<string>();
            if (context.ViewDef != null)
            {
                foreach (SchemaField sf in context.ViewDef.DisplayFields)
                {
                    names.Add(sf.Name);
                }
            }
            if (names.Count == 0)
            {
                foreach (FieldInfo fi in Helper.MakeSchemaFor(table, connStr).Fields)
                {
                    names.Add(fi.Name);
                }
            }
            DataTable dt = Helper.MakeDataTable(table, "Field|Value", "SS");
            for (int i = 0; i < names.Count; i++)
            {
                dt.Rows.Add(names[i], command[Command.TableParameterName(i)]);
            }
            return dt;
        }

        /// <summary>
        /// Runs every statement of the SQL and returns the last result set; the rows affected, or
        /// the error, go to the MESSAGE extra info.
        /// </summary>
        public static DataTable Adhoc(string connStr, string sql)
        {
            DataTable result = new DataTable("Adhoc");
            string message;
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connStr))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        // Load moves the reader on to the next result set, and closes it after the last
                        while (!rdr.IsClosed)
                        {
                            DataTable dt = new DataTable("Adhoc");
                            dt.Load(rdr);
                            if (dt.Columns.Count > 0)
                                result = dt;
                        }
                        message = string.Format("{0} rows affected", Math.Max(rdr.RecordsAffected, 0));
                    }
                }
            }
            catch (Exception e)
            {
                message = e.Message;
            }
            DataTableExtraInfoManager info = new DataTableExtraInfoManager(result);
            info.Command = sql;
            info.SetExtraInfo("MESSAGE", message);
            return result;
        }
    }
}
