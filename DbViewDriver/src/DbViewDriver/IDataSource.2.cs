namespace DbViewDriver
{
    /// <summary>
    /// Both methods return script text for the named table in the source.
    /// </summary>
    public interface IScripting
    {
        string ScriptTable(IDataSource source, string tableName);
        string ScriptData(IDataSource source, string tableName);
    }
    public interface ISqlOperations
    {
        /// <summary>
        /// The connection passed in names the other database, the sync source or the copy target.
        /// </summary>
        string ScriptSynchContents(IDataSource source, string tableName, DbView.connInfo synchSourceConnInfo);
        void CopyTable(IDataSource source, string sourceTableName, DbView.connInfo copyTargetConnInfo, string targetTableName);
    }
}
