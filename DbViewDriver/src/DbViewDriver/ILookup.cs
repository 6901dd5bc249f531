namespace DbViewDriver
{
    /// <summary>
    /// drivers claiming to support this interface have the ability to maintain a
    /// user selected lookup from a foreign key value presented out from a browse
    /// </summary>
    public interface ILookup
    {
        /// <summary>
        /// returns a value if there is a lookup table available (same tiling
        /// as its primary key - very important) building a T-SQL like schema
        /// on the results may require the caller to provide a list of schema
        /// to reject as not appllicable in results
        /// </summary>
        ISchemaInfo GetSchemaInfo();

        /// <summary>
        /// given pkTable, pkFields, row hid(keyField) and the largest lookup overlay data,
        /// build an SQL command that will make that lookup
        /// for the current driver. pkFields are the engine primary fields per the table,
        /// 
        /// keyFields is the desired field name and lookupData is the highest item in the found schema
        /// 
        /// eg (MySQL)       => select 'name' as 'status' from 'status' where 'id'=3;
        /// eg (MS T-SQL)    => select [name] as [status] from [status] where [id]=3;
        /// eg (SQLite)      => select "name" as "status" from "status" where "id"=3;
        /// </summary>
        string BuildLookupCommand(string pkTable, string[] pkFields, string keyField, string lookupData);
    }
}
