using System;
using System.Data;

namespace SqlCeDriver
{
  /// <summary>
  /// Reports a table copy: total rows and rows done so far
  /// </summary>
  public delegate void ShowProgressDelegate(int total, int done);

  /// <summary>
  /// The engine calls of one SQL Server Compact version. The driver reaches the database only
  /// through these, so each version driver supplies its own from GetAccessor.
  /// </summary>
  public abstract class SqlCEDataAccessor
  {
    /// <summary>
    /// Runs each statement of the list on one connection and returns the first result set
    /// </summary>
    public abstract DataTable Query(string strConnectionString, string[] commandList, string tableName);

    /// <summary>
    /// Runs one query whose values are passed as the parameters @p0, @p1 ... in this order
    /// </summary>
    public abstract DataTable Query(string strConnectionString, string sql, string tableName, object[] values);

    /// <summary>
    /// Saves the changed rows of the table; referenceSql selects the table's columns with its key
    /// </summary>
    public abstract int Update(string strConnectionString, string referenceSql, DataTable updatedTable, out string statusMessage);

    public abstract void CreateDatabaseFile(string strConnectionString);
    public abstract void ResetPassword(string oldConnStr, string newConnStr);
    public abstract void UpgradeDatabase(string connStr);

    /// <summary>
    /// Throws when the engine cannot be loaded
    /// </summary>
    public abstract void AccessDatabaseEngineType();

    public abstract void CopyTable(string sourceConnection, string sourceTable, string tgtConnection, string tgtTable,
                                   string autoIncField, bool copyContent, ShowProgressDelegate progress);
    public abstract void PopulateTable(string connectionString, string tableName, DataTable data, string autoIncField, bool isStaging);
    public abstract void UpdateTable(string connectionString, string targetName, string stagingName, string[] pkeys, string[] updateFields);

    public abstract void ReadInit(string connectionString, string sql);
    public abstract bool ReadNext(out object[] data);
    public abstract void ReadClose();
  }
}
