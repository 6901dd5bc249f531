/*
 * Generates a T-SQL script that drops and recreates foreign keys from a DataTable of key metadata
 * holding one row per key column. ConfigureTable must run first to supply the table and the column
 * indexes. The disabled, replication and action columns start at -1, which means they are not
 * read, and they can be set through their properties afterwards. ScriptKeys walks the rows and
 * joins the adjacent rows of a multi-column key into one column list, then jumps past them. Rows
 * of one key must therefore be consecutive, and rows should be grouped by table so each table
 * header appears once.
 */
using System;
using System.Data;

namespace SqlServerDriver
{
	/// <summary>
	/// FkScripter
	/// </summary>
	internal class FkScripter
	{
		public DataTable KeyInfoTable { get; set; }
		public int TableCol { get; set; }
		public int NameCol { get; set; }
		public int FieldCol { get; set; }
		public int PkTableCol { get; set; }
		public int PkCol { get; set; }
		public int DisabledCol { get; set; }
		public int ReplicationCol { get; set; }
		public int DeleteActionCol { get; set; }
		public int UpdateActionCol { get; set; }

		public void ConfigureTable(DataTable dt, int tableCol, int nameCol, int fieldCol, int pkeyTableCol, int pkeyCol)
		{
			this.KeyInfoTable = dt;
			this.TableCol = tableCol;
			this.NameCol = nameCol;
			this.FieldCol = fieldCol;
			this.PkTableCol = pkeyTableCol;
			this.PkCol = pkeyCol;
			// A value of -1 marks an optional column as absent, and its reader then returns false
			// or an empty action.
			this.DisabledCol = -1;
			this.ReplicationCol = -1;
			this.DeleteActionCol = -1;
			this.UpdateActionCol = -1;
		}

		/// <summary>
		/// Scripts keys of tgtTableName, or of every table when allTables is set. With dropOnly the
		/// drop statement stays live, but the add, action, replication and nocheck lines are
		/// emitted behind comment marks.
		/// </summary>
		public string ScriptKeys(string tgtTableName, bool allTables, bool dropOnly)
		{
			string scriptText = "";
			string lastTable = "";
			for (int rIdx = 0; rIdx < KeyInfoTable.Rows.Count; rIdx++)
			{
				DataRow dr = KeyInfoTable.Rows[rIdx];
				string fkeyName = dr[NameCol].ToString();
				string tableName = dr[TableCol].ToString();
				string pkeyTable = dr[PkTableCol].ToString();

				string fkField = GetFkFields(dr, fkeyName, rIdx);
				string pkField = GetPkFields(dr, fkeyName, rIdx);

				// Rows of other tables are still read above, so the skip below keeps the index on
				// key boundaries.
				if (tableName == tgtTableName || allTables)
				{

					// A header is written only when the table name changes from the previous
					// scripted row.
					if (tableName != lastTable)
					{
						scriptText += ("\n-- *** Scripting " + Helper.SafeTableName(tableName) + " ***");
						lastTable = tableName;
					}

					scriptText +=
						string.Format(
"\n-- drop constraint if it exists already\nif object_id('{0}') is not null \n\talter table {1} drop constraint {0}",
						fkeyName, tableName);

					string commented = "-- ";
					if (dropOnly == false)
						commented = "";

					// A disabled key is added WITH NOCHECK and later gets NOCHECK CONSTRAINT. An
					// enabled key carries that option only as an inline comment.
					scriptText +=
						((IsDisabled(dr)) ?
						string.Format(
"\n-- Add without enforcing the constraint\n{5}Alter table {0} with nocheck \n{5}\tadd constraint {1} \n{5}\tforeign key({2})\n{5}\treferences {3}({4})",
							Helper.SafeTableName(tableName), fkeyName, 
							Helper.SafeSqlField(fkField), Helper.SafeTableName(pkeyTable), Helper.SafeSqlField(pkField),
							commented) :
						string.Format(
"\n -- uncomment text in the script below to add the FK without enforcing integrity (not recommended)\n{5}Alter table {0} /* with nocheck */ \n{5}\tadd constraint {1} \n{5}\tforeign key({2})\n{5}\treferences {3}({4})",
							Helper.SafeTableName(tableName), fkeyName, 
							Helper.SafeSqlField(fkField), Helper.SafeTableName(pkeyTable), Helper.SafeSqlField(pkField),
							commented));

					if (MakeUpdateAction(dr).Length > 0)
						scriptText +=
							string.Format("\n{1}\t{0}", MakeUpdateAction(dr), commented);

					if (this.MakeDeleteAction(dr).Length > 0)
						scriptText +=
							string.Format("\n{1}\t{0}", MakeDeleteAction(dr), commented);
			
					commented = "-- ";
					if (IsNotForReplication(dr) && !dropOnly)
						commented = "";
					// This is appended to the same line, so unless the key is not-for-replication
					// and dropOnly is off, it reads as a trailing comment.
					scriptText += string.Format(" {2}not for replication", tableName, fkeyName, commented);

					commented ="--";
					if ((IsDisabled(dr) && !dropOnly))
						commented = "";

					scriptText +=
						string.Format("\n{2}Alter table {0} nocheck constraint {1}\n", 
						Helper.SafeTableName(tableName), Helper.SafeSqlField(fkeyName), commented);
				}

				// Jumps over the extra rows of a multi-column key, while the loop's own increment
				// covers the first row.
				rIdx += CalculateSkipRows(fkField);
			}

			return scriptText;
		}

		private string MakeUpdateAction(DataRow dr)
		{
			if (UpdateActionCol < 0)
				return "";

			string val = dr[UpdateActionCol].ToString();
			// Only the first character matters: C gives cascade, S gives set null, and anything
			// else gives no clause.
			switch (val[0])
			{
				case 'C':
					return "on update cascade"; 
				case 'S':
					return "on update set null"; 
				default:
					break;
			}
						
			return "";
		}

		private string MakeDeleteAction(DataRow dr)
		{
			if (DeleteActionCol < 0)
				return "";

			string val = dr[DeleteActionCol].ToString();
			switch (val[0])
			{
				case 'C':
					return "on delete cascade";
				case 'S':
					return "on delete set null";
				default:
					break;
			}

			return "";
		}

		private static int CalculateSkipRows(string fkeyField)
		{
			// every comma represents an extra index
			// this controls looping
			int incommas = 0;
			// Each join in GetFkFields adds one comma, so a three-column key gives 2 and the loop
			// skips two rows.
			for (int i = fkeyField.IndexOf(','); i != -1; i = fkeyField.IndexOf(',', i + 1))
				incommas++;

			return incommas;
		}

		/// <summary>
		/// Joins this row's column with the following rows that share the key name, e.g. "A],[B" for
		/// a two-column key, which SafeSqlField makes "[A],[B]".
		/// </summary>
		private string GetFkFields(DataRow dr, string fkeyName, int idx)
		{
			string scr = dr[FieldCol].ToString();
			// Joining stops at the first row with a different key name, so only adjacent rows are
			// combined.
			while (++idx < KeyInfoTable.Rows.Count)
			{
				if (KeyInfoTable.Rows[idx][NameCol].ToString() != fkeyName)
					break;
				scr = scr + "],[" + KeyInfoTable.Rows[idx][FieldCol].ToString();
			}
			return scr;
		}

		private string GetPkFields(DataRow dr, string fkeyName, int idx)
		{
			string sc = dr[PkCol].ToString();
			while (++idx < KeyInfoTable.Rows.Count)
			{
				if (KeyInfoTable.Rows[idx][NameCol].ToString() != fkeyName)
					break;
				sc = sc + "],[" + KeyInfoTable.Rows[idx][PkCol].ToString();
			}
			return sc;
		}

		private bool IsDisabled(DataRow dr)
		{
			if (this.DisabledCol == -1)
				return false;

			string val = dr[DisabledCol].ToString();
			// Y in either case or 1 counts as true, and any other value, such as 0 or N, is false.
			if (val.ToUpper() == "Y" || val == "1")
				return true;

			return false;
		}

		private bool IsNotForReplication(DataRow dr)
		{
			if (this.ReplicationCol == -1)
				return false;

			string val = dr[ReplicationCol].ToString();
			if (val.ToUpper() == "Y" || val == "1")
				return true;

			return false;
		}
	}
}
