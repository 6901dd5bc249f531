/*
 * Answers schema and lookup questions for the current Compact database. The connection string is
 * read from the data source on each use, and each query runs through a new Helper over the
 * version's accessor. The table and foreign-key lists use SQL from SqlCeTemplates, whose values
 * list is then passed as the query's parameters. GetSchemaInfo returns this same object, so one
 * instance serves both interfaces.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DbView;
using DbViewDriver;

namespace SqlCeDriver
{
  /// <summary>
  /// Schema and lookup information of the current Compact database
  /// </summary>
  public class SqlCEOptionInterfaceImplementations : ISchemaInfo, ILookup
  {
    SqlCEDataAccessor accessor;
    SqlCeDataSource datasource;

    public SqlCEOptionInterfaceImplementations(SqlCEDataAccessor accessor, SqlCeDataSource ds)
    {
      this.accessor = accessor;
      datasource = ds;
    }

    #region ISchemaInfo Members

    public string ConnectionString
    {
      get { return datasource.ConnectionString; }
    }

    public FieldInfo[] GetSchema(string tableName)
    {
      return new Helper(accessor).MakeSchemaFor(ConnectionString, tableName);
    }

    public Dictionary<string, FieldInfo[]> GetBasicSchemas(string[] tableNames)
    {
      Dictionary<string, FieldInfo[]> dset = new Dictionary<string, FieldInfo[]>();
      // Dictionary.Add throws if a table name appears twice in tableNames.
      foreach (string table in tableNames)
        dset.Add(table, GetSchema(table));
      return dset;
    }

    public string[] GetTables()
    {
      List<object> values = new List<object>();
      // The values list is handed to ObjectListSql, and whatever it then holds is passed as @p0
      // onward.
      string sql = SqlCeTemplates.ObjectListSql(Commands.Cmnd.Tables, "", "", values);
      List<string> tables = new List<string>();
      foreach (DataRow dr in new Helper(accessor).Query(ConnectionString, sql, "TABLES", values.ToArray()).Rows)
        tables.Add(dr[0].ToString());
      return tables.ToArray();
    }

    /// <summary>
    /// TABLE and FIELD of each foreign key field, TARGET the table it refers to
    /// </summary>
    public DataTable GetFkInfo()
    {
      List<object> values = new List<object>();
      string sql = SqlCeTemplates.ObjectListSql(Commands.Cmnd.ForeignKeys, "", "", values);
      DataTable fks = new Helper(accessor).Query(ConnectionString, sql, "FK", values.ToArray());
      DataTable res = DataTableHelpers.MakeDataTable("FK", "TABLE|FIELD|TARGET", "SSS");
      foreach (DataRow dr in fks.Rows)
        res.Rows.Add(dr[0], dr[2], dr[3]);
      return res;
    }

    #endregion

    #region ILookup Members

    public ISchemaInfo GetSchemaInfo()
    {
      return this;
    }

    /// <summary>
    /// Selects pkFields of the rows whose keyField is in lookupData (a comma list of keys), in
    /// the order of that list when it is short.
    /// </summary>
    public string BuildLookupCommand(string pkTable, string[] pkFields, string keyField, string lookupData)
    {
      string cmnd = "select [{0}] from {1} where {2} in ({3})";
      // Together with the brackets in cmnd, joining on "],[" quotes each name: fields A and B give
      // [A],[B].
      string names = string.Join("],[", pkFields);
      string commandString = string.Format(cmnd, names, Helper.SafeTableName(pkTable),
        Helper.SafeSqlField(keyField), lookupData);

      // lookupData goes into the SQL as it stands, so its keys must already be SQL literals.
      string[] indexes = lookupData.Split(',');
      // For 2 to 39 keys, a CASE keeps the list's order: "7,3" adds order by case [Id] when 7 then
      // 0 when 3 then 1 end. One key, or 40 and more, leave the rows unordered.
      if (indexes.Length > 1 && indexes.Length < 40)
      {
        string args = "";
        for (int i = 0; i < indexes.Length; i++)
          args += string.Format("when {0} then {1} ", indexes[i], i);
        commandString += string.Format(" order by case {0} {1} end", Helper.SafeSqlField(keyField), args);
      }
      return commandString;
    }

    #endregion
  }
}
