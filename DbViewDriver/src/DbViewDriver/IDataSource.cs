using System;
using System.Data;
using DbView;

namespace DbViewDriver
{
    /// <summary>
    /// An interface to the provider of external data for this system in an standard form
    /// </summary>
    public interface IDataSource : IDisposable
    {
        /// <summary>
        /// validate the driver. Called after the driver has been registered by the class constructor and any presence
        /// checks by the driver themselves.
        /// </summary>
        /// <param name="configErrorMessage">what to tell the user why the driver is not going to work.
        /// must not be null, but can be an empty string.</param>
        /// <returns>true if the driver says its ready to go, false if it knows its not.</returns>
        bool PerformDriverCheck(out string configErrorMessage);

        /// <summary>
        /// name of the type of underlying database, not our project implementation of its connection to it
        /// </summary>
        string DriverName { get; }

        /// <summary>
        /// name of the connection the driver is going to use by default. Might not be the driver name, since
        /// one driver class is useful to talk to several different drivers.
        /// </summary>
        string ConnectionString { get; }

        /// <summary>
        /// make this connection the current driver-level connection that's currently registered for the 
        /// driver, overriding anything that existed before.
        /// </summary>
        void SetCurrentConnection(ConnectionInfo connectionInfo);

        /// <summary>
        /// pass our XML style connection configuration data, recieve a select connection string which
        /// might be a string for generic edit or something was newly added.
        /// </summary>
        bool ConfigureConnection(IConnectionConfig connectionConfig);

        /// <summary>
        /// true if this command is supported by this driver
        /// </summary>
        bool SupportsCommand(Commands.Cmnd command);

        /// <summary>
        /// true if this is one of the 'development databases' that you'd want to use
        /// when doing tests, rather than somethign like the 'accounting' databse that you'd be
        /// super pissed about losing.
        /// </summary>
        bool IsDevelopmentDatabase { get; }

        /// <summary>
        /// run the command, producing a result ViewContext
        /// </summary>
        /// <param name="command">the command to handle</param>
        /// <param name="context">command context data</param>
        /// <returns>the data block for the driver to populate into the view, as per the terms of the command</returns>
        DataTable BuildTable(Command command, ViewContext context);

        /// <summary>
        /// given the command, build output source code for that command, but do not update the 
        /// command buffer. The caller will take care of materializing the code
        /// </summary>
        string GetSourceCode(Command command);

        /// <summary>
        /// Given the command context, write the DDL that would create the given object oo
        /// the underlying database engine.
        /// </summary>
        /// <param name="context">command context data</param>
        /// <param name="objectName">ObjectName from context might be overridden (probably for tests)</param>
        string GetSourceCode(ViewContext context, string objectName);

        /// <summary>
        /// try to execute the following driver action. Do whatever is required on the GUI by modal dialog boxes
        /// which need to be called in the right thread space. A reentrant call to the caller is fine with this.
        /// </summary>
        /// <param name="command">a previously built command</param>
        /// <param name="window">a reference to the calling window to use when making new data</param>
        /// <param name="connections">the connection editor</param>
        /// <param name="searchText">the refined search text -maybe should be part of context</param>
        /// <param name="refreshGrid">should the calling grid be refreshed with new content TRUE by default</param>
        /// <returns>a command to continue the grid refresh process with, or Cmnd.Nothing to terminate</returns>
        Command ExecuteDriverAction(Command command, object window, IConnectionConfig connections, string searchText, out bool refreshGrid);

        /// <summary>
        /// try to update the passed data to the underlying table in the data source
        /// </summary>
        bool Update(DataTable table, out string statusMessage);

        /// <summary>
        /// get the schema for the specified table (base information only) and issue a copy of it to the caller
        /// </summary>
        void GetTableSchema(string tableName, out DataTable table, bool full);

        /// <summary>
        /// If you want a menu run a custom query with the driver specified tag and other items
        /// </summary>
        CustomMenuItem BuildCustomMenu();

        /// <summary>
        /// If you want a popup build this item that attach the given command result,
        /// by context built from the driver. Can return null to suppress a popup.
        /// </summary>
        CustomMenuItem BuildPopupMenu(Command command);

        //------------------------------ OPTIONAL INTERFACES

        /// <summary>
        /// allow the user to be shown a selector for the csv export modes. Takes the command so
        /// it can inspect the schema, if needed
        /// </summary>
        IDatabaseExportSource DatabaseExportSource { get; set;  }

 

        /// <summary>
        /// return the object for the requested interface if it exists, null if it doesn't
        /// </summary>
        object TryToGetOptionalInterface(OptionalInterface requestedInterface);
    }

    /// <summary>
    /// Used by TryToGetOptionalInterface to name which optional interface is wanted.
    /// </summary>
    public enum OptionalInterface { Export, Schema, Lookup }
}
