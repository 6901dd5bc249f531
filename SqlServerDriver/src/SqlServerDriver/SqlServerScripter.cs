using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace SqlServerDriver
{
	/// <summary>
	/// Table scripts (CREATE TABLE with its primary and foreign keys) and row counts.
	/// </summary>
	class SqlServerScripter
	{
		/// <summary>
		/// The primary key's name on every row, with its columns in key order.
		/// </summary>
		const string PRIMARY_KEY = @"
select k.name, c.name
  from sys.key_constraints k
  join sys.index_columns ic on ic.object_id = k.parent_object_id and ic.index_id = k.unique_index_id
  join sys.columns c on c.object_id = ic.object_id and c.column_id = ic.column_id
 where k.parent_object_id = object_id(@object) and k.type = 'PK'
 order by ic.key_ordinal";

		internal static long CountTableRows(string connStr, string tableName)
		{
			string sql = string.Format("select count_big(*) from {0}", Helper.SafeTableName(tableName));
			return Convert.ToInt64(Helper.GenericScalarQuery(connStr, sql, "0"));
		}

		/// <summary>
		/// foreignKeys is a ForeignKeys grid; the keys of this table are scripted from it.
		/// </summary>
		internal static string ScriptTable(string connStr, string tableName, DataTable foreignKeys)
		{
			SqlTableSchema schema = Helper.MakeSchemaFor(tableName, connStr);
			DataTable primaryKey = Helper.GenericQuery(connStr, PRIMARY_KEY, new SqlParameter("@object", tableName));
			return ScriptTable(tableName, schema, primaryKey, foreignKeys);
		}

		internal static string ScriptTable(string tableName, SqlTableSchema schema, DataTable primaryKey, DataTable foreignKeys)
		{
			StringBuilder script = new StringBuilder();
			script.AppendFormat("CREATE TABLE {0}\n(\n", Helper.SafeTableName(tableName));
			for (int i = 0; i < schema.Count; i++)
			{
				string separator = (i < schema.Count - 1 || primaryKey.Rows.Count > 0) ? "," : "";
				script.AppendFormat("\t{0}{1}\n", FieldScripter.ScriptField(schema[i], tableName), separator);
			}
			if (primaryKey.Rows.Count > 0)
			{
				List<string> columns = new List<string>();
				foreach (DataRow dr in primaryKey.Rows)
					columns.Add(Helper.SafeSqlField(dr[1].ToString()));
				script.AppendFormat("\tCONSTRAINT {0} PRIMARY KEY ({1})\n",
					Helper.SafeSqlField(primaryKey.Rows[0][0].ToString()), string.Join(", ", columns.ToArray()));
			}
			script.Append(")\n");

			// columns of the ForeignKeys grid: TABLE, FIELD, TARGET, TARGET_FIELD, FK_NAME,
			// DISABLED, NOT_FOR_REPLICATION, DELETE_RULE, UPDATE_RULE
			FkScripter keys = new FkScripter();
			keys.ConfigureTable(foreignKeys, 0, 4, 1, 2, 3);
			keys.DisabledCol = 5;
			keys.ReplicationCol = 6;
			keys.DeleteActionCol = 7;
			keys.UpdateActionCol = 8;
			script.Append(keys.ScriptKeys(tableName, false, false));
			return script.ToString();
		}
	}
}
