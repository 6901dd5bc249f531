/*
 * Builds the column-definition text for one field of a table script from a FieldInfo. ScriptField
 * is the entry point: it sizes the type, then asks the private helpers for the identity, default
 * and computed fragments and joins them. Each helper returns an empty string when its flag is off,
 * so the pieces can be joined without further checks.
 */
using System;
using DbView;

namespace SqliteDriver
{
    class FieldScripter
    {
        internal static string ScriptField(FieldInfo fi, string tableName)
        {
            string fieldDef = "";
            string notNull = (fi.AllowsNulls) ? "" : " NOT NULL ";
            string sqltype = fi.SqlType;

            if (sqltype.ToUpper().IndexOf("CHAR") != -1)
            {
                // Character types always get a size: a positive length prints as is, -1 becomes
                // MAX, and any other value such as 0 prints as the number, e.g. NVARCHAR with
                // length -1 gives NVARCHAR(MAX).
                string len = (fi.Length > 0) ? fi.Length.ToString() : ((fi.Length == -1) ? "MAX" : fi.Length.ToString());
                sqltype = string.Format("{0}({1})", sqltype, len);
            }
            else
            {
                if (RequiresDp(fi))
                {
                    // Only DECIMAL or NUMERIC, in any case, get precision and scale here, e.g.
                    // length 10 and Dp 2 gives DECIMAL(10,2).
                    sqltype = string.Format("{0}({1},{2})", sqltype, fi.Length, fi.Dp);
                }
            }

            string ai = GetIdentityInfo(fi);
            string def = GetDefaultInfo(fi, tableName);

            if (fi.IsCalc)
            {
                // A computed field is written as its expression alone, so type, identity,
                // nullability and default are all dropped.
                fieldDef = string.Format("[{0}] AS {1}", fi.Name, GetComputedInfo(fi));
            }
            else
            {
                // The order is name, type, identity, NOT NULL, default; notNull carries its own
                // spaces and the other fragments start with a space.
                fieldDef = string.Format("[{0}] {1}{2}{3}{4}", fi.Name, sqltype, ai, notNull, def);
            }

            return fieldDef;
        }

        private static bool RequiresDp(FieldInfo fi)
        {
            if ((fi.SqlType.ToUpper() == "DECIMAL") || (fi.SqlType.ToUpper() == "NUMERIC"))
            {
                return true;
            }

            return false;
        }

        private static string GetDefaultInfo(FieldInfo fi, string tableName)
        {
            string info = "";

            if (fi.HasDefault)
            {
                string cname = MakeDefaultName(fi, tableName);
                info = string.Format(" CONSTRAINT {0} DEFAULT {1}", cname, fi.ConstraintDefinition);
            }


            return info;
        }

        public static string MakeDefaultName(FieldInfo fi, string tableName)
        {
            if (!fi.HasDefault)
                return "";
            // Dots in a schema-qualified table name become underscores, so main.Orders with field
            // Qty gives DF_main_Orders_Qty.
            return string.Format("DF_{0}_{1}", tableName.Replace(".", "_"), fi.Name);
        }


        private static string GetComputedInfo(FieldInfo fi)
        {
            string info = "";

            if (fi.IsCalc)
            {
                info = fi.ConstraintDefinition;
            }

            return info;
        }


        private static string GetIdentityInfo(FieldInfo fi)
        {
            string ai = "";
            if (fi.IsAuto)
            {
                ai = " IDENTITY";
                // Seed and increment are printed as they stand, e.g. seed 1 and increment 1 give
                // IDENTITY(1,1).
                ai += string.Format("({0},{1})", fi.AutoSeed, fi.AutoInc);
            }

            return ai;
        }
    }
}
