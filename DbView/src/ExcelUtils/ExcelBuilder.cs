/*
 * Builds the parts of an NPOI HSSF (.xls) workbook: fonts, cell styles, typed cells, column
 * widths, number formats and the final file write. The static methods take the workbook as an
 * argument and can be used on their own. The instance methods wrap them around one private
 * workbook and keep fonts and styles in dictionaries keyed by upper-cased names, so MakeFont must
 * register a font key before AddStyle can refer to it. AddCell relies on GetBroadType to pick
 * which SetCellValue overload receives each value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;

namespace ExcelUtils
{
    public class ExcelBuilder
    {
        /// <summary>
        /// Coarse value categories: AddCell uses them to choose how a value is written, and the
        /// exporter uses them to choose alignment and number format.
        /// </summary>
        public enum BroadType { Null, String, Integer, Number, Date, Bool }

        public enum FontColour { normal, black, red, blue, green, yellow }

        public string FileName { get; set; }

        /// <summary>
        /// Owns every font and style made through the instance methods, since NPOI fonts and styles
        /// belong to the workbook that created them.
        /// </summary>
        private HSSFWorkbook Workbook { get; set; }
        private Dictionary<string, ICellStyle> Styles { get; set; }
        private Dictionary<string, IFont> Fonts { get; set; }
        private Dictionary<string, ISheet> Sheets { get; set; }


        public ExcelBuilder(string fileName)
        {
            FileName = fileName;
            Workbook = new HSSFWorkbook();
            Fonts = new Dictionary<string, IFont>();
            Styles = new Dictionary<string, ICellStyle>();
        }
        /// <summary>
        /// Maps the colour choice to an HSSF palette index, builds the font and stores it under the
        /// upper-cased key, so keys are case-insensitive. The normal and yellow choices fall to -1,
        /// which leaves the font colour at its default. Reusing a key makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public void MakeFont(string fontKeyName, string fontName, int pointSize, string boldItalicFlags, FontColour colour)
        {
            short colourIndex;
            switch (colour)
            {
                case FontColour.black: colourIndex = HSSFColor.Black.Index;
                    break;
                case FontColour.green: colourIndex = HSSFColor.Green.Index;
                    break;
                case FontColour.red: colourIndex = HSSFColor.Red.Index;
                    break;
                case FontColour.blue: colourIndex = HSSFColor.Blue.Index;
                    break;
                default: colourIndex = -1;
                    break;
            }

            IFont font = MakeFont(Workbook, fontName, pointSize, boldItalicFlags, colourIndex);
            Fonts.Add(fontKeyName.ToUpper(), font);
        }
        /// <summary>
        /// Looks up the font by its upper-cased key, which throws KeyNotFoundException if MakeFont
        /// has not registered it, then stores the new style under the upper-cased style key. A
        /// duplicate style key throws.
        /// </summary>
        public void AddStyle(string styleKeyName, string fontKeyName, string leftRightCentreAlign, string topMiddleBottomAlign, bool wrapText)
        {
            IFont font = this.Fonts[fontKeyName.ToUpper()];
            ICellStyle style = ExcelBuilder.MakeStyle(Workbook, font, leftRightCentreAlign, topMiddleBottomAlign, wrapText);
            Styles.Add(styleKeyName.ToUpper(), style);
        }

        /// <summary>
        /// Each setting is applied only when given: a name that is blank after trimming, a size of
        /// zero or less, or a colour index of -1 leaves NPOI's default. Flags are matched
        /// case-insensitively anywhere in bi, so "bi" or "IB" both give a bold italic font. Neither
        /// name nor bi may be null, because Trim and ToUpper are called on them.
        /// </summary>
        public static IFont MakeFont(HSSFWorkbook workbook, string name, int size, string bi, short colourIndex)
        {
            IFont font = workbook.CreateFont();

            if (!String.IsNullOrEmpty(name.Trim()))
            {
                font.FontName = name;
            }

            if (size > 0)
            {
                font.FontHeightInPoints = (short)size;
            }

            if (colourIndex != -1)
            {
                font.Color = colourIndex;
            }

            if (bi.ToUpper().IndexOf("B") != -1)
            {
                font.Boldweight = 900;
            }

            if (bi.ToUpper().IndexOf("I") != -1)
            {
                font.IsItalic = true;
            }

            return font;
        }

        /// <summary>
        /// A null reference has no type, so it returns Null here. DBNull.Value reaches the Type
        /// overload and maps to Null there.
        /// </summary>
        public static BroadType GetBroadType(object o)
        {
            if (o == null)
            {
                return BroadType.Null;
            }

            Type t = o.GetType();
            return GetBroadType(t);
        }

        /// <summary>
        /// Matches exact types only: int, long and short give Integer, and double and decimal give
        /// Number. Any type not listed, such as float or byte, falls through to String, so AddCell
        /// writes its value as text.
        /// </summary>
        public static BroadType GetBroadType(Type t)
        {
            if (t == typeof(int) || 
                t == typeof(int) || 
                t == typeof(Int64) || 
                t == typeof(Int16))
            {
                return BroadType.Integer;
            }
            else
            {
                if (t == typeof(double) || 
                    t == typeof(decimal))
                {
                    return BroadType.Number;
                }
                else
                {
                    if (t == typeof(DateTime))
                    {
                        return BroadType.Date;
                    }
                    else
                    {
                        if (t == typeof(Boolean))
                        {
                            return BroadType.Bool;
                        }
                        else
                        {
                            if (t == typeof(string))
                            {
                                return BroadType.String;
                            }
                            else
                            {
                                if (t == typeof(DBNull))
                                {
                                    return BroadType.Null;
                                }
                                else
                                {
                                    return SetUnknownType(t, BroadType.String);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the fallback category unchanged; t is not used.
        /// </summary>
        private static BroadType SetUnknownType(Type t, BroadType broadType)
        {
            return broadType;
        }

        /// <summary>
        /// Horizontal letters are checked in the order R, C, L, so "LR" gives right alignment.
        /// Vertical letters are checked in the order B, T, then C or M, so "TB" gives bottom. A
        /// string with none of these letters leaves that alignment at NPOI's default.
        /// </summary>
        public static ICellStyle MakeStyle(HSSFWorkbook workbook, IFont font, string lrc, string vlrc, bool wrapText)
        {
            ICellStyle style = workbook.CreateCellStyle();
            style.SetFont(font);

            if (lrc.ToUpper().Contains("R"))
            {
                style.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Right;
            }
            else
            {
                if (lrc.ToUpper().Contains("C"))
                {
                    style.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
                }
                else
                {
                    if (lrc.ToUpper().Contains("L"))
                    {
                        style.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Left;
                    }
                }
            }

            if (vlrc.ToUpper().Contains("B"))
            {
                style.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Bottom;
            }
            else
            {
                if (vlrc.ToUpper().Contains("T"))
                {
                    style.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Top;
                }
                else
                {
                    if (vlrc.ToUpper().Contains("C") || vlrc.ToUpper().Contains("M"))
                    {
                        style.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
                    }
                }
            }

            style.WrapText = wrapText;

            return style;
        }

        /// <summary>
        /// Creates a new style in workbook that copies every attribute of sourceStyle, so the copy
        /// can then be changed (wrap, number format) without altering the source.
        /// </summary>
        public static ICellStyle MakeStyle(HSSFWorkbook workbook, ICellStyle sourceStyle)
        {
            ICellStyle result = workbook.CreateCellStyle();
            result.CloneStyleFrom(sourceStyle);
            return result;
        }

        /// <summary>
        /// Widths are given in characters and converted to NPOI's unit of 1/256 of a character, so
        /// a width of 30 becomes 7680. Index c in the array sets column c, starting at column 0.
        /// </summary>
        public static void SetColumnWidths(ISheet sheet, int[] cellWidths)
        {
            for (int c = 0; c < cellWidths.Length; c++)
            {
                sheet.SetColumnWidth(c, cellWidths[c] * 256);
            }
        }

        public static void WriteFile(HSSFWorkbook workbook, string fileName)
        {
            // FileMode.Create replaces any existing file at fileName.
            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                workbook.Write(fs);
            }
        }

        /// <summary>
        /// Creates the cell at cellIndex, applies the style if one is given, then writes data with
        /// the overload that matches its BroadType.
        /// </summary>
        public static NPOI.SS.UserModel.ICell AddCell(IRow row, int cellIndex, ICellStyle style, object data)
        {
            NPOI.SS.UserModel.ICell cell = row.CreateCell(cellIndex);

            if (style != null)
            {
                cell.CellStyle = style;
            }

            BroadType broadType = ExcelBuilder.GetBroadType(data);

            try
            {

                switch (broadType)
                {
                    case BroadType.Bool:
                        cell.SetCellValue((Boolean)data);
                        break;

                    case BroadType.Date:
                        cell.SetCellValue((DateTime)data);
                        break;

                    case BroadType.Null:
                        // Null values become a cell holding an empty string rather than a blank
                        // cell.
                        cell.SetCellValue("");
                        break;

                    case BroadType.Integer:
                        // Convert accepts any of the Integer types, and the value is stored as a
                        // spreadsheet number.
                        cell.SetCellValue(Convert.ToInt64( data ));
                        break;

                    case BroadType.Number:
                        cell.SetCellValue(Convert.ToDouble(data));
                        break;

                    default:
                        // String values and every unrecognised type are written through ToString.
                        cell.SetCellValue(data.ToString());
                        break;
                }
            }
            catch (InvalidCastException e)
            {
                // A failed cast only prints to the console; the cell is still returned, styled but
                // without a value.
                Console.WriteLine( e.Message );
                Console.WriteLine( "col: {0} {1} to {2}", cellIndex, data.GetType(), broadType );
            }

            return cell;
        }

        public static short RegisterSetCellFormat(HSSFWorkbook workbook, string dateFormat)
        {
            // Retrieve the built-in date format first to see if its one we're after!
            short dateFormatIndex = HSSFDataFormat.GetBuiltinFormat(dateFormat);

            // If not then we can get a new custom one from a datformat object
            if (dateFormatIndex == -1)
            {

                // Custom formats go into the workbook's format table. GetFormat returns the index
                // of an existing entry or registers a new one.
                NPOI.SS.UserModel.IDataFormat dateFormatObject = workbook.CreateDataFormat();

                dateFormatIndex = dateFormatObject.GetFormat(dateFormat);
            }

            return dateFormatIndex;
        }
    }
}
