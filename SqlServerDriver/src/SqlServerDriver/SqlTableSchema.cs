using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DbView;

namespace SqlServerDriver
{
	/// <summary>
	/// The columns of one table as FieldInfo objects, read from a Fields grid.
	/// </summary>
	public class SqlTableSchema
	{
		List<FieldInfo> fields = new List<FieldInfo>();

		public int Count { get { return fields.Count; } }

		public FieldInfo this[int index] { get { return fields[index]; } }

		public FieldInfo[] Fields { get { return fields.ToArray(); } }

		/// <summary>
		/// The Fields grid of one table: one row per column in column order.
		/// </summary>
		public static DataTable MakeFieldInfoTable(string connStr, string tableName)
		{
			string sql = SqlServerTemplates.Templates.ProcessFilterClause(SqlServerTemplates.FieldsTemplate, "", false);
			return Helper.GenericQuery(connStr, sql, new SqlParameter("@object", tableName));
		}

		/// <summary>
		/// Reads one field per row. The column names are given in this order: name, type, length,
		/// decimal places, pkey, auto, fkey, index, computed, default, default or computed
		/// definition, nulls. Length MAX is -1, Auto holds "(seed,increment)", flags are "Yes" or
		/// empty, and nulls is "No" for a NOT NULL column.
		/// </summary>
		public void Populate(DataTable fieldInfo, params string[] columnNames)
		{
			fields.Clear();
			foreach (DataRow dr in fieldInfo.Rows)
			{
				string length = dr[columnNames[2]].ToString();
				FieldInfo fi = new FieldInfo(dr[columnNames[0]].ToString(), dr[columnNames[1]].ToString(),
					(length.ToUpper() == "MAX") ? -1 : ToInt(length, 0));
				fi.Dp = ToInt(dr[columnNames[3]].ToString(), 0);
				fi.IsPKey = IsSet(dr[columnNames[4]]);
				fi.IsAuto = IsSet(dr[columnNames[5]]);
				if (fi.IsAuto)
				{
					string[] seedInc = dr[columnNames[5]].ToString().Trim('(', ')').Split(',');
					fi.AutoSeed = ToInt(seedInc[0], 1);
					fi.AutoInc = ToInt(seedInc[seedInc.Length - 1], 1);
				}
				fi.IsFKey = IsSet(dr[columnNames[6]]);
				fi.IsIndexed = IsSet(dr[columnNames[7]]);
				fi.IsCalc = IsSet(dr[columnNames[8]]);
				fi.HasDefault = IsSet(dr[columnNames[9]]);
				fi.ConstraintDefinition = dr[columnNames[10]].ToString();
				fi.AllowsNulls = dr[columnNames[11]].ToString() != "No";
				string type = fi.SqlType.ToUpper();
				fi.IsUnicode = (type == "NCHAR" || type == "NVARCHAR" || type == "NTEXT");
				fields.Add(fi);
			}
		}

		private static bool IsSet(object cell)
		{
			return cell.ToString().Length > 0;
		}

		private static int ToInt(string text, int defaultValue)
		{
			int result;
			return int.TryParse(text.Trim(), out result) ? result : defaultValue;
		}
	}
}
