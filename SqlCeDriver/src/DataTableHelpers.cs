using DbViewDriver;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace SqlCeDriver
{
  /// <summary>
  /// Helpers for building and sorting data tables
  /// </summary>
  internal class DataTableHelpers
  {
    /// <summary>
    /// Creates a table for the DataGrid
    /// </summary>
    /// <param name="name"></param>
    /// <param name="columnNames">pipe separated list</param>
    /// <param name="columnTypes">characters from S,I,N,D</param>
    /// <returns></returns>
    public static DataTable MakeDataTable(string name, string columnNames, string columnTypes)
    {
      string[] names = columnNames.Split('|');
      int nn = names.GetLength(0);
      // Names and type codes pair by position, so the counts must match exactly; for example
      // "Id|Name" with "IS" gives two columns, but with "I" it throws.
      if (nn != columnTypes.Length)
      {
        string S = string.Format("Invalid table specification for MakeDataTable\nThe number of columns must equal the number of column type characters.\nThere are {0} names in {1}\nThere are {2} chars in {3}"
          , nn, columnNames, columnTypes.Length, columnTypes);
        throw new Exception(S);
      }

      DataTable table = new DataTable(name);
      for (int i=0; i<nn; i++)
      {
        string cname = names[i];
        string ctype = ResolveType(columnTypes[i]);
        DataColumn dc = new DataColumn();
        dc.ColumnName = cname;
        // Type codes are case-sensitive; anything other than S, I, N or D throws in ResolveType
        // before a column is added.
        dc.DataType = Type.GetType(ctype);
        table.Columns.Add(dc);
      }
      return table;
    }

    /// <summary>
    /// Creates and returns a new sorted data table
    /// </summary>
    /// <param name="source"></param>
    /// <param name="field"></param>
    /// <param name="asc"></param>
    /// <returns></returns>
    public static DataTable MakeSortedTable(DataTable source, string field, bool asc)
    {
      // Clone copies only the schema, so the rows are imported in sorted order and the source
      // table is left untouched.
      DataTable target = source.Clone();

      // An empty sort direction leaves a trailing space, which Select accepts and sorts ascending;
      // "DESC" reverses it. A field name with spaces or symbols would need brackets to parse.
      string ss = string.Format("{0} {1}"
        , field, asc ? "" : "DESC");
      DataRow[] rows = source.Select("", ss);
      foreach (DataRow row in rows)
      {
        target.ImportRow(row);
      }

      return target;
    }

    /// <summary>
    /// Converts a character - S I N D into a name
    /// </summary>
    /// <param name="c"></param>
    /// <returns></returns>
    private static string ResolveType(char c)
    {
      switch (c)
      {
        case 'S':
          return "System.String";
        case 'I':
          return "System.Int32";
        case 'N':
          return "System.Double";
        case 'D':
          return "System.DateTime";
        default:
          // Rejects unknown codes rather than defaulting, so a bad specification fails at table
          // creation.
          throw new Exception(string.Format("Invalid Type code {0} - expecting S,I,N,D", c));
      }
    }
  }
}
