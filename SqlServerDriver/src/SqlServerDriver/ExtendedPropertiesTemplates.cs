/*
 * Builds SQL Server catalog queries that list the extended properties with one given name on one
 * kind of database object. Each private constant is a query over sys.extended_properties joined to
 * the catalog view for one object kind, with the property name left as a {0} format item. The
 * string overload of GetExtendedPropertiesTemplate picks a template from the item-type string,
 * escapes the property name and formats it in. The Command overload only reads the item type and
 * property name from a command and passes them on. The public constants name columns that the
 * templates' aliases produce.
 */
using System;

namespace SqlServerDriver {
    /// <summary>
    /// Holds only constants and static methods, so there is no instance state to set up or share.
    /// </summary>
    class ExtendedPropertiesTemplates {
        /// <summary>
        /// Position 0 in the results of the table-based templates (table, column, foreign key,
        /// index, default, check, primary key, trigger) holds the "schema.table" name. The
        /// database, schema, DDL trigger, dataspace and datafile templates put other names first.
        /// </summary>
        public const int COLUMN_INDEX_SCHEMA_TABLE = 0;

        /// <summary>
        /// These names match the Property_Name and Property_Value aliases that every template
        /// except UNSUPPORTED_TEMPLATE selects. Renaming an alias in one template breaks lookups by
        /// these names for that object kind.
        /// </summary>
        public const string COLUMN_PROPERTY_NAME = "Property_Name";
        public const string COLUMN_PROPERTY_VALUE = "Property_Value";

        /// <summary>
        /// Matches the Column_Name alias, which only COLUMN_TEMPLATE selects.
        /// </summary>
        public const string COLUMN_TABLE_COLUMN = "Column_Name";

        /// <summary>
        /// Class 1 with minor_id 0 keeps properties on the table itself, because column properties
        /// also use class 1 but carry the column id in minor_id. Rows whose value equals 1, as text
        /// or as a number, are left out. The [[ ]] section holds optional LIKE clauses on schema,
        /// table, property name and value.
        /// </summary>
        private const string TABLE_TEMPLATE = @"
SELECT  SCH.name + '.' + TBL.name AS TABLE_NAME,
        SEP.name AS Property_Name,
        SEP.value AS Property_Value
FROM    sys.tables TBL
INNER JOIN sys.schemas SCH ON TBL.SCHEMA_ID = SCH.SCHEMA_ID
INNER JOIN sys.extended_properties SEP ON TBL.OBJECT_ID = SEP.major_id
WHERE   SEP.CLASS = 1
        AND SEP.minor_id = 0
        AND (SEP.value <> '1'
             AND SEP.value <> 1)
		and SEP.name = '{0}'
 [[ and ((UPPER(SCH.name) like '%%')
       or (UPPER(TBL.name) like '%%')
	   or (UPPER(SCH.name + '.' + TBL.name) like '%%')
	   or (UPPER(SEP.name) like '%%')
	   or (UPPER(convert(varchar(1024), SEP.value)) like '%%'))
 ]]order by SCH.name, TBL.name, SEP.name";

        /// <summary>
        /// The join on both major_id and minor_id pairs each property with the one column whose
        /// column_id equals its minor_id. Ordering by minor_id then lists a table's columns in
        /// column_id order.
        /// </summary>
        private const string COLUMN_TEMPLATE = @"
SELECT  SCH.name + '.' + TBL.name AS TABLE_NAME,
        COL.name AS Column_Name,
        SEP.name AS Property_Name,
        SEP.value AS Property_Value
FROM    sys.extended_properties SEP
INNER JOIN sys.columns COL ON SEP.major_id = COL.OBJECT_ID
                              AND SEP.minor_id = COL.column_id
INNER JOIN sys.tables TBL ON SEP.major_id = TBL.OBJECT_ID
INNER JOIN sys.schemas SCH ON TBL.SCHEMA_ID = SCH.SCHEMA_ID
WHERE SEP.CLASS = 1
  AND (SEP.value <> '1' AND SEP.value <> 1)
  and SEP.name = '{0}'
 [[ and ((UPPER(SCH.name) like '%%')
       or (UPPER(TBL.name) like '%%')
	   or (UPPER(SCH.name + '.' + TBL.name) like '%%')
	   or (UPPER(COL.name) like '%%')
	   or (UPPER(SEP.name) like '%%')
	   or (UPPER(convert(varchar(1024), SEP.value)) like '%%'))
 ]]
order by SCH.name, TBL.name, SEP.minor_id, SEP.name
";

        /// <summary>
        /// Foreign-key properties hang on the key's own object id, and the owning table is reached
        /// through the key's parent_object_id. No class or minor_id condition is applied here.
        /// </summary>
        private const string FK_TEMPLATE = @"
SELECT  SCH.name + '.' + TBL.name AS TABLE_NAME,
        SFK.name AS FOREIGN_KEY_NAME,
        SEP.name AS Property_Name,
        SEP.value AS Property_Value
FROM    sys.extended_properties SEP
INNER JOIN sys.foreign_keys SFK ON SEP.major_id = SFK.OBJECT_ID
INNER JOIN sys.tables TBL ON SFK.parent_object_id = TBL.OBJECT_ID
INNER JOIN sys.schemas SCH ON TBL.SCHEMA_ID = SCH.SCHEMA_ID
 where SEP.name = '{0}'
 [[ and ((UPPER(SCH.name) like '%%')
       or (UPPER(TBL.name) like '%%')
	   or (UPPER(SCH.name + '.' + TBL.name) like '%%')
	   or (UPPER(SEP.name) like '%%')
	   or (UPPER(convert(varchar(1024), SEP.value)) like '%%'))
 ]]
order by SCH.name + '.' + TBL.name, SFK.name, SEP.name
";

        /// <summary>
        /// Database-level properties belong to no object, so DB_NAME() supplies the name column,
        /// and there is no [[ ]] filter section.
        /// </summary>
        private const string DATABASE_TEMPLATE = @"
SELECT DB_NAME() as Database_Name,
       SEP.name AS Property_Name,
       SEP.value AS Property_Value
FROM   sys.extended_properties SEP
WHERE  class_desc = N'DATABASE'
  and  SEP.name = '{0}'";

        /// <summary>
        /// Schema properties keep the schema_id in major_id. The optional filter matches on the
        /// schema name only.
        /// </summary>
        private const string SCHEMA_TEMPLATE = @"
SELECT  SCH.name AS SCHEMA_NAME,
        SEP.name AS Property_Name,
        SEP.value AS Property_Value
FROM    sys.extended_properties SEP
INNER JOIN sys.schemas SCH ON SEP.major_id = SCH.SCHEMA_ID
WHERE SEP.class_desc = N'SCHEMA'
  and SEP.name = '{0}'
[[ and (UPPER(SCH.name) like '%%') ]]";

        /// <summary>
        /// Parameter properties keep the parameter id in minor_id. FN, IF and TF objects are
        /// labelled Function, P is labelled Procedure, and other types get empty text. The ORDER BY
        /// maps these to F, P and Z, so within a schema functions sort before procedures and other
        /// types come last.
        /// </summary>
        private const string PARAMETER_TEMPLATE = @"
SELECT  SCH.name +'.'+OBJ.name AS Name,
		case when OBJ.type in  ('FN', 'IF', 'TF') then 'Function'
			 when OBJ.type in  ('P') then 'Procedure'
			 else '' end as Object_type, 
        PRM.name AS ParameterName,
        SEP.name AS Property_Name,
        SEP.value AS Property_Value
FROM    sys.extended_properties SEP
INNER JOIN sys.objects OBJ ON SEP.major_id = OBJ.OBJECT_ID
INNER JOIN sys.schemas SCH ON OBJ.SCHEMA_ID = SCH.SCHEMA_ID
INNER JOIN sys.parameters PRM ON SEP.major_id = PRM.OBJECT_ID
                                 AND SEP.minor_id = PRM.parameter_id
WHERE   SEP.class_desc = N'PARAMETER'
  and SEP.name = '{0}'
 [[ and (UPPER(SCH.name) like '%%'
		  or UPPER(SCH.name +'.'+OBJ.name) like '%%'
          or UPPER(OBJ.name) like '%%')
  ]]
order by SCH.name, case when OBJ.type in  ('FN', 'IF', 'TF') then 'F'
		 when OBJ.type in  ('P') then 'P'
		 else 'Z' end,  OBJ.name, SEP.minor_id, PRM.parameter_id";

        /// <summary>
        /// The nested join binds schemas to tables first, and the trailing ON then ties that pair
        /// to the index by object id. The is_primary_key = 0 condition leaves primary-key indexes
        /// to PK_TEMPLATE, which reaches them through sys.key_constraints.
        /// </summary>
        private const string INDEX_TEMPLATE = @"
 SELECT  SCH.name + '.' + TBL.name AS TABLE_NAME,
        SIX.name AS INDEX_NAME,
        SEP.name AS Property_Name,
        SEP.value AS Property_Value
 FROM  sys.indexes SIX
INNER JOIN sys.extended_properties SEP ON SIX.OBJECT_ID = SEP.major_id
                                          AND SIX.index_id = SEP.minor_id
INNER JOIN sys.tables TBL
INNER JOIN sys.schemas SCH ON TBL.SCHEMA_ID = SCH.SCHEMA_ID ON SIX.OBJECT_ID = TBL.OBJECT_ID
WHERE   SEP.class_desc = N'INDEX'
        AND SIX.is_primary_key = 0
		and SEP.name = '{0}'
		[[ and (UPPER(SCH.name) like '%%'
				 or UPPER(TBL.name) like '%%'
				  or UPPER(SCH.name + '.' + TBL.name) like '%%'
				  or UPPER(SEP.name) like '%%'
				  or UPPER(SIX.name) like '%%') ]]
order by SCH.name, TBL.name, SIX.name, SEP.name";

        /// <summary>
        /// Uses the same nested join form: schemas and tables are joined first, and the pair is
        /// then matched to the default constraint's parent_object_id.
        /// </summary>
        private const string DEFAULT_TEMPLATE = @"
SELECT  SCH.name + '.' + TBL.name AS TABLE_NAME,
        SDC.name AS Default_Name,
		SEP.name AS Property_Name,
        SEP.value AS Property_Value
FROM    sys.default_constraints SDC
INNER JOIN sys.schemas SCH
INNER JOIN sys.tables TBL ON SCH.SCHEMA_ID = TBL.SCHEMA_ID ON SDC.parent_object_id = TBL.OBJECT_ID
INNER JOIN sys.extended_properties SEP ON SDC.OBJECT_ID = SEP.major_id
 where SEP.name = '{0}'
 [[ and ((UPPER(SCH.name) like '%%')
       or (UPPER(TBL.name) like '%%')
	   or (UPPER(SCH.name + '.' + TBL.name) like '%%')
	   or (UPPER(SEP.name) like '%%')
	   or (UPPER(convert(varchar(1024), SEP.value)) like '%%'))
 ]]
 order by SCH.name + '.' + TBL.name, SDC.name, SEP.name";

        /// <summary>
        /// Database-scoped triggers have no schema or table, so the only name column is the bare
        /// trigger name, and there is no filter section.
        /// </summary>
        private const string DDL_TRIGGER_TEMPLATE = @"
 SELECT  TRG.name AS DDL_Trigger_Name,
        SEP.name AS Property_Name,
        SEP.value AS Property_Value
FROM    sys.extended_properties SEP
INNER JOIN sys.triggers TRG ON SEP.major_id = TRG.OBJECT_ID
WHERE   TRG.parent_class_desc = N'DATABASE'
  and SEP.name = '{0}'
";

        /// <summary>
        /// Check constraints are matched by their own object id, and their table is found through
        /// parent_object_id with the same nested schema-and-table join as DEFAULT_TEMPLATE.
        /// </summary>
        private const string CHECK_TEMPLATE = @"
SELECT  SCH.name + '.' + TBL.name AS TABLE_NAME,
        CHK.name AS CheckConstraintName,
        SEP.name AS Property_Name,
        SEP.value AS Property_Value
FROM    sys.extended_properties SEP
INNER JOIN sys.check_constraints CHK ON SEP.major_id = CHK.OBJECT_ID
INNER JOIN sys.schemas SCH
INNER JOIN sys.tables TBL ON SCH.SCHEMA_ID = TBL.SCHEMA_ID ON CHK.parent_object_id = TBL.OBJECT_ID
where SEP.name = '{0}'
 [[ and ((UPPER(SCH.name) like '%%')
       or (UPPER(TBL.name) like '%%')
	   or (UPPER(SCH.name + '.' + TBL.name) like '%%')
	   or (UPPER(SEP.name) like '%%')
	   or (UPPER(convert(varchar(1024), SEP.value)) like '%%'))
 ]]
 order by SCH.name + '.' + TBL.name, CHK.name, SEP.name
";

        /// <summary>
        /// minor_id 0 keeps properties on the view itself and leaves out those on view columns,
        /// which carry the column id in minor_id.
        /// </summary>
        private const string VIEW_TEMPLATE = @"
SELECT  SCH.name + '.' + SVW.name AS VIEW_NAME,
        SEP.name AS Property_Name,
        SEP.value AS Property_Value
FROM    sys.extended_properties SEP
INNER JOIN sys.views SVW ON SEP.major_id = SVW.OBJECT_ID
INNER JOIN sys.schemas SCH ON SVW.SCHEMA_ID = SCH.SCHEMA_ID
WHERE   SEP.minor_id = 0
  and SEP.name = '{0}'
[[ and ((UPPER(SCH.name) like '%%')
       or (UPPER(SVW.name) like '%%')
	   or (UPPER(SCH.name + '.' + SVW.name) like '%%')
	   or (UPPER(SEP.name) like '%%')
	   or (UPPER(convert(varchar(1024), SEP.value)) like '%%'))
 ]]
order by SCH.name + '.' + SVW.name, SEP.name";

        /// <summary>
        /// The LIKE on type_desc lets one template serve both the scalar and table-valued function
        /// item types, which GetExtendedPropertiesTemplate both map here.
        /// </summary>
        private const string FUNCTION_TEMPLATE = @"
SELECT   SCH.name + '.' + SOB.name AS FUNCTION_NAME,
        SEP.name AS Property_Name,
        SEP.value AS Property_Value
FROM    sys.extended_properties SEP
INNER JOIN sys.objects SOB ON SEP.major_id = SOB.OBJECT_ID
INNER JOIN sys.schemas SCH ON SOB.SCHEMA_ID = SCH.SCHEMA_ID
WHERE   SOB.type_desc LIKE N'%FUNCTION%'
        AND SEP.minor_id = 0
		and SEP.name = '{0}'
[[ and ((UPPER(SCH.name) like '%%')
       or (UPPER(SOB.name) like '%%')
	   or (UPPER(SCH.name + '.' + SOB.name) like '%%')
	   or (UPPER(SEP.name) like '%%')
	   or (UPPER(convert(varchar(1024), SEP.value)) like '%%'))
 ]]
order by SCH.name + '.' + SOB.name, SEP.name";

        /// <summary>
        /// Key constraints are tied to their table by parent_object_id, and the type_desc condition
        /// keeps primary keys only.
        /// </summary>
        private const string PK_TEMPLATE = @"
SELECT  SCH.name + '.' + TBL.name AS TABLE_NAME,
        SKC.name AS KeyName,
        SEP.name AS Property_Name,
        SEP.value AS Property_Value
FROM    sys.tables TBL
INNER JOIN sys.schemas SCH ON TBL.SCHEMA_ID = SCH.SCHEMA_ID
INNER JOIN sys.extended_properties SEP
INNER JOIN sys.key_constraints SKC ON SEP.major_id = SKC.OBJECT_ID ON TBL.OBJECT_ID = SKC.parent_object_id
WHERE   SKC.type_desc = N'PRIMARY_KEY_CONSTRAINT'
  and SEP.name = '{0}'
[[ and ((UPPER(SCH.name) like '%%')
	   or (UPPER(SCH.name + '.' + TBL.name) like '%%')
       or (UPPER(SKC.name) like '%%')
	   or (UPPER(SEP.name) like '%%')
	   or (UPPER(convert(varchar(1024), SEP.value)) like '%%'))
 ]]
order by SCH.name + '.' + SKC.name, SEP.name";

        /// <summary>
        /// minor_id 0 keeps procedure-level properties and leaves out parameter properties, which
        /// carry the parameter id in minor_id and are handled by PARAMETER_TEMPLATE.
        /// </summary>
        private const string PROC_TEMPLATE = @"
SELECT SCH.name + '.' + PRC.name AS PROC_NAME,
        SEP.name AS Property_Name,
        SEP.value AS Property_Value
FROM    sys.extended_properties SEP
INNER JOIN sys.procedures PRC ON SEP.major_id = PRC.OBJECT_ID
INNER JOIN sys.schemas SCH ON PRC.SCHEMA_ID = SCH.SCHEMA_ID
WHERE   SEP.minor_id = 0
  and SEP.name = '{0}'
[[ and ((UPPER(SCH.name) like '%%')
       or (UPPER(PRC.name) like '%%')
	   or (UPPER(SCH.name + '.' + PRC.name) like '%%')
	   or (UPPER(SEP.name) like '%%')
	   or (UPPER(convert(varchar(1024), SEP.value)) like '%%'))
 ]]
order by SCH.name + '.' + PRC.name, SEP.name
";

        /// <summary>
        /// Also returns the owning table's object id as ObjectID alongside the names. The
        /// property-name condition appears twice with {0}, and String.Format fills every occurrence
        /// with the same value.
        /// </summary>
        private const string TRIGGER_TEMPLATE = @"
SELECT  SCH.name + '.' + TBL.name AS TABLE_NAME,
        TRG.name AS TRIGGER_NAME,
        SEP.name AS Property_Name,
        SEP.value AS Property_Value,
        TBL.OBJECT_ID AS ObjectID
FROM    sys.tables TBL
INNER JOIN sys.triggers TRG ON TBL.OBJECT_ID = TRG.parent_id
INNER JOIN sys.extended_properties SEP ON TRG.OBJECT_ID = SEP.major_id
INNER JOIN sys.schemas SCH ON TBL.SCHEMA_ID = SCH.SCHEMA_ID
 where SEP.name = '{0}'
   and SEP.name = '{0}'
[[ and ((UPPER(SCH.name) like '%%')
       or (UPPER(TBL.name) like '%%')
	   or (UPPER(SCH.name + '.' + TBL.name) like '%%')
       or (UPPER(TRG.name) like '%%')
	   or (UPPER(SEP.name) like '%%')
	   or (UPPER(convert(varchar(1024), SEP.value)) like '%%'))
 ]]
order by SCH.name + '.' + TBL.name, TRG.name, SEP.name
";

        /// <summary>
        /// Restricted to ROWS_FILEGROUP data spaces and to DATASPACE properties. The id is returned
        /// as DataSpaceID.
        /// </summary>
        private const string DATASPACE_TEMPLATE = @"
SELECT  DSP.name AS DataSpace,
        SEP.name AS Property_Name,
        SEP.value AS Property_Value,
        DSP.data_space_id AS DataSpaceID
FROM    sys.extended_properties SEP
INNER JOIN sys.data_spaces DSP ON SEP.major_id = DSP.data_space_id
WHERE   DSP.type_desc = 'ROWS_FILEGROUP'
  and SEP.class_desc = N'DATASPACE'
  and SEP.name = '{0}'
";

        /// <summary>
        /// Database files are matched by the file_id in major_id. The data space name comes through
        /// the file's own data_space_id.
        /// </summary>
        private const string DATAFILE_TEMPLATE = @"
SELECT  DSP.name AS DataSpaceName,
        DBF.name AS LogicalFileName,
        SEP.name AS Property_Name,
        SEP.value AS Property_Value
FROM    sys.extended_properties SEP
INNER JOIN sys.database_files DBF ON SEP.major_id = DBF.FILE_ID
INNER JOIN sys.data_spaces DSP ON DBF.data_space_id = DSP.data_space_id
WHERE   SEP.class_desc = N'DATABASE_FILE'
  and SEP.name = '{0}'
";

        /// <summary>
        /// Returned for XML schema collections and for any item type that matches no branch,
        /// including null. It has no {0}, so the property name is ignored.
        /// </summary>
        private const string UNSUPPORTED_TEMPLATE = @"
select 'Sorry, properties of this type are inaccessible in this version of DbViewSharp' as Message_of_apology
";

        /// <summary>
        /// Reads the item type from the command's first table parameter and the property name from
        /// its "PROP" entry, then delegates to the string overload.
        /// </summary>
        public static string GetExtendedPropertiesTemplate(DbView.Command command) {
            string ItemType = command[DbView.Command.TableParameterName(0)];
            string PropName = command["PROP"];

            return GetExtendedPropertiesTemplate(ItemType, PropName);
        }

        /// <summary>
        /// The comparisons are exact and case-sensitive, so "view" or a null item type falls
        /// through to UNSUPPORTED_TEMPLATE.
        /// </summary>
        public static string GetExtendedPropertiesTemplate(string itemType, string propertyName) {
            string result = itemType == "DATABASE" ? DATABASE_TEMPLATE
                : itemType == "USER_TABLE" ? TABLE_TEMPLATE
                : itemType == "COLUMN" ? COLUMN_TEMPLATE
                : itemType == "SCHEMA" ? SCHEMA_TEMPLATE
                : itemType == "PARAMETER" ? PARAMETER_TEMPLATE
                : itemType == "INDEX" ? INDEX_TEMPLATE
                : itemType == "FOREIGN_KEY_CONSTRAINT" ? FK_TEMPLATE
                : itemType == "DEFAULT_CONSTRAINT" ? DEFAULT_TEMPLATE
                : itemType == "DDL_TRIGGER" ? DDL_TRIGGER_TEMPLATE
                : itemType == "CHECK_CONSTRAINT" ? CHECK_TEMPLATE
                : itemType == "PRIMARY_KEY_CONSTRAINT" ? PK_TEMPLATE
                : itemType == "SQL_SCALAR_FUNCTION" ? FUNCTION_TEMPLATE
                : itemType == "SQL_STORED_PROCEDURE" ? PROC_TEMPLATE
                : itemType == "SQL_TABLE_VALUED_FUNCTION" ? FUNCTION_TEMPLATE
                : itemType == "SQL_TRIGGER" ? TRIGGER_TEMPLATE
                : itemType == "VIEW" ? VIEW_TEMPLATE
                : itemType == "XML_SCHEMA_COLLECTION" ? UNSUPPORTED_TEMPLATE
                : itemType == "DATASPACE" ? DATASPACE_TEMPLATE
                : itemType == "DATABASE_FILE" ? DATAFILE_TEMPLATE
                : UNSUPPORTED_TEMPLATE;

            // Doubling single quotes keeps the name inside its SQL string literal. For example,
            // O'Brien becomes O''Brien, which SQL Server reads back as O'Brien. A null name stays
            // null, and String.Format writes empty text in its place.
            string safePropertyName = propertyName == null ? null : propertyName.Replace("'", "''");
            // {0} is the only format item in the templates, so the [[ ]] markers and the % signs
            // pass through unchanged.
            return String.Format(result, safePropertyName);
        }
    }
}
