/*
 * Builds the SQL text for the Compact driver's object lists, table data, aggregates and table
 * scripts. Each builder adds its values to the caller's list and names them by their index there.
 * The caller must therefore run the text with that same list, and values already in the list move
 * the numbering on. Condition fragments are gathered in lists and joined by Where. ViewWhere adds
 * a view's clauses and search, and FromName turns a sub-query into a usable from item. ScriptTable
 * turns a Fields grid and a ForeignKeys grid into a CREATE TABLE statement and ALTER TABLE
 * statements, each ending with a GO line.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using DbView;

namespace SqlCeDriver
{
  /// <summary>
  /// The SQL of each command, over SQL Server Compact's INFORMATION_SCHEMA views. Every value
  /// goes into the list given and is named @p0, @p1 ... in the text by its place there.
  /// </summary>
  internal class SqlCeTemplates
  {
    /// <summary>
    /// {0} takes the where clause. The inner join with COLUMNS makes Fields the count of each
    /// table's columns.
    /// </summary>
    const string TABLES = @"
select t.TABLE_NAME as [Table Name], count(*) as [Fields]
  from INFORMATION_SCHEMA.TABLES t
  join INFORMATION_SCHEMA.COLUMNS c on c.TABLE_NAME = t.TABLE_NAME
{0}
 group by t.TABLE_NAME
 order by t.TABLE_NAME";

    /// <summary>
    /// Fields appear in their table's column order.
    /// </summary>
    const string TABLE_FIELD_SEARCH = @"
select c.TABLE_NAME as [Table Name], c.COLUMN_NAME as [Field Name], c.DATA_TYPE as [Type]
  from INFORMATION_SCHEMA.COLUMNS c
  join INFORMATION_SCHEMA.TABLES t on t.TABLE_NAME = c.TABLE_NAME
{0}
 order by c.TABLE_NAME, c.ORDINAL_POSITION";

    /// <summary>
    /// One row per index column, in the index's column order.
    /// </summary>
    const string INDEXES = @"
select TABLE_NAME as [Table Name], INDEX_NAME as [Index Name], COLUMN_NAME as [Field Name],
       PRIMARY_KEY as [PKey?], [UNIQUE] as [Unique?]
  from INFORMATION_SCHEMA.INDEXES
{0}
 order by TABLE_NAME, INDEX_NAME, ORDINAL_POSITION";

    /// <summary>
    /// Joining the referenced columns on ORDINAL_POSITION pairs each key column with the referenced
    /// column in the same place, so a key of two columns gives two rows. The ordering keeps the
    /// rows of one key next to each other, which ScriptTable relies on.
    /// </summary>
    const string FOREIGN_KEYS = @"
select rc.CONSTRAINT_TABLE_NAME as [Table Name], rc.CONSTRAINT_NAME as [Key Name], k.COLUMN_NAME as [Field Name],
       rc.UNIQUE_CONSTRAINT_TABLE_NAME as [References], pk.COLUMN_NAME as [Referenced Field],
       rc.UPDATE_RULE as [On Update], rc.DELETE_RULE as [On Delete]
  from INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS rc
  join INFORMATION_SCHEMA.KEY_COLUMN_USAGE k
    on k.CONSTRAINT_NAME = rc.CONSTRAINT_NAME and k.TABLE_NAME = rc.CONSTRAINT_TABLE_NAME
  join INFORMATION_SCHEMA.KEY_COLUMN_USAGE pk
    on pk.CONSTRAINT_NAME = rc.UNIQUE_CONSTRAINT_NAME and pk.TABLE_NAME = rc.UNIQUE_CONSTRAINT_TABLE_NAME
   and pk.ORDINAL_POSITION = k.ORDINAL_POSITION
{0}
 order by rc.CONSTRAINT_TABLE_NAME, rc.CONSTRAINT_NAME, k.ORDINAL_POSITION";

    /// <summary>
    /// The list of tables, columns, indexes or foreign keys; table limits it to one table and
    /// search to names that match.
    /// </summary>
    public static string ObjectListSql(Commands.Cmnd command, string table, string search, List<object> values)
    {
      List<string> where = new List<string>();
      switch (command)
      {
        case Commands.Cmnd.Tables:
          where.Add("t.TABLE_TYPE = 'TABLE'");
          // With no search text, only the table-type condition applies.
          if (search.Length > 0)
            where.Add("t.TABLE_NAME " + SearchClause(search, values));
          return string.Format(TABLES, Where(where));

        case Commands.Cmnd.TableFieldSearch:
          where.Add("t.TABLE_TYPE = 'TABLE'");
          if (search.Length > 0)
            where.Add("c.COLUMN_NAME " + SearchClause(search, values));
          return string.Format(TABLE_FIELD_SEARCH, Where(where));

        case Commands.Cmnd.Indexes:
          // The table name goes in as a parameter value, not as text.
          if (table.Length > 0)
            where.Add("TABLE_NAME = " + AddValue(values, table));
          if (search.Length > 0)
            where.Add(string.Format("(TABLE_NAME {0} or INDEX_NAME {1})",
              SearchClause(search, values), SearchClause(search, values)));
          return string.Format(INDEXES, Where(where));

        case Commands.Cmnd.ForeignKeys:
          if (table.Length > 0)
            where.Add(string.Format("(rc.CONSTRAINT_TABLE_NAME = {0} or rc.UNIQUE_CONSTRAINT_TABLE_NAME = {1})",
              AddValue(values, table), AddValue(values, table)));
          if (search.Length > 0)
            where.Add(string.Format("(rc.CONSTRAINT_TABLE_NAME {0} or rc.UNIQUE_CONSTRAINT_TABLE_NAME {1} or rc.CONSTRAINT_NAME {2})",
              SearchClause(search, values), SearchClause(search, values), SearchClause(search, values)));
          return string.Format(FOREIGN_KEYS, Where(where));
      }
      // Reached by any command other than the four lists.
      throw new ArgumentException(string.Format("{0} is not an object list", command));
    }

    /// <summary>
    /// The rows of a view: its display fields (all when none), its filter and extra clause, the
    /// search text over its search fields, in its sort order.
    /// </summary>
    public static string TableDataSql(ViewDefinition viewDef, string search, List<object> values)
    {
      List<string> fields = new List<string>();
      foreach (SchemaField field in viewDef.DisplayFields)
        fields.Add(field.SqlSafeName);
      List<string> sorts = new List<string>();
      foreach (SchemaField field in viewDef.SortFields)
        sorts.Add(field.SqlSafeName + (field.Ord == "D" ? " DESC" : ""));

      // For example, display fields A and B, a FilterClause of x > 1 and A sorted descending give
      // select A, B from T where (x > 1) order by A DESC, with names written as SqlSafeName and
      // SafeTableName render them.
      string sql = string.Format("select {0} from {1}{2}",
        (fields.Count == 0) ? "*" : string.Join(", ", fields.ToArray()),
        FromName(viewDef.TableName), ViewWhere(viewDef, search, values));
      if (sorts.Count > 0)
        sql += " order by " + string.Join(", ", sorts.ToArray());
      return sql;
    }

    /// <summary>
    /// Group count, row count, min/max, sum/average or shortest/longest of field over the rows
    /// the view shows.
    /// </summary>
    public static string AggregateSql(Commands.Cmnd command, string table, string field, ViewDefinition viewDef,
                                      string search, List<object> values)
    {
      string f = Helper.SafeSqlField(field);
      // With no view, there is no where clause at all, so the aggregate covers the whole table.
      string from = FromName(table) + ((viewDef == null) ? "" : ViewWhere(viewDef, search, values));
      switch (command)
      {
        case Commands.Cmnd.Aggregate:
          // One row per distinct value of the field, with how many rows hold it, in value order.
          return string.Format("select {0}, count(*) as [Count] from {1} group by {0} order by {0}", f, from);
        case Commands.Cmnd.RowCount:
          return string.Format("select count(*) as [Rows] from {0}", from);
        case Commands.Cmnd.MinMax:
          return string.Format("select min({0}) as [Min], max({0}) as [Max] from {1}", f, from);
        case Commands.Cmnd.Average:
          return string.Format("select sum({0}) as [Sum], avg({0}) as [Average] from {1}", f, from);
        case Commands.Cmnd.LongShort:
          return string.Format("select min(len({0})) as [Shortest], max(len({0})) as [Longest] from {1}", f, from);
      }
      throw new ArgumentException(string.Format("{0} is not an aggregate", command));
    }

    /// <summary>
    /// CREATE TABLE for a Fields grid of the table, then its foreign keys from a ForeignKeys grid
    /// </summary>
    public static string ScriptTable(string table, DataTable fields, DataTable foreignKeys)
    {
      StringBuilder script = new StringBuilder();
      script.AppendFormat("CREATE TABLE {0} (\n", Helper.SafeTableName(table));
      List<string> lines = new List<string>();
      List<string> pkeys = new List<string>();
      foreach (DataRow dr in fields.Rows)
      {
        // Uses the Fields grid by position: 0 is the name, 1 the type, 2 and 3 the sizes that
        // TypeText uses, which must hold boxed ints or the casts throw. 4, 5, 9 and 11 are Y
        // flags, and 10 is the default text.
        string line = string.Format("    {0} {1}", Helper.SafeSqlField(dr[0].ToString()),
          Helper.TypeText(dr[1].ToString(), (int)dr[2], (int)dr[3]));
        if (dr[5].ToString() == "Y")
          line += " IDENTITY";
        line += (dr[11].ToString() == "Y") ? " NULL" : " NOT NULL";
        if (dr[9].ToString() == "Y")
          line += " DEFAULT " + dr[10];
        lines.Add(line);
        if (dr[4].ToString() == "Y")
          pkeys.Add(Helper.SafeSqlField(dr[0].ToString()));
      }
      if (pkeys.Count > 0)
        lines.Add(string.Format("    PRIMARY KEY ({0})", string.Join(", ", pkeys.ToArray())));
      script.Append(string.Join(",\n", lines.ToArray()));
      script.Append("\n)\nGO\n");

      // one statement per key; the rows of a key with several fields follow each other
      string keyName = "";
      List<string> keyFields = new List<string>();
      List<string> refFields = new List<string>();
      string refTable = "";
      foreach (DataRow dr in foreignKeys.Rows)
      {
        // Skips rows where this table is the referenced side, which the foreign-key query also
        // returns.
        if (dr[0].ToString() != table)
          continue;
        // A new key name writes out the key gathered so far; on the first row the lists are empty,
        // so nothing is written.
        if (dr[1].ToString() != keyName)
        {
          ScriptKey(script, table, keyName, keyFields, refTable, refFields);
          keyName = dr[1].ToString();
          refTable = dr[3].ToString();
        }
        keyFields.Add(Helper.SafeSqlField(dr[2].ToString()));
        refFields.Add(Helper.SafeSqlField(dr[4].ToString()));
      }
      // Writes out the last key. For example, rows for one key pairing A with X and B with Y give
      // FOREIGN KEY (A, B) REFERENCES R (X, Y).
      ScriptKey(script, table, keyName, keyFields, refTable, refFields);
      return script.ToString();
    }

    static void ScriptKey(StringBuilder script, string table, string keyName, List<string> keyFields,
                          string refTable, List<string> refFields)
    {
      if (keyFields.Count == 0)
        return;
      script.AppendFormat("ALTER TABLE {0} ADD CONSTRAINT {1} FOREIGN KEY ({2}) REFERENCES {3} ({4})\nGO\n",
        Helper.SafeTableName(table), Helper.SafeSqlField(keyName), string.Join(", ", keyFields.ToArray()),
        Helper.SafeTableName(refTable), string.Join(", ", refFields.ToArray()));
      // The lists are reused across keys, so clearing them here starts the next key empty.
      keyFields.Clear();
      refFields.Clear();
    }

    /// <summary>
    /// The where clause of a view: filter clause, extra clause and search, all of which must hold
    /// </summary>
    static string ViewWhere(ViewDefinition viewDef, string search, List<object> values)
    {
      List<string> where = new List<string>();
      if (viewDef.FilterClause.Length > 0)
        where.Add("(" + viewDef.FilterClause + ")");
      if (viewDef.ExtraClause.Length > 0)
        where.Add("(" + viewDef.ExtraClause + ")");
      SchemaField[] searchFields = viewDef.SearchFields;
      if (search.Length > 0 && searchFields.Length > 0)
      {
        List<string> matches = new List<string>();
        foreach (SchemaField field in searchFields)
        {
          // LIKE needs text, so other types are compared in their text form
          string name = (field.Type == SchemaField.SCHEMA_TYPE_STRING)
            ? field.SqlSafeName : string.Format("CAST({0} AS nvarchar(100))", field.SqlSafeName);
          // Each search field adds its own copy of the pattern and gets its own placeholder.
          matches.Add(name + " " + SearchClause(search, values));
        }
        where.Add("(" + string.Join(" or ", matches.ToArray()) + ")");
      }
      return Where(where);
    }

    static string Where(List<string> conditions)
    {
      // An empty string leaves the template's where slot blank.
      if (conditions.Count == 0)
        return "";
      return " where " + string.Join(" and ", conditions.ToArray());
    }

    /// <summary>
    /// A sub-query in the from clause needs a name of its own
    /// </summary>
    static string FromName(string table)
    {
      string name = Helper.SafeTableName(table);
      // Only a sub-query ending in a closing parenthesis gets the alias V, so (select ...) becomes
      // (select ...) as V.
      if (Helper.TableIsSubQuery(name) && name.TrimEnd().EndsWith(")"))
        name += " as V";
      return name;
    }

    static string SearchClause(string search, List<object> values)
    {
      string pattern;
      // The placeholder takes the count before the pattern is added, so if the list holds one
      // value the name is @p1 and the pattern lands at index 1.
      string clause = Helper.MakeSearchClause(search, "@p" + values.Count, out pattern);
      values.Add(pattern);
      return clause;
    }

    static string AddValue(List<object> values, object value)
    {
      values.Add(value);
      // The same rule: the returned name is the index of the value just added.
      return "@p" + (values.Count - 1);
    }
  }
}
