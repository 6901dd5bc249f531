/*
 * Serves the data browser's commands against a SQL Server Compact database, while a derived
 * version driver supplies the accessor and driver name. SetCurrentConnection_Impl stores the
 * connection string that every query member reads, so it must run before BuildTable_Impl,
 * GetSourceCode_Impl, Update_Impl or GetTableSchema_Impl can reach a database. BuildTable_Impl
 * asks SqlCeTemplates for SQL, together with a list of parameter values that fills in step with
 * the text. It then runs that SQL through a Helper over the accessor. Table-data and schema
 * results then have their key and index columns marked from the helper's schema by MarkKeys. Ad
 * hoc text is first cut into statements by SplitBatch, and each statement runs on its own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using DbView;
using DbViewDriver;

namespace SqlCeDriver
{
  /// <summary>
  /// The SQL Server Compact driver. A version driver derives from this, supplies its accessor,
  /// name and version, and implements IDataSource by forwarding to the *_Impl members; this class
  /// does not implement IDataSource itself, so the plug-in loader never tries to create it.
  /// </summary>
  public abstract class SqlCeDataSource
  {
    /// <summary>
    /// The engine versions a version driver can stand for
    /// </summary>
    public enum Version { V350 }

    /// <summary>
    /// Starts empty and changes only in SetCurrentConnection_Impl, so every query made before a
    /// connection is set passes an empty connection string.
    /// </summary>
    string connectionString = "";

    /// <summary>
    /// Called at the start of each operation that touches the database rather than held in a field.
    /// </summary>
    public abstract SqlCEDataAccessor GetAccessor();
    protected abstract string DriverNameInternal { get; }
    protected abstract Version VersionInternal { get; }

    public string ConnectionString
    {
      get { return connectionString; }
    }

    /// <summary>
    /// The connection string of a connection: its Database is the .sdf file
    /// </summary>
    public static string MakeConnectionString(ConnectionInfo ci)
    {
      // Only the Database and PWD of the connection take part, so two connections that differ in
      // nothing else give the same string.
      return Helper.MakeConnectionString(ci.Database, ci.PWD);
    }

    /// <summary>
    /// Any exception from asking the accessor for the engine type counts as a missing engine; the
    /// message names the driver and repeats the exception text, and on success it stays empty.
    /// </summary>
    protected bool PerformDriverCheck_Impl(out string configErrorMessage)
    {
      configErrorMessage = "";
      try
      {
        GetAccessor().AccessDatabaseEngineType();
      }
      catch (Exception e)
      {
        configErrorMessage = string.Format("{0} cannot load the SQL Server Compact engine:\n{1}", DriverNameInternal, e.Message);
        return false;
      }
      return true;
    }

    protected void SetCurrentConnection_Impl(ConnectionInfo connectionInfo)
    {
      // Replaces the stored string without opening or checking the database; a bad file shows up
      // only when the next query runs.
      connectionString = MakeConnectionString(connectionInfo);
    }

    protected bool ConfigureConnection_Impl(IConnectionConfig connectionConfig)
    {
      // The form is disposed when the dialog closes, and only an OK result counts as configured.
      using (SqlCeConnectionForm form = new SqlCeConnectionForm(this, connectionConfig))
      {
        return form.ShowDialog() == DialogResult.OK;
      }
    }

    internal string DriverTitle
    {
      get { return DriverNameInternal; }
    }

    /// <summary>
    /// Answers false for the listed commands and true for all others.
    /// </summary>
    protected bool SupportsCommand_Impl(Commands.Cmnd command)
    {
      switch (command)
      {
        case Commands.Cmnd.Views:
        case Commands.Cmnd.ViewSource:
        case Commands.Cmnd.ViewSourceSearch:
        case Commands.Cmnd.Procedures:
        case Commands.Cmnd.ProcedureSource:
        case Commands.Cmnd.ProcedureSourceSearch:
        case Commands.Cmnd.Functions:
        case Commands.Cmnd.FunctionSource:
        case Commands.Cmnd.FunctionSourceSearch:
        case Commands.Cmnd.Triggers:
        case Commands.Cmnd.TriggerSource:
        case Commands.Cmnd.TriggerSourceSearch:
        case Commands.Cmnd.Computed:
        case Commands.Cmnd.ComputedSourceSearch:
        case Commands.Cmnd.AllSourceSearch:
        case Commands.Cmnd.ShowSource:
        case Commands.Cmnd.SearchSource:
        case Commands.Cmnd.Dependencies:
        case Commands.Cmnd.Permissions:
        case Commands.Cmnd.Profile:
        case Commands.Cmnd.ShowProfileData:
        case Commands.Cmnd.Droptable:
        case Commands.Cmnd.Cleartable:
        case Commands.Cmnd.AddColumn:
        case Commands.Cmnd.ChangeColumn:
        case Commands.Cmnd.RemoveColumn:
        case Commands.Cmnd.Extension:
          return false;   // a Compact database has tables and indexes only
      }
      // A command answered true here is not always one BuildTable_Impl handles: TableSource is
      // served by GetSourceCode_Impl, and other unhandled commands reach the exception at the end
      // of BuildTable_Impl.
      return true;
    }

    protected DataTable BuildTable_Impl(Command command, ViewContext context)
    {
      SqlCEDataAccessor accessor = GetAccessor();
      Helper helper = new Helper(accessor);
      // The templates append each value here and name it @p0, @p1 and so on by its index, so the
      // array passed to the query must be this same list, in this order.
      List<object> values = new List<object>();
      DataTable dt;
      switch (command.Cmd)
      {
        case Commands.Cmnd.Tables:
        case Commands.Cmnd.TableFieldSearch:
        case Commands.Cmnd.Indexes:
        case Commands.Cmnd.ForeignKeys:
          // The table comes from TABLE or from the grid row's first column, so a popup on a table
          // row limits Indexes and ForeignKeys to that table. ObjectListSql does not use the table
          // for Tables and TableFieldSearch.
          string sql = SqlCeTemplates.ObjectListSql(command.Cmd, TableParameter(command), context.FilterString, values);
          return helper.Query(ConnectionString, sql, command.Cmd.ToString(), values.ToArray());

        case Commands.Cmnd.Fields:
          // Uses the context's object name, not the command's TABLE parameter.
          return helper.MakeFieldsTable(ConnectionString, context.ObjectName);

        case Commands.Cmnd.TableData:
          ViewDefinition viewDef = context.ViewDef;
          dt = helper.Query(ConnectionString, SqlCeTemplates.TableDataSql(viewDef, context.FilterString, values),
                            viewDef.TableName, values.ToArray());
          // A sub-query view has no table of its own to read a schema from, so its rows get no key
          // marks and are not flagged modifiable.
          if (!Helper.TableIsSubQuery(viewDef.TableName))
            MarkKeys(dt, helper.MakeSchemaFor(ConnectionString, viewDef.TableName), true);
          return dt;

        case Commands.Cmnd.Aggregate:
        case Commands.Cmnd.RowCount:
        case Commands.Cmnd.MinMax:
        case Commands.Cmnd.Average:
        case Commands.Cmnd.LongShort:
          // Inside a view the aggregate takes the view's table and where clause. Without a view it
          // uses the TABLE parameter, and because AggregateSql adds no where clause then, it
          // covers every row.
          string table = (context.ViewDef != null) ? context.ViewDef.TableName : command["TABLE"];
          string aggregate = SqlCeTemplates.AggregateSql(command.Cmd, table, command["FIELD"], context.ViewDef,
                                                         context.FilterString, values);
          return helper.Query(ConnectionString, aggregate, table, values.ToArray());

        case Commands.Cmnd.Lookup:
          // The filter text itself is the SQL that runs.
          return Run(accessor, context.FilterString, "Lookup");

        case Commands.Cmnd.Adhoc:
          // each statement on its own, so the last result set is not merged with earlier ones
          string[] statements = SplitBatch(context.FilterString);
          // Stays an empty table named Adhoc when no statement returns columns. For example, a
          // batch holding a select, then GO, then an update returns the select's rows.
          dt = new DataTable("Adhoc");
          foreach (string statement in statements)
          {
            DataTable result = Run(accessor, statement, "Adhoc");
            if (result.Columns.Count > 0)
              dt = result;
          }
          // The count includes every non-empty statement; an exception from any statement ends the
          // loop, and the statements before it have already run.
          new DataTableExtraInfoManager(dt).SetExtraInfo("MESSAGE", string.Format("{0} statement(s) run", statements.Length));
          return dt;
      }
      throw new ApplicationException(string.Format("{0} is not available for {1}", command, DriverNameInternal));
    }

    protected string GetSourceCode_Impl(Command command)
    {
      string table = TableParameter(command);
      // Only TableSource with a table name gives a script; every other case returns an empty
      // string.
      if (command.Cmd != Commands.Cmnd.TableSource || table.Length == 0)
        return "";
      // The context built here is not read by the overload, which works from the table name alone.
      return GetSourceCode_Impl(new ViewContext(command), table);
    }

    protected string GetSourceCode_Impl(ViewContext context, string objectName)
    {
      Helper helper = new Helper(GetAccessor());
      List<object> values = new List<object>();
      // This foreign-key list also holds keys of other tables that reference this one; ScriptTable
      // drops those rows.
      string fkSql = SqlCeTemplates.ObjectListSql(Commands.Cmnd.ForeignKeys, objectName, "", values);
      return SqlCeTemplates.ScriptTable(objectName, helper.MakeFieldsTable(ConnectionString, objectName),
                                        helper.Query(ConnectionString, fkSql, "FK", values.ToArray()));
    }

    /// <summary>
    /// The driver offers no actions of its own
    /// </summary>
    protected Command ExecuteDriverAction_Impl(Command command, object window, IConnectionConfig connections,
                                               string searchText, out bool refreshGrid)
    {
      refreshGrid = false;
      return new Command(Commands.Cmnd.Nothing);
    }

    protected bool Update_Impl(DataTable table, out string statusMessage)
    {
      List<string> fields = new List<string>();
      foreach (DataColumn dc in table.Columns)
        fields.Add(Helper.SafeSqlField(dc.ColumnName));
      // The reference select lists the grid's own columns in grid order, quoted, from its table,
      // for the accessor's Update to work from.
      string referenceSql = string.Format("select {0} from {1}", string.Join(", ", fields.ToArray()),
                                          Helper.SafeTableName(table.TableName));
      // Success means the accessor returned exactly 1; statusMessage carries whatever the accessor
      // reported.
      return GetAccessor().Update(ConnectionString, referenceSql, table, out statusMessage) == 1;
    }

    protected void GetTableSchema_Impl(string tableName, out DataTable table, bool full)
    {
      Helper helper = new Helper(GetAccessor());
      // The always-false condition returns no rows but the table's full column set and types.
      table = helper.Query(ConnectionString, string.Format("select * from {0} where 1 = 0", Helper.SafeTableName(tableName)),
                           tableName);
      // Schema tables get key marks but are never flagged modifiable.
      MarkKeys(table, helper.MakeSchemaFor(ConnectionString, tableName), false);
    }

    protected CustomMenuItem BuildCustomMenu_Impl()
    {
      return null;
    }

    /// <summary>
    /// Grids whose first column is a table name offer that table's data and structure
    /// </summary>
    protected CustomMenuItem BuildPopupMenu_Impl(Command command)
    {
      CustomMenuItem menu = new CustomMenuItem(CustomMenuItem.ItemType.menu, "Table");
      switch (command.Cmd)
      {
        case Commands.Cmnd.Tables:
        case Commands.Cmnd.TableFieldSearch:
        case Commands.Cmnd.Indexes:
        case Commands.Cmnd.ForeignKeys:
          menu.AddItem(new CustomMenuItem(CustomMenuItem.ItemType.item, "Data", Commands.Cmnd.TableData.ToString()));
          menu.AddItem(new CustomMenuItem(CustomMenuItem.ItemType.item, "Fields", Commands.Cmnd.Fields.ToString()));
          menu.AddItem(new CustomMenuItem(CustomMenuItem.ItemType.item, "Indexes", Commands.Cmnd.Indexes.ToString()));
          menu.AddItem(new CustomMenuItem(CustomMenuItem.ItemType.item, "Foreign keys", Commands.Cmnd.ForeignKeys.ToString()));
          menu.AddItem(new CustomMenuItem(CustomMenuItem.ItemType.item, "Script", Commands.Cmnd.TableSource.ToString()));
          menu.AddItem(new CustomMenuItem(CustomMenuItem.ItemType.separator));
          menu.AddItem(new CustomMenuItem(CustomMenuItem.ItemType.item, "Export to CSV", Commands.Cmnd.Export.ToString()));
          menu.AddItem(new CustomMenuItem(CustomMenuItem.ItemType.item, "Import from CSV", Commands.Cmnd.Import.ToString()));
          menu.AddItem(new CustomMenuItem(CustomMenuItem.ItemType.separator));
          break;
      }
      // Every grid gets these two items; table-list grids get the table items and separators
      // before them.
      menu.AddItem(new CustomMenuItem(CustomMenuItem.ItemType.item, "Show SQL", Commands.Cmnd.ShowCommand.ToString()));
      menu.AddItem(new CustomMenuItem(CustomMenuItem.ItemType.item, "Save grid to Excel", Commands.Cmnd.Excel.ToString()));
      return menu;
    }

    /// <summary>
    /// The table a grid popup command is about: TABLE, or else the first column of the row
    /// </summary>
    static string TableParameter(Command command)
    {
      string table = command["TABLE"];
      // An empty TABLE falls back to the grid's first-column parameter.
      return (table.Length > 0) ? table : command[Command.TableParameterName(0)];
    }

    DataTable Run(SqlCEDataAccessor accessor, string sql, string tableName)
    {
      // The SQL goes as a one-statement array, and the text is saved on the result so the grid can
      // carry the command that produced it.
      DataTable dt = accessor.Query(ConnectionString, new string[] { sql }, tableName);
      new DataTableExtraInfoManager(dt).Command = sql;
      return dt;
    }

    /// <summary>
    /// Ad hoc text runs statement by statement: a line holding only GO ends one
    /// </summary>
    internal static string[] SplitBatch(string script)
    {
      List<string> statements = new List<string>();
      string current = "";
      // Carriage returns are removed first, so text with Windows or Unix line endings splits the
      // same way.
      foreach (string line in script.Replace("\r", "").Split('\n'))
      {
        // GO is matched whatever its case and spacing, but a line such as GO; is kept as text.
        if (line.Trim().ToUpper() == "GO")
        {
          statements.Add(current);
          current = "";
        }
        else
          current += line + "\n";
      }
      statements.Add(current);
      // Pieces with only whitespace are dropped. For example, select 1, GO, GO, select 2 gives two
      // statements, and an empty script gives none, which BuildTable_Impl reports as 0
      // statement(s) run.
      return statements.FindAll(delegate(string s) { return s.Trim().Length > 0; }).ToArray();
    }

    static void MarkKeys(DataTable dt, FieldInfo[] schema, bool modifiable)
    {
      DataTableExtraInfoManager info = new DataTableExtraInfoManager(dt);
      foreach (FieldInfo fi in schema)
      {
        DataColumn dc = dt.Columns[fi.Name];
        // Schema fields absent from the result, such as ones left out of a view's display fields,
        // are skipped; columns are matched by name.
        if (dc == null)
          continue;
        if (fi.IsPKey)
          info.SetPkey(dc);
        if (fi.IsFKey)
          info.SetFkey(dc);
        if (fi.IsIndexed)
          info.SetIndexed(dc);
      }
      if (modifiable)
        info.SetModifiable();
    }
  }
}
