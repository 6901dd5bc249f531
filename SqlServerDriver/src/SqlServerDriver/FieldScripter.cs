/*
 * Builds one column definition for a SQL Server CREATE TABLE script from a FieldInfo. ScriptField
 * writes the bracketed name followed by either the computed expression or the type, identity,
 * nullability and named default, each clause coming from a helper that returns an empty string
 * when it does not apply.
 */
using System;
using DbView;

namespace SqlServerDriver
{
	/// <summary>
	/// FieldScripter
	/// </summary>
	internal class FieldScripter
	{
		internal static string ScriptField(FieldInfo fi, string tableName)
		{
			string newline = "";

			// null info
			string nullInfo = fi.AllowsNulls ? "" : " NOT NULL ";

			// type info
			string type = fi.SqlType;
			// Any type containing CHAR in any case gets a size, and a Length of -1 becomes MAX:
			// nvarchar with -1 gives nvarchar(MAX), and varchar with 50 gives varchar(50).
			if ( type.ToUpper().IndexOf("CHAR") != -1 )	
			{				
				string size = (fi.Length==-1)
					? (fi.Length > 0) ? fi.Length.ToString() : "MAX"
					: fi.Length.ToString();
				type = string.Format("{0}({1})",type,size);
			}
			else
			{
				// Only decimal and numeric take precision and scale: Length 18 and Dp 2 give
				// decimal(18,2).
				string extra = (RequiresDp(fi)) ? fi.Dp.ToString() : "";
				if (extra != "") type = string.Format("{0}({1},{2})",type,fi.Length, fi.Dp);
			}

			// identity spec
			string auto = GetIdentityInfo(fi);

			string defaultInfo = GetDefaultInfo(fi, tableName);

			// A computed column is written as its expression alone, with no type, identity,
			// nullability or default.
			if (fi.IsCalc)
				newline = string.Format("[{0}] AS {1}", fi.Name, GetComputedInfo(fi));
			else
				newline = string.Format("[{0}] {1}{2}{3}{4}", fi.Name, type, auto, nullInfo, defaultInfo);

			return newline;
		}

		private static bool RequiresDp(FieldInfo fi)
		{
			if (fi.SqlType.ToUpper() == "DECIMAL" || fi.SqlType.ToUpper() == "NUMERIC")
				return true;
			
			return false;
		}

		private static string GetDefaultInfo(FieldInfo fi, string tableName)
		{
			string defaultInfo = "";
			if (fi.HasDefault)
			{
				string defName = MakeDefaultName(fi, tableName);
				defaultInfo = string.Format(" CONSTRAINT {0} DEFAULT {1}", defName, fi.ConstraintDefinition);
			}
			return defaultInfo;
		}

		public static string MakeDefaultName(FieldInfo fi, string tableName)
		{
			if (!fi.HasDefault)
				return "";

			// Dots become underscores, so table dbo.Orders with field Status gives
			// DF_dbo_Orders_Status.
			string clean = tableName.Replace(".","_");
			return string.Format("DF_{0}_{1}", clean, fi.Name);
		}

		private static string GetComputedInfo(FieldInfo fi)
		{
			string calcInfo = "";
			if (fi.IsCalc)
			{
				calcInfo = fi.ConstraintDefinition;
			}

			return calcInfo;
		}

		private static string GetIdentityInfo(FieldInfo fi)
		{
			string auto = "";
			if (fi.IsAuto)
			{
				auto = " IDENTITY";
				auto += string.Format("({0},{1})", fi.AutoSeed, fi.AutoInc);
			}

			return auto;
		}
	}
}
