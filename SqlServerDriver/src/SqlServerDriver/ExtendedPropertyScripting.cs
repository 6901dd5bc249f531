using System;
using System.Text;

namespace SqlServerDriver
{
	/// <summary>
	/// Scripts that set extended properties (such as a column's MS_Description): each one adds
	/// the property, or changes it when the object has it already.
	/// </summary>
	class ExtendedPropertyScripting
	{
		public enum ScriptOption { addColumn }

		const string COLUMN_PROPERTY = @"
if exists (select 1 from sys.fn_listextendedproperty({0}, N'SCHEMA', {1}, N'TABLE', {2}, N'COLUMN', {3}))
    exec sys.sp_updateextendedproperty @name = {0}, @value = {4},
         @level0type = N'SCHEMA', @level0name = {1}, @level1type = N'TABLE', @level1name = {2},
         @level2type = N'COLUMN', @level2name = {3}
else
    exec sys.sp_addextendedproperty @name = {0}, @value = {4},
         @level0type = N'SCHEMA', @level0name = {1}, @level1type = N'TABLE', @level1name = {2},
         @level2type = N'COLUMN', @level2name = {3}
";

		/// <summary>
		/// Adds the statement that gives schema.table.column the property propertyName with value.
		/// </summary>
		public static void ScriptAddTableColumnProperty(StringBuilder script, string schema, string table, string column, string propertyName, string value)
		{
			script.AppendFormat(COLUMN_PROPERTY, Literal(propertyName), Literal(schema), Literal(table), Literal(column), Literal(value));
		}

		/// <summary>
		/// The batch of the statements added so far.
		/// </summary>
		public static string MakeScript(StringBuilder script, ScriptOption option)
		{
			return script.ToString();
		}

		/// <summary>
		/// A name or value as a unicode string literal, its quotes doubled.
		/// </summary>
		static string Literal(string text)
		{
			return "N'" + text.Replace("'", "''") + "'";
		}
	}
}
