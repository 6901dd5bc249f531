using System;

namespace DbView
{
	#region "simple condition in the where clause"

	/// <summary>
	/// Wraps one WHERE operator: its SQL text, its display name and how the right-hand value is
	/// written.
	/// </summary>
	internal class Condition
	{
		internal enum op
		{
			Equal,
			NotEqual,
			GreaterThan,
			GreaterThanOrEqual,
			LessThan,
			LessThanOrEqual,
			InList,
			NotInList,
			Contains,
			DoesNotContain,
			StartsWith,
			Between,		// split "x and y" or "x,y" or "x y" into its parts
			Empty,
			NotEmpty
		}

		private op m_Op;

		internal Condition(op opIn)
		{
			m_Op = opIn;
		}
		internal op Op
		{
			get { return m_Op;}
		}

		/// <summary>
		/// Some values carry their own surrounding spaces and others do not, so callers that
		/// concatenate them must allow for both.
		/// </summary>
		internal string Sql
		{
			get
			{
				switch (this.m_Op)
				{
					case op.Equal:
						return "=";

					case op.NotEqual:
						return "!=";

					case op.InList:
						return "in";

					case op.NotInList:
						return " not in";

					case op.GreaterThan:
						return ">";

					case op.GreaterThanOrEqual:
						return ">=";

					case op.LessThan:
						return "<";

					case op.LessThanOrEqual:
						return "<=";

					case op.Empty:
						return " is ";

					case op.NotEmpty:
						return " is not ";

					case op.Contains:
						return " like ";

					case op.DoesNotContain:
						return " not like ";

					case op.StartsWith:
						return " like ";

					case op.Between:
						return " between ";
				}
				return m_Op.ToString();
			}
		}

		public override string ToString()
		{
			switch (this.m_Op)
			{
				case op.Equal:
					return "Equal To";

				case op.NotEqual:
					return "Not Equal To";

				case op.InList:
					return "In List";

				case op.NotInList:
					return "Not In List";

				case op.GreaterThan:
					return "Greater than";

				case op.GreaterThanOrEqual:
					return "Greater Than or Equal";

				case op.LessThan:
					return "Less than";

				case op.LessThanOrEqual:
					return "Less Than or Equal";

				case op.Empty:
					return "Is Null";

				case op.NotEmpty:
					return "Is Not Null";

				case op.Contains:
					return "Contains";

				case op.DoesNotContain:
					return "Does not contain";

				case op.StartsWith:
					return "Starts with";

				case op.Between:
					return "Between";
			}

			return m_Op.ToString();
		}

		/// <summary>
		/// Examples for a string field: Contains "abc" -&gt; "'%abc%'", StartsWith "abc" -&gt;
		/// "'abc%'", InList "a,b" -&gt; "('a','b')". Types "I" and "N" are left unquoted, so InList
		/// "1,2" -&gt; "(1,2)". Empty and NotEmpty give "NULL" whatever rhs is.
		/// </summary>
		internal string FormatRhs(string rhs, SchemaField f)
		{
			if (this.m_Op == op.NotEmpty || m_Op == op.Empty)
				return "NULL";

			bool wantNumeric = (f.Type == "I" || f.Type == "N");

			// if its a % then just put the percents in front.
			string rhs_restated = rhs;	// default is to output

			if (this.m_Op == op.InList || this.m_Op == op.NotInList)
			{
				// parse out the comma separated in lists and quote each bit
				string[] members = rhs.Split(new char[] { ',' });
				rhs_restated = "(";
				string sep = "";
				foreach (string s in members)
				{
					// Spaces typed after the commas are not part of the values.
					rhs_restated +=  sep + (wantNumeric ? s : QuoteLiteral(s.Trim()));
					sep = ",";
				}
				rhs_restated += ")";
			}
			else if (this.m_Op == op.Between)
			{
				string low;
				string high; 

				// If no separator splits the value, rhs is returned exactly as typed.
				if (TryParseBetween(rhs, out low, out high))
				{
					low = wantNumeric ? low : QuoteLiteral(low);

					// "A and C" becomes "'A' and 'Cz'", so values that start with C still fall
					// inside the range.
					if (f.Type == "S") high += "z";		// extend only for character types.

					high = wantNumeric ? high : QuoteLiteral(high);

					rhs_restated = low + " and " + high;
				}
			}
			else
			{
				// not in or in of list..

				switch (this.m_Op)
				{
					case op.StartsWith:
						rhs_restated += "%";
						break;

					case op.Contains:
						rhs_restated = "%" + rhs_restated + "%";
						break;

					case op.DoesNotContain:
						rhs_restated = "%" + rhs_restated + "%";
						break;
						
					default:
						rhs_restated = rhs;		// the unconverted form
						break;
				}

				// QuoteLiteral doubles embedded quotes, so O'Brien becomes 'O''Brien'.
				rhs_restated = wantNumeric ? rhs_restated : QuoteLiteral(rhs_restated);
			}
			
			return rhs_restated;
		}

		// quote a value as a sql string literal, doubling any embedded quotes
		private static string QuoteLiteral(string value)
		{
			return "'" + value.Replace("'", "''") + "'";
		}

		/// <summary>
		/// Separators are tried in order: " AND " (any case), then comma, then a single space. For
		/// example, "10 and 20" splits on AND and "Cake,Cookie" splits on the comma.
		/// </summary>
		internal static bool TryParseBetween(string rhs, out string low, out string high)
		{
			// assume " and " first
			string sep = " AND ";
			if (BreakWithSep(rhs, sep, out low, out high))
				return true;
			sep = ",";
			if (BreakWithSep(rhs, sep, out low, out high))
				return true;
			sep = " ";
			if (BreakWithSep(rhs, sep, out low, out high))
				return true;

			return false;
		}
		private static bool BreakWithSep(string rhs, string sep, out string low, out string high)
		{
			low = "";
			high = "";
			// remember, they could be typing all sorts of stuff in here! such as
			// between Cake,Cookie  (text), or between 2009-01-01 and 2010-01-01 (date),  or  between 10 and 20   (numerics)

			string tgt = rhs.Trim().Replace("    ", "  ").Replace("  "," ");	// get rid of icky white space

			int pos = tgt.ToUpper().IndexOf(sep.ToUpper());
			if (pos == -1)
				return false;

			// A separator that occurs more than once is rejected so the next one can be tried; "a
			// b c" fails for space.
			if (tgt.ToUpper().LastIndexOf(sep.ToUpper()) != pos)
				return false;

			low = tgt.Substring(0,pos);
			high = tgt.Substring(pos+sep.Length);

			return true;
		}
	}

	#endregion		// for each base condition
}
