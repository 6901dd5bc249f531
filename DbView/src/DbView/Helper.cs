using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Wildmatch;

namespace DbView
{
	public class Helper
	{
		public Helper()
		{
		}

		/// <summary>
		/// Tries to reformat as indented XML only when the text holds both '&lt;' and '&gt;'. If
		/// parsing fails, the original text comes back unchanged. data must not be null.
		/// </summary>
		public static string FormatLongCellDataForDisplay(string data)
		{
			// if <>, surmise its XML, and format
			if ((data.IndexOf("<") != -1) && (data.IndexOf(">") != -1))
			{
				try
				{
					// The parse happens first, so any LoadXml exception leaves data unchanged.
					System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
					doc.LoadXml(data);
					data = FormatXML(doc);
				}
				catch (SystemException ex)
				{
					string msg = ex.Message;	// ignore error, but don't give compiler warning about unused vbl.
				}
			}
			return data;
		}

		public static string FormatXML(System.Xml.XmlDocument doc)
		{

			using (System.IO.StringWriter sw = new System.IO.StringWriter())
			{
				using (System.Xml.XmlTextWriter xmlTW = new System.Xml.XmlTextWriter(sw))
				{
					xmlTW.Formatting = System.Xml.Formatting.Indented;
					doc.WriteTo(xmlTW);
					return sw.ToString();
				}
			}
		}

		/// <summary>
		/// Returns -1 with selectedRow null when there is no current row or it is not data-bound.
		/// Otherwise it returns the row's index in the DataTable behind the grid. This assumes
		/// DataSource is a BindingSource over a DataTable; any other binding fails the casts.
		/// </summary>
		public static int GetSelectedRow(DataGridView results, out DataRow selectedRow)
		{
			// tell me the current grid row, relative to the Table
			// 05Jan2008
			DataGridViewRow row = results.CurrentRow;
			selectedRow = null;
			if (row == null)
				return -1;
			if (row.DataBoundItem == null)
				return -1;

			DataRowView dataRowView = (DataRowView)row.DataBoundItem;
			selectedRow = dataRowView.Row;

			// If the control's DataSource points to a BindingSource then
			// pass it into the DataTable constructor. If you don't sorting
			// and filtering will not be preserved in your results.
			BindingSource bs = (BindingSource)results.DataSource;
			DataTable dataTable = (DataTable)bs.DataSource;
			for (int i = 0; i < dataTable.Rows.Count; i++)
			{
				if (dataTable.Rows[i] == selectedRow)
					return i;
			}

			return 0;
		}

		/// <summary>
		/// Examples: "ABC%" -&gt; "^ABC", "%ABC" -&gt; "ABC$", "%ABC%" -&gt; "ABC" (contains),
		/// "A%C" -&gt; "^A.*?C". "%" alone gives "", which matches everything. A pattern with no
		/// '%' is returned unanchored, so it matches anywhere.
		/// </summary>
		public static string SqlToRegex(string sqlPattern, bool wantNumericExact)
		{
			// starts with is like 'ABC%'
			// contains is like '%ABC%'
			// but % is a match all in the middle too, so like 'A%C'
			// give us the immediate 'like' argument, and we will convert as needed, for Regex
			// ^ means starts with, and $ means ends with.

			int x;
			// "42" becomes "^42$", so it cannot match "142" or "420".
			if (wantNumericExact && int.TryParse(sqlPattern, out x))
			{ 
				// its a pure number, and we only want exact numeric values
				return "^" + RegexEscapeControlChars(sqlPattern) + "$";
			}

			// Escaping must run before the '%' handling. '%' is not escaped, so it survives to
			// become a wildcard.
			sqlPattern = RegexEscapeControlChars(sqlPattern);

			if (!sqlPattern.Contains("%"))
				return sqlPattern;

			if (sqlPattern == "%")
				return "";

			bool startsWith = (sqlPattern.IndexOf('%') == 0);
			bool endsWith = (sqlPattern.LastIndexOf('%') == (sqlPattern.Length -1));

			if (startsWith)
				sqlPattern = sqlPattern.Substring(1);

			if (endsWith)
				sqlPattern = sqlPattern.Substring(0,sqlPattern.Length -1);

			// '%ABCD%' will be regularized to 'ABCD' now.

			if (!startsWith || !endsWith)
				sqlPattern = (endsWith ? "^" : "") + sqlPattern + (startsWith ? "$" : "");

			if (sqlPattern.Contains("%"))
			{
				// Only "A%C" has no anchor yet; "%A%C" must not be tied to the start.
				if (!startsWith && !endsWith)
					sqlPattern = "^" + sqlPattern;

				sqlPattern = sqlPattern.Replace("%",".*?");	// anything, non greedy.
			}
			
			return sqlPattern;
		}

		/// <summary>
		/// Backslash is replaced first so the backslashes added for the other characters are not
		/// doubled again.
		/// </summary>
		static string RegexEscapeControlChars(string tgt)
		{
		// circumflex ^, dollar $, backslash \, dot ., question mark ?, asterisk *, plus sign +, open bracket [, close bracket ], open brace {, close brace }, 
		// open parenthesis (, close parenthesis ), and pipe |.

		// See https://stackoverflow.com/questions/2953646/how-can-i-escape-regex-substitution-patterns-in-c-sharp

		// so these characters will be matched on their own, prefix with baccgslash.
		// we wont do those that are legit in targets: - @ , space 
		// (note: periods are legit in strings, and are NOT treated as any char)
		return tgt.Replace("\\", "\\\\").Replace(".", "\\.").Replace("(","\\(").Replace(")","\\)").Replace("^","\\^").Replace("$","\\$").Replace("*","\\*").Replace("]","\\]").Replace("[","\\[")
			.Replace("?","\\?").Replace("+","\\+").Replace("{","\\{").Replace("}","\\}").Replace("|","\\|");
		}
	}
}
