using System;
using System.Collections.Generic;

namespace Csv
{
    /// <summary>
    /// Parser for Csv data according to Common Format and MIME type specification as described
    /// in RFC 4180.
    /// </summary>
    public class CsvReader
    {
        /// <summary>
        /// Next slot in data to write, and the item count of the current record when FieldPadding
        /// is off.
        /// </summary>
        private int pointer;
        private bool isContinuation = false; // whether to continue a line or start a new Row
        /// <summary>
        /// Reused across records: slots past pointer keep leftovers until Data trims them or
        /// ClearData blanks them.
        /// </summary>
        List<string> data = new List<string>();

        /// <summary>
        /// Constructs a new CSV-parser instance
        /// </summary>
        public CsvReader()
        {
            FieldPadding = false;
        }

        /// <summary>
        /// Parse a single line of CSV data.
        /// </summary>
        /// <param name="line">Line to parse</param>
        /// <returns>Whether the CSV data record ends after this line</returns>
        public bool ParseCsvLine(string line)
        {
            if (!isContinuation)  // For continuation lines in the middle of a field, we don't want to clear the data.
            {
                ClearData();
            }

            CsvField[] fields;
            bool endsOnThisLine = ParseLine(line, isContinuation, out fields);

            // Fields from one line are added in order. A fragment that continues a quoted field is
            // merged into the previous item by AddItem.
            foreach (CsvField field in fields)
            {
                // copy value from buffer
                AddItem(line.Substring(field.Start, field.Length).Replace("\"\"", "\""));
            }

            // Updated only after the loop, because AddItem uses the previous line's value to
            // decide whether the first fragment extends the last item.
            isContinuation = !endsOnThisLine;

            return endsOnThisLine;
        }

        /// <summary>
        /// Starts a new record. With padding, old slots are blanked instead of removed, so a
        /// shorter record returns empty strings in the trailing positions, not stale values.
        /// </summary>
        private void ClearData()
        {
            if (FieldPadding)
            {
                for (int ix = 0; ix < data.Count; ix++)
                {
                    data[ix] = string.Empty;
                }
            }
            pointer = 0;
        }

        /// <summary>
        /// Add a value to the current CSV record
        /// </summary>
        /// <param name="fragment">Value of current record item</param>
        private void AddItem(string fragment)
        {
            // Only the first fragment of a continuation line joins the open field, with \n put
            // back between the two lines. Clearing the flag makes later fragments new items.
            // pointer is at least 1 here, because a line that leaves quotes open always adds a
            // field.
            if (isContinuation)
            {
                data[pointer - 1] = data[pointer - 1] + "\n" + fragment;
                isContinuation = false;
            }
            else
            {
                // The list grows only when this record is longer than any slot kept so far.
                if (pointer >= data.Count)
                {
                    data.Add(fragment);
                }
                else
                {
                    data[pointer] = fragment;
                }
                pointer++;
            }
        }

        /// <summary>
        /// Returns array of parsed data.
        /// </summary>
        /// <returns>Parsed data items</returns>
        public string[] Data
        {
            // This getter has a side effect. Without padding it removes the slots past pointer
            // from the list itself, so repeated reads agree.
            get
            {
                if (!FieldPadding)
                {
                    data.RemoveRange(pointer, data.Count - pointer);
                }
                return data.ToArray();
            }
        }

        /// <summary>
        /// Whether to pad resulting array with empty items up to current data size.
        /// </summary>
        /// <remarks>
        /// In case of padding, Data eventually returns at least as many items as the longest CSV record read so far.
        /// </remarks>
        public bool FieldPadding
        {
            get;
            set;
        }

        /// <summary>
        /// Parses the line to find comma-separated fields. Accepts partial lines that contain
        /// multiple CSV records and indicates whether the current record is contained in this 
        /// line fragment (i.e., whether quotes were closed) or continues on another line.
        /// </summary>
        /// <param name="line">Line to parse (full line or CSV data fragment)</param>
        /// <param name="isContinuation">Whether this line is a continuation of an outstanding quoted item</param>
        /// <param name="fields">Returns array of start and length pairs delimiting the fields</param>
        /// <returns>Whether quotes are closed at the end of this line</returns>
        private bool ParseLine(string line, bool isContinuation, out CsvField[] fields)
        {
            List<CsvField> fieldList = new List<CsvField>();
            // -1 marks Start and Length as unset.
            CsvField field = new CsvField(-1);
            // A continuation begins inside the open quotes, so its first fragment runs up to the
            // closing quote.
            int state = isContinuation ? 1 : 0;

            for (int ix = 0; ix < line.Length; ix++)
            {
                char c = line[ix];
                //  state 0 = not inside quotes.
                //  state 1 = in the middle of quotes
                //  state 2 = found one quote within quotes, so far
                switch (c)
                {
                    case '"':
                        {
                            switch (state)
                            {
                                case 0:
                                    {
                                        // Opening quote. Start stays unset, so the next character
                                        // begins the field and the quote itself is left out.
                                        state = 1;
                                        continue;
                                    }
                                case 1:
                                    {
                                        // This covers an empty quoted field, where the closing
                                        // quote directly follows the opening one: Start = ix and
                                        // Length 0.
                                        if (field.Start == -1)
                                        {
                                            field.Start = ix;
                                        }
                                        // A doubled quote is an escaped quote, not the end of the
                                        // field. State 2 skips its second half.
                                        if (ix < line.Length - 1 && line[ix + 1] == '"')
                                        {
                                            state = 2;
                                            continue;
                                        }
                                        // The closing quote fixes the length. Anything after it up
                                        // to the comma is ignored because Length is already set.
                                        field.Length = ix - field.Start;
                                        state = 0;
                                        continue;
                                    }
                                case 2:
                                    {
                                        state = 1;
                                        continue;
                                    }
                                default:
                                    { continue; }
                            }
                        }
                    case ',':
                        {
                            // Commas inside quotes are field content.
                            if (state != 0)
                            {
                                continue;
                            }
                            // Empty field between two commas: Start = ix gives Length 0.
                            if (field.Start == -1)
                            {
                                field.Start = ix;
                            }
                            if (field.Length == -1)
                            {
                                field.Length = ix - field.Start;
                            }
                            fieldList.Add(field);
                            field = new CsvField(-1);
                            continue;
                        }
                }
                // Any other character starts an unquoted field, or is the first content of a
                // quoted or continued one.
                if (field.Start == -1)
                {
                    field.Start = ix;
                }
            }

            // The text after the last comma is always a field, even when empty. For example a,
            // gives a and an empty string. An empty line gives no fields, except inside open
            // quotes, where it is an empty fragment that keeps the field's line break.
            if (line.Length > 0 || isContinuation)
            {
                if (field.Start == -1)
                {
                    field.Start = line.Length;
                }
                if (field.Length == -1)
                {
                    // If quotes are still open, the field runs to the end of the line and
                    // continues on the next one.
                    field.Length = line.Length - field.Start;
                }
                fieldList.Add(field);
            }

            fields = fieldList.ToArray();
            // State 2 cannot remain at the end, since it is only entered when another character
            // follows.
            return state == 0;
        }

        /// <summary>
        /// Same scan, except it always starts outside quotes and always reports the record as
        /// complete. It adds the last field only when that field has a start, so a trailing comma
        /// yields no empty final field.
        /// </summary>
        private bool ParseLine_Single(string line, bool isContinuation, out CsvField[] fields)
        {
            List<CsvField> fieldList = new List<CsvField>();
            CsvField field = new CsvField(-1);
            int state = 0;

            for (int ix = 0; ix < line.Length; ix++)
            {
                char c = line[ix];
                switch (c)
                {
                    case '"':
                        {
                            switch (state)
                            {
                                case 0:
                                    {
                                        state = 1;
                                        continue;
                                    }
                                case 1:
                                    {
                                        if (field.Start == -1)
                                        {
                                            field.Start = ix;
                                        }
                                        if (ix < line.Length - 1 && line[ix + 1] == '"')
                                        {
                                            state = 2;
                                            continue;
                                        }
                                        field.Length = ix - field.Start;
                                        state = 0;
                                        continue;
                                    }
                                case 2:
                                    {
                                        state = 1;
                                        continue;
                                    }
                                default: continue;
                            }
                        }
                    case ',':
                        {
                            if (state != 0)
                            {
                                continue;
                            }
                            if (field.Start == -1)
                            {
                                field.Start = ix;
                            }
                            if (field.Length == -1)
                            {
                                field.Length = ix - field.Start;
                            }
                            fieldList.Add(field);
                            field = new CsvField(-1);
                            continue;
                        }
                }
                if (field.Start == -1)
                {
                    field.Start = ix;
                }
            }

            if (field.Start != -1)
            {
                if (field.Length == -1)
                {
                    field.Length = line.Length - field.Start;
                }
                fieldList.Add(field);
            }

            fields = fieldList.ToArray();
            return true;
        }
    }

    /// <summary>
    /// CSV field data structure. Consists of start index pointer and length
    /// </summary>
    internal struct CsvField
    {
        /// <summary>
        /// Index where the field data begins. Field data may or may not be wrapped in quotes.
        /// </summary>
        internal int Start;

        /// <summary>
        /// Length of the field data. May be surrounded by quotes or white space characters.
        /// </summary>
        internal int Length;

        /// <summary>
        /// Constructs a new CSV-field delimiter and initializes it with the given null value
        /// </summary>
        /// <param name="nullValue">Initialization value that does not conflict with other values</param>
        internal CsvField(int nullValue)
        {
            // ParseLine passes -1, which no real index or length can equal.
            Start = nullValue;
            Length = nullValue;
        }
    }
}
