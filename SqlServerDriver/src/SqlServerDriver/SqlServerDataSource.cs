/*
 * Implements the SQL Server data source that the program queries for object lists, table data,
 * source code, edits and menus. SetCurrentConnection must come before any query, because every
 * query uses the connection string it builds, and that string starts empty. The server version and
 * case sensitivity are read by one query on first use and are read again after each connection
 * change. BuildTable routes a command to object-list templates, to SQL built from the view
 * definition, to aggregates, to a profile or to the tools, and records the SQL it ran on the
 * returned table. Update writes edited rows back in one transaction, using commands from
 * MakeSaveCommand. Menus are built from name and command tag pairs by AddItems.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

using DbView;
using DbViewDriver;

namespace SqlServerDriver
{
	/// <summary>
	/// The Sql Server driver. Object lists come from SqlServerTemplates, table data from the
	/// view definition the program passes, and everything runs through Helper (SqlClient).
	/// </summary>
	public class SqlServerDataSource : IDataSource
	{
		/// <summary>
		/// The server's version ("10.50.1600.1") and 1 when the database compares case sensitively.
		/// </summary>
		const string SERVER_INFO = "select convert(varchar(128), serverproperty('ProductVersion')), case when 'a' = 'A' then 0 else 1 end";

		/// <summary>
		/// Null until SetCurrentConnection; IsDevelopmentDatabase reads its AllowChanges flag.
		/// </summary>
		ConnectionInfo connection;
		/// <summary>
		/// Empty until SetCurrentConnection, which also passes it to the export source.
		/// </summary>
		string connectionString = "";
		/// <summary>
		/// Cleared by SetCurrentConnection, so the next SqlVersion or IsCaseSensitive read queries
		/// the new server.
		/// </summary>
		bool serverInfoRead;
		int sqlVersion;
		bool isCaseSensitive;
		/// <summary>
		/// Handed out by DatabaseExportSource and TryToGetOptionalInterface; it gets the connection
		/// string in SetCurrentConnection.
		/// </summary>
		IDatabaseExportSource exportSource = new SqlServerExportSource();

		/// <summary>
		/// A connection with no login uses the Windows account (integrated security).
		/// </summary>
		public static string MakeConnectionString(ConnectionInfo connectionInfo)
		{
			// An empty UID gives Integrated Security=True and sets no user or password; any other
			// UID gives a SQL login with UID and PWD. UID must not be null, since its Length is
			// read.
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
			builder.DataSource = connectionInfo.Server;
			builder.InitialCatalog = connectionInfo.Database;
			builder.IntegratedSecurity = (connectionInfo.UID.Length == 0);
			if (!builder.IntegratedSecurity)
			{
				builder.UserID = connectionInfo.UID;
				builder.Password = connectionInfo.PWD;
			}
			return builder.ConnectionString;
		}

		public string ConnectionString { get { return connectionString; } }

		/// <summary>
		/// The server's major version (9 = 2005, 10 = 2008 ...), read on first use.
		/// </summary>
		public int SqlVersion { get { ReadServerInfo(); return sqlVersion; } }

		public bool IsCaseSensitive { get { ReadServerInfo(); return isCaseSensitive; } }

		/// <summary>
		/// Runs one query per connection and caches both values; SqlVersion and IsCaseSensitive
		/// call it before returning their field.
		/// </summary>
		private void ReadServerInfo()
		{
			if (serverInfoRead)
				return;
			DataTable dt = Helper.GenericQuery(ConnectionString, SERVER_INFO);
			// Takes the text before the first dot, so "10.50.1600.1" gives 10.
			sqlVersion = Convert.ToInt32(dt.Rows[0][0].ToString().Split('.')[0]);
			isCaseSensitive = (Convert.ToInt32(dt.Rows[0][1]) == 1);
			// Set only after both values parse, so a failed query or parse leaves it false and the
			// next read tries again.
			serverInfoRead = true;
		}

		#region IDataSource Members

		/// <summary>
		/// Nothing to release; this class keeps no connection open itself.
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// Makes no check and always reports success with an empty message.
		/// </summary>
		public bool PerformDriverCheck(out string configErrorMessage)
		{
			configErrorMessage = "";
			return true;
		}

		public string DriverName { get { return "Sql Server"; } }

		/// <summary>
		/// False when no connection has been set.
		/// </summary>
		public bool IsDevelopmentDatabase { get { return connection != null && connection.AllowChanges; } }

		/// <summary>
		/// The connection string must be rebuilt and handed to the export source before anything
		/// else queries, and the cached server info is dropped because it may belong to another
		/// server.
		/// </summary>
		public void SetCurrentConnection(ConnectionInfo connectionInfo)
		{
			connection = connectionInfo;
			connectionString = MakeConnectionString(connectionInfo);
			exportSource.ConnectionString = connectionString;
			serverInfoRead = false;
		}

		public bool ConfigureConnection(IConnectionConfig connectionConfig)
		{
			// The form gets every saved connection and the current one, so it can edit the list
			// and preselect.
			using (SqlServerConnectionForm form = new SqlServerConnectionForm(DriverName, connectionConfig.GetConnections(), connectionConfig.GetCurrentConnection()))
			{
				if (form.ShowDialog() != DialogResult.OK)
					return false;
				// The edited list is saved even when no connection is selected, so the edits are
				// kept although the method then returns false.
				connectionConfig.Save(form.Connections);
				if (form.SelectedConnection == null)
					return false;
				connectionConfig.SetCurrentConnection(form.SelectedConnection);
				return true;
			}
		}

		/// <summary>
		/// Every command is supported except these three.
		/// </summary>
		public bool SupportsCommand(Commands.Cmnd command)
		{
			switch (command)
			{
				case Commands.Cmnd.Nothing:
				case Commands.Cmnd.ShowProfileData:
				case Commands.Cmnd.Extension:
					return false;
			}
			return true;
		}

		/// <summary>
		/// Each branch sets sql so that it can be recorded on the table at the end; Profile returns
		/// early because it runs no query and has no SQL to record.
		/// </summary>
		public DataTable BuildTable(Command command, ViewContext context)
		{
			DataTable dt;
			string sql;
			switch (command.Cmd)
			{
				case Commands.Cmnd.TableData:
					dt = BuildTableData(context, out sql);
					break;
				case Commands.Cmnd.Aggregate:
				case Commands.Cmnd.RowCount:
				case Commands.Cmnd.MinMax:
				case Commands.Cmnd.Average:
				case Commands.Cmnd.LongShort:
					dt = BuildAggregate(command, context, out sql);
					break;
				case Commands.Cmnd.Profile:
					return BuildProfile(command, context);
				case Commands.Cmnd.Extension:
					dt = SqlServerTools.BuildTable(command, context, ConnectionString, IsCaseSensitive, out sql);
					break;
				case Commands.Cmnd.Adhoc:
				case Commands.Cmnd.Lookup:
					string message;
					// For ad hoc and lookup commands the filter string is the SQL batch itself;
					// the server's message text is kept on the table under MESSAGE.
					sql = context.FilterString;
					dt = Helper.GenericBatchQuery(ConnectionString, sql, out message);
					new DataTableExtraInfoManager(dt).SetExtraInfo("MESSAGE", message);
					break;
				default:
					// Any other command is an object list read from its template.
					dt = BuildObjectList(command, context, out sql);
					break;
			}
			// Records the statement that produced the grid.
			new DataTableExtraInfoManager(dt).Command = sql;
			return dt;
		}

		public string GetSourceCode(Command command)
		{
			// Tool commands get their source from the tools; otherwise the ViewContext of the
			// command names the object.
			if (command.IsCustomCommand)
				return SqlServerTools.GetSourceCode(command, ConnectionString);
			ViewContext context = new ViewContext(command);
			return GetSourceCode(context, context.ObjectName);
		}

		/// <summary>
		/// The SQL text of a view, procedure, function or trigger; the DDL of a table.
		/// </summary>
		public string GetSourceCode(ViewContext context, string objectName)
		{
			// The ShowSource template for this server version returns the object's type in the
			// first column and its text in the second, found by @object.
			string sql = SqlServerTemplates.Templates.FetchTemplate(SqlVersion, Commands.Cmnd.ShowSource);
			DataTable dt = Helper.GenericQuery(ConnectionString, sql, new SqlParameter("@object", objectName));
			if (dt.Rows.Count == 0)
				return string.Format("-- {0} was not found", objectName);
			// Trimmed because the type value may carry trailing spaces. A user table has no stored
			// text, so it is scripted instead, with all the database's foreign keys.
			if (dt.Rows[0][0].ToString().Trim() == "U")
				return SqlServerScripter.ScriptTable(ConnectionString, objectName, FetchForeignKeys());
			// A null text column yields a note rather than an empty string.
			if (dt.Rows[0][1] == DBNull.Value)
				return string.Format("-- The source of {0} is not available", objectName);
			return dt.Rows[0][1].ToString();
		}

		/// <summary>
		/// The table actions and the tools' dialogs. The table is the command's TABLE or first
		/// column, the column (ChangeColumn, RemoveColumn) its first column.
		/// </summary>
		public Command ExecuteDriverAction(Command command, object window, IConnectionConfig connections, string searchText, out bool refreshGrid)
		{
			// Stays false unless an action runs and succeeds.
			refreshGrid = false;
			Form owner = window as Form;
			// Every path returns this Nothing command, so no action leads to a follow-up command.
			Command done = new Command(Commands.Cmnd.Nothing);
			if (command.IsCustomCommand)
			{
				SqlServerTools.ExecuteAction(command, owner, connections, ConnectionString, DriverName, out refreshGrid);
				return done;
			}
			string table = new ViewContext(command).ObjectName;
			string safeTable = Helper.SafeTableName(table);
			// The column of ChangeColumn and RemoveColumn comes from the command's first table
			// parameter.
			string column = command[Command.TableParameterName(0)];
			// Stays null when the user declines or cancels, or for any other command, so nothing
			// is executed.
			string sql = null;
			switch (command.Cmd)
			{
				case Commands.Cmnd.Droptable:
					if (Confirm(owner, string.Format("Drop the table {0}?", table)))
						sql = "drop table " + safeTable;
					break;
				case Commands.Cmnd.Cleartable:
					if (Confirm(owner, string.Format("Delete all the rows of {0}?", table)))
						sql = "delete from " + safeTable;
					break;
				case Commands.Cmnd.AddColumn:
					// The default text is a template the user edits into a column definition.
					string added = PromptForText(owner, "Add a column to " + table, "[NewColumn] int NULL");
					if (added != null)
						sql = string.Format("alter table {0} add {1}", safeTable, added);
					break;
				case Commands.Cmnd.ChangeColumn:
					// Prefilled with the column's current type and nullability.
					string changed = PromptForText(owner, "Change a column of " + table, ColumnDefinition(table, column));
					if (changed != null)
						sql = string.Format("alter table {0} alter column {1}", safeTable, changed);
					break;
				case Commands.Cmnd.RemoveColumn:
					if (Confirm(owner, string.Format("Remove the column {0} from {1}?", column, table)))
						sql = string.Format("alter table {0} drop column {1}", safeTable, Helper.SafeSqlField(column));
					break;
			}
			if (sql != null)
			{
				bool succeeded;
				// On failure the server's message is shown; the grid is refreshed only on success.
				string message = Helper.GenericExecute(ConnectionString, sql, out succeeded);
				if (!succeeded)
					MessageBox.Show(owner, message, DriverName);
				refreshGrid = succeeded;
			}
			return done;
		}

		/// <summary>
		/// Saves the added, changed and deleted rows to table.TableName in one transaction, finding
		/// rows by their primary key.
		/// </summary>
		public bool Update(DataTable table, out string statusMessage)
		{
			try
			{
				// The schema is read before the connection opens; MakeSaveCommand uses it for
				// every row.
				SqlTableSchema schema = Helper.MakeSchemaFor(table.TableName, ConnectionString);
				int count = 0;
				using (SqlConnection conn = new SqlConnection(ConnectionString))
				{
					conn.Open();
					// If any command throws, Commit is skipped and the connection is disposed with
					// the transaction uncommitted, which SqlClient rolls back, so no row of the
					// batch is saved.
					SqlTransaction transaction = conn.BeginTransaction();
					foreach (DataRow dr in table.Rows)
					{
						// Unchanged rows are skipped. The count sums the rows the server reports,
						// so two updates and one delete that each hit one row give "3 rows saved".
						if (dr.RowState == DataRowState.Unchanged)
							continue;
						SqlCommand cmd = MakeSaveCommand(dr, table.TableName, schema);
						cmd.Connection = conn;
						cmd.Transaction = transaction;
						count += cmd.ExecuteNonQuery();
					}
					transaction.Commit();
				}
				// Accepted only after the commit, so a failed save keeps the row states for
				// another try.
				table.AcceptChanges();
				statusMessage = string.Format("{0} rows saved", count);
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
			// top 0 returns the columns with no rows; FromClause gives a sub-query the alias it
			// needs.
			table = Helper.GenericQuery(ConnectionString, string.Format("select top 0 * from {0}", FromClause(tableName)));
			table.TableName = tableName;
			// A sub-query has no schema, so it gets no key marks.
			if (!Helper.TableIsSubQuery(tableName))
				MarkKeys(table, Helper.MakeSchemaFor(tableName, ConnectionString));
		}

		/// <summary>
		/// The Sql Server tools that start from no grid row. The program shows only a flat menu.
		/// </summary>
		public CustomMenuItem BuildCustomMenu()
		{
			// A flat list of tool items in name and tag pairs; "-" entries are separators.
			CustomMenuItem menu = new CustomMenuItem(CustomMenuItem.ItemType.menu, "Sql Server");
			AddItems(menu,
				"Service Broker message types", Tool(SqlServerTools.BROKER_MESSAGES, Command.CommandAction.poptable),
				"Service Broker contracts", Tool(SqlServerTools.BROKER_CONTRACTS, Command.CommandAction.poptable),
				"Service Broker services", Tool(SqlServerTools.BROKER_SERVICES, Command.CommandAction.poptable),
				"Service Broker queues", Tool(SqlServerTools.BROKER_QUEUES, Command.CommandAction.poptable),
				"Service Broker conversations", Tool(SqlServerTools.BROKER_CONVERSATIONS, Command.CommandAction.poptable),
				"Add Service Broker objects", Tool(SqlServerTools.BROKER_ADD, Command.CommandAction.driveraction),
				"-", "",
				"Extended properties", Tool(SqlServerTools.EXTENDED_PROPERTIES, Command.CommandAction.poptable),
				"-", "",
				"Profiler configuration", Tool(SqlServerTools.PROFILER_CONFIGURATION, Command.CommandAction.driveraction));
			return menu;
		}

		/// <summary>
		/// The popup of each grid; its first item is the default action.
		/// </summary>
		public CustomMenuItem BuildPopupMenu(Command command)
		{
			// The items depend on the kind of grid; every grid ends with Show SQL and Excel.
			CustomMenuItem menu = new CustomMenuItem(CustomMenuItem.ItemType.menu, "");
			switch (command.Cmd)
			{
				case Commands.Cmnd.Tables:
					AddItems(menu, "Show data", "TableData", "Fields", "Fields", "Script table", "TableSource");
					// The class generator submenu sits after Script table.
					menu.AddItem(ClassGeneratorMenu());
					AddItems(menu, "Indexes", "Indexes", "Foreign keys", "ForeignKeys", "Triggers", "Triggers",
						"Computed columns", "Computed", "Dependencies", "Dependencies", "Permissions", "Permissions",
						"-", "", "Export", "Export", "Import", "Import",
						"Copy to another connection", Tool(SqlServerTools.COPY_TABLE, Command.CommandAction.driveraction),
						"-", "", "Add column", "AddColumn", "Delete all rows", "Cleartable", "Drop table", "Droptable");
					break;
				case Commands.Cmnd.Views:
					AddItems(menu, "Show data", "TableData", "Fields", "Fields", "Source", "ViewSource",
						"Dependencies", "Dependencies", "Permissions", "Permissions");
					break;
				case Commands.Cmnd.Procedures:
					AddItems(menu, "Source", "ProcedureSource", "Dependencies", "Dependencies", "Permissions", "Permissions");
					break;
				case Commands.Cmnd.Functions:
					AddItems(menu, "Source", "FunctionSource", "Dependencies", "Dependencies", "Permissions", "Permissions");
					break;
				case Commands.Cmnd.Triggers:
					AddItems(menu, "Source", "TriggerSource");
					break;
				case Commands.Cmnd.Fields:
					AddItems(menu, "Show data", "TableData", "Edit description", Tool(SqlServerTools.EDIT_FIELD_INFO, Command.CommandAction.driveraction),
						"-", "", "Change column", "ChangeColumn", "Remove column", "RemoveColumn");
					break;
				case Commands.Cmnd.TableFieldSearch:
				case Commands.Cmnd.Indexes:
				case Commands.Cmnd.ForeignKeys:
				case Commands.Cmnd.Computed:
				case Commands.Cmnd.ComputedSourceSearch:
					AddItems(menu, "Show data", "TableData", "Fields", "Fields");
					break;
				case Commands.Cmnd.ViewSourceSearch:
				case Commands.Cmnd.ProcedureSourceSearch:
				case Commands.Cmnd.FunctionSourceSearch:
				case Commands.Cmnd.TriggerSourceSearch:
				case Commands.Cmnd.AllSourceSearch:
				case Commands.Cmnd.Dependencies:
				case Commands.Cmnd.Permissions:
					AddItems(menu, "Source", "ShowSource", "Dependencies", "Dependencies");
					break;
				case Commands.Cmnd.TableData:
					AddItems(menu, "Profile", "Profile");
					break;
				case Commands.Cmnd.Extension:
					AddToolItems(menu, command);
					break;
			}
			// The separator is added only when the grid has items of its own, so the common items
			// are never led by a separator.
			if (menu.Items.Count > 0)
				AddItems(menu, "-", "");
			AddItems(menu, "Show SQL", "ShowCommand", "Save grid to Excel", "Excel");
			return menu;
		}

		public IDatabaseExportSource DatabaseExportSource
		{
			get { return exportSource; }
			set { exportSource = value; }
		}

		/// <summary>
		/// Export gets the shared export source; any other request gets a new
		/// SqlServerOptionInterfaceImplementations wrapping this instance.
		/// </summary>
		public object TryToGetOptionalInterface(OptionalInterface requestedInterface)
		{
			if (requestedInterface == OptionalInterface.Export)
				return DatabaseExportSource;
			return new SqlServerOptionInterfaceImplementations(this);
		}

		#endregion

		/// <summary>
		/// An object list from its template: @object is the object the command names ("" when it
		/// names none), @filter the search text.
		/// </summary>
		private DataTable BuildObjectList(Command command, ViewContext context, out string sql)
		{
			// a command given no TABLE or COLUMN1 has its own text as object name
			string objectName = (context.ObjectName == command.ToString()) ? "" : context.ObjectName;
			// The template is chosen by server version and command, and its filter clause is
			// fitted to the search text and the server's case sensitivity.
			sql = SqlServerTemplates.Templates.ProcessFilterClause(
				SqlServerTemplates.Templates.FetchTemplate(SqlVersion, command.Cmd), context.FilterString, IsCaseSensitive);
			DataTable dt = Helper.GenericQuery(ConnectionString, sql,
				new SqlParameter("@object", objectName), SqlServerTemplates.Templates.FilterParameter(context.FilterString));
			// The table takes the command's text as its name.
			dt.TableName = command.ToString();
			// Only when a table is named. Rows are removed from the last one back, so each
			// RemoveAt shifts only rows already checked.
			if (command.Cmd == Commands.Cmnd.ForeignKeys && objectName.Length > 0)
			{
				// the keys of the table and those that point to it
				for (int i = dt.Rows.Count - 1; i >= 0; i--)
					if (dt.Rows[i]["TABLE"].ToString() != objectName && dt.Rows[i]["TARGET"].ToString() != objectName)
						dt.Rows.RemoveAt(i);
			}
			// Marks the Table Name and Field Name columns as the TABLE and FIELD parameters of
			// commands started from a row of this grid.
			if (command.Cmd == Commands.Cmnd.Fields)
			{
				DataTableExtraInfoManager info = new DataTableExtraInfoManager(dt);
				info.SetParam(dt.Columns["Table Name"], "TABLE");
				info.SetParam(dt.Columns["Field Name"], "FIELD");
			}
			return dt;
		}

		/// <summary>
		/// Every foreign key of the database, unfiltered, for the table script.
		/// </summary>
		private DataTable FetchForeignKeys()
		{
			string sql = SqlServerTemplates.Templates.ProcessFilterClause(
				SqlServerTemplates.Templates.FetchTemplate(SqlVersion, Commands.Cmnd.ForeignKeys), "", IsCaseSensitive);
			return Helper.GenericQuery(ConnectionString, sql);
		}

		private DataTable BuildTableData(ViewContext context, out string sql)
		{
			ViewDefinition view = context.ViewDef;
			// The view's own table name wins; the object name is used when it is empty.
			string table = (view.TableName.Length > 0) ? view.TableName : context.ObjectName;
			List<string> fields = new List<string>();
			// With no display fields the select falls back to "*".
			foreach (SchemaField field in view.DisplayFields)
				fields.Add(field.SqlSafeName);
			List<string> sort = new List<string>();
			// Ord "D" sorts descending and any other value ascending, so sort fields Name and then
			// Date with Ord "D" give "order by Name, Date desc", with each name as SqlSafeName
			// gives it.
			foreach (SchemaField field in view.SortFields)
				sort.Add(field.SqlSafeName + ((field.Ord == "D") ? " desc" : ""));

			// For example "select A, B\n  from T\n where (X > 1)\n order by A", where each clause
			// after the from is left out when empty.
			sql = string.Format("select {0}\n  from {1}{2}{3}",
				(fields.Count > 0) ? string.Join(", ", fields.ToArray()) : "*",
				FromClause(table), WhereClause(view, context.FilterString),
				(sort.Count > 0) ? "\n order by " + string.Join(", ", sort.ToArray()) : "");
			// @filter is always passed, even when no search condition uses it.
			DataTable dt = Helper.GenericQuery(ConnectionString, sql, SqlServerTemplates.Templates.FilterParameter(context.FilterString));
			dt.TableName = table;
			// MarkKeys runs only for real tables, and the grid becomes editable only when every
			// primary key column is in it.
			if (!Helper.TableIsSubQuery(table) && MarkKeys(dt, Helper.MakeSchemaFor(table, ConnectionString)))
				new DataTableExtraInfoManager(dt).SetModifiable();
			return dt;
		}

		/// <summary>
		/// The aggregates of the command's FIELD over the rows of the current view.
		/// </summary>
		private DataTable BuildAggregate(Command command, ViewContext context, out string sql)
		{
			// In each format, {0} is the field, {1} the from clause and {2} the where clause.
			string format;
			switch (command.Cmd)
			{
				case Commands.Cmnd.Aggregate:
					// With field Status this lists each distinct Status and its row count, in
					// Status order.
					format = "select {0}, count(*) as [Count]\n  from {1}{2}\n group by {0}\n order by {0}";
					break;
				case Commands.Cmnd.RowCount:
					format = "select count(*) as [Rows]\n  from {1}{2}";
					break;
				case Commands.Cmnd.MinMax:
					format = "select min({0}) as [Min], max({0}) as [Max]\n  from {1}{2}";
					break;
				case Commands.Cmnd.Average:
					// Converting to float keeps the fraction: the average of the ints 1 and 2 is 1
					// without it and 1.5 with it.
					format = "select sum({0}) as [Sum], avg(convert(float, {0})) as [Average]\n  from {1}{2}";
					break;
				// Reached only by LongShort among the commands BuildTable sends here.
				default:
					format = "select max(len({0})) as [Longest], min(len({0})) as [Shortest]\n  from {1}{2}";
					break;
			}
			// Without a view definition the aggregate covers every row of the table.
			string where = (context.ViewDef != null) ? WhereClause(context.ViewDef, context.FilterString) : "";
			sql = string.Format(format, Helper.SafeSqlField(command["FIELD"]), FromClause(TableOf(command, context)), where);
			return Helper.GenericQuery(ConnectionString, sql, SqlServerTemplates.Templates.FilterParameter(context.FilterString));
		}

		/// <summary>
		/// The selected row (its COLUMN1..n) with a row for each column of the view.
		/// </summary>
		private DataTable BuildProfile(Command command, ViewContext context)
		{
			List<string> names = new List<string>();
			// Column names come from the view's display fields when there are any, otherwise from
			// the table schema.
			if (context.ViewDef != null)
				foreach (SchemaField field in context.ViewDef.DisplayFields)
					names.Add(field.Name);
			if (names.Count == 0)
			{
				SqlTableSchema schema = Helper.MakeSchemaFor(TableOf(command, context), ConnectionString);
				for (int i = 0; i < schema.Count; i++)
					names.Add(schema[i].Name);
			}
			DataTable dt = new DataTable("Profile");
			dt.Columns.Add("Field Name");
			dt.Columns.Add("Value");
			// Row i pairs the i-th name with the command's i-th table parameter, so the names must
			// be in the grid's column order.
			for (int i = 0; i < names.Count; i++)
				dt.Rows.Add(names[i], command[Command.TableParameterName(i)]);
			return dt;
		}

		/// <summary>
		/// The TABLE parameter comes first, then the view's table, then the object name.
		/// </summary>
		private static string TableOf(Command command, ViewContext context)
		{
			if (command["TABLE"].Length > 0)
				return command["TABLE"];
			return (context.ViewDef != null) ? context.ViewDef.TableName : context.ObjectName;
		}

		/// <summary>
		/// A sub-query "(select ...)" needs an alias to be selected from.
		/// </summary>
		private static string FromClause(string table)
		{
			// "(select ...)" becomes "(select ...) as V"; a plain table name gets no alias.
			return Helper.SafeTableName(table) + (Helper.TableIsSubQuery(table) ? " as V" : "");
		}

		/// <summary>
		/// The view's filter and extra clauses, and the search text (as @filter) over its search
		/// fields.
		/// </summary>
		private static string WhereClause(ViewDefinition view, string searchText)
		{
			// Filter "A > 1" and search text "x%" over fields Name and Code give where (A > 1) and
			// (Name like @filter or Code like @filter).
			List<string> conditions = new List<string>();
			if (view.FilterClause.Trim().Length > 0)
				conditions.Add("(" + view.FilterClause + ")");
			if (view.ExtraClause.Trim().Length > 0)
				conditions.Add("(" + view.ExtraClause + ")");
			List<string> matches = new List<string>();
			// A blank search text adds no search condition, and neither do empty search fields.
			if (searchText.Trim().Length > 0)
				foreach (SchemaField field in view.SearchFields)
					matches.Add(field.SqlSafeName + " like @filter");
			if (matches.Count > 0)
				conditions.Add("(" + string.Join(" or ", matches.ToArray()) + ")");
			return (conditions.Count > 0) ? "\n where " + string.Join("\n   and ", conditions.ToArray()) : "";
		}

		/// <summary>
		/// Marks the key, foreign key and indexed columns; true when the table has a primary key
		/// and all its columns are in dt, so that rows can be saved.
		/// </summary>
		private static bool MarkKeys(DataTable dt, SqlTableSchema schema)
		{
			DataTableExtraInfoManager manager = new DataTableExtraInfoManager(dt);
			bool hasKey = false;
			bool allKeys = true;
			for (int i = 0; i < schema.Count; i++)
			{
				FieldInfo fi = schema[i];
				// Null when the schema column is not in the grid.
				DataColumn col = dt.Columns[fi.Name];
				if (fi.IsPKey)
				{
					hasKey = true;
					// A missing key column makes the table unsavable; a missing non-key column is
					// just skipped.
					allKeys = allKeys && col != null;
				}
				if (col == null)
					continue;
				if (fi.IsPKey)
					manager.SetPkey(col);
				if (fi.IsFKey)
					manager.SetFkey(col);
				if (fi.IsIndexed)
					manager.SetIndexed(col);
			}
			// A table keyed on Id whose grid holds only Name gives false.
			return hasKey && allKeys;
		}

		/// <summary>
		/// The insert, update or delete of one changed row. Rows are found by the original values
		/// of their key; computed, identity and timestamp columns are not written.
		/// </summary>
		internal static SqlCommand MakeSaveCommand(DataRow dr, string tableName, SqlTableSchema schema)
		{
			// Parameters are named by schema index, @k0, @v0 and so on, so key and value
			// parameters for the same column never collide.
			SqlCommand cmd = new SqlCommand();
			List<string> keys = new List<string>();
			List<string> names = new List<string>();
			List<string> values = new List<string>();
			List<string> settings = new List<string>();
			for (int i = 0; i < schema.Count; i++)
			{
				FieldInfo fi = schema[i];
				// Columns not in the grid are neither written nor used as keys.
				if (!dr.Table.Columns.Contains(fi.Name))
					continue;
				// The key's original value finds the row even after its key was edited; added rows
				// have no original version and need no key.
				if (fi.IsPKey && dr.RowState != DataRowState.Added)
				{
					keys.Add(string.Format("{0} = @k{1}", fi.SafeName, i));
					cmd.Parameters.AddWithValue("@k" + i, dr[fi.Name, DataRowVersion.Original]);
				}
				// A deleted row only needs its key: reading the current values of a deleted
				// DataRow throws. Computed, identity and timestamp values are left to the server.
				if (fi.IsCalc || fi.IsAuto || fi.SqlType.ToLower() == "timestamp" || dr.RowState == DataRowState.Deleted)
					continue;
				names.Add(fi.SafeName);
				values.Add("@v" + i);
				settings.Add(string.Format("{0} = @v{1}", fi.SafeName, i));
				cmd.Parameters.AddWithValue("@v" + i, dr[fi.Name]);
			}
			string table = Helper.SafeTableName(tableName);
			// An insert needs no key check, so the server can supply identity values.
			if (dr.RowState == DataRowState.Added)
			{
				cmd.CommandText = string.Format("insert into {0} ({1}) values ({2})", table,
					string.Join(", ", names.ToArray()), string.Join(", ", values.ToArray()));
				return cmd;
			}
			// An update or delete needs at least one key column in the grid.
			if (keys.Count == 0)
				throw new ApplicationException(string.Format("The rows of {0} cannot be saved without its primary key", tableName));
			string where = string.Join(" and ", keys.ToArray());
			// For example "update T set Name = @v1 where Id = @k0", or "delete from T where Id =
			// @k0".
			cmd.CommandText = (dr.RowState == DataRowState.Deleted)
				? string.Format("delete from {0} where {1}", table, where)
				: string.Format("update {0} set {1} where {2}", table, string.Join(", ", settings.ToArray()), where);
			return cmd;
		}

		/// <summary>
		/// A column's definition for ALTER COLUMN: its type and nullability.
		/// </summary>
		private string ColumnDefinition(string table, string column)
		{
			// The schema is read fresh; the column name must match exactly.
			SqlTableSchema schema = Helper.MakeSchemaFor(table, ConnectionString);
			for (int i = 0; i < schema.Count; i++)
			{
				if (schema[i].Name != column)
					continue;
				FieldInfo fi = (FieldInfo)schema[i].Clone();
				// A cloned field with identity and default cleared scripts only what ALTER COLUMN
				// takes, without changing the cached schema.
				fi.IsAuto = false;
				fi.HasDefault = false;
				return FieldScripter.ScriptField(fi, table);
			}
			// For an unknown column the user gets just the quoted name to complete.
			return Helper.SafeSqlField(column);
		}

		private bool Confirm(Form owner, string question)
		{
			// Only Yes confirms; closing the box counts as No.
			return MessageBox.Show(owner, question, DriverName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		/// <summary>
		/// Asks for one line of SQL; null on Cancel.
		/// </summary>
		private static string PromptForText(Form owner, string title, string text)
		{
			// A plain modal form: Enter presses OK and Escape presses Cancel.
			using (Form prompt = new Form())
			{
				TextBox textBox = new TextBox();
				Button ok = new Button();
				Button cancel = new Button();
				prompt.Text = title;
				prompt.ClientSize = new System.Drawing.Size(420, 70);
				prompt.FormBorderStyle = FormBorderStyle.FixedDialog;
				prompt.StartPosition = FormStartPosition.CenterParent;
				textBox.SetBounds(10, 10, 400, 20);
				textBox.Text = text;
				ok.SetBounds(250, 40, 75, 23);
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				cancel.SetBounds(335, 40, 75, 23);
				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;
				prompt.Controls.AddRange(new Control[] { textBox, ok, cancel });
				prompt.AcceptButton = ok;
				prompt.CancelButton = cancel;
				// Blank text is treated like Cancel; other text is returned untrimmed.
				return (prompt.ShowDialog(owner) == DialogResult.OK && textBox.Text.Trim().Length > 0) ? textBox.Text : null;
			}
		}

		/// <summary>
		/// The popup of a tool's grid: the Service Broker scripts of its objects, the properties
		/// of a type, a column property's editor.
		/// </summary>
		private static void AddToolItems(CustomMenuItem menu, Command command)
		{
			Command.CommandAction text = Command.CommandAction.text;
			// Chosen by the name of the tool that filled the grid.
			switch (command.Name)
			{
				case SqlServerTools.BROKER_MESSAGES:
					AddItems(menu, "Script drop message type", Tool("SB_DROPMSG", text));
					break;
				case SqlServerTools.BROKER_CONTRACTS:
					AddItems(menu, "Script drop contract", Tool("SB_DROPCONTRACT", text));
					break;
				case SqlServerTools.BROKER_SERVICES:
					AddItems(menu, "Script drop service", Tool("SB_DROPSERVICE", text));
					break;
				case SqlServerTools.BROKER_QUEUES:
					AddItems(menu, "Script drop queue", Tool("SB_DROPQUEUE", text),
						"Script toggle activation", Tool("SB_TOGACT", text), "Script toggle status", Tool("SB_TOGSTAT", text));
					break;
				case SqlServerTools.BROKER_CONVERSATIONS:
					AddItems(menu, "Script end conversation", Tool("SB_ENDCONV", text));
					break;
				case SqlServerTools.EXTENDED_PROPERTIES:
					AddItems(menu, "Show properties", Tool(SqlServerTools.EXTENDED_PROPERTY, Command.CommandAction.poptable));
					break;
				case SqlServerTools.EXTENDED_PROPERTY:
					// Only property rows whose first column is COLUMN can be edited here.
					if (command[Command.TableParameterName(0)] == "COLUMN")
						AddItems(menu, "Edit property", Tool(SqlServerTools.EDIT_FIELD_INFO, Command.CommandAction.driveraction));
					break;
			}
			// Only for tool names starting with SB_ that added items above.
			if (command.Name.StartsWith("SB_") && menu.Items.Count > 0)
			{
				AddItems(menu, "-", "", "Add Service Broker objects", Tool(SqlServerTools.BROKER_ADD, Command.CommandAction.driveraction));
				// The last item is Add Service Broker objects; marking it row independent lets it
				// run without a selected row.
				menu.Items[menu.Items.Count - 1].IsRowIndependent = true;
			}
		}

		/// <summary>
		/// C# for the table: an Entity Framework class in each configuration style, a LINQ to SQL
		/// or PetaPoco class, each in a module with a sample that reads the table.
		/// </summary>
		private static CustomMenuItem ClassGeneratorMenu()
		{
			Command.CommandAction text = Command.CommandAction.text;
			CustomMenuItem menu = new CustomMenuItem(CustomMenuItem.ItemType.menu, "Generate class");
			AddItems(menu,
				"Entity Framework, annotations", Tool(SqlServerTools.EF_CLASS, text, "SCOPE", "2", "STYLE", "Annotations"),
				"Entity Framework, fluent", Tool(SqlServerTools.EF_CLASS, text, "SCOPE", "2", "STYLE", "FluentCentral"),
				"Entity Framework, configuration class", Tool(SqlServerTools.EF_CLASS, text, "SCOPE", "2", "STYLE", "FluentIndividual"),
				"LINQ to SQL", Tool(SqlServerTools.LINQ_CLASS, text, "SCOPE", "2"),
				"PetaPoco", Tool(SqlServerTools.PETAPOCO_CLASS, text, "SCOPE", "2"));
			return menu;
		}

		/// <summary>
		/// namesAndValues are extra parameter name and value pairs passed through to the tag.
		/// </summary>
		private static string Tool(string name, Command.CommandAction action, params string[] namesAndValues)
		{
			return SqlServerTools.CommandTag(name, action, namesAndValues);
		}

		/// <summary>
		/// Adds items given as name, command tag pairs; "-" is a separator.
		/// </summary>
		private static void AddItems(CustomMenuItem menu, params string[] namesAndTags)
		{
			// Needs an even count of strings, since each name is read with the tag after it.
			for (int i = 0; i < namesAndTags.Length; i += 2)
			{
				// A separator's tag is ignored, so callers pass "".
				if (namesAndTags[i] == "-")
					menu.AddItem(new CustomMenuItem(CustomMenuItem.ItemType.separator));
				else
					menu.AddItem(new CustomMenuItem(CustomMenuItem.ItemType.item, namesAndTags[i], namesAndTags[i + 1]));
			}
		}
	}
}
