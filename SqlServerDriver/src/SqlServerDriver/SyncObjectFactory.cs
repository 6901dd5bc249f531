/*
 * Registers the six object kinds that QuickDiffEngine can diff, each with a catalog query and the
 * column positions used to match rows. Every query returns a blank Status column at position 0, so
 * MatchColumns and ObjectIdColumn count from there. A new instance rebuilds the whole list.
 * Callers either look up one entry by name through the indexer or list all names through
 * SyncNames.
 */
using System;
using System.Collections.Generic;

namespace SqlServerDriver
{
    class SyncObjectFactory
    {
        /// <summary>
        /// Registration order here is the order SyncNames returns.
        /// </summary>
        List<SyncObject> syncObjects = new List<SyncObject>();

        internal SyncObjectFactory()
        {
            SyncObject syncObj = new SyncObject();
            syncObj.Name = "Tables";
            // Returns one row per column of each user table, ordered by table and column name.
            syncObj.Query = @"
select     ' ' as [Status],
           t.name as [Table Name],
           cols.name as [Field Name],
           type_name(cols.user_type_id) as [Type], 
           case when cols.max_length = -1 then 'MAX' 
                else convert(varchar(20), case when cols.system_type_id in (231,239) 
                                               then cols.max_length/2 
                                               else cols.max_length end)
                end as [Length], 
           case cols.is_nullable when 0 then 'No' else '' end as [Nulls?], 
           case when ind.is_primary_key = 1 then 'Yes' else '' end as [PKey?],
           case when cols.is_identity = 1 then '('+LTRIM(STR(ISNULL(IDENT_SEED(QUOTENAME(SCHEMA_NAME(t.schema_id))+'.'+QUOTENAME(t.name)),1)))+','
                                                  +LTRIM(STR(ISNULL(IDENT_INCR(QUOTENAME(SCHEMA_NAME(t.schema_id))+'.'+QUOTENAME(t.name)),1)))+')' 
                                          else '' end as [Auto?],
           case when ind.is_non_pk_index = 0 then 'Yes' else '' end as [Index?],
           case when fkey.parent_object_id is not null then 'Yes' else '' end as [FKey?],
           case when c.definition is not null then 'Yes' else '' end as [Def?],
           case cols.is_computed when 1 then 'Yes' else '' end as [Calc?],
           coalesce(c.definition, def.definition,'') as [Default/Computed]
  from sys.columns cols
  join sys.tables t on cols.object_id = t.object_id
  left join (select ic.object_id, ic.column_id, 
			       max(cast(is_primary_key as tinyint)) as is_primary_key, 
				   min(cast(is_primary_key as tinyint)) as is_non_pk_index
				 from sys.index_columns ic 
				 join sys.indexes ind on ind.object_id = ic.object_id and ind.index_id = ic.index_id 
				group by ic.object_id, ic.column_id) ind on ind.object_id = t.object_id and ind.column_id = cols.column_id
  left join (select distinct parent_object_id, parent_column_id 
               from sys.foreign_key_columns) fkey on fkey.parent_object_id = cols.object_id 
                                                 and fkey.parent_column_id = cols.column_id
  left join sys.default_constraints c on c.parent_object_id = t.object_id and c.parent_column_id = cols.column_id 
  left join sys.computed_columns def on def.object_id = t.object_id and def.column_id = cols.column_id
  where t.type = 'U'
 order by t.name, cols.name
";
            // Positions 1 and 2 are Table Name and Field Name, so a row is identified by its table
            // plus column, and the table name serves as the object id.
            syncObj.MatchColumns = new int[] { 1, 2 };
            syncObj.ObjectIdColumn = 1;
            syncObjects.Add(syncObj);

            syncObj = new SyncObject();
            syncObj.Name = "Views";
            // The shared source query returns Status, Name, colid and text at positions 0 to 3.
            // After normalisation only colid 1 rows remain, so matching on {1,2} effectively keys
            // on Name.
            syncObj.Query = GetDiffSourceCodeSql("V");
            syncObj.MatchColumns = new int[] { 1, 2 };
            syncObj.ObjectIdColumn = 1;
            syncObjects.Add(syncObj);

            syncObj = new SyncObject();
            syncObj.Name = "Procedures";
            syncObj.Query = GetDiffSourceCodeSql("P");
            syncObj.MatchColumns = new int[] { 1, 2 };
            syncObj.ObjectIdColumn = 1;
            syncObjects.Add(syncObj);

            syncObj = new SyncObject();
            syncObj.Name = "Triggers";
            syncObj.Query = GetDiffSourceCodeSql("T");
            syncObj.MatchColumns = new int[] { 1, 2 };
            syncObj.ObjectIdColumn = 1;
            syncObjects.Add(syncObj);

            syncObj = new SyncObject();
            syncObj.Name = "Functions";
            // The embedded quotes turn IN ('{0}') into IN ('FN','TF'), covering scalar and
            // table-valued functions.
            syncObj.Query = GetDiffSourceCodeSql("FN','TF");
            syncObj.MatchColumns = new int[] { 1, 2 };
            syncObj.ObjectIdColumn = 1;
            syncObjects.Add(syncObj);
            
            syncObj = new SyncObject();
            syncObj.Name = "Foreign Keys";
            // Returns one row per column pair of each foreign key, naming both tables and both
            // columns.
            syncObj.Query = @"
select ' ' as [Status], 
		convert(sysname,o2.name) as TABLE_WITH_FK,
        convert(sysname,c2.name) as FK_FIELD,
        convert(sysname,o1.name) as PK_TABLE,
        convert(sysname,c1.name) as PKEY,
        OBJECT_NAME(k.constraint_object_id) as FK_NAME,
        case f.is_disabled when 1 then 'Y' else '' end as DISABLED,
        case f.is_not_for_replication when 1 then 'Y' else 'N' end as REPLICATION_SAFE,
        case f.delete_referential_action when 0 then 'NO ACTION' WHEN 1 THEN 'CASCADE' WHEN 2 THEN 'SET_NULL' end as DELETE_RULE,
        case f.update_referential_action when 0 then 'NO ACTION' WHEN 1 THEN 'CASCADE' WHEN 2 THEN 'SET_NULL' end as UPDATE_RULE
 from   sys.foreign_keys f 
 join   sys.foreign_key_columns k on k.constraint_object_id = f.object_id
 join   sys.objects o1 on o1.object_id = f.referenced_object_id
 join   sys.objects o2 on o2.object_id = f.parent_object_id
 join   sys.columns c1 on c1.object_id = f.referenced_object_id and 
                          c1.column_id = k.referenced_column_id
 join   sys.columns c2 on c2.object_id = f.parent_object_id and 
                          c2.column_id = k.parent_column_id
	 
 order by TABLE_WITH_FK, PK_TABLE, FK_FIELD, PKEY
";
            // Positions 1 to 4 are the FK table, FK field, PK table and PK field. ObjectIdColumn
            // -1 makes Execute skip exclusive-row mapping.
            syncObj.MatchColumns = new int[] { 1, 2, 3, 4 };
            syncObj.ObjectIdColumn = -1;
            syncObjects.Add(syncObj);
        }

        /// <summary>
        /// Objects outside dbo are named schema.name. ORDER BY 2,3 sorts by Name then colid, and
        /// NormaliseSource depends on that order. The inner join to syscomments leaves out objects
        /// with no rows there.
        /// </summary>
        private string GetDiffSourceCodeSql(string objectChar)
        {
            string query = @"
SELECT ' ' as [Status], 
		case when s.name = 'dbo' then so.name else s.name+'.'+so.name end as [Name], 
       sc.colid, sc.text 
  FROM sys.objects so 
  JOIN sys.schemas s on s.schema_id = so.schema_id
  JOIN sys.syscomments sc ON so.object_id  = sc.id 
 WHERE type in ('{0}')
ORDER BY 2,3 
";
            return String.Format(query, objectChar);
        }

        /// <summary>
        /// Linear, case-sensitive search that returns the first match, or null when no entry has
        /// that name.
        /// </summary>
        internal SyncObject this[string name]
        {
            get
            {
                foreach (SyncObject syncObject in syncObjects)
                {
                    if (syncObject.Name == name)
                        return syncObject;
                }
                return null;
            }
        }

        /// <summary>
        /// Builds a new array on each call, in registration order.
        /// </summary>
        internal string[] SyncNames
        {
            get
            {
                List<string> objNames = new List<string>();
                foreach (SyncObject syncObject in syncObjects)
                {
                    objNames.Add(syncObject.Name);
                }
                return objNames.ToArray();
            }
        }
    }
}
