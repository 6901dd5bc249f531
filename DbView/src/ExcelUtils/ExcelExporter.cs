/*
 * Exports a DataTable to an .xls file. The constructor builds the fonts, alignments and date and
 * number formats once. Export then creates a sheet named after the table, sizes its columns from
 * the header and body text, writes an optional header row and one row per DataRow, adds an
 * optional Summary sheet, and writes the file. Each body cell's style is chosen from its own
 * value's BroadType, so alignment and format follow the value rather than the column type. Output
 * goes to FileName plus ".tmp" and is then moved over FileName, and failures are reported through
 * LastError and a false return instead of an exception.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;
using NPOI.HSSF.UserModel;
using System.Windows.Forms;
using WinFormThreading;
using NPOI.SS.UserModel;


namespace ExcelUtils
{
   public class ExcelExporter
    {
        /// <summary>
        /// Title/value pairs from AddSummaryItem, written in order on a separate Summary sheet when
        /// at least one exists.
        /// </summary>
        private List<string[]> summary = new List<string[]>();
        /// <summary>
        /// None writes no header, Header writes the column names in row 0, and HeaderAndSpace also
        /// leaves row 1 empty before the body.
        /// </summary>
        public enum HeaderOption { None, Header, HeaderAndSpace }

        public string FileName { get; set; }
        public ExcelBuilder Builder { get; set; }
        public DataTable Data { get; set; }
        public string FontName { get; set; }
        public int FontPointSize { get; set; }
        public ExcelExporter.HeaderOption Header { get; set; }
        public ICellStyle HeaderStyleLeft { get; set; }
        public ICellStyle HeaderStyleRight { get; set; }
        public ICellStyle BodyStyleLeft { get; set; }
        public ICellStyle BodyStyleRight { get; set; }
        public ICellStyle LongTextStyle { get; set; }
        public ICellStyle DateStyle { get; set; }
        public ICellStyle DateTimeStyle { get; set; }
        public ICellStyle NumberStyle { get; set; }
        public HSSFWorkbook Workbook { get; set; }
        /// <summary>
        /// Caps column widths in characters and sets the length past which text may be wrapped;
        /// defaults to 80.
        /// </summary>
        public int MaxCharWidth { get; set; }
        public string LastError { get; set; }

        /// <summary>
        /// Styles are built here from fontName and fontPointSize, so changing FontName or
        /// FontPointSize after construction does not change the output.
        /// </summary>
        public ExcelExporter(string fileName, DataTable table, string fontName, int fontPointSize)
        {

            FileName = fileName;
            Data = table;
            FontName = fontName;
            FontPointSize = fontPointSize;

            LastError = "";

            MaxCharWidth = 80;
            Header = HeaderOption.Header;
            InitialiseBuilder();
        }

        public void AddSummaryItem(string title, string value)
        {
            summary.Add(new string[] { title, value });
        }

        private void InitialiseBuilder()
        {

            Builder = new ExcelBuilder(FileName);
            Workbook = new HSSFWorkbook();

            var headerFont = ExcelBuilder.MakeFont(Workbook, FontName, FontPointSize, "B", -1);
            var bodyFont = ExcelBuilder.MakeFont(Workbook, FontName, FontPointSize, "", -1);

            HeaderStyleLeft = ExcelBuilder.MakeStyle(Workbook, headerFont, "L", "T", false);
            HeaderStyleRight = ExcelBuilder.MakeStyle(Workbook, headerFont, "R", "T", false);

            BodyStyleLeft = ExcelBuilder.MakeStyle(Workbook, bodyFont, "L", "T", false);
            BodyStyleRight = ExcelBuilder.MakeStyle(Workbook, bodyFont, "R", "T", false);
            // The derived styles are clones, so setting wrap or a number format on them leaves
            // BodyStyleLeft and BodyStyleRight unchanged.
            LongTextStyle = ExcelBuilder.MakeStyle(Workbook, BodyStyleLeft);
            LongTextStyle.WrapText = true;
            DateStyle = ExcelBuilder.MakeStyle(Workbook, BodyStyleRight);
            DateTimeStyle = ExcelBuilder.MakeStyle(Workbook, DateStyle);
            NumberStyle = ExcelBuilder.MakeStyle(Workbook, BodyStyleRight);

            // Each format string is resolved to a workbook format index, which is then set on the
            // matching style.
            short formatIndex = ExcelBuilder.RegisterSetCellFormat(Workbook, "m/d/yy");
            DateStyle.DataFormat = formatIndex;

            formatIndex = ExcelBuilder.RegisterSetCellFormat(Workbook, "m/d/yy h:mm");
            DateTimeStyle.DataFormat = formatIndex;

            formatIndex = ExcelBuilder.RegisterSetCellFormat(Workbook, "#,##0.00");
            NumberStyle.DataFormat = formatIndex;
        }

        public bool Export()
        {

            LastError = "";
            bool result = false;

            string tempFileName = FileName + ".tmp";

            try
            {
                // Creating the empty temp file first makes path and permission problems fail
                // before any sheet is built.
                File.Create(tempFileName).Close();

                NPOI.SS.UserModel.ISheet sheet = Workbook.CreateSheet( Data.TableName );

                bool includeHeader = Header == HeaderOption.Header || Header == HeaderOption.HeaderAndSpace;
                // Widths are computed from all the data before any row is written; includeHeader
                // decides whether column names count toward them.
                SetColumnWidths(sheet, includeHeader);
                // Body rows start at the index returned here: 0, 1 or 2, depending on Header.
                int rowIndex = WriteHeaderRow(sheet, 0, 0, Header);

                WriteBody(sheet, Data.Columns.Count, rowIndex);

                if (summary.Count > 0)
                {
                    NPOI.SS.UserModel.ISheet summarySheet = Workbook.CreateSheet("Summary");
                    AddSummarySheet(summarySheet, summary);
                }

                ExcelBuilder.WriteFile(Workbook, tempFileName);

                // The old file is deleted first because the two-argument File.Move does not
                // overwrite. If the old file is open in Excel, the delete throws an IOException,
                // which is handled below.
                if (File.Exists(FileName))
                {
                    File.Delete(FileName);
                }


                File.Move(tempFileName, FileName);

                result = true;
            }
            catch (DirectoryNotFoundException)
            {
                LastError = string.Format("Cannot create output file {0}.\n Possible problem with the path or name.", tempFileName);
            }
            catch (UnauthorizedAccessException)
            {
                LastError = string.Format("You do not have permission to create a file in\ndirectory {0}", Path.GetDirectoryName(tempFileName));
            }
            catch (IOException e)
            {
                // Recognised only by a phrase in the exception message.
                if (IsAccessError(e.Message))
                {
                    const string message = @"Cannot create {0}
										The most likely cause is that an old version is still open in Excel. If
										so then you will need to close the spreadsheet in Excel then either 
										rerun the export. If not then check the error message below and take 
										appropriate action.
										------------------------------------------------------------------------
										{1}";

                    // The verbatim string carries the source indentation, so tabs are stripped
                    // before formatting.
                    LastError = string.Format(message.Replace("\t", ""), FileName, e.Message);
                }
                else
                {
                    LastError = string.Format("Could not complete the export. The error message is\n{0}", e.Message);
                }
            }
            catch (Exception e)
            {
                LastError = string.Format("Could not complete the export. The error message is\n{0}", e.Message);
            }

            return result;
        }

        /// <summary>
        /// True when the message contains "cannot access", as in the usual .NET message for a file
        /// held open by another process.
        /// </summary>
        private bool IsAccessError(string p)
        {
            return p.Contains("cannot access");
        }

        /// <summary>
        /// Writes one sheet row per DataRow, starting at rowIndex, and returns the index after the
        /// last row written. Each cell gets a style picked from its own value.
        /// </summary>
        private int WriteBody(ISheet sheet, int columnCount, int rowIndex)
        {
            foreach (DataRow row in Data.Rows)
            {
                IRow excelRow = sheet.CreateRow(rowIndex++);

                for (int c = 0; c < columnCount; c++)
                {
                    ICellStyle cellStyle = BodyStyleFromDataType(row[c]);

                    ExcelBuilder.AddCell(excelRow, c, cellStyle, row[c]);
                }
            }

            return rowIndex;

        }

        /// <summary>
        /// Dates get a date or date-time format, doubles and decimals get the two-decimal number
        /// format, and integers get plain right alignment. Strings get left alignment or wrapping,
        /// and everything else, including DBNull and bool, gets left alignment.
        /// </summary>
        private NPOI.SS.UserModel.ICellStyle BodyStyleFromDataType(object data)
        {
            ExcelBuilder.BroadType bt = ExcelBuilder.GetBroadType(data);

            switch (bt)
            {
                case ExcelBuilder.BroadType.Date:
                    return SelectDateStyle(data);

                case ExcelBuilder.BroadType.Number:
                    return NumberStyle;

                case ExcelBuilder.BroadType.Integer:
                    return this.BodyStyleRight;

                case ExcelBuilder.BroadType.String:
                    return SelectTextStyle(data);

                default:
                    return BodyStyleLeft;
            }
        }

        /// <summary>
        /// Wraps only long text that has a space within the first MaxCharWidth characters, so it
        /// can break into lines. With the default of 80, a 200-character sentence whose first space
        /// is at index 10 gets LongTextStyle, while an 81-character token with no space stays
        /// unwrapped.
        /// </summary>
        private ICellStyle SelectTextStyle(object data)
        {
            string s = data.ToString();

            if (s.Length <= MaxCharWidth)
            {
                return BodyStyleLeft;
            }

            int firstSpaceIdx = s.IndexOf(' ');

            if (firstSpaceIdx == -1 || firstSpaceIdx > MaxCharWidth)
            {
                return BodyStyleLeft;
            }

            return LongTextStyle;
        }

        private NPOI.SS.UserModel.ICellStyle SelectDateStyle(object data)
        {
            if (data == null )
            {
                return BodyStyleLeft;
            }

            if (data.GetType() != typeof(System.DateTime ) )
            {
                return BodyStyleLeft;
            }

            DateTime dt =(DateTime)data;
            
            // A value at exactly midnight is treated as a date only, while one at 14:30 gets
            // DateTimeStyle. Milliseconds are not checked.
            if (dt.Hour == 0 && dt.Minute == 0 && dt.Second == 0)
            {
                return DateStyle;
            }

            return DateTimeStyle;
        }

        /// <summary>
        /// Returns the row index where the body should start.
        /// </summary>
        private int WriteHeaderRow(ISheet sheet, int rowIndex, int columnIndex, HeaderOption headerOption)
        {
            if (headerOption == HeaderOption.None)
            {
                return 0;
            }

            IRow excelRow = sheet.CreateRow(rowIndex);

            foreach (DataColumn column in Data.Columns)
            {
                ExcelBuilder.BroadType columnType = ExcelBuilder.GetBroadType(column.DataType);

                // Headers of numeric and date columns are right-aligned so they sit over the
                // right-aligned values below them.
                var columnStyle = columnType == ExcelBuilder.BroadType.Integer || columnType == ExcelBuilder.BroadType.Number || columnType == ExcelBuilder.BroadType.Date
                    ? HeaderStyleRight
                    : HeaderStyleLeft;

                ExcelBuilder.AddCell(excelRow, columnIndex++, columnStyle, column.ColumnName);
            }

            switch (headerOption)
            {
                case HeaderOption.HeaderAndSpace: 
                    return 2; 
                
                case HeaderOption.Header: 
                    return 1; 
                
                default: 
                    return 1;
            }
        }

        private void AddSummarySheet(ISheet summarySheet, List<string[]> summaryItems)
        {
            // The title column is 30 characters wide and the value column 120.
            ExcelBuilder.SetColumnWidths(summarySheet, new int[] { 30, 120 });

            IRow row;

            row = summarySheet.CreateRow(0);
            ExcelBuilder.AddCell(row, 0, HeaderStyleLeft, "Summary");

            // Row 0 holds the sheet title and row 1 is left empty, so items start at row 2.
            int rowIndex = 2;
            foreach (string[] summaryItem in summaryItems)
            {
                row = summarySheet.CreateRow(rowIndex++);
                ExcelBuilder.AddCell(row, 0, HeaderStyleLeft, summaryItem[0]);
                ExcelBuilder.AddCell(row, 1, LongTextStyle, summaryItem[1]);
            }
        }

        /// <summary>
        /// Each column starts at the header's estimated width, or 3 without a header, then grows to
        /// fit the widest body value, with each value capped at MaxCharWidth. DBNull values give an
        /// empty string and so the minimum width of 4.
        /// </summary>
        private void SetColumnWidths(ISheet sheet, bool IncludeHeader)
        {
            var columnWidths = new List<int>();

            foreach (DataColumn column in Data.Columns)
            {
                var headerWidth = IncludeHeader
                    ? CalcCharWidth(column.ColumnName, true)
                    : 3;

                columnWidths.Add(headerWidth);
            }


            int columnCount = Data.Columns.Count;
            foreach (DataRow row in Data.Rows)
            {
                for (int c = 0; c < columnCount; c++)
                {
                    int charWidth = CalcCharWidth(row[c].ToString(), false);

                    if (charWidth > MaxCharWidth)
                    {
                        charWidth = MaxCharWidth;
                    }

                    if (charWidth > columnWidths[c])
                    {
                        columnWidths[c] = charWidth;
                    }
                }
            }


            ExcelBuilder.SetColumnWidths(sheet, columnWidths.ToArray());
        }

        /// <summary>
        /// Estimates a column width in characters from the text length. Header text is scaled by
        /// 1.5, text that ToUpper leaves unchanged (all capitals, digits or symbols) by a further
        /// 1.2, and the result is at least 4. For example, header "Name" gives 4 × 1.5 = 6, body
        /// "12345" gives 5 × 1.2 = 6, and header "ID" gives 2 × 1.5 × 1.2 = 3.6, raised to 4.
        /// </summary>
        private int CalcCharWidth(string text, bool isHeader)
        {

            const double SUB_UPPERCASE_ADJUST = 1.5;
            const double UPPERCASE_ADJUST = 1.2;
            const double MIN_CHAR_WIDTH = 4.0;

            double length = Convert.ToDouble(text.Length);

            if (isHeader)
            {
                length *= SUB_UPPERCASE_ADJUST;
            }

            if (text == text.ToUpper())
            {
                length *= UPPERCASE_ADJUST;
            }

            if (length < MIN_CHAR_WIDTH)
            {
                length = MIN_CHAR_WIDTH;
            }

            // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
            // neighbour, so 7.5 becomes 8 and 4.5 becomes 4.
            return Convert.ToInt32(length);
        }
    }
}
