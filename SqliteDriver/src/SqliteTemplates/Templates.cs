using System;
using DbView;
using SqliteDriver;

namespace SqliteTemplates
{
    enum Version
    {
        Three = 3
    }

    /// <summary>
    /// The SQL of the object lists. A [[ ... ]] section holds the search part: ProcessFilterClause
    /// keeps it, with each like '%%' made into the search clause, when there is search text, and
    /// drops it when there is none.
    /// </summary>
    class Templates
    {
        const string TABLES = @"
select name as [Table Name]
  from sqlite_master
 where type = 'table' and name not like 'sqlite_%'
[[   and name like '%%' ]]
 order by name";

        const string VIEWS = @"
select name as [View Name]
  from sqlite_master
 where type = 'view'
[[   and name like '%%' ]]
 order by name";

        const string TRIGGERS = @"
select name as [Trigger Name], tbl_name as [Table Name]
  from sqlite_master
 where type = 'trigger'
[[   and (name like '%%' or tbl_name like '%%') ]]
 order by tbl_name, name";

        const string INDEXES = @"
select m.name as [Index Name], m.tbl_name as [Table Name],
       (select group_concat(ii.name, ', ') from pragma_index_info(m.name) ii) as [Fields],
       case il.[unique] when 1 then 'Y' else 'N' end as [Unique], il.origin as [Origin]
  from sqlite_master m
  join pragma_index_list(m.tbl_name) il on il.name = m.name
 where m.type = 'index'
[[   and (m.name like '%%' or m.tbl_name like '%%') ]]
 order by m.tbl_name, m.name";

        // a key that names no parent column refers to the parent's primary key
        const string FOREIGNKEYS = @"
select m.name as [Table Name], fk.[from] as [Field Name], fk.[table] as [Target Table],
       coalesce(fk.[to], (select pk.name from pragma_table_info(fk.[table]) pk where pk.pk = fk.seq + 1)) as [Target Field],
       fk.on_update as [On Update], fk.on_delete as [On Delete]
  from sqlite_master m
  join pragma_foreign_key_list(m.name) fk
 where m.type = 'table'
[[   and (m.name like '%%' or fk.[table] like '%%') ]]
 order by m.name, fk.id, fk.seq";

        public static string FetchTemplate(int version, Commands.Cmnd command)
        {
            switch (command)
            {
                case Commands.Cmnd.Tables: return TABLES;
                case Commands.Cmnd.Views: return VIEWS;
                case Commands.Cmnd.Triggers: return TRIGGERS;
                case Commands.Cmnd.Indexes: return INDEXES;
                case Commands.Cmnd.ForeignKeys: return FOREIGNKEYS;
            }
            throw new Exception(string.Format("No Sqlite template for {0}", command));
        }

        /// <summary>
        /// Example: TABLES with filter "ord" turns "[[   and name like '%%' ]]" into "   and name "
        /// followed by Helper.MakeSearchClause("ord"). With an empty filter the whole section is
        /// removed, brackets included. Every like '%%' in a section is replaced, so TRIGGERS gets
        /// the clause twice.
        /// </summary>
        public static string ProcessFilterClause(string template, string filter)
        {
            string sql = template;
            int start = sql.IndexOf("[[");
            while (start != -1)
            {
                // This expects a "]]" after every "[[".
                int end = sql.IndexOf("]]", start);
                string section = "";
                if (filter.Length > 0)
                {
                    section = sql.Substring(start + 2, end - start - 2).Replace("like '%%'", Helper.MakeSearchClause(filter));
                }
                sql = sql.Substring(0, start) + section + sql.Substring(end + 2);
                // The search starts again after the inserted section, so the text that was just
                // put in is never scanned for brackets.
                start = sql.IndexOf("[[", start + section.Length);
            }
            return sql;
        }
    }
}
