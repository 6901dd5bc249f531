// Stand-in for the SQL Server Compact engine (System.Data.SqlServerCe), which is Windows-only native
// code served by no registry. It holds only the types and members that SqlCe35Driver's accessor
// calls, so the driver builds, loads and passes its check. No engine is behind it: opening,
// creating, compacting or upgrading a database raises SqlCeException saying so.
using System;
using System.Collections.Generic;
using System.Data;

namespace System.Data.SqlServerCe
{
	public class SqlCeException : Exception
	{
		public SqlCeException(string message) : base(message) { }

		internal static SqlCeException NoEngine()
		{
			return new SqlCeException("SQL Server Compact engine is not installed on this machine");
		}
	}

	[Flags]
	public enum ResultSetOptions { None = 0, Updatable = 1, Scrollable = 2, Sensitive = 4 }

	public class SqlCeConnection : IDisposable
	{
		public SqlCeConnection() { ConnectionString = ""; }
		public SqlCeConnection(string connectionString) { ConnectionString = connectionString; }

		public string ConnectionString { get; set; }

		public void Open() { throw SqlCeException.NoEngine(); }
		public void Close() { }
		public void Dispose() { }
	}

	public class SqlCeParameterCollection
	{
		private Dictionary<string, object> values = new Dictionary<string, object>();

		public void AddWithValue(string parameterName, object value) { values[parameterName] = value; }
	}

	public class SqlCeCommand : IDisposable
	{
		public SqlCeCommand() { Parameters = new SqlCeParameterCollection(); }
		public SqlCeCommand(string commandText, SqlCeConnection connection) : this()
		{
			CommandText = commandText;
			Connection = connection;
		}

		public string CommandText { get; set; }
		public CommandType CommandType { get; set; }
		public SqlCeConnection Connection { get; set; }
		public SqlCeParameterCollection Parameters { get; private set; }

		// A command runs only on an open connection, which this stand-in never gives.
		public int ExecuteNonQuery() { throw SqlCeException.NoEngine(); }
		public SqlCeDataReader ExecuteReader() { throw SqlCeException.NoEngine(); }
		public SqlCeResultSet ExecuteResultSet(ResultSetOptions options) { throw SqlCeException.NoEngine(); }
		public void Dispose() { }
	}

	public class SqlCeDataAdapter
	{
		public SqlCeDataAdapter() { }
		public SqlCeDataAdapter(string selectCommandText, SqlCeConnection connection)
		{
			SelectCommand = new SqlCeCommand(selectCommandText, connection);
		}

		public SqlCeCommand SelectCommand { get; set; }

		public int Fill(DataSet dataSet, string srcTable) { throw SqlCeException.NoEngine(); }
		public int Update(DataTable dataTable) { throw SqlCeException.NoEngine(); }
	}

	public class SqlCeCommandBuilder
	{
		public SqlCeCommandBuilder(SqlCeDataAdapter adapter) { }
	}

	public class SqlCeEngine : IDisposable
	{
		public SqlCeEngine(string connectionString) { }

		public void CreateDatabase() { throw SqlCeException.NoEngine(); }
		public void Compact(string connectionString) { throw SqlCeException.NoEngine(); }
		public void Upgrade() { throw SqlCeException.NoEngine(); }
		public void Dispose() { }
	}

	// Readers, result sets and records come only from an open database, so none is ever made here.
	public class SqlCeDataReader
	{
		internal SqlCeDataReader() { }

		public int FieldCount { get { throw SqlCeException.NoEngine(); } }
		public object this[int ordinal] { get { throw SqlCeException.NoEngine(); } }
		public bool Read() { throw SqlCeException.NoEngine(); }
		public int GetValues(object[] values) { throw SqlCeException.NoEngine(); }
		public void Close() { }
	}

	public class SqlCeResultSet : SqlCeDataReader
	{
		internal SqlCeResultSet() { }

		public object this[string name] { get { throw SqlCeException.NoEngine(); } }
		public SqlCeUpdatableRecord CreateRecord() { throw SqlCeException.NoEngine(); }
		public void Insert(SqlCeUpdatableRecord record) { throw SqlCeException.NoEngine(); }
		public void Update() { throw SqlCeException.NoEngine(); }
		public void SetValue(int ordinal, object value) { throw SqlCeException.NoEngine(); }
	}

	public class SqlCeUpdatableRecord
	{
		internal SqlCeUpdatableRecord() { }

		public object this[int ordinal] { get { throw SqlCeException.NoEngine(); } set { throw SqlCeException.NoEngine(); } }
		public object this[string name] { get { throw SqlCeException.NoEngine(); } }
	}
}
