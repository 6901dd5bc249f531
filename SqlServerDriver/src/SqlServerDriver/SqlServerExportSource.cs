using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using DbView;
using DbViewDriver;

namespace SqlServerDriver
{
	/// <summary>
	/// CSV import and export of a table. An import fills a staging table beside it, named
	/// table_DbViewStaging, and then merges that into the table by primary key.
	/// </summary>
	class SqlServerExportSource : IDatabaseExportSource
	{
		const string STAGING_SUFFIX = "_DbViewStaging";

		SqlConnection readConnection;
		SqlDataReader reader;

		public string ConnectionString { get; set; }

		public FieldInfo[] GetSchema(string tableName)
		{
			return Helper.MakeSchemaFor(tableName, ConnectionString).Fields;
		}

		/// <summary>
		/// A string column for each column of the table, in its order, as the staging table has.
		/// </summary>
		public DataTable CreateTransferTable(string tableName)
		{
			DataTable dt = new DataTable(tableName);
			foreach (FieldInfo fi in GetSchema(tableName))
				dt.Columns.Add(fi.Name, typeof(string));
			return dt;
		}

		/// <summary>
		/// Drops the staging table and, with create, makes it again with the table's columns,
		/// all nullable and, with allStrings, all nvarchar(max).
		/// </summary>
		public void CreateStagingTable(string tableName, bool allStrings, bool create)
		{
			string staging = Helper.SafeTableName(tableName + STAGING_SUFFIX);
			StringBuilder sql = new StringBuilder();
			sql.AppendFormat("if object_id(@staging) is not null drop table {0}\n", staging);
			if (create)
			{
				List<string> columns = new List<string>();
				foreach (FieldInfo schemaField in GetSchema(tableName))
				{
					FieldInfo fi = (FieldInfo)schemaField.Clone();
					fi.IsAuto = fi.HasDefault = fi.IsCalc = false;
					fi.AllowsNulls = true;
					columns.Add(allStrings ? fi.SafeName + " nvarchar(max) NULL" : FieldScripter.ScriptField(fi, tableName));
				}
				sql.AppendFormat("create table {0} ({1})", staging, string.Join(", ", columns.ToArray()));
			}
			Execute(sql.ToString(), new SqlParameter("@staging", staging));
		}

		public void PopulateTable(string tableName, DataTable data, bool isStaging)
		{
			using (SqlBulkCopy copy = new SqlBulkCopy(ConnectionString))
			{
				copy.DestinationTableName = Helper.SafeTableName(isStaging ? tableName + STAGING_SUFFIX : tableName);
				foreach (DataColumn col in data.Columns)
					copy.ColumnMappings.Add(col.ColumnName, col.ColumnName);
				copy.WriteToServer(data);
			}
		}

		/// <summary>
		/// Replace empties the table and inserts every staged row; AppendOnly inserts the rows
		/// whose key is new, UpdateOnly updates those whose key is there, Merge does both.
		/// </summary>
		public void UpdateFromStaging(string tableName, string[] importedFields, CsvImportMode mode)
		{
			string table = Helper.SafeTableName(tableName);
			string staging = Helper.SafeTableName(tableName + STAGING_SUFFIX);
			List<string> columns = new List<string>();
			List<string> keyMatch = new List<string>();
			List<string> settings = new List<string>();
			bool setsIdentity = false;
			foreach (FieldInfo fi in GetSchema(tableName))
			{
				if (fi.IsPKey)
					keyMatch.Add(string.Format("t.{0} = s.{0}", fi.SafeName));
				if (Array.IndexOf(importedFields, fi.Name) == -1)
					continue;
				columns.Add(fi.SafeName);
				setsIdentity = setsIdentity || fi.IsAuto;
				if (!fi.IsPKey)
					settings.Add(string.Format("{0} = s.{0}", fi.SafeName));
			}
			string columnList = string.Join(", ", columns.ToArray());
			string match = string.Join(" and ", keyMatch.ToArray());
			string insert = string.Format("insert into {0} ({1}) select {1} from {2} s", table, columnList, staging);
			StringBuilder sql = new StringBuilder("set xact_abort on\nbegin transaction\n");
			if (setsIdentity)
				sql.AppendFormat("set identity_insert {0} on\n", table);
			if (mode == CsvImportMode.Replace)
				sql.AppendFormat("delete from {0}\n{1}\n", table, insert);
			if ((mode == CsvImportMode.UpdateOnly || mode == CsvImportMode.Merge) && settings.Count > 0)
				sql.AppendFormat("update t set {0} from {1} t join {2} s on {3}\n",
					string.Join(", ", settings.ToArray()), table, staging, match);
			if (mode == CsvImportMode.AppendOnly || mode == CsvImportMode.Merge)
				sql.AppendFormat("{0} where not exists (select 1 from {1} t where {2})\n", insert, table, match);
			if (setsIdentity)
				sql.AppendFormat("set identity_insert {0} off\n", table);
			sql.Append("commit transaction");
			Execute(sql.ToString());
		}

		public DataTable ReadData(string tableName, string[] fields, string filterClause, string orderClause)
		{
			DataTable dt = Helper.GenericQuery(ConnectionString, MakeSelect(tableName, fields, filterClause, orderClause));
			dt.TableName = tableName;
			return dt;
		}

		/// <summary>
		/// Opens a reader for ReadNext and returns the number of rows it will give.
		/// </summary>
		public int ReadInit(string tableName, string[] fields, string filterClause, string orderClause)
		{
			int count = CountRows(tableName, filterClause);
			readConnection = new SqlConnection(ConnectionString);
			readConnection.Open();
			SqlCommand cmd = readConnection.CreateCommand();
			cmd.CommandText = MakeSelect(tableName, fields, filterClause, orderClause);
			reader = cmd.ExecuteReader();
			return count;
		}

		public bool ReadNext(out object[] data)
		{
			data = null;
			if (!reader.Read())
				return false;
			data = new object[reader.FieldCount];
			reader.GetValues(data);
			return true;
		}

		public void ReadClose()
		{
			if (reader != null)
				reader.Close();
			if (readConnection != null)
				readConnection.Close();
			reader = null;
			readConnection = null;
		}

		public int CountRows(string tableName, string filterClause)
		{
			string sql = string.Format("select count(*) from {0}{1}", Helper.SafeTableName(tableName), Where(filterClause));
			return Convert.ToInt32(Helper.GenericScalarQuery(ConnectionString, sql, "0"));
		}

		private static string MakeSelect(string tableName, string[] fields, string filterClause, string orderClause)
		{
			List<string> columns = new List<string>();
			foreach (string field in fields)
				columns.Add(Helper.SafeSqlField(field));
			return string.Format("select {0} from {1}{2}{3}",
				(columns.Count > 0) ? string.Join(", ", columns.ToArray()) : "*", Helper.SafeTableName(tableName),
				Where(filterClause), (orderClause.Trim().Length > 0) ? " order by " + orderClause : "");
		}

		private static string Where(string filterClause)
		{
			return (filterClause.Trim().Length > 0) ? " where " + filterClause : "";
		}

		/// <summary>
		/// Throws the server's error, for the import to report.
		/// </summary>
		private void Execute(string sql, params SqlParameter[] parameters)
		{
			bool succeeded;
			string message = Helper.GenericExecute(ConnectionString, sql, out succeeded, parameters);
			if (!succeeded)
				throw new ApplicationException(message);
		}
	}
}
