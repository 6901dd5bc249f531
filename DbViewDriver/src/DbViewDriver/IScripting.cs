/*
 * Two calls that each take a source and table name and return text.
 */
namespace DbViewDriver
{
    public interface IScripting
    {
        string ScriptTable(IDataSource source, string tableName);
        string ScriptData(IDataSource source, string tableName);
    }
}
