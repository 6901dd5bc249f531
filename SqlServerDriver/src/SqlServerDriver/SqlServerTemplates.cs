/*
 * Returns the SQL text for each catalog command and prepares it for running. FetchTemplate picks a
 * template by command, and picks by server version only for Dependencies. ProcessFilterClause then
 * removes or keeps the template's filter sections, and FilterParameter supplies the @filter value
 * those kept sections refer to. Callers bind @object themselves wherever a template uses it. Most
 * templates are built from constant pieces: NAME, OTHER_NAME, and shared heads such as
 * COMPUTED_HEAD.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using DbView;

namespace SqlServerDriver
{
	/// <summary>
	/// The SQL of each command, read from SQL Server's catalog views (2005 and later). Objects
	/// are named "schema.name", or just "name" in dbo. A template takes the object a command is
	/// about as @object ("" for all), and its [[ ... '%%' ... ]] sections filter the list by the
	/// search text (see ProcessFilterClause).
	/// </summary>
	class SqlServerTemplates
	{
		/// <summary>
		/// Display name of an object. It needs the aliases o (the object) and s (its schema) in
		/// scope, so every template that uses it must join sys.schemas as s. For example, table
		/// Orders in dbo shows as "Orders", and the same table in schema sales shows as
		/// "sales.Orders".
		/// </summary>
		const string NAME = "case when s.name = 'dbo' then o.name else s.name + '.' + o.name end";
		// the other object of a row: a trigger's table, a key's target, what an object depends on
		const string OTHER_NAME = "case when ps.name = 'dbo' then po.name else ps.name + '.' + po.name end";

		/// <summary>
		/// Rows sums sys.partitions for index_id 0 (heap) or 1 (clustered index), so each table's
		/// rows are counted once rather than once per nonclustered index. The left join keeps a
		/// table that has no partition row, with a null Rows. "order by 1" sorts by the display
		/// name.
		/// </summary>
		const string TABLES = @"
select " + NAME + @" as [Table Name], p.row_count as [Rows], o.create_date as [Created], o.modify_date as [Modified]
  from sys.tables o
  join sys.schemas s on s.schema_id = o.schema_id
  left join (select object_id, sum(rows) as row_count from sys.partitions
              where index_id in (0, 1) group by object_id) p on p.object_id = o.object_id
 where o.is_ms_shipped = 0
[[ and UPPER(" + NAME + @") like '%%' ]]
 order by 1";

		const string ALT_TABLES = @"
select " + NAME + @" as [Name]
  from sys.objects o
  join sys.schemas s on s.schema_id = o.schema_id
 where o.type in ('U', 'V') and o.is_ms_shipped = 0
[[ and UPPER(" + NAME + @") like '%%' ]]
 order by 1";

		/// <summary>
		/// The 12 columns SqlTableSchema.Populate reads, then the table, of one table (@object)
		/// or of all.
		/// </summary>
		internal const string FieldsTemplate = @"
select c.name as [Field Name],
       type_name(c.user_type_id) as [Type],
       case when c.max_length = -1 then 'MAX'
            else convert(varchar(20), case when c.system_type_id in (231, 239) then c.max_length / 2
                                           when c.system_type_id in (106, 108) then c.precision
                                           else c.max_length end) end as [Length],
       case when c.system_type_id in (106, 108) then c.scale else null end as [Dp],
       case when ind.is_primary_key = 1 then 'Yes' else '' end as [PKey?],
       case when idc.object_id is not null then '(' + convert(varchar(40), idc.seed_value) + ','
                                                     + convert(varchar(40), idc.increment_value) + ')'
            else '' end as [Auto?],
       case when fk.parent_object_id is not null then 'Yes' else '' end as [FKey?],
       case when ind.is_non_pk_index = 0 then 'Yes' else '' end as [Index?],
       case c.is_computed when 1 then 'Yes' else '' end as [Calc?],
       case when df.definition is not null then 'Yes' else '' end as [Def?],
       coalesce(df.definition, cc.definition, '') as [Default/Computed],
       case c.is_nullable when 0 then 'No' else '' end as [Nulls?],
       " + NAME + @" as [Table Name]
  from sys.columns c
  join sys.objects o on o.object_id = c.object_id and o.type in ('U', 'V')
  join sys.schemas s on s.schema_id = o.schema_id
  left join (select ic.object_id, ic.column_id,
                    max(cast(i.is_primary_key as tinyint)) as is_primary_key,
                    min(cast(i.is_primary_key as tinyint)) as is_non_pk_index
               from sys.index_columns ic
               join sys.indexes i on i.object_id = ic.object_id and i.index_id = ic.index_id
              group by ic.object_id, ic.column_id) ind on ind.object_id = c.object_id and ind.column_id = c.column_id
  left join sys.identity_columns idc on idc.object_id = c.object_id and idc.column_id = c.column_id
  left join (select distinct parent_object_id, parent_column_id
               from sys.foreign_key_columns) fk on fk.parent_object_id = c.object_id and fk.parent_column_id = c.column_id
  left join sys.default_constraints df on df.parent_object_id = c.object_id and df.parent_column_id = c.column_id
  left join sys.computed_columns cc on cc.object_id = c.object_id and cc.column_id = c.column_id
 where o.is_ms_shipped = 0 and (@object = '' or o.object_id = object_id(@object))
[[ and UPPER(c.name) like '%%' ]]
 order by [Table Name], c.column_id";

		/// <summary>
		/// Joining sys.tables leaves out view columns. The filter tests only the column name, and
		/// rows sort by table and then column position.
		/// </summary>
		const string TABLE_FIELD_SEARCH = @"
select " + NAME + @" as [Table Name], c.name as [Field Name], type_name(c.user_type_id) as [Type]
  from sys.columns c
  join sys.tables o on o.object_id = c.object_id
  join sys.schemas s on s.schema_id = o.schema_id
 where o.is_ms_shipped = 0
[[ and UPPER(c.name) like '%%' ]]
 order by 1, c.column_id";

		const string VIEWS = @"
select " + NAME + @" as [View Name], o.create_date as [Created], o.modify_date as [Modified]
  from sys.views o
  join sys.schemas s on s.schema_id = o.schema_id
 where o.is_ms_shipped = 0
[[ and UPPER(" + NAME + @") like '%%' ]]
 order by 1";

		const string PROCEDURES = @"
select " + NAME + @" as [Procedure Name], o.create_date as [Created], o.modify_date as [Modified]
  from sys.procedures o
  join sys.schemas s on s.schema_id = o.schema_id
 where o.is_ms_shipped = 0
[[ and UPPER(" + NAME + @") like '%%' ]]
 order by 1";

		/// <summary>
		/// The type list takes scalar, inline and table-valued functions, plus the FS and FT types.
		/// The Type column shows which type each row is.
		/// </summary>
		const string FUNCTIONS = @"
select " + NAME + @" as [Function Name], o.type_desc as [Type], o.create_date as [Created], o.modify_date as [Modified]
  from sys.objects o
  join sys.schemas s on s.schema_id = o.schema_id
 where o.type in ('FN', 'IF', 'TF', 'FS', 'FT') and o.is_ms_shipped = 0
[[ and UPPER(" + NAME + @") like '%%' ]]
 order by 1";

		const string TRIGGERS = @"
select " + NAME + @" as [Trigger Name], " + OTHER_NAME + @" as [Table Name],
       case t.is_disabled when 1 then 'Yes' else '' end as [Disabled],
       case t.is_instead_of_trigger when 1 then 'Instead of' else 'After' end as [Fires],
       o.create_date as [Created], o.modify_date as [Modified]
  from sys.triggers t
  join sys.objects o on o.object_id = t.object_id
  join sys.schemas s on s.schema_id = o.schema_id
  join sys.objects po on po.object_id = t.parent_id
  join sys.schemas ps on ps.schema_id = po.schema_id
 where t.is_ms_shipped = 0 and (@object = '' or t.parent_id = object_id(@object))
[[ and (UPPER(" + NAME + @") like '%%' or UPPER(" + OTHER_NAME + @") like '%%') ]]
 order by 2, 1";

		/// <summary>
		/// Shared select and where, with no filter section or order. Each of the two templates
		/// below appends its own filter and ordering.
		/// </summary>
		const string COMPUTED_HEAD = @"
select " + NAME + @" as [Table Name], cc.name as [Column Name], cc.definition as [Definition],
       case cc.is_persisted when 1 then 'Yes' else '' end as [Persisted]
  from sys.computed_columns cc
  join sys.objects o on o.object_id = cc.object_id
  join sys.schemas s on s.schema_id = o.schema_id
 where o.is_ms_shipped = 0 and (@object = '' or o.object_id = object_id(@object))";

		/// <summary>
		/// Searches the table name or the computed column's name.
		/// </summary>
		const string COMPUTED = COMPUTED_HEAD + @"
[[ and (UPPER(" + NAME + @") like '%%' or UPPER(cc.name) like '%%') ]]
 order by 1, cc.column_id";

		/// <summary>
		/// Searches the text of the computed column's definition instead.
		/// </summary>
		const string COMPUTED_SOURCE_SEARCH = COMPUTED_HEAD + @"
[[ and UPPER(cc.definition) like '%%' ]]
 order by 1, cc.column_id";

		/// <summary>
		/// {0} is the list of object types searched.
		/// </summary>
		const string SOURCE_SEARCH = @"
select " + NAME + @" as [Name], o.type_desc as [Type], o.modify_date as [Modified]
  from sys.sql_modules m
  join sys.objects o on o.object_id = m.object_id
  join sys.schemas s on s.schema_id = o.schema_id
 where o.is_ms_shipped = 0 and o.type in ({0})
[[ and UPPER(m.definition) like '%%' ]]
 order by 2, 1";

		/// <summary>
		/// index_id &gt; 0 skips the heap entry of tables that have no clustered index. Columns
		/// joins ", name" for each key column in key order, leaving out included columns, through
		/// "for xml path('')". stuff then removes the first two characters. For keys A and B the
		/// joined text is ", A, B", which becomes "A, B".
		/// </summary>
		const string INDEXES = @"
select " + NAME + @" as [Table Name], i.name as [Index Name], i.type_desc as [Type],
       case i.is_unique when 1 then 'Yes' else '' end as [Unique],
       case i.is_primary_key when 1 then 'Yes' else '' end as [PKey?],
       stuff((select ', ' + c.name
                from sys.index_columns ic
                join sys.columns c on c.object_id = ic.object_id and c.column_id = ic.column_id
               where ic.object_id = i.object_id and ic.index_id = i.index_id and ic.is_included_column = 0
               order by ic.key_ordinal for xml path('')), 1, 2, '') as [Columns]
  from sys.indexes i
  join sys.objects o on o.object_id = i.object_id
  join sys.schemas s on s.schema_id = o.schema_id
 where i.index_id > 0 and o.type in ('U', 'V') and o.is_ms_shipped = 0
   and (@object = '' or o.object_id = object_id(@object))
[[ and (UPPER(" + NAME + @") like '%%' or UPPER(i.name) like '%%') ]]
 order by 1, 2";

		/// <summary>
		/// One row per key column; the rows of a key are adjacent, as FkScripter needs. TABLE,
		/// FIELD and TARGET are what ISchemaInfo.GetFkInfo reports. It takes no @object, since
		/// GetFkInfo runs it without parameters.
		/// </summary>
		const string FOREIGN_KEYS = @"
select " + NAME + @" as [TABLE], pc.name as [FIELD], " + OTHER_NAME + @" as [TARGET], rc.name as [TARGET_FIELD],
       f.name as [FK_NAME],
       case f.is_disabled when 1 then 'Y' else '' end as [DISABLED],
       case f.is_not_for_replication when 1 then 'Y' else '' end as [NOT_FOR_REPLICATION],
       case f.delete_referential_action when 1 then 'CASCADE' when 2 then 'SET NULL' else 'NO ACTION' end as [DELETE_RULE],
       case f.update_referential_action when 1 then 'CASCADE' when 2 then 'SET NULL' else 'NO ACTION' end as [UPDATE_RULE]
  from sys.foreign_keys f
  join sys.foreign_key_columns k on k.constraint_object_id = f.object_id
  join sys.objects o on o.object_id = f.parent_object_id
  join sys.schemas s on s.schema_id = o.schema_id
  join sys.objects po on po.object_id = f.referenced_object_id
  join sys.schemas ps on ps.schema_id = po.schema_id
  join sys.columns pc on pc.object_id = k.parent_object_id and pc.column_id = k.parent_column_id
  join sys.columns rc on rc.object_id = k.referenced_object_id and rc.column_id = k.referenced_column_id
 where f.is_ms_shipped = 0
[[ and (UPPER(" + NAME + @") like '%%' or UPPER(" + OTHER_NAME + @") like '%%' or UPPER(f.name) like '%%') ]]
 order by 1, f.name, k.constraint_column_id";

		/// <summary>
		/// sys.sql_expression_dependencies came with SQL Server 2008 (version 10).
		/// </summary>
		const string DEPENDENCIES = @"
select distinct " + NAME + @" as [Object], o.type_desc as [Type],
       case when isnull(d.referenced_schema_name, 'dbo') = 'dbo' then d.referenced_entity_name
            else d.referenced_schema_name + '.' + d.referenced_entity_name end as [Depends On],
       isnull(po.type_desc, '') as [Depends On Type]
  from sys.sql_expression_dependencies d
  join sys.objects o on o.object_id = d.referencing_id
  join sys.schemas s on s.schema_id = o.schema_id
  left join sys.objects po on po.object_id = d.referenced_id
 where (@object = '' or d.referencing_id = object_id(@object) or d.referenced_id = object_id(@object))
[[ and (UPPER(" + NAME + @") like '%%' or UPPER(d.referenced_entity_name) like '%%') ]]
 order by 1, 3";

		/// <summary>
		/// Used for servers below version 10. class &lt; 2 keeps object and column dependencies.
		/// Column dependencies repeat the same object pair, which distinct folds into one row.
		/// Unlike DEPENDENCIES, the referenced object is inner-joined, so only names that resolve
		/// to an object are listed.
		/// </summary>
		const string DEPENDENCIES_2005 = @"
select distinct " + NAME + @" as [Object], o.type_desc as [Type],
       " + OTHER_NAME + @" as [Depends On], po.type_desc as [Depends On Type]
  from sys.sql_dependencies d
  join sys.objects o on o.object_id = d.object_id
  join sys.schemas s on s.schema_id = o.schema_id
  join sys.objects po on po.object_id = d.referenced_major_id
  join sys.schemas ps on ps.schema_id = po.schema_id
 where d.class < 2 and (@object = '' or d.object_id = object_id(@object) or d.referenced_major_id = object_id(@object))
[[ and (UPPER(" + NAME + @") like '%%' or UPPER(" + OTHER_NAME + @") like '%%') ]]
 order by 1, 3";

		/// <summary>
		/// class 1 keeps only permissions on objects, whose major_id is the object id joined to
		/// sys.objects. Rows sort by object, grantee and permission.
		/// </summary>
		const string PERMISSIONS = @"
select " + NAME + @" as [Object], o.type_desc as [Type], pr.name as [Grantee],
       p.permission_name as [Permission], p.state_desc as [State]
  from sys.database_permissions p
  join sys.objects o on o.object_id = p.major_id
  join sys.schemas s on s.schema_id = o.schema_id
  join sys.database_principals pr on pr.principal_id = p.grantee_principal_id
 where p.class = 1 and (@object = '' or p.major_id = object_id(@object))
[[ and (UPPER(" + NAME + @") like '%%' or UPPER(pr.name) like '%%') ]]
 order by 1, 3, 4";

		/// <summary>
		/// The type and SQL text of one object; tables have no text.
		/// </summary>
		const string SOURCE = @"
select o.type, m.definition
  from sys.objects o
  left join sys.sql_modules m on m.object_id = o.object_id
 where o.object_id = object_id(@object)";

		/// <summary>
		/// version is not read, so every server gets ALT_TABLES.
		/// </summary>
		public static string AltTableTemplate(int version)
		{
			return ALT_TABLES;
		}

		/// <summary>
		/// Static helpers that turn a command and its search text into runnable SQL.
		/// </summary>
		internal class Templates
		{
			/// <summary>
			/// version is the server's major version (9 = 2005, 10 = 2008 ...).
			/// </summary>
			public static string FetchTemplate(int version, Commands.Cmnd command)
			{
				// A command with no case here falls through to the exception below the switch.
				switch (command)
				{
					case Commands.Cmnd.Tables: return TABLES;
					case Commands.Cmnd.TableFieldSearch: return TABLE_FIELD_SEARCH;
					case Commands.Cmnd.Fields: return FieldsTemplate;
					case Commands.Cmnd.Views: return VIEWS;
					case Commands.Cmnd.Procedures: return PROCEDURES;
					case Commands.Cmnd.Functions: return FUNCTIONS;
					case Commands.Cmnd.Triggers: return TRIGGERS;
					case Commands.Cmnd.Computed: return COMPUTED;
					case Commands.Cmnd.ComputedSourceSearch: return COMPUTED_SOURCE_SEARCH;
					// {0} takes the quoted type codes, so the search covers only modules of those
					// object types.
					case Commands.Cmnd.ViewSourceSearch: return string.Format(SOURCE_SEARCH, "'V'");
					case Commands.Cmnd.ProcedureSourceSearch: return string.Format(SOURCE_SEARCH, "'P'");
					// This list is 'FN', 'IF', 'TF'. The FS and FT types that FUNCTIONS lists are
					// not part of this search.
					case Commands.Cmnd.FunctionSourceSearch: return string.Format(SOURCE_SEARCH, "'FN', 'IF', 'TF'");
					case Commands.Cmnd.TriggerSourceSearch: return string.Format(SOURCE_SEARCH, "'TR'");
					case Commands.Cmnd.AllSourceSearch: return string.Format(SOURCE_SEARCH, "'V', 'P', 'FN', 'IF', 'TF', 'TR'");
					case Commands.Cmnd.Indexes: return INDEXES;
					case Commands.Cmnd.ForeignKeys: return FOREIGN_KEYS;
					// Version 10 and above reads sys.sql_expression_dependencies. Older servers
					// read sys.sql_dependencies.
					case Commands.Cmnd.Dependencies: return (version >= 10) ? DEPENDENCIES : DEPENDENCIES_2005;
					case Commands.Cmnd.Permissions: return PERMISSIONS;
					// Every source command shares one query. The caller reads the object's type
					// and its definition, which is null for tables.
					case Commands.Cmnd.TableSource:
					case Commands.Cmnd.ViewSource:
					case Commands.Cmnd.ProcedureSource:
					case Commands.Cmnd.FunctionSource:
					case Commands.Cmnd.TriggerSource:
					case Commands.Cmnd.ShowSource: return SOURCE;
				}
				// Raised for any command without a template.
				throw new ApplicationException(string.Format("There is no Sql Server template for {0}", command));
			}

			/// <summary>
			/// Drops every [[ ... ]] section when the filter is empty. Otherwise it keeps their
			/// text and makes each '%%' the parameter @filter (see FilterParameter), upper-cased
			/// when the database is case sensitive, since the sections compare UPPER(...) values.
			/// </summary>
			public static string ProcessFilterClause(string sql, string filter, bool caseSensitive)
			{
				// The sections compare UPPER(...) of a column. On a case-sensitive database the
				// search value must be upper-cased too, or "ord" would never match "ORDERS". A
				// case-insensitive database ignores case already, so the raw parameter is enough.
				string pattern = caseSensitive ? "UPPER(@filter)" : "@filter";
				StringBuilder result = new StringBuilder();
				int pos = 0;
				int start;
				// Each pass finds the next "[[" after pos, then the first "]]" after it.
				while ((start = sql.IndexOf("[[", pos)) != -1)
				{
					int end = sql.IndexOf("]]", start);
					// An unclosed "[[" ends the scan. The final Append then copies the remaining
					// text, "[[" included, as it stands.
					if (end == -1)
						break;
					// Copies the text between the previous section and this one.
					result.Append(sql, pos, start - pos);
					if (filter.Length > 0)
						result.Append(sql.Substring(start + 2, end - start - 2).Replace("'%%'", pattern));
					// Continues after the closing "]]", so sections never overlap.
					pos = end + 2;
				}
				// Text after the last section, or the whole string if it has no section.
				result.Append(sql.Substring(pos));
				return result.ToString();
			}

			/// <summary>
			/// The value of @filter: the search text as a LIKE pattern (see Helper.MakeSearchPattern).
			/// </summary>
			public static SqlParameter FilterParameter(string filter)
			{
				// Supplied whether or not a section remains, so one parameter list suits both
				// forms of the SQL.
				return new SqlParameter("@filter", Helper.MakeSearchPattern(filter));
			}
		}
	}
}
