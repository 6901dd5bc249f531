/*
 * Defines the table scripting and copying operations that work between a data source and another
 * saved connection.
 */
namespace DbViewDriver
{
    public interface ISqlOperations
    {
        string ScriptSynchContents(IDataSource source, string tableName, DbView.connInfo synchSourceConnInfo);
        void CopyTable(IDataSource source, string sourceTableName, DbView.connInfo copyTargetConnInfo, string targetTableName);
    }
}
