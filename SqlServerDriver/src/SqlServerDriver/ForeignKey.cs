using System;

namespace SqlServerDriver
{
	internal class ForeignKey
	{
		private string fkeyTable;
		private string fkeyField;
		private string pkeyTable;
		private string pkeyField;

		internal ForeignKey(string fkeyTable, string fkeyField, string pkeyTable, string pkeyField)
		{
			this.fkeyTable = fkeyTable;
			this.fkeyField = fkeyField;
			this.pkeyTable = pkeyTable;
			this.pkeyField = pkeyField;
		}

		internal ForeignKey(string fk, string pk)
		{
			string tbl, fld;
			// Both arguments are checked before the instance is usable; a bad fk throws before pk
			// is looked at.
			if (!ParseTableField(fk, out tbl, out fld))
			{
				string msg = string.Format("Error in ForeignKey fk argument format {0}. Expected was Table.Field", fk);
				throw new Exception(msg);
			}
			this.fkeyTable = tbl;
			this.fkeyField = fld;
			if (!ParseTableField(pk, out tbl, out fld))
			{
				string msg = string.Format("Error in ForeignKey pk argument format {0}. Expected was Table.Field", pk);
				throw new Exception(msg);
			}
			this.pkeyTable = tbl;
			this.pkeyField = fld;
		}

		// function to read a string in format: table.field or schema.table.field
		// where table name is all up to the second separator (if any) and field is the rest
		// hand back table,field
		internal static bool ParseTableField(string inputString, out string table, out string field)
		{
			table = field = "";
			int index = inputString.IndexOf('.');
			if (index == -1)
			{
				return false;
			}
			index = index + 1; // move past 'separator
			int index2 = inputString.IndexOf('.', index);
			if (index2 != -1)
			{
				index = index2+1; // one more separator, move past it
			}
			table = inputString.Substring (0, index - 1);
			field = inputString.Substring (index);
			return true;
		}

		// get table or field in SQL-ized form, including if required schema qualifiers
		internal string FkTable(bool sqlSafe)
		{
			return FormatTable(true, sqlSafe);
		}
		internal string PkTable(bool sqlSafe)
		{
			return FormatTable(false, sqlSafe);
		}
		internal string FkField(bool sqlSafe)
		{
			return (!sqlSafe ? fkeyField : "[" + fkeyField + "]");
		}
		internal string PkField(bool sqlSafe)
		{
			return (!sqlSafe ? pkeyField : "[" + pkeyField + "]");
		}

		// generate default name for the fk
		internal string GenerateFkName()
		{
			// xlat Schema.Table.Field with the template FK_FKTABLE_FKEYFIELD_PKTABLE
			string fkName = string.Format("FK_{0}_{1}_{2}", FkTable(false).Replace(".", "_"), FkField(false), PkTable(false).Replace(".", "_"));
			return fkName.ToUpper();
		}

		internal string FkSchema
		{
			get { return SchemaOf(fkeyTable, false); }
		}
		internal string PkSchema
		{
			get { return SchemaOf(pkeyTable, false); }
		}

		/// <summary>
		/// Schema is the text before the first dot. Both callers pass false, so an unqualified
		/// table yields "" rather than "dbo".
		/// </summary>
		private string SchemaOf(string table, bool wantDbo)
		{
			int index = table.IndexOf(".");
			// if no schema specifier on the table, use dbo if wanted
			if (index == -1)
			{
				return (wantDbo ? "dbo" : "");
			}
			return table.Substring (0, index);
		}

		private string FormatTable(bool isFk, bool safe)
		{
			string tableName = isFk ? fkeyTable : pkeyTable;
			return (safe ? Helper.SafeTableName(tableName) : tableName);
		}
	}
}
