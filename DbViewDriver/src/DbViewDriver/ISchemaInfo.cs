using System.Collections.Generic;
using System.Data;
using DbView;

namespace DbViewDriver
{
    /// <summary>
    /// allows the caller to examine the schema and otehr meta data of the underlying
    /// database this driver can bind to
    /// </summary>
    public interface ISchemaInfo
    {
        /// <summary>
        /// the driver might have an alternative connection string for this one item
        /// </summary>
        string ConnectionString { get; }

        /// <summary>
        /// return the complete schema for the given table, or null if there is no schema
        /// </summary>
        FieldInfo[] GetSchema(string tableName);

        /// <summary>
        /// return the schema for every table we name on the list provided
        /// </summary>
        Dictionary<string, FieldInfo[]> GetBasicSchemas(string[] tableNames);

        /// <summary>
        /// return the names of the views and tables we know
        /// </summary>
        string[] GetTables();

        /// <summary>
        /// report any known foreign key data to the caller in three fields:
        /// TABLE, FIELD, TARGET
        /// </summary>
        DataTable GetFkInfo();

    }
}
