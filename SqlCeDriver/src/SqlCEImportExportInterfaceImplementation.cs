using System;
using System.Collections.Generic;
using System.Data;
using DbView;
using DbViewDriver;

namespace SqlCeDriver
{
  /// <summary>
  /// CSV import and export through the accessor. An import fills a staging table beside the real
  /// one, then moves its rows across in the mode chosen; an export reads rows one by one.
  /// The caller sets ConnectionString first.
  /// </summary>
  public class SqlCEImportExportInterfaceImplementation : IDatabaseExportSource
  {
    SqlCEDataAccessor accessor;
    bool stagingIsAllStrings = true;

    public SqlCEImportExportInterfaceImplementation(SqlCEDataAccessor accessor)
    {
      this.accessor = accessor;
      ConnectionString = "";
    }

    public string ConnectionString { get; set; }

    Helper Helper
    {
      get { return new Helper(accessor); }
    }

    internal static string StagingName(string tableName)
    {
      return "DbViewStaging_" + tableName;
    }

    public FieldInfo[] GetSchema(string tableName)
    {
      return Helper.MakeSchemaFor(ConnectionString, tableName);
    }

    /// <summary>
    /// An empty table shaped like the staging table: one column per field of the table
    /// </summary>
    public DataTable CreateTransferTable(string tableName)
    {
      DataTable dt = new DataTable(tableName);
      if (stagingIsAllStrings)
      {
        foreach (FieldInfo fi in GetSchema(tableName))
          dt.Columns.Add(fi.Name, typeof(string));
      }
      else
      {
        DataTable schema = Helper.Query(ConnectionString, string.Format("select * from {0} where 1 = 0", Helper.SafeTableName(tableName)), tableName);
        foreach (DataColumn dc in schema.Columns)
          dt.Columns.Add(dc.ColumnName, dc.DataType);
      }
      return dt;
    }

    /// <summary>
    /// create makes the staging table anew (text columns when isStaging, else the table's own
    /// types); otherwise the staging table is dropped.
    /// </summary>
    public void CreateStagingTable(string tableName, bool isStaging, bool create)
    {
      string staging = StagingName(tableName);
      List<string> sql = new List<string>();
      DataTable found = Helper.Query(ConnectionString, "select TABLE_NAME from INFORMATION_SCHEMA.TABLES where TABLE_NAME = @p0", "STAGING", staging);
      if (found.Rows.Count > 0)
        sql.Add("drop table " + Helper.SafeTableName(staging));
      if (create)
      {
        stagingIsAllStrings = isStaging;
        List<string> columns = new List<string>();
        foreach (DataRow dr in Helper.MakeFieldsTable(ConnectionString, tableName).Rows)
        {
          string type = dr[1].ToString();
          if (isStaging && type != "ntext" && type != "image")
            type = "nvarchar(4000)";
          else
            type = Helper.TypeText(type, (int)dr[2], (int)dr[3]);
          columns.Add(string.Format("{0} {1} NULL", Helper.SafeSqlField(dr[0].ToString()), type));
        }
        sql.Add(string.Format("create table {0} ({1})", Helper.SafeTableName(staging), string.Join(", ", columns.ToArray())));
      }
      if (sql.Count > 0)
        accessor.Query(ConnectionString, sql.ToArray(), "STAGING");
    }

    public void PopulateTable(string tableName, DataTable data, bool isStaging)
    {
      if (isStaging)
        accessor.PopulateTable(ConnectionString, StagingName(tableName), data, "", true);
      else
        accessor.PopulateTable(ConnectionString, tableName, data, AutoIncField(GetSchema(tableName)), false);
    }

    /// <summary>
    /// Replace empties the table and copies every staged row; AppendOnly copies the rows whose key
    /// is new; UpdateOnly changes the rows whose key is there; Merge does both.
    /// </summary>
    public void UpdateFromStaging(string tableName, string[] importedFields, CsvImportMode mode)
    {
      FieldInfo[] schema = GetSchema(tableName);
      List<string> pkeys = new List<string>();
      List<string> updateFields = new List<string>();
      foreach (FieldInfo fi in schema)
      {
        if (Array.IndexOf(importedFields, fi.Name) == -1)
          continue;
        if (fi.IsPKey)
          pkeys.Add(fi.Name);
        else
          updateFields.Add(fi.Name);
      }

      if ((mode == CsvImportMode.UpdateOnly || mode == CsvImportMode.Merge) && updateFields.Count > 0)
        accessor.UpdateTable(ConnectionString, tableName, StagingName(tableName), pkeys.ToArray(), updateFields.ToArray());
      if (mode == CsvImportMode.UpdateOnly)
        return;

      string autoInc = AutoIncField(schema);
      bool keepsIdentity = autoInc.Length > 0 && Array.IndexOf(importedFields, autoInc) != -1;
      List<string> sql = new List<string>();
      if (keepsIdentity)
        sql.Add(string.Format("set IDENTITY_INSERT {0} ON", Helper.SafeTableName(tableName)));
      if (mode == CsvImportMode.Replace)
        sql.Add("delete from " + Helper.SafeTableName(tableName));
      sql.Add(InsertFromStagingSql(tableName, schema, importedFields, mode != CsvImportMode.Replace));
      accessor.Query(ConnectionString, sql.ToArray(), "IMPORT");
      if (keepsIdentity)
        Helper.ResetAutoIdentity(ConnectionString, tableName);
    }

    /// <summary>
    /// Copies the imported fields of the staged rows, cast to the table's types; onlyNewKeys
    /// leaves out rows whose key is already in the table.
    /// </summary>
    internal static string InsertFromStagingSql(string tableName, FieldInfo[] schema, string[] importedFields, bool onlyNewKeys)
    {
      List<string> targets = new List<string>();
      List<string> sources = new List<string>();
      List<string> keyTests = new List<string>();
      foreach (FieldInfo fi in schema)
      {
        if (Array.IndexOf(importedFields, fi.Name) == -1)
          continue;
        string source = string.Format("CAST(s.{0} AS {1})", fi.SafeName, Helper.TypeText(fi.SqlType, fi.Length, fi.Dp));
        targets.Add(fi.SafeName);
        sources.Add(source);
        if (fi.IsPKey)
          keyTests.Add(string.Format("t.{0} = {1}", fi.SafeName, source));
      }
      string sql = string.Format("insert into {0} ({1}) select {2} from {3} s", Helper.SafeTableName(tableName),
        string.Join(", ", targets.ToArray()), string.Join(", ", sources.ToArray()), Helper.SafeTableName(StagingName(tableName)));
      if (onlyNewKeys && keyTests.Count > 0)
        sql += string.Format(" where not exists (select 1 from {0} t where {1})", Helper.SafeTableName(tableName),
          string.Join(" and ", keyTests.ToArray()));
      return sql;
    }

    public DataTable ReadData(string tableName, string[] fields, string filterClause, string orderClause)
    {
      return Helper.Query(ConnectionString, ReadSql(tableName, fields, filterClause, orderClause), tableName);
    }

    /// <summary>
    /// Opens the reader over the rows and returns how many there are
    /// </summary>
    public int ReadInit(string tableName, string[] fields, string filterClause, string orderClause)
    {
      int count = CountRows(tableName, filterClause);
      accessor.ReadInit(ConnectionString, ReadSql(tableName, fields, filterClause, orderClause));
      return count;
    }

    public bool ReadNext(out object[] data)
    {
      return accessor.ReadNext(out data);
    }

    public void ReadClose()
    {
      accessor.ReadClose();
    }

    public int CountRows(string tableName, string filterClause)
    {
      string sql = "select count(*) from " + Helper.SafeTableName(tableName) + Where(filterClause);
      DataTable dt = Helper.Query(ConnectionString, sql, "COUNT");
      return Convert.ToInt32(dt.Rows[0][0]);
    }

    /// <summary>
    /// The fields of the rows (all when none), with the filter and order clauses given
    /// </summary>
    internal static string ReadSql(string tableName, string[] fields, string filterClause, string orderClause)
    {
      List<string> names = new List<string>();
      foreach (string field in fields)
        names.Add(Helper.SafeSqlField(field));
      string sql = string.Format("select {0} from {1}{2}", (names.Count == 0) ? "*" : string.Join(", ", names.ToArray()),
        Helper.SafeTableName(tableName), Where(filterClause));
      if (orderClause.Length > 0)
        sql += " order by " + orderClause;
      return sql;
    }

    static string Where(string filterClause)
    {
      return (filterClause.Length > 0) ? " where " + filterClause : "";
    }

    static string AutoIncField(FieldInfo[] schema)
    {
      foreach (FieldInfo fi in schema)
        if (fi.IsAuto)
          return fi.Name;
      return "";
    }
  }
}
