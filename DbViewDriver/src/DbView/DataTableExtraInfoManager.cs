/*
 * Keeps per-column and per-table metadata as string-keyed entries in the ExtendedProperties of one
 * wrapped DataTable, so the metadata travels with the table. Flags such as key, index and
 * modifiable are written as "Y" and read back by comparing with "Y", with a default returned when
 * the key is absent. Row colours use two levels: the "COLOURS" entry lists every colour name
 * comma-separated, and each colour name is itself a key whose value lists that colour's row
 * numbers.
 */
using System;
using System.Text;
using System.Data;

namespace DbView
{
    public class DataTableExtraInfoManager
    {
	/// <summary>
	/// Table-level entries go here; column methods act on whatever column is passed, without
	/// checking that it belongs to this table.
	/// </summary>
	private DataTable m_DataTable;

        public DataTableExtraInfoManager(DataTable targetTable)
	{
		m_DataTable = targetTable;
	}

	public DataTable Table
	{
        	get { return m_DataTable; }
	}

        public void SetPkey(DataColumn dc)
        {
            SetColumnProperty(dc,"PKEY","Y");
        }

        public bool IsPkey(DataColumn dc)
        {
            // An absent key gives "N", so an unmarked column reads false, as does any stored value
            // other than "Y".
            string value = GetColumnProperty(dc,"PKEY","N");
            return (value=="Y");
        }

	public void SetFkey(DataColumn dc)
	{
            SetColumnProperty(dc,"FKEY","Y");
	}

        public bool IsFkey(DataColumn dc)
        {
            string value = GetColumnProperty(dc,"FKEY","N");
            return (value=="Y");
        }

	public void SetIndexed(DataColumn dc)
	{
            SetColumnProperty(dc,"IDX","Y");
	}

        public bool IsIndexed(DataColumn dc)
        {
            string value = GetColumnProperty(dc,"IDX","N");
            return (value=="Y");
        }

	public void SetParam(DataColumn dc, string name)
	{
            SetColumnProperty(dc,"PARAM",name);
	}

        public string Param(DataColumn dc)
        {
            // Returns an empty string when no parameter name was set.
            return GetColumnProperty(dc,"PARAM","");
        }

	/// <summary>
	/// Marks the column as the key of a lookup into field of table; a column with a lookup field is
	/// a lookup column.
	/// </summary>
	public void SetLookupKey(DataColumn dc, string table, string field)
	{
            SetColumnProperty(dc,"LKTABLE",table);
            SetColumnProperty(dc,"LKFIELD",field);
	}

        public string GetLookupKeyTable(DataColumn dc)
        {
            return GetColumnProperty(dc,"LKTABLE","");
        }

        public string GetLookupKeyField(DataColumn dc)
        {
            return GetColumnProperty(dc,"LKFIELD","");
        }

	public void SetSorted(DataColumn dc, bool descending)
	{
            // Stores "D" or "A"; SetSorted(dc, true) later makes IsSorted return -1.
            string direction = descending ? "D" : "A";
            SetColumnProperty(dc,"SORT",direction);
	}

        /// <summary>
        /// Returns -1 for descending, 1 for ascending and 0 when unset or holding any other value.
        /// </summary>
        public int IsSorted(DataColumn dc)
        {
            string value = GetColumnProperty(dc,"SORT","");
            if (value=="D")
            {
                return -1;
            }
            if (value=="A")
            {
                return 1;
            }
            return 0;

        }

        public string Command
        {
            get
            {
                return GetExtraInfo("CMD","");
            }
            set
            {
                SetExtraInfo("CMD", value);
            }
        }

        public void SetModifiable()
        {
            SetExtraInfo("MOD","Y");
        }

        public bool IsModifiable()
        {
            string value = GetExtraInfo("MOD","N");
            return (value=="Y");
        }

        public string GridDescription
        {
            get
            {
               return GetExtraInfo("RPTDESC","");
            }
            set
            {
               SetExtraInfo("RPTDESC", value);
            }
        }

	public void SetColumnProperty(DataColumn column, string property, object value)
	{
            // Overwrites an existing key or adds a new one; any exception is caught and only its
            // message is written to the console, so the caller never learns that the set failed.
            try
            {
	    if (column.ExtendedProperties.ContainsKey(property))
	    {
		column.ExtendedProperties[property] = value;
	    }
	    else 
	    {
            	column.ExtendedProperties.Add(property,value);
	    }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
	}

	public string GetColumnProperty(DataColumn column, string property, string defaultValue)
	{
	    if (column.ExtendedProperties.ContainsKey(property))
	    {
            	// The stored object is converted with ToString, so non-string values come back as
            	// text.
            	return column.ExtendedProperties[property].ToString();
	    }
	    return defaultValue;
	}

	/// <summary>
	/// Same overwrite-or-add rule as SetColumnProperty, but without the catch, so exceptions reach
	/// the caller.
	/// </summary>
	public void SetExtraInfo(string property, object value)
	{
	    if (m_DataTable.ExtendedProperties.ContainsKey(property))
	    {
		m_DataTable.ExtendedProperties[property] = value;
	    }
	    else 
	    {
        	m_DataTable.ExtendedProperties.Add(property,value);
	    }
	}

	public string GetExtraInfo(string property, string defaultValue)
	{
	    if (m_DataTable.ExtendedProperties.ContainsKey(property))
	    {
            	return m_DataTable.ExtendedProperties[property].ToString();
	    }
	    return defaultValue;
	}

	public void SetRowColour(string colour, int[] rows)
	{
		string ALLCOLOURS="COLOURS";

		// Each call appends the colour to the list, e.g. "red" then "blue" gives "red,blue";
		// repeating a colour appends its name again while its row list is replaced.
		string colourCodes = GetExtraInfo(ALLCOLOURS,"");
		// Create a string that lists all colours used
		if (colourCodes.Length > 0)
		{
			colourCodes = colourCodes+",";
		}
		colourCodes = colourCodes + colour;

                SetExtraInfo(ALLCOLOURS,colourCodes);

		// Create a string that lists all rows associated with a colour
		StringBuilder rowNumberString = new StringBuilder();
                // Joins rows with commas and no leading separator, e.g. {3, 7} gives "3,7"; an
                // empty array stores an empty string.
                bool isFirst = true;
		foreach (Int32 row in rows)
		{
		    if (isFirst)
                    {
                        isFirst = false;
                    }
		    else
		    {
                        rowNumberString.Append(",");
		    }
		    rowNumberString.Append(row);
		}
		// The colour name is the key, so GetColourRows must be given the same name.
		SetExtraInfo(colour,rowNumberString.ToString());
	}

	public string[] GetRowColours()
	{
	    string ALLCOLOURS="COLOURS";
            string colourCodes = GetExtraInfo(ALLCOLOURS,"");

	    // Guards the split, since splitting an empty string would give one empty name instead of
	    // none.
	    if (colourCodes.Length > 0)
	    {
            	return colourCodes.Split(',');
	    }

            return new string[0];
	}

	public int[] GetColourRows(string colour)
	{
	    string rowNumbers = GetExtraInfo(colour,"");
	    // A missing or empty entry gives an empty array; "3,7" gives {3, 7}.
	    if (rowNumbers.Length > 0)
	    {
                string [] rows = rowNumbers.Split(',');
		Int32[] rowInts = new Int32[rows.GetLength(0)];

		for (int i=0 ; i < rows.GetLength(0) ; i++)
		{
			rowInts[i] = Convert.ToInt32(rows[i]);
		}

		return rowInts;
	    }
	    return new Int32[0];
	}

    }
}; // namespace DbView
