// Stand-in for Microsoft Excel (Microsoft.Office.Interop.Excel): a cell or a block of cells of a
// worksheet, with the values, search and formatting members DorraVex calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Values, number formats, row heights and column widths belong to the worksheet. Fonts,
    /// fills, borders and alignment cannot show in a text file; they are kept with the Range object
    /// they were set through.
    /// </summary>
    public class Range
    {
        private const int COUNT_CELLS = 0;
        private const int COUNT_ROWS = 1;
        private const int COUNT_COLUMNS = 2;

        private Worksheet worksheet;
        internal int FirstRow, FirstColumn, LastRow, LastColumn;
        private int countBy = COUNT_CELLS;
        private Font font;
        private Interior interior;
        private Borders borders;
        // The search FindNext repeats.
        private string findWhat;
        private bool findMatchCase;

        internal Range(Worksheet worksheet, int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            this.worksheet = worksheet;
            FirstRow = firstRow;
            FirstColumn = firstColumn;
            LastRow = lastRow;
            LastColumn = lastColumn;
        }

        /// <summary>
        /// The cell at the given position, counted from 1 at the range's top left cell.
        /// </summary>
        public Range this[int RowIndex, int ColumnIndex]
        {
            get { return cell(FirstRow + RowIndex - 1, FirstColumn + ColumnIndex - 1); }
        }

        public Range Cells
        {
            get { return new Range(worksheet, FirstRow, FirstColumn, LastRow, LastColumn); }
        }

        public Range Rows
        {
            get
            {
                Range rows = Cells;
                rows.countBy = COUNT_ROWS;
                return rows;
            }
        }

        public Range Columns
        {
            get
            {
                Range columns = Cells;
                columns.countBy = COUNT_COLUMNS;
                return columns;
            }
        }

        /// <summary>
        /// The number of rows of Rows, of columns of Columns, of cells otherwise.
        /// </summary>
        public int Count
        {
            get
            {
                int rows = LastRow - FirstRow + 1;
                int columns = LastColumn - FirstColumn + 1;
                return countBy == COUNT_ROWS ? rows : (countBy == COUNT_COLUMNS ? columns : rows * columns);
            }
        }

        /// <summary>
        /// Reads the top left cell (null when empty); setting writes every cell.
        /// </summary>
        public dynamic Value
        {
            get
            {
                object value;
                worksheet.Values.TryGetValue(Worksheet.Key(FirstRow, FirstColumn), out value);
                return value;
            }
            set
            {
                for (int row = FirstRow; row <= LastRow; row++)
                {
                    for (int column = FirstColumn; column <= LastColumn; column++)
                    {
                        worksheet.SetValue(row, column, value);
                    }
                }
            }
        }

        public object Value2
        {
            get { return Value; }
            set { Value = value; }
        }

        public void set_Value(object RangeValueDataType, object value)
        {
            Value = value;
        }

        public object Formula
        {
            get { return Value; }
            set { Value = value; }
        }

        public string NumberFormat
        {
            get
            {
                string numberFormat;
                worksheet.NumberFormats.TryGetValue(Worksheet.Key(FirstRow, FirstColumn), out numberFormat);
                return numberFormat;
            }
            set
            {
                for (int row = FirstRow; row <= LastRow; row++)
                {
                    for (int column = FirstColumn; column <= LastColumn; column++)
                    {
                        worksheet.NumberFormats[Worksheet.Key(row, column)] = value;
                    }
                }
            }
        }

        public double RowHeight
        {
            get
            {
                double height;
                return worksheet.RowHeights.TryGetValue(FirstRow, out height) ? height : Worksheet.STANDARD_HEIGHT;
            }
            set
            {
                for (int row = FirstRow; row <= LastRow; row++)
                {
                    worksheet.RowHeights[row] = value;
                }
            }
        }

        public double ColumnWidth
        {
            get
            {
                double width;
                return worksheet.ColumnWidths.TryGetValue(FirstColumn, out width) ? width : Worksheet.STANDARD_WIDTH;
            }
            set
            {
                for (int column = FirstColumn; column <= LastColumn; column++)
                {
                    worksheet.ColumnWidths[column] = value;
                }
            }
        }

        /// <summary>
        /// Rows get the height of their highest cell, one standard height a line; other ranges fit
        /// each column to its longest line of text. Empty rows and columns keep their size.
        /// </summary>
        public void AutoFit()
        {
            Dictionary<int, double> sizes = new Dictionary<int, double>();
            foreach (long key in worksheet.Values.Keys)
            {
                if (contains(key))
                {
                    string[] lines = worksheet.Text(key).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    int index = countBy == COUNT_ROWS ? Worksheet.RowOf(key) : Worksheet.ColumnOf(key);
                    double size = 0;
                    if (countBy == COUNT_ROWS)
                    {
                        size = lines.Length * Worksheet.STANDARD_HEIGHT;
                    }
                    else
                    {
                        foreach (string line in lines)
                        {
                            size = Math.Max(size, line.Length);
                        }
                    }
                    double fitted;
                    sizes[index] = sizes.TryGetValue(index, out fitted) ? Math.Max(fitted, size) : size;
                }
            }
            foreach (KeyValuePair<int, double> size in sizes)
            {
                if (countBy == COUNT_ROWS)
                {
                    worksheet.RowHeights[size.Key] = size.Value;
                }
                else
                {
                    worksheet.ColumnWidths[size.Key] = size.Value;
                }
            }
        }

        /// <summary>
        /// As in Excel, the merged cell keeps only the upper-left-most value of its cells and shows
        /// it in the top left cell.
        /// </summary>
        public void Merge(object Across)
        {
            object kept = null;
            for (int row = FirstRow; row <= LastRow; row++)
            {
                for (int column = FirstColumn; column <= LastColumn; column++)
                {
                    object value;
                    if (kept == null && worksheet.Values.TryGetValue(Worksheet.Key(row, column), out value))
                    {
                        kept = value;
                    }
                    worksheet.SetValue(row, column, null);
                }
            }
            worksheet.SetValue(FirstRow, FirstColumn, kept);
        }

        public object HorizontalAlignment { get; set; }
        public object VerticalAlignment { get; set; }
        public object WrapText { get; set; }

        public Font Font
        {
            get { return font ?? (font = new RangeFont()); }
        }

        public Interior Interior
        {
            get { return interior ?? (interior = new RangeInterior()); }
        }

        public Borders Borders
        {
            get { return borders ?? (borders = new RangeBorders()); }
        }

        /// <summary>
        /// Part of the cell's text, to be formatted on its own.
        /// </summary>
        public Characters get_Characters(object Start, object Length)
        {
            return new RangeCharacters();
        }

        /// <summary>
        /// The A1 address, for example "$B$4" or, for a block, "$A$3:$E$9". RowAbsolute and
        /// ColumnAbsolute are true unless given as false.
        /// </summary>
        public string get_Address(object RowAbsolute, object ColumnAbsolute, XlReferenceStyle ReferenceStyle, object External, object RelativeTo)
        {
            string address = cellAddress(FirstRow, FirstColumn, RowAbsolute, ColumnAbsolute);
            if (LastRow != FirstRow || LastColumn != FirstColumn)
            {
                address += ":" + cellAddress(LastRow, LastColumn, RowAbsolute, ColumnAbsolute);
            }
            return address;
        }

        private static string cellAddress(int row, int column, object rowAbsolute, object columnAbsolute)
        {
            string columnName = "";
            for (; column > 0; column = (column - 1) / 26)
            {
                columnName = (char)('A' + (column - 1) % 26) + columnName;
            }
            return (isTrue(columnAbsolute) ? "$" : "") + columnName + (isTrue(rowAbsolute) ? "$" : "") + row;
        }

        private static bool isTrue(object value)
        {
            return value == null || value is System.Reflection.Missing || Convert.ToBoolean(value);
        }

        /// <summary>
        /// The first cell, by rows and after After (after the top left cell when After is missing),
        /// whose text contains What; the search wraps around to the start of the range. Null when no
        /// cell contains it. Without MatchCase = true case does not count.
        /// </summary>
        public Range Find(object What, object After, object LookIn, object LookAt, object SearchOrder,
            XlSearchDirection SearchDirection, object MatchCase, object MatchByte, object SearchFormat)
        {
            findWhat = What.ToString();
            findMatchCase = MatchCase is bool && (bool)MatchCase;
            return FindNext(After);
        }

        /// <summary>
        /// Repeats the last Find, after the given cell.
        /// </summary>
        public Range FindNext(object After)
        {
            List<long> found = new List<long>();
            foreach (KeyValuePair<long, object> value in worksheet.Values)
            {
                if (contains(value.Key) && worksheet.Text(value.Key).IndexOf(findWhat,
                    findMatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    found.Add(value.Key);
                }
            }
            if (found.Count == 0)
            {
                return null;
            }
            found.Sort();
            Range after = After as Range ?? this;
            long afterKey = Worksheet.Key(after.FirstRow, after.FirstColumn);
            foreach (long key in found)
            {
                if (key > afterKey)
                {
                    return cell(Worksheet.RowOf(key), Worksheet.ColumnOf(key));
                }
            }
            return cell(Worksheet.RowOf(found[0]), Worksheet.ColumnOf(found[0]));
        }

        /// <summary>
        /// Replaces What by Replacement in the text of every cell of the range. Without MatchCase =
        /// true case does not count. A cell left without text is empty.
        /// </summary>
        public bool Replace(object What, object Replacement, object LookAt, object SearchOrder, object MatchCase,
            object MatchByte, object SearchFormat, object ReplaceFormat)
        {
            Regex what = new Regex(Regex.Escape(What.ToString()),
                MatchCase is bool && (bool)MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
            foreach (long key in new List<long>(worksheet.Values.Keys))
            {
                string text = worksheet.Text(key);
                if (contains(key) && what.IsMatch(text))
                {
                    worksheet.SetValue(Worksheet.RowOf(key), Worksheet.ColumnOf(key), what.Replace(text, match => Replacement.ToString()));
                }
            }
            return true;
        }

        private Range cell(int row, int column)
        {
            return new Range(worksheet, row, column, row, column);
        }

        private bool contains(long key)
        {
            int row = Worksheet.RowOf(key);
            int column = Worksheet.ColumnOf(key);
            return row >= FirstRow && row <= LastRow && column >= FirstColumn && column <= LastColumn;
        }

        // Excel takes a colour as a number (as System.Drawing.ColorTranslator.ToOle gives it); any
        // other value is refused on its way through COM.
        private static object colour(object value)
        {
            return Convert.ToInt32(value);
        }

        private class RangeFont : Font
        {
            private object color;
            public object Bold { get; set; }
            public object Color { get { return color; } set { color = colour(value); } }
            public object Size { get; set; }
            public object Superscript { get; set; }
        }

        private class RangeInterior : Interior
        {
            private object color;
            public object Color { get { return color; } set { color = colour(value); } }
        }

        private class RangeCharacters : Characters
        {
            private Font font = new RangeFont();

            public Font Font
            {
                get { return font; }
            }
        }

        private class RangeBorder : Border
        {
            public object LineStyle { get; set; }
        }

        private class RangeBorders : Borders
        {
            private Dictionary<XlBordersIndex, Border> edges = new Dictionary<XlBordersIndex, Border>();
            private object color;

            public object Color { get { return color; } set { color = colour(value); } }

            [IndexerName("_Default")]
            public Border this[XlBordersIndex Index]
            {
                get
                {
                    Border edge;
                    if (!edges.TryGetValue(Index, out edge))
                    {
                        edge = new RangeBorder();
                        edges.Add(Index, edge);
                    }
                    return edge;
                }
            }

            public Border get_Item(XlBordersIndex Index)
            {
                return this[Index];
            }

            public IEnumerator GetEnumerator()
            {
                return edges.Values.GetEnumerator();
            }
        }
    }
}
