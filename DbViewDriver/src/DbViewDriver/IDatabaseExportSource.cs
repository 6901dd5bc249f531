using DbView;

namespace DbViewDriver
{
    /// <summary>
    /// CsvImportMode selects how UpdateFromStaging merges staged rows into the real table.
    /// </summary>
    public enum CsvImportMode { Replace, AppendOnly, UpdateOnly, Merge };

    public interface IDatabaseExportSource
    {
        /// <summary>
        /// the connection string the model is currently using
        /// </summary>
        string ConnectionString { get; set; }

        /// <summary>
        /// for base schema data, reteurn the SQL schema item collection
        /// rather than comulate what is apperently a little known difficult task
        /// </summary>
        FieldInfo[] GetSchema(string tableName);

        /// <summary>
        /// build a single data table for just ourselves, in order that
        /// the item will be feed the same direction
        /// </summary>
        System.Data.DataTable CreateTransferTable(string tableName);

        /// <summary>
        /// create a staging table with the given name (standard workspace name)
        /// to hold the new data
        /// mode = 0 for replaeall so must be a complete copy of the real table
        /// mode = 1,2,3 can be a subset of its field (where done via update )
        /// </summary>
        void CreateStagingTable(string tableName, bool isStaging, bool create);

        //
        // populate with values (new, overlay
        //
        void PopulateTable(string tableName, System.Data.DataTable data, bool isStaging);

        /// <summary>
        /// do whatever the given mode of update requires
        /// mode = 0 for replaeall so must be a complete copy of the real table
        /// mode = 1,2,3 can be a subset of its field (where done via update )
        /// </summary>
        void UpdateFromStaging(string tableName, string[] importedFields, CsvImportMode mode);


        /// <summary>
        /// read a datatable
        /// </summary>
        System.Data.DataTable ReadData(string tableName, string[] fields, string filterClause, string orderClause);


        /// <summary>
        /// for base data, build a reader and return the count of available data, 
        /// rather than comulate what is apperently a little known difficult task
        /// </summary>
        int ReadInit(string tableName, string[] fields, string filterClause, string orderClause);

        /// <summary>
        /// loop read
        /// </summary>
        bool ReadNext(out object[] data);

        //
        // close loop read
        //
        void ReadClose();

        /// <summary>
        /// CountRows returns the number of rows in the table that match the filter clause.
        /// </summary>
        int CountRows(string tableName, string filterClause);
    }
}
