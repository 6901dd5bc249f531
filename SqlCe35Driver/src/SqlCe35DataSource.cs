/*
 * Plugs the Compact 3.5 variant into the shared SqlCeDataSource by supplying its driver name, the
 * V350 version and an SqlCEDataAccessor35. Each IDataSource member forwards to the matching _Impl
 * method of the base class, so the shared logic runs against 3.5 data access through GetAccessor.
 */
using System;
using System.Data;

using SqlCeDriver;
using DbView;
using DbViewDriver;

namespace SqlCe35Driver
{
	public class SqlCe35DataSource : SqlCeDataSource, IDataSource
	{
		public static IDataSource Source { get { return g_source; } }
		/// <summary>
		/// One instance is created when the type is first used and is handed out through Source.
		/// </summary>
		private static IDataSource g_source = new SqlCe35DataSource();

		/// <summary>
		/// Returns a new accessor on each call, so callers share no accessor state.
		/// </summary>
		public override SqlCEDataAccessor GetAccessor()
		{
			return new SqlCEDataAccessor35();
		}

		protected override string DriverNameInternal { get { return "Sql Server Compact 3.5"; } }
		protected override SqlCeDataSource.Version VersionInternal { get { return SqlCeDataSource.Version.V350; } }

		#region IDataSource Members

		public void Dispose()
		{
		}
		public bool PerformDriverCheck(out string configErrorMessage) { return base.PerformDriverCheck_Impl(out configErrorMessage); }
		public string DriverName { get { return DriverNameInternal; } }
		public bool IsDevelopmentDatabase { get { return false; } }
		public void SetCurrentConnection(ConnectionInfo connectionInfo) { base.SetCurrentConnection_Impl(connectionInfo); }
		public bool ConfigureConnection(IConnectionConfig connectionConfig) { return base.ConfigureConnection_Impl(connectionConfig); }

		/// <summary>
		/// Explicit interface implementation exposing the base class's connection string.
		/// </summary>
		string IDataSource.ConnectionString { get { return base.ConnectionString; } }
		public bool SupportsCommand(Commands.Cmnd command) { return base.SupportsCommand_Impl(command); }
		public DataTable BuildTable(Command command, ViewContext context) { return base.BuildTable_Impl(command, context); }
		public string GetSourceCode(Command command) { return base.GetSourceCode_Impl(command); }
		public string GetSourceCode(ViewContext context, string objectName) { return base.GetSourceCode_Impl(context, objectName); }

		public Command ExecuteDriverAction(Command command, object window, IConnectionConfig connections, string searchText, out bool refreshGrid)
		{
			return base.ExecuteDriverAction_Impl(command, window, connections, searchText, out refreshGrid);
		}

		public bool Update(DataTable table, out string statusMessage) { return base.Update_Impl(table, out statusMessage); }
		public void GetTableSchema(string tableName, out DataTable table, bool full) { base.GetTableSchema_Impl(tableName, out table, full); }
		public CustomMenuItem BuildCustomMenu() { return base.BuildCustomMenu_Impl(); }
		public CustomMenuItem BuildPopupMenu(Command command) { return base.BuildPopupMenu_Impl(command); }
		#region IDatabaseExportSource Members

		public IDatabaseExportSource DatabaseExportSource
		{
			// Each read builds a new export object around a fresh accessor; assigned values are
			// ignored.
			get { return new SqlCEImportExportInterfaceImplementation(this.GetAccessor()); }
			set { ; }
		}

		#endregion
		#region OPTIONAL INTERFACES

		/// <summary>
		/// Schema and lookup share one implementation object; any other
		/// interface request returns null, which callers must treat as unsupported.
		/// </summary>
		public object TryToGetOptionalInterface(OptionalInterface requestedInterface)
		{
			// Export yields the same kind of object as the DatabaseExportSource property, built
			// anew on each request.
			if (requestedInterface == OptionalInterface.Export)
				return this.DatabaseExportSource;
			else if (requestedInterface == OptionalInterface.Schema
				  || requestedInterface == OptionalInterface.Lookup)
				return new SqlCEOptionInterfaceImplementations(this.GetAccessor(), this);
			else
				return null;
		}

		#endregion OPTIONAL INTERFACES
		#endregion IDataSource Members
	}
}
