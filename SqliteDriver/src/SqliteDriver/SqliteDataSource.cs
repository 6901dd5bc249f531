using System;
using System.Data;
using System.Data.SQLite;
using System.Windows.Forms;
using DbView;
using DbViewDriver;
using SqliteTemplates;

namespace SqliteDriver
{
    /// <summary>
    /// The SQLite driver: a connection is a database file (ConnectionInfo.Database) with an
    /// optional password (ConnectionInfo.PWD).
    /// </summary>
    public class SqliteDataSource : IDataSource
    {
        ConnectionInfo connectionInfo;
        string connectionString = "";
        IDatabaseExportSource exportSource;

        public SqliteDataSource()
        {
        }

        /// <summary>
        /// ci.PWD must not be null. An empty password adds no password key. A file named app.db
        /// with password x gives Data Source=app.db;FailIfMissing=True;password=x.
        /// </summary>
        public static string MakeConnectionString(ConnectionInfo ci)
        {
            // FailIfMissing: a mistyped path must not make a new empty database
            string connStr = string.Format("Data Source={0};FailIfMissing=True", ci.Database);
            if (ci.PWD.Length > 0)
                connStr += ";password=" + ci.PWD;
            return connStr;
        }

        /// <summary>
        /// Queries the database on every read. BuildTable reads it once for each listing command.
        /// </summary>
        public int SqlVersion { get { return (int)Helper.DetermineSqlVersion(ConnectionString); } }

        internal SqlTableSchema MakeSchemaFor(string tableName)
        {
            // GetTableSchema uses this to find the primary key columns.
            return Helper.MakeSchemaFor(tableName, ConnectionString);
        }

        #region IDataSource Members

        public void Dispose()
        {
        }

        public bool PerformDriverCheck(out string configErrorMessage)
        {
            try
            {
                // an in-memory database needs the native engine and nothing else
                return Helper.TestConnection("Data Source=:memory:", out configErrorMessage);
            }
            catch (Exception e)
            {
                // A native library that fails to load throws rather than returning false, so that
                // case gets its own message instead of the test message.
                configErrorMessage = string.Format("The SQLite engine (e_sqlite3) could not be loaded:\n{0}", e.Message);
                return false;
            }
        }

        public string DriverName { get { return "SQLite"; } }

        public string ConnectionString { get { return connectionString; } }

        /// <summary>
        /// False until a connection has been set.
        /// </summary>
        public bool IsDevelopmentDatabase { get { return connectionInfo != null && connectionInfo.AllowChanges; } }

        public void SetCurrentConnection(ConnectionInfo connectionInfo)
        {
            this.connectionInfo = connectionInfo;
            // The string is built once here, so later changes to the ConnectionInfo object do not
            // reach it until this method is called again. The object itself is kept for
            // IsDevelopmentDatabase.
            connectionString = MakeConnectionString(connectionInfo);
        }

        public bool ConfigureConnection(IConnectionConfig connectionConfig)
        {
            // The dialog saves the list and sets the current connection itself. This method only
            // reports whether OK was pressed.
            using (SqliteConnectionForm form = new SqliteConnectionForm(connectionConfig, DriverName))
            {
                return form.ShowDialog() == DialogResult.OK;
            }
        }

        public bool SupportsCommand(Commands.Cmnd command)
        {
            // The listed commands report false, and every other command reports true.
            switch (command)
            {
                case Commands.Cmnd.Procedures:
                case Commands.Cmnd.ProcedureSource:
                case Commands.Cmnd.Functions:
                case Commands.Cmnd.FunctionSource:
                case Commands.Cmnd.Computed:
                case Commands.Cmnd.Dependencies:
                case Commands.Cmnd.Permissions:
                case Commands.Cmnd.ChangeColumn:
                case Commands.Cmnd.SearchSource:
                case Commands.Cmnd.TableFieldSearch:
                case Commands.Cmnd.ViewSourceSearch:
                case Commands.Cmnd.ProcedureSourceSearch:
                case Commands.Cmnd.FunctionSourceSearch:
                case Commands.Cmnd.TriggerSourceSearch:
                case Commands.Cmnd.ComputedSourceSearch:
                case Commands.Cmnd.AllSourceSearch:
                case Commands.Cmnd.ShowProfileData:
                case Commands.Cmnd.Extension:
                    return false;
            }
            return true;
        }

        public DataTable BuildTable(Command command, ViewContext context)
        {
            switch (command.Cmd)
            {
                case Commands.Cmnd.Tables:
                case Commands.Cmnd.Views:
                case Commands.Cmnd.Triggers:
                case Commands.Cmnd.Indexes:
                case Commands.Cmnd.ForeignKeys:
                    // The five listings share one path: the template for this SQL version and
                    // command, with the user's filter applied. The command's name also becomes the
                    // grid's table name.
                    string sql = Templates.ProcessFilterClause(Templates.FetchTemplate(SqlVersion, command.Cmd), context.FilterString);
                    DataTable dt = Helper.GenericQuery(ConnectionString, sql, command.Cmd.ToString());
                    dt.TableName = command.Cmd.ToString();
                    // The grid keeps the query that built it, as the Fields and Lookup paths also
                    // do.
                    new DataTableExtraInfoManager(dt).Command = sql;
                    return dt;

                case Commands.Cmnd.Fields:
                    return SqlTableSchema.MakeFieldInfoTable(ConnectionString, context.ObjectName);

                case Commands.Cmnd.TableData:
                    return TableCommandProcessor.TableData(ConnectionString, context);

                case Commands.Cmnd.Aggregate:
                case Commands.Cmnd.RowCount:
                case Commands.Cmnd.MinMax:
                case Commands.Cmnd.Average:
                case Commands.Cmnd.LongShort:
                    return TableCommandProcessor.Aggregate(ConnectionString, command, context);

                case Commands.Cmnd.Profile:
                    return TableCommandProcessor.Profile(ConnectionString, command, context);

                case Commands.Cmnd.Adhoc:
                    return TableCommandProcessor.Adhoc(ConnectionString, context.FilterString);

                case Commands.Cmnd.Lookup:
                    // For Lookup, the filter string is itself the whole query.
                    DataTable lookup = Helper.GenericQuery(ConnectionString, context.FilterString);
                    new DataTableExtraInfoManager(lookup).Command = context.FilterString;
                    return lookup;
            }
            // Reached for any command that no case above handles.
            throw new Exception(string.Format("The SQLite driver does not support {0}", command));
        }

        public string GetSourceCode(Command command)
        {
            // An empty object name makes the overload use the object named in the command's
            // context.
            return GetSourceCode(new ViewContext(command), "");
        }

        /// <summary>
        /// The SQL that made the object; for a table, that of its indexes and triggers as well.
        /// </summary>
        public string GetSourceCode(ViewContext context, string objectName)
        {
            string name = (string.IsNullOrEmpty(objectName)) ? context.ObjectName : objectName;
            // Only TableSource gathers several objects. Every other source command returns the
            // single object's SQL from Helper.
            if (context.Command.Cmd != Commands.Cmnd.TableSource)
                return Helper.GetSourceCode(ConnectionString, name);

            DataTable dt = Helper.ParamQuery(ConnectionString,
                "select sql from sqlite_master where tbl_name = @p0 and sql is not null order by case type when 'table' then 0 when 'index' then 1 else 2 end, name", name);
            string script = "";
            foreach (DataRow dr in dt.Rows)
            {
                // Stored statements have no terminator, so each gets a semicolon and a blank line.
                // No matching rows give an empty script.
                script += dr[0] + ";\n\n";
            }
            return script;
        }

        public Command ExecuteDriverAction(Command command, object window, IConnectionConfig connections, string searchText, out bool refreshGrid)
        {
            // refreshGrid stays false when the user cancels or when the command is not one of the
            // four below.
            refreshGrid = false;
            string table = new ViewContext(command).ObjectName;
            string sql = "";
            string[] answer;
            switch (command.Cmd)
            {
                case Commands.Cmnd.Droptable:
                    // With no labels, Ask returns an empty array on OK and null on cancel, so a
                    // non-null result means the user confirmed.
                    if (PromptForm.Ask(window, string.Format("Drop the table {0}?", table)) != null)
                        sql = "drop table {0}";
                    break;
                case Commands.Cmnd.Cleartable:
                    if (PromptForm.Ask(window, string.Format("Delete all the rows of {0}?", table)) != null)
                        sql = "delete from {0}";
                    break;
                case Commands.Cmnd.AddColumn:
                    answer = PromptForm.Ask(window, string.Format("Add a column to {0}", table), "Name", "Type");
                    if (answer != null)
                    {
                        int length, dp;
                        // ParseType splits the Type box, so varchar(20) gives type varchar with
                        // length 20, and decimal(10,2) also sets 2 decimal places.
                        FieldInfo fi = new FieldInfo(answer[0], SqlTableSchema.ParseType(answer[1], out length, out dp), length);
                        fi.Dp = dp;
                        // A column added this way always allows nulls.
                        fi.AllowsNulls = true;
                        sql = "alter table {0} add column " + FieldScripter.ScriptField(fi, table);
                    }
                    break;
                case Commands.Cmnd.RemoveColumn:
                    answer = PromptForm.Ask(window, string.Format("Remove a column from {0}", table), "Name");
                    if (answer != null)
                        sql = "alter table {0} drop column " + Helper.SafeSqlField(answer[0]);
                    break;
            }
            if (sql.Length > 0)
            {
                // GenericExecute signals success through refreshGrid. On failure its message is
                // shown in an error box and the grid is not refreshed.
                string message = Helper.GenericExecute(ConnectionString, string.Format(sql, Helper.SafeTableName(table)), out refreshGrid);
                if (!refreshGrid)
                    MessageBox.Show(window as IWin32Window, message, DriverName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Returns Nothing whether the action ran, failed or was cancelled.
            return new Command(Commands.Cmnd.Nothing);
        }

        /// <summary>
        /// Saves the added, changed and deleted rows of a grid made by TableData.
        /// </summary>
        public bool Update(DataTable table, out string statusMessage)
        {
            statusMessage = "ok";
            // The select lists exactly the grid's columns, with escaped names, so the command
            // builder derives its insert, update and delete statements from the same columns. The
            // grid's TableName must therefore be the table's name.
            string[] fields = new string[table.Columns.Count];
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = Helper.SafeSqlField(table.Columns[i].ColumnName);
            }
            string sql = string.Format("select {0} from {1}", string.Join(", ", fields), Helper.SafeTableName(table.TableName));
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
                using (SQLiteDataAdapter da = new SQLiteDataAdapter(sql, conn))
                using (SQLiteCommandBuilder cb = new SQLiteCommandBuilder(da))
                {
                    // Rows are matched on their key alone, which an editable grid always shows: a
                    // date stored as text is read back as a DateTime and would match no row.
                    cb.ConflictOption = ConflictOption.OverwriteChanges;
                    // Opening the connection before Update keeps it open for every row statement
                    // in this call.
                    conn.Open();
                    // Only added, changed and deleted rows are sent. Any exception turns into a
                    // false result, and its message becomes the status message.
                    da.Update(table);
                }
                return true;
            }
            catch (Exception e)
            {
                statusMessage = e.Message;
                return false;
            }
        }

        public void GetTableSchema(string tableName, out DataTable table, bool full)
        {
            // The where 0 = 1 clause returns no rows but the full column set, giving an empty grid
            // shaped like the table.
            table = Helper.GenericQuery(ConnectionString, string.Format("select * from {0} where 0 = 1", Helper.SafeTableName(tableName)));
            table.TableName = tableName;
            DataTableExtraInfoManager info = new DataTableExtraInfoManager(table);
            foreach (FieldInfo fi in MakeSchemaFor(tableName).Fields)
            {
                if (fi.IsPKey && table.Columns.Contains(fi.Name))
                    info.SetPkey(table.Columns[fi.Name]);
            }
        }

        public CustomMenuItem BuildCustomMenu()
        {
            return null;
        }

        /// <summary>
        /// Every item takes its object from the first column of the selected row; the first item
        /// is the default action.
        /// </summary>
        public CustomMenuItem BuildPopupMenu(Command command)
        {
            CustomMenuItem menu = new CustomMenuItem(CustomMenuItem.ItemType.menu, "SQLite");
            switch (command.Cmd)
            {
                case Commands.Cmnd.Tables:
                    // Labels and command tags alternate, and a pair of empty strings adds a
                    // separator.
                    AddItems(menu, "View data", "TableData", "Fields", "Fields", "Create script", "TableSource", "", "",
                        "Import from CSV", "Import", "Export to CSV", "Export", "", "",
                        "Add column", "AddColumn", "Remove column", "RemoveColumn", "Clear table", "Cleartable", "Drop table", "Droptable");
                    break;
                case Commands.Cmnd.Views:
                    AddItems(menu, "View data", "TableData", "Fields", "Fields", "Source", "ViewSource", "Export to CSV", "Export");
                    break;
                case Commands.Cmnd.Triggers:
                    AddItems(menu, "Source", "TriggerSource");
                    break;
                case Commands.Cmnd.Indexes:
                    AddItems(menu, "Source", "ShowSource");
                    break;
                case Commands.Cmnd.ForeignKeys:
                    AddItems(menu, "View data", "TableData", "Fields", "Fields");
                    break;
                case Commands.Cmnd.TableData:
                    AddItems(menu, "Profile", "Profile");
                    break;
            }
            // A separator goes between the command-specific items and the two common items only
            // when some were added.
            if (menu.Items.Count > 0)
                AddItems(menu, "", "");
            AddItems(menu, "Show SQL", "ShowCommand", "Save grid to Excel", "Excel");
            return menu;
        }

        // name and command tag pairs; an empty name makes a separator
        static void AddItems(CustomMenuItem menu, params string[] namesAndTags)
        {
            // Walks the array in pairs: a label at i and its command tag at i + 1.
            for (int i = 0; i < namesAndTags.Length; i += 2)
            {
                if (namesAndTags[i].Length == 0)
                    menu.AddItem(new CustomMenuItem(CustomMenuItem.ItemType.separator));
                else
                    menu.AddItem(new CustomMenuItem(CustomMenuItem.ItemType.item, namesAndTags[i], namesAndTags[i + 1]));
            }
        }

        public IDatabaseExportSource DatabaseExportSource
        {
            get
            {
                // An export source set from outside takes priority. Otherwise a new one is made on
                // each read, bound to the connection string at that moment, and is not kept.
                if (exportSource != null)
                    return exportSource;
                SqliteExportSource source = new SqliteExportSource();
                source.ConnectionString = ConnectionString;
                return source;
            }
            set { exportSource = value; }
        }

        public object TryToGetOptionalInterface(OptionalInterface requestedInterface)
        {
            // Schema and Lookup share one implementation class, with a new instance for each
            // request. Any other interface, apart from Export, gives null.
            if (requestedInterface == OptionalInterface.Schema || requestedInterface == OptionalInterface.Lookup)
                return new SqliteOptionInterfaceImplementations(this);
            if (requestedInterface == OptionalInterface.Export)
                return DatabaseExportSource;
            return null;
        }

        #endregion
    }
}
