/*
 * Answers schema and lookup questions for one SQL Server data source, running every query through
 * its connection string. GetSchema builds one table's field list, while GetBasicSchemas fetches
 * the columns of several tables in a single query and groups the rows by table. GetTables and
 * GetFkInfo run the version-specific templates with an empty filter. BuildLookupCommand produces a
 * select that fetches rows for a list of key values, in that list's order when the list is short.
 * The same object serves as both interfaces.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SimpleEntry;
using DbView;
using DbViewDriver;

namespace SqlServerDriver {
  public class SqlServerOptionInterfaceImplementations : ISchemaInfo, ILookup {
    private SqlServerDataSource datasource;
    private List<FieldInfo> fields { get; set; }
    string table = "";
    public SqlServerOptionInterfaceImplementations(SqlServerDataSource driverIn) {
      datasource = driverIn;
    }
    public string ConnectionString { get { return datasource.ConnectionString; } }

    public FieldInfo[] GetSchema(string tableName) {
      // The schema is copied into the fields list, and ToArray hands each caller its own array.
      if (fields == null || tableName != table) {
        var schema = Helper.MakeSchemaFor(tableName, datasource.ConnectionString);
        fields = new List<FieldInfo>();
        for (int i = 0; i < schema.Count; ++i) {
          fields.Add(schema[i]);
        }
      }
      return fields.ToArray();
    }

    public Dictionary<string, FieldInfo[]> GetBasicSchemas(string[] tableNames) {
      var dict = new Dictionary<string, FieldInfo[]>();

      // Single quotes are doubled so each name forms a valid T-SQL literal; joined with "','"
      // inside the template's quotes, {"A","s.B"} becomes 'A','s.B'.
      var quotedNames = Array.ConvertAll(tableNames, n => n == null ? n : n.Replace("'", "''"));
      var tableList = string.Join("','", quotedNames);

      // Tables in dbo are named without a schema and the others as schema.table, matching the
      // names passed in. Length halves max_length for the first listed type ids, uses precision
      // for the second list and shows MAX for -1. A column counts as a key if any index on it is a
      // primary key. Sorting by table name and then column_id keeps each table's rows together,
      // which the grouping loop below needs.
      string sql = @"
select     case when sc.name='dbo' then t.name else sc.name+'.'+t.name end as [Table Name], 
           cols.name as [Field Name],
           type_name(cols.user_type_id) as [Type], 
           case when cols.max_length = -1 then 'MAX' 
                else convert(varchar(20), case when cols.system_type_id in (231,239) then cols.max_length/2 
                                               when cols.system_type_id in (59,60,62,106,108) then cols.precision
                                               else cols.max_length end) end as [Length],
           case when cols.system_type_id in (59,60,62,106,108) then cols.scale else null end [Dp],
          case when ind.is_primary_key = 1 then 'Yes' else '' end as [PKey?],
          case cols.is_nullable when 0 then 'No' else '' end as [Nulls?]
  from sys.columns cols
  join sys.tables t on cols.object_id = t.object_id
  left join sys.schemas sc on sc.schema_id = t.schema_id
  left join (select ic.object_id, ic.column_id, 
                    max(cast(is_primary_key as tinyint)) as is_primary_key, 
                    min(cast(is_primary_key as tinyint)) as is_non_pk_index
               from sys.index_columns ic 
               join sys.indexes ind on ind.object_id = ic.object_id and ind.index_id = ic.index_id 
               group by ic.object_id, ic.column_id) ind on ind.object_id = cols.object_id  and ind.column_id = cols.column_id 
where case when sc.name='dbo' then t.name else sc.name+'.'+t.name end in ('{0}')    
  order by  case when sc.name='dbo' then '    .'+t.name else sc.name+'.'+t.name end,
			cols.column_id
";
      var query = string.Format(sql, tableList);
      var queryDt = Helper.GenericQuery(ConnectionString, query);
      var tablename = "";
      var columns = new List<FieldInfo>();
      foreach (DataRow dr in queryDt.Rows) {
        // [Table Name], [Field Name], [Type], [Length], [Dp], [PKey?], [Nulls?]
        var rowTablename = dr[0].ToString();
        var fieldname = dr[1].ToString();
        var type = dr[2].ToString();
        var length = dr[3].ToString();
        string dp = dr[4].ToString();
        var ispk = dr[5].ToString();
        var nulls = dr[6].ToString();
        // An empty Nulls? cell means the column is nullable, so it becomes "Yes" and TfFromData
        // returns true; "No" gives false.
        nulls = nulls.Length == 0 ? "Yes" : nulls;
        // "MAX" maps to -1, an empty cell to 0, and "50" to 50.
        var flen = length.ToUpper() == "MAX" ? -1 : length.Length == 0 ? 0 : Convert.ToInt32(length);

        var fi = new FieldInfo(fieldname, type, flen);
        fi.IsPKey = TfFromData(ispk);
        if (type.ToUpper() == "NCHAR" || type.ToUpper() == "NVARCHAR") { fi.IsUnicode = true; }
        fi.AllowsNulls = TfFromData(nulls);
        fi.Dp = dp.Length == 0 ? 0 : Convert.ToInt32(dp);
        // When the table name changes, the previous table's columns are stored; ToArray copies
        // them, so clearing the list afterwards is harmless.
        if(rowTablename != tablename) {
          if (!string.IsNullOrEmpty(tablename)) {
            dict.Add(tablename, columns.ToArray());
            columns.Clear();
          }
          tablename = rowTablename;
        }
        
        columns.Add(fi);
      }
      // The last group is stored after the loop; an empty result gives an empty dictionary.
      if (!string.IsNullOrEmpty(tablename)) {
        dict.Add(tablename, columns.ToArray());
      }
      return dict;
    }

    string DataFromCell(DataRow dr, string columnName) {
      if (!dr.Table.Columns.Contains(columnName)) {
        return "";
      }
      return dr[columnName].ToString();
    }

    /// <summary>
    /// An empty string is false; a leading Y, y, T, t or 1 is true and a leading 0 is false. A
    /// leading N or n is false only for strings of up to two characters, so "No" is false but
    /// "Nope" is true, as is any other text.
    /// </summary>
    bool TfFromData(string data) {
      if (data.Length == 0) { return false; }
      switch (data[0]) {
        case 'Y': case 'y': case 'T': case 't': return true;
      }
      if (data[0] == '1') { return true; }
      if (data[0] == '0') { return false; }
      if (data[0] == 'N' || data[0] == 'n') {
        if (data.Length <= 2) { return false; }
      }
      return true;
    }

    /// <summary>
    /// With an empty filter the template lists all tables; the first column of each row holds the
    /// name.
    /// </summary>
    public string[] GetTables() {
      var filter = "";
      var sql = SqlServerTemplates.AltTableTemplate(datasource.SqlVersion);
      var command = SqlServerTemplates.Templates.ProcessFilterClause(sql, filter, datasource.IsCaseSensitive);
      DataTable dt = Helper.GenericQuery(ConnectionString, command);
      var names = new List<string>();
      foreach (DataRow dr in dt.Rows) {
        names.Add(dr[0].ToString());
      }
      return names.ToArray();
    }

    public DataTable GetFkInfo() {
      var sql = SqlServerTemplates.Templates.FetchTemplate(datasource.SqlVersion, Commands.Cmnd.ForeignKeys);
      var command = SqlServerTemplates.Templates.ProcessFilterClause(sql, "", datasource.IsCaseSensitive);
      return Helper.GenericQuery(ConnectionString, command);
    }

    public DbViewDriver.ISchemaInfo GetSchemaInfo() {
      return this;
    }

    /// <summary>
    /// The key fields are joined into a bracketed list, so {"Id","Name"} becomes [Id],[Name];
    /// lookupData is a comma-separated value list placed directly inside the IN clause.
    /// </summary>
    public string BuildLookupCommand(string pkTable, string[] pkFields, string keyField, string lookupData) {
      var sqlSa = "select [{0}] from {1} where {2} in ({3})";
      var fields = string.Join("],[", pkFields);
      string command = string.Format(sqlSa, fields, Helper.SafeTableName(pkTable), Helper.SafeSqlField(keyField),
        lookupData);
      if (lookupData.Contains(",")) {
        // There could be issues when 200 or 1000 params are used, so only add in the order criteria when there are less. 
        var data = lookupData.Split(',');
        // The case expression maps each value to its position, so the rows come back in
        // lookupData's order; "5,3" adds "when 5 then 0 when 3 then 1".
        if (data.Length < 40) {
          var clause = "";
          for (int k = 0; k < data.Length; ++k) {
            clause += string.Format("when {0} then {1} ", data[k], k);
          }
          var extra = string.Format(" order by case {0} {1} end", Helper.SafeSqlField(keyField), clause);
          command = command + extra;
        }
      }
      return command;
    }
  }
}
