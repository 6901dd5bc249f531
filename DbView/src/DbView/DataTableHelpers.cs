using System;
using System.Collections.Generic;
using System.Data;

namespace DbView
{
    /// <summary>
    /// This class contains helper routines enhancing the DataTable and DataRow types.
    /// 
    /// It also defines a char to DataType mapping
    /// since DataTable doesn't do this internally.
    /// 
    /// </summary>
    class DataTableHelpers
    {
        // DataRow Column types
        // -------------------
        // DataRow has a DataTable that it's attached to
        // DataTable has a DataColumnCollection
        // DataColumnCollection has a list of DataColumns
        // DataColumn has a DataType (boolean,date etc)

        /// <summary>
        /// Given a spec of the form 'Name1|Name2|Name3' and another of the form 'ISD|SDNJ' create a named DataTable that has the columns enumerated with the types described.
        /// </summary>
        /// <param name="name">The table name</param>
        /// <param name="columnNames">A specification string containing column names separated by | (pipe) characters.</param>
        /// <param name="columnTypes">A specification string containing colum types, mapped to columns 1..1. Valid characters are D|I|N|S|J for date|int|double|string|long</param>
        /// <returns></returns>
        public static DataTable MakeDataTable(string name, string columnNames, string columnTypes)
        {
            // An empty columnNames still splits into one empty name, so it needs exactly one type
            // character to pass the count check.
            string[] names = columnNames.Split('|');
            // Names and type characters pair up by position. "Id|Name|When" needs three characters
            // such as "ISD". Any mismatch throws before any column is made.
            if (names.GetLength(0) != columnTypes.Length)
            {
                int numNames = names.GetLength(0);
                int numTypes = columnTypes.Length;
                string msg = string.Format("Invalid table specification for MakeDataTable\nThe number of columns must equal the number of column type characters.\nThere are {0} names in {1}\nThere are {2} chars in {3}",
                    numNames, columnNames, numTypes, columnTypes);
                throw new Exception(msg);
            }
            // the column defs have columns names, and type characters for that column.                        
            // create a data table with the column names and the DataColumn DataType set. 
            DataTable table = new DataTable(name);
            for (int i = 0; i < names.GetLength(0); i++)
            {
                string cn = names[i];
                // An unknown type character throws here, partway through the loop, so the
                // half-built table is never returned.
                string typeCode = resolveType(columnTypes[i]);
                DataColumn column = new DataColumn();
                column.ColumnName = cn;
                // resolveType returns full type names such as "System.Int32", which Type.GetType
                // can resolve without an assembly name.
                column.DataType = Type.GetType(typeCode);
                table.Columns.Add(column);
            }

            return table;
        }

        /// <summary>
        /// mapping[i] gives the table column index for cells[i]. A -1 entry, or a cell beyond the
        /// end of mapping, is skipped. An empty cells array adds no row at all.
        /// </summary>
        internal static void AddRow(DataTable dt, string[] cells, int[] mapping)
        {
            int numCells = cells.GetLength(0);
            int colsNeeded = dt.Columns.Count;
            int mapped = mapping.GetLength(0);
            if (numCells > 0) 
            {
                object[] items = new object[colsNeeded];
                for (int i = 0; i < numCells; i++)
                {
                    // if this cell is mapped
                    if ((i < mapped) && (mapping[i] != -1))
                    {
                        string val = cells[i];
                        int cix = mapping[i];
                        // if the value is empty set it to null
                        if (val.Length == 0)
                        {
                            // An empty cell becomes DBNull for every column type, including string
                            // columns, so empty text is never stored as "".
                            items[cix] = DBNull.Value;
                        }
                        else
                        {
                            Type ty = dt.Columns[cix].DataType;

                            if (ty == typeof(DateTime))
                            {
                                // Date
                                DateTime date;
                                // Text that does not parse becomes DBNull instead of throwing, so
                                // one bad cell never rejects the whole row. Parsing follows the
                                // current culture's date and number formats.
                                bool good = DateTime.TryParse(val, out date);
                                if (good)
                                {
                                    items[cix] = date;
                                }
                                else
                                {
                                    items[cix] = DBNull.Value;
                                }
                            }
                            else if (ty == typeof(int))
                            {
                                // Integer
                                int number;
                                bool good;
                                good = int.TryParse(val, out number);
                                if (good)
                                {
                                    items[cix] = number;
                                }
                                else
                                {
                                    items[cix] = DBNull.Value;
                                }
                            }
                            else if (ty == typeof(long))
                            {
                                // Long
                                long number;
                                bool good;
                                good = long.TryParse(val, out number);
                                if (good)
                                {
                                    items[cix] = number;
                                }
                                else
                                {
                                    items[cix] = DBNull.Value;
                                }
                            }
                            else if (ty == typeof(decimal))
                            {
                                // Decimal
                                decimal deci;
                                bool good;
                                good = decimal.TryParse(val, out deci);
                                if (good)
                                {
                                    items[cix] = deci;
                                }
                                else
                                {
                                    items[cix] = DBNull.Value;
                                }
                            }
                            else if (ty == typeof(Double))
                            {
                                // Double
                                Double dbl;
                                bool good;
                                good = Double.TryParse(val, out dbl);
                                if (good)
                                {
                                    items[cix] = dbl;
                                }
                                else
                                {
                                    items[cix] = DBNull.Value;
                                }
                            }
                            else if (ty == typeof(string))
                            {
                                // String
                                items[cix] = val;
                            }
                            else
                            {
                                Console.WriteLine("??? {0} ", ty);
                                items[cix] = DBNull.Value;
                            }
                        }
                    }
                }

                // fix any remaining empty data items
                for (int i = 0; i < colsNeeded; i++)
                {
                    // Columns that no cell maps to are still null in the object array. They are
                    // set to DBNull so the new row holds no null references.
                    if (items[i] == null)
                    {
                        items[i] = DBNull.Value;
                    }
                }

                // If two cells map to the same column, the later cell's value is the one stored.
                dt.Rows.Add(items);
            }
        }
        /// <summary>
        /// Create a new table with the rows from 'source' clone but sorted by 'field'.
        /// </summary>
        /// <param name="source">The DataTable to clone/sort</param>
        /// <param name="field">The name of the field to sort Rows by</param>
        /// <param name="asc">If ASC skip DESC when sorting.</param>
        /// <returns>A new DataTable sorted by the field.</returns>
        public static DataTable MakeSortedTable(DataTable source, string field, bool asc) 
        {
             // Clone copies only the schema, so the new table starts empty. ImportRow then copies
             // each row's values and row state.
             DataTable sorted = source.Clone();

             // For ascending order the direction is left blank, which gives "field " with a
             // trailing space. DataTable's default order is ascending.
             string sort = string.Format("{0} {1}",field, asc ? "" : "DESC");

           
             // The empty filter selects every row, and the sort string sets their order.
             DataRow[] orderedRows = source.Select("",sort);
             
             foreach (DataRow row in orderedRows)
             {
                 sorted.ImportRow(row);
             }

            return sorted;
        }
        /// <summary>
        /// Map the type letter to a common type string.
        /// </summary>
        /// <param name="c">The type code expected - S=>System.String</param>
        /// <returns></returns>
        private static string resolveType(char c)
        { 
         switch (c)
            {
                case 'S' : return "System.String";
                case 'I' : return "System.Int32";
                case 'J' : return "System.Int64";
                case 'N' : return "System.Double";
                case 'D' : return "System.DateTime";
                default  : throw new Exception(string.Format("Invalid Type code {0} - expecting S,I,J, N,D",c));
            }
        }

        /// <summary>
        /// Only column count and names are compared, by position, not the data types. Run this
        /// before CompareData, which indexes both tables with the same column positions.
        /// </summary>
        internal static bool HasMatchingColumns(DataTable table, DataTable previous)
        {
            if (table.Columns.Count != previous.Columns.Count) return false;
            for (int n = 0; n < table.Columns.Count; n++)
            {
                if (previous.Columns[n].ColumnName != table.Columns[n].ColumnName) return false;
            }
            return true;
        }

        /// <summary>
        /// Only colour marks are written, into the extra info of this table; no cell values change.
        /// Colours already marked on previous are read to carry ages forward. previous must have at
        /// least as many columns as table.
        /// </summary>
        internal static void CompareData(DataTable table, DataTable previous)
        {
            
            // use the Cross table extra info manager helper
            DataTableExtraInfoManager itm = new DataTableExtraInfoManager(table);
            DataTableExtraInfoManager prv = new DataTableExtraInfoManager(previous);
 
            // All this function does is mark changes - nothing changes in the data.
            // Get the key columns from previous - is this column the pkey in previous

            List<int> keyCols = new List<int>();
            for (int i=0; i < table.Columns.Count; i++)
            {
                // Key columns come from previous's primary-key marks. If it has none, column 0
                // alone is the key, so rows with equal first values are treated as the same row.
                if (prv.IsPkey(previous.Columns[i])) keyCols.Add(i);
            }
            // Now if we didn't find some keys, then we dunno yet what the keys are...  default to the first column.
            if (keyCols.Count == 0) keyCols.Add(0);

            int[] keys = keyCols.ToArray();

            // For each row in table, see if it's in previous (using pkeys in keyCols), mark it as new if not
            // and then see if the data matches, mark it

            // status colours for present gen and up to 4 prev gens.. ordered
            string[] statuscolors = new string[] {"Red", "DarkOrange", "Green", "Teal", "MediumBlue"};

            int numColours = statuscolors.GetLength(0);

            // colourRows collects the row indexes to mark with each colour in this table;
            // generationRows holds the row indexes marked with each colour in previous.
            List<List<int>> colourRows = new List<List<int>>();
            List<int[]> generationRows = new List<int[]>();

            // First get the arrays of what rows are marked in which generationRows.
            for (int  gencol = 0; gencol < numColours; gencol++)
            {
                colourRows.Add(new List<int>());
                // These arrays hold row positions in previous, which is why pInd counts positions
                // in previous.Rows instead of using a key.
                generationRows.Add(prv.GetColourRows(statuscolors[gencol]));
            }

            int tInd = 0;
            foreach (DataRow dr in table.Rows)
            {
                bool pFound = false;
                int pInd = 0;
                // Every row of table scans previous, so the cost grows with the product of the two
                // row counts. The first key match wins, and any later duplicates are ignored.
                foreach (DataRow drp in previous.Rows)
                {
                    if (IsRowMatch(dr, drp, keys))
                    {
                        pFound = true;
                        if (!CompareRowData(dr, drp))
                        {
                            // A data change has occurred - in the current gen 
                            colourRows[0].Add(tInd);
                            // A data change resets the row to the newest colour, whatever age it
                            // had before.
                            break; // done with this row, nothing more to do.
                        }
                        // has this row been marked as changed by previous or earlier
                        int genColIndex = CheckUpdateGeneration(pInd, generationRows);
                        // An unchanged row with no earlier mark, or with a mark in the oldest
                        // colour, gets no colour now. So after five unchanged refreshes the colour
                        // is gone.
                        if (genColIndex == -1)
                        {
                            // no change, unchanged so far.
                            break;
                        }
                        // the earlier change is now one generation older. record that.
                        colourRows[genColIndex].Add(tInd);
                        break;
                    }
                    pInd++;
                }
                // A row whose key is not in previous counts as new and gets the newest colour.
                if (!pFound)
                {
                    // set row status
                    colourRows[0].Add(tInd);
                }
                tInd++;
            }

            // Now set the colours in extended properties, in the order of staleness.
            // colourRows is a list of row index lists (for dataRows[ind] ) for current gen and gen-1, gen-2, gen-3 and gen-4
            for (int colInd = 0; colInd < numColours; colInd++)
                {
                    // Every colour is set, even with an empty index array, presumably clearing old
                    // marks of that colour. Indexes refer to positions in table.Rows.
                    itm.SetRowColour(statuscolors[colInd], colourRows[colInd].ToArray());
                }
        }
        
        /// <summary>
        /// Given a list of int[] , where index < list.Count-1, search for tgtRowIndex in each int[] and return the index of the next older generation if found, otherwise -1.
        /// </summary>
        /// <param name="tgtRowIndex"></param>
        /// <param name="prevGenRows"></param>
        private static int CheckUpdateGeneration(int tgtRowIndex, List<int[]> prevGenRows )
        {
            // Example: a row found in the "Red" list (index 0) returns 1, and one found in index 3
            // returns 4. The last list is never searched, so the oldest mark returns -1 and
            // expires.
            for (int genIndex = 0; genIndex< prevGenRows.Count-1; genIndex++) // the last entry in prevGenRows has no older generation
            {
                if (Array.IndexOf(prevGenRows[genIndex],tgtRowIndex) != -1)
                {
                    // this row does exist in this generation
                    return genIndex+1;
                }
            }
            return -1;
        }

        private static bool CompareRowData(DataRow dr, DataRow drp)
        {
            // Quick data compare - can be changed to a compare of the joined strings.
            for (int c = 0; c < dr.ItemArray.GetLength(0); c++)
            {
                // Equals compares boxed values, so DBNull equals DBNull. Values of different
                // types, such as an int and a long holding 5, count as a change.
                if (!dr[c].Equals(drp[c])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Compare 2 DataRows on the basis of the primary index columns identified.
        /// </summary>
        /// <param name="dr">A row in one table</param>
        /// <param name="drp">A row in another table</param>
        /// <param name="pkeys">The primary key column indexes</param>
        /// <returns></returns>
        private static bool IsRowMatch(DataRow dr, DataRow drp, int[] pkeys)
        {
            for (int c = 0; c < pkeys.GetLength(0); c++)
            {
                // An empty pkeys array would match any row, but CompareData always passes at least
                // one key column.
                if (!dr[pkeys[c]].Equals(drp[pkeys[c]])) { return false; }
            }
            return true;
        }
    }

}
