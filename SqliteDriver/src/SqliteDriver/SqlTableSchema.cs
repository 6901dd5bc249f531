using System;
using System.Collections.Generic;
using System.Data;
using DbView;

namespace SqliteDriver
{
    /// <summary>
    /// The columns of a table or view as FieldInfo objects, read from the Fields grid that
    /// MakeFieldInfoTable builds out of the table_xinfo, foreign_key_list and index_list pragmas.
    /// </summary>
    class SqlTableSchema
    {
        List<FieldInfo> fields = new List<FieldInfo>();

        public int Count { get { return fields.Count; } }

        public FieldInfo this[int index] { get { return fields[index]; } }

        public FieldInfo[] Fields { get { return fields.ToArray(); } }

        /// <summary>
        /// columnNames name the grid columns in this order: name, type, length, dp, pkey, auto,
        /// fkey, index, calc, has default, default, nulls. Flags are "Y" or "N".
        /// </summary>
        public void Populate(DataTable schemaInfo, params string[] columnNames)
        {
            fields = new List<FieldInfo>();
            foreach (DataRow dr in schemaInfo.Rows)
            {
                FieldInfo fi = new FieldInfo(dr[columnNames[0]].ToString(), dr[columnNames[1]].ToString(), Convert.ToInt32(dr[columnNames[2]]));
                fi.Dp = Convert.ToInt32(dr[columnNames[3]]);
                fi.IsPKey = dr[columnNames[4]].ToString() == "Y";
                fi.IsAuto = dr[columnNames[5]].ToString() == "Y";
                fi.IsFKey = dr[columnNames[6]].ToString() == "Y";
                fi.IsIndexed = dr[columnNames[7]].ToString() == "Y";
                fi.IsCalc = dr[columnNames[8]].ToString() == "Y";
                fi.HasDefault = dr[columnNames[9]].ToString() == "Y";
                fi.ConstraintDefinition = dr[columnNames[10]].ToString();
                fi.AllowsNulls = dr[columnNames[11]].ToString() == "Y";
                fields.Add(fi);
            }
        }

        public static DataTable MakeFieldInfoTable(string connStr, string tableName)
        {
            // hidden 2 and 3 are generated columns; an INTEGER column that is the whole primary
            // key is the rowid, which SQLite fills in.
            string sql = @"
select c.name, c.type, c.pk, c.[notnull], c.dflt_value, c.hidden,
       exists (select 1 from pragma_foreign_key_list(@p0) f where f.[from] = c.name) as fk,
       exists (select 1 from pragma_index_list(@p0) il join pragma_index_info(il.name) ii where ii.name = c.name) as idx,
       (select count(*) from pragma_table_info(@p0) k where k.pk > 0) as pkcount
  from pragma_table_xinfo(@p0) c
 order by c.cid";
            DataTable raw = Helper.ParamQuery(connStr, sql, tableName);
            DataTable dt = Helper.MakeDataTable(tableName, "Field Name|Type|Length|Dp|PKey?|Auto?|FKey?|Index?|Calc?|Def?|Default/Computed|nulls?", "SSIISSSSSSSS");
            foreach (DataRow dr in raw.Rows)
            {
                int length, dp;
                string type = ParseType(dr["type"].ToString(), out length, out dp);
                bool isPkey = Convert.ToInt32(dr["pk"]) > 0;
                bool isAuto = isPkey && Convert.ToInt32(dr["pkcount"]) == 1 && type.ToUpper() == "INTEGER";
                long hidden = Convert.ToInt64(dr["hidden"]);
                dt.Rows.Add(dr["name"], type, length, dp, YN(isPkey), YN(isAuto), YN(Convert.ToInt32(dr["fk"]) == 1),
                    YN(Convert.ToInt32(dr["idx"]) == 1), YN(hidden == 2 || hidden == 3), YN(dr["dflt_value"] != DBNull.Value),
                    dr["dflt_value"].ToString(), YN(Convert.ToInt32(dr["notnull"]) == 0 && !isPkey));
            }
            new DataTableExtraInfoManager(dt).Command = sql.Replace("@p0", "'" + Helper.SafeData(tableName) + "'");
            return dt;
        }

        /// <summary>
        /// "varchar(20)" gives varchar with length 20, "decimal(10,2)" gives decimal, 10 and 2.
        /// </summary>
        public static string ParseType(string declaredType, out int length, out int dp)
        {
            length = 0;
            dp = 0;
            int open = declaredType.IndexOf('(');
            if (open == -1)
                return declaredType.Trim();

            string[] sizes = declaredType.Substring(open + 1).TrimEnd(')', ' ').Split(',');
            int.TryParse(sizes[0].Trim(), out length);
            if (sizes.Length > 1)
                int.TryParse(sizes[1].Trim(), out dp);
            return declaredType.Substring(0, open).Trim();
        }

        static string YN(bool flag)
        {
            return flag ? "Y" : "N";
        }
    }
}
