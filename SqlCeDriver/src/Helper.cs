using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using DbView;

namespace SqlCeDriver
{
  /// <summary>
  /// Quoting, search clauses and the schema queries, run through a version's accessor
  /// </summary>
  public class Helper
  {
    const string FIELD_COLUMNS = "Field Name|Type|Length|Dp|PKey?|Auto?|FKey?|Index?|Calc?|Def?|Default/Computed|nulls?";

    SqlCEDataAccessor accessor;

    public Helper(SqlCEDataAccessor accessor)
    {
      this.accessor = accessor;
    }

    /// <summary>
    /// Runs one query with its values as parameters @p0, @p1 ...
    /// </summary>
    internal DataTable Query(string connStr, string sql, string tableName, params object[] values)
    {
      DataTable dt = accessor.Query(connStr, sql, tableName, values);
      dt.TableName = tableName;
      new DataTableExtraInfoManager(dt).Command = sql;
      return dt;
    }

    /// <summary>
    /// After rows were written with their own identity values, sets the identity column to carry
    /// on after the largest one.
    /// </summary>
    public void ResetAutoIdentity(string connStr, string tableName)
    {
      string table = tableName.TrimStart('[').TrimEnd(']');
      string sql = @"
select COLUMN_NAME, AUTOINC_SEED, AUTOINC_INCREMENT
  from INFORMATION_SCHEMA.COLUMNS
 where TABLE_NAME = @p0 and AUTOINC_INCREMENT is not null";
      DataTable auto = Query(connStr, sql, "AUTO", table);
      if (auto.Rows.Count == 0)
        return;

      string field = SafeSqlField(auto.Rows[0][0].ToString());
      long increment = IntOf(auto.Rows[0][2]);
      DataTable max = Query(connStr, string.Format("select max({0}) from {1}", field, SafeTableName(table)), "MAX");
      long seed = (max.Rows[0][0] == DBNull.Value) ? IntOf(auto.Rows[0][1]) : Convert.ToInt64(max.Rows[0][0]) + increment;
      // DDL takes no parameters; both numbers come from the database itself
      string alter = string.Format("ALTER TABLE {0} ALTER COLUMN {1} IDENTITY ({2},{3})", SafeTableName(table), field, seed, increment);
      accessor.Query(connStr, new string[] { alter }, "RESEED");
    }

    /// <summary>
    /// One row per column of the table: the 12 columns of a Fields grid
    /// </summary>
    internal DataTable MakeFieldsTable(string connStr, string tableName)
    {
      string sql = @"
select COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE,
       AUTOINC_INCREMENT, COLUMN_HASDEFAULT, COLUMN_DEFAULT, IS_NULLABLE
  from INFORMATION_SCHEMA.COLUMNS
 where TABLE_NAME = @p0
 order by ORDINAL_POSITION";
      DataTable columns = Query(connStr, sql, "COLUMNS", tableName);

      string keySql = @"
select c.CONSTRAINT_TYPE, k.COLUMN_NAME
  from INFORMATION_SCHEMA.TABLE_CONSTRAINTS c
  join INFORMATION_SCHEMA.KEY_COLUMN_USAGE k on k.CONSTRAINT_NAME = c.CONSTRAINT_NAME and k.TABLE_NAME = c.TABLE_NAME
 where c.TABLE_NAME = @p0";
      List<string> pkeys = new List<string>();
      List<string> fkeys = new List<string>();
      foreach (DataRow dr in Query(connStr, keySql, "KEYS", tableName).Rows)
      {
        if (dr[0].ToString() == "PRIMARY KEY")
          pkeys.Add(dr[1].ToString());
        else if (dr[0].ToString() == "FOREIGN KEY")
          fkeys.Add(dr[1].ToString());
      }
      List<string> indexed = new List<string>();
      foreach (DataRow dr in Query(connStr, "select COLUMN_NAME from INFORMATION_SCHEMA.INDEXES where TABLE_NAME = @p0", "INDEXES", tableName).Rows)
        indexed.Add(dr[0].ToString());

      DataTable fields = DataTableHelpers.MakeDataTable(tableName, FIELD_COLUMNS, "SSIISSSSSSSS");
      foreach (DataRow dr in columns.Rows)
      {
        string name = dr[0].ToString();
        string type = dr[1].ToString();
        int length = (int)IntOf(dr[2] != DBNull.Value ? dr[2] : dr[3]);
        fields.Rows.Add(name, type, length, (int)IntOf(dr[4]),
          Flag(pkeys.Contains(name)), Flag(dr[5] != DBNull.Value), Flag(fkeys.Contains(name)),
          Flag(indexed.Contains(name)), "", Flag(dr[6] != DBNull.Value && Convert.ToBoolean(dr[6])),
          dr[7].ToString(), Flag(dr[8].ToString() == "YES"));
      }
      new DataTableExtraInfoManager(fields).Command = sql;
      return fields;
    }

    /// <summary>
    /// The table's columns as FieldInfo, in column order
    /// </summary>
    internal FieldInfo[] MakeSchemaFor(string connStr, string tableName)
    {
      return MakeSchemaFor(MakeFieldsTable(connStr, tableName));
    }

    internal static FieldInfo[] MakeSchemaFor(DataTable fields)
    {
      List<FieldInfo> schema = new List<FieldInfo>();
      foreach (DataRow dr in fields.Rows)
      {
        string type = dr[1].ToString();
        FieldInfo fi = new FieldInfo(dr[0].ToString(), type, (int)dr[2]);
        fi.Dp = (int)dr[3];
        fi.IsPKey = dr[4].ToString() == "Y";
        fi.IsAuto = dr[5].ToString() == "Y";
        fi.IsFKey = dr[6].ToString() == "Y";
        fi.IsIndexed = dr[7].ToString() == "Y";
        fi.HasDefault = dr[9].ToString() == "Y";
        fi.AllowsNulls = dr[11].ToString() == "Y";
        fi.IsUnicode = type.StartsWith("n");
        schema.Add(fi);
      }
      return schema.ToArray();
    }

    /// <summary>
    /// The column type as written in DDL, e.g. nvarchar(50) or numeric(18,2)
    /// </summary>
    internal static string TypeText(string type, int length, int dp)
    {
      switch (type)
      {
        case "nvarchar": case "nchar": case "binary": case "varbinary":
          return string.Format("{0}({1})", type, length);
        case "numeric":
          return string.Format("{0}({1},{2})", type, length, dp);
        default:
          return type;
      }
    }

    /// <summary>
    /// Opens the database with a small query; false and the error when it fails
    /// </summary>
    internal static bool TestConnection(SqlCEDataAccessor accessor, string connStr, out string message)
    {
      try
      {
        DataTable dt = accessor.Query(connStr, "select count(*) from INFORMATION_SCHEMA.TABLES where TABLE_TYPE = 'TABLE'", "TEST", new object[0]);
        message = string.Format("Connect tested OK.\n{0} tables", dt.Rows[0][0]);
        return true;
      }
      catch (Exception e)
      {
        message = e.Message;
        return false;
      }
    }

    /// <summary>
    /// Data Source is the .sdf file; a password is added only when one is given
    /// </summary>
    internal static string MakeConnectionString(string file, string password)
    {
      DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
      builder["Data Source"] = file;
      if (password.Length > 0)
        builder["Password"] = password;
      return builder.ConnectionString;
    }

    /// <summary>
    /// The comparison for a search text: ^ anchors it at the start, $ at the end, both make it
    /// exact; the pattern to pass as the parameter comes back in value.
    /// </summary>
    internal static string MakeSearchClause(string seek, string paramName, out string value)
    {
      value = string.Format("%{0}%", seek.Trim());
      if (seek.Length == 0)
        return "like " + paramName;

      char fc = seek[0];
      char lc = seek[seek.Length - 1];
      if ((fc == '^') && (lc == '$') && seek.Length > 1)
      {
        value = seek.Substring(1, seek.Length - 2);
        return "= " + paramName;
      }
      if (fc == '^')
        value = string.Format("{0}%", seek.Substring(1).Trim());
      else if (lc == '$')
        value = string.Format("%{0}", seek.Substring(0, seek.Length - 1));
      return "like " + paramName;
    }

    public static string SafeSqlField(string field)
    {
      if (field.Length == 0)
        return field;

      if ((field[0] == '[') && (field[field.Length - 1] == ']'))
        return field;

      if (field.IndexOf('.') > 0)
        return field;

      return "[" + field.Trim() + "]";
    }

    public static string SafeTableName(string tableName)
    {
      if (tableName.Length == 0)
        return tableName;

      if ((tableName[0] == '[') && (tableName[tableName.Length - 1] == ']'))
        return tableName;

      if (TableIsSubQuery(tableName))
        return tableName;

      return "[" + tableName + "]";
    }

    internal static bool TableIsSubQuery(string tableName)
    {
      return tableName.Replace(" ", "").Replace("\n", "").Replace("\r", "").ToUpper().IndexOf("(SELECT") != -1;
    }

    static string Flag(bool isSet)
    {
      return isSet ? "Y" : "";
    }

    static long IntOf(object value)
    {
      return (value == DBNull.Value) ? 0 : Convert.ToInt64(value);
    }
  }
}
