/*
 * Wraps a value for CSV output in quotes, doubling inner quotes, only when it holds a quote,
 * comma, CR or LF; for example a"b becomes "a""b".
 */
using System;

namespace Csv
{
    public class CsvWriter
    {
        public static string CsvField(string field)
        {
            bool requiresQuotes = (field.IndexOf('"') != -1
                || field.IndexOf(',') != -1
                || field.IndexOf('\n') != -1
                || field.IndexOf('\r') != -1);

            if (!requiresQuotes)
            {
                return field;
            }

            return "\"" + field.Replace("\"", "\"\"") + "\"";
        }

    }
}
