// Stand-in for Microsoft Excel (Microsoft.Office.Interop.Excel): a worksheet held in memory. On disk
// it is tab-separated text, one line a row, each cell as Excel shows it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Worksheet
    {
        Range get_Range(object Cell1, object Cell2);
    }

    /// <summary>
    /// Only cells holding a value are kept, by row and column. There is no calculation: a formula
    /// is kept and shown as written.
    /// </summary>
    public class Worksheet : _Worksheet
    {
        internal const int MAX_ROWS = 1048576;
        internal const int MAX_COLUMNS = 16384;
        // Excel's standard row height (points) and column width (characters).
        internal const double STANDARD_HEIGHT = 15;
        internal const double STANDARD_WIDTH = 8.43;

        internal Dictionary<long, object> Values = new Dictionary<long, object>();
        internal Dictionary<long, string> NumberFormats = new Dictionary<long, string>();
        internal Dictionary<int, double> RowHeights = new Dictionary<int, double>();
        internal Dictionary<int, double> ColumnWidths = new Dictionary<int, double>();

        public Worksheet(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public Range Cells
        {
            get { return new Range(this, 1, 1, MAX_ROWS, MAX_COLUMNS); }
        }

        public Range Columns
        {
            get { return Cells.Columns; }
        }

        public Range Rows
        {
            get { return Cells.Rows; }
        }

        /// <summary>
        /// From the first to the last row and column that hold a value; A1 on an empty sheet.
        /// </summary>
        public Range UsedRange
        {
            get
            {
                if (Values.Count == 0)
                {
                    return new Range(this, 1, 1, 1, 1);
                }
                int firstRow = MAX_ROWS, firstColumn = MAX_COLUMNS, lastRow = 1, lastColumn = 1;
                foreach (long key in Values.Keys)
                {
                    firstRow = Math.Min(firstRow, RowOf(key));
                    lastRow = Math.Max(lastRow, RowOf(key));
                    firstColumn = Math.Min(firstColumn, ColumnOf(key));
                    lastColumn = Math.Max(lastColumn, ColumnOf(key));
                }
                return new Range(this, firstRow, firstColumn, lastRow, lastColumn);
            }
        }

        /// <summary>
        /// The range spanning both cells; each is a Range or an A1 address such as "D5".
        /// </summary>
        public Range get_Range(object Cell1, object Cell2)
        {
            Range first = Cell1 as Range ?? address((string)Cell1);
            Range second = Cell2 as Range ?? address((string)Cell2);
            return new Range(this, Math.Min(first.FirstRow, second.FirstRow), Math.Min(first.FirstColumn, second.FirstColumn),
                Math.Max(first.LastRow, second.LastRow), Math.Max(first.LastColumn, second.LastColumn));
        }

        private Range address(string a1)
        {
            int column = 0;
            int i = 0;
            a1 = a1.Replace("$", "").ToUpperInvariant();
            for (; i < a1.Length && char.IsLetter(a1[i]); i++)
            {
                column = column * 26 + (a1[i] - 'A' + 1);
            }
            int row = int.Parse(a1.Substring(i), CultureInfo.InvariantCulture);
            return new Range(this, row, column, row, column);
        }

        // Sorting the keys sorts the cells by rows, then columns.
        internal static long Key(int row, int column)
        {
            return ((long)row << 16) | (long)column;
        }

        internal static int RowOf(long key)
        {
            return (int)(key >> 16);
        }

        internal static int ColumnOf(long key)
        {
            return (int)(key & 0xFFFF);
        }

        /// <summary>
        /// Setting null or "" empties the cell, as in Excel.
        /// </summary>
        internal void SetValue(int row, int column, object value)
        {
            if (value == null || (value is string && ((string)value).Length == 0))
            {
                Values.Remove(Key(row, column));
            }
            else
            {
                Values[Key(row, column)] = value;
            }
        }

        /// <summary>
        /// The cell as Excel shows it: a number in its number format (for example "#0.00" gives
        /// "3,50" in German) or, without one, as the current culture writes it; text as it is.
        /// </summary>
        internal string Text(long key)
        {
            object value;
            if (!Values.TryGetValue(key, out value))
            {
                return "";
            }
            string numberFormat;
            TypeCode typeCode = Convert.GetTypeCode(value);
            if (NumberFormats.TryGetValue(key, out numberFormat) && numberFormat != "@"
                && typeCode >= TypeCode.SByte && typeCode <= TypeCode.Decimal)
            {
                return Convert.ToDouble(value).ToString(numberFormat);
            }
            return Convert.ToString(value);
        }

        /// <summary>
        /// Writes the sheet from A1 on, one line a row and the cells of a row separated by tabs,
        /// leaving out empty cells at the end of a row. A cell holding a tab, a line break or a
        /// quote is put in quotes, its quotes doubled, as Excel writes text files.
        /// </summary>
        internal void Save(string fileName)
        {
            List<long> keys = new List<long>(Values.Keys);
            keys.Sort();
            StringBuilder text = new StringBuilder();
            int row = 1;
            int column = 1;
            foreach (long key in keys)
            {
                for (; row < RowOf(key); row++)
                {
                    text.Append("\r\n");
                    column = 1;
                }
                for (; column < ColumnOf(key); column++)
                {
                    text.Append('\t');
                }
                string cellText = Text(key);
                if (cellText.IndexOfAny(new char[] { '\t', '\r', '\n', '"' }) >= 0)
                {
                    cellText = "\"" + cellText.Replace("\"", "\"\"") + "\"";
                }
                text.Append(cellText);
            }
            if (keys.Count > 0)
            {
                text.Append("\r\n");
            }
            File.WriteAllText(fileName, text.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Reads what Save writes. As when Excel opens a text file, a cell that is a number in the
        /// current culture becomes a number ("2,5" in German), any other becomes text ("2.5").
        /// </summary>
        internal static Worksheet Open(string fileName, string name)
        {
            Worksheet worksheet = new Worksheet(name);
            string text = File.ReadAllText(fileName);
            int row = 1;
            int column = 1;
            int i = 0;
            while (i < text.Length)
            {
                string cellText;
                if (text[i] == '"')
                {
                    StringBuilder quoted = new StringBuilder();
                    for (i++; i < text.Length; i++)
                    {
                        if (text[i] == '"')
                        {
                            if (i + 1 < text.Length && text[i + 1] == '"')
                            {
                                i++;
                            }
                            else
                            {
                                i++;
                                break;
                            }
                        }
                        quoted.Append(text[i]);
                    }
                    cellText = quoted.ToString();
                }
                else
                {
                    int end = text.IndexOfAny(new char[] { '\t', '\r', '\n' }, i);
                    if (end < 0)
                    {
                        end = text.Length;
                    }
                    cellText = text.Substring(i, end - i);
                    i = end;
                }

                double number;
                if (double.TryParse(cellText, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
                {
                    worksheet.SetValue(row, column, number);
                }
                else
                {
                    worksheet.SetValue(row, column, cellText);
                }

                if (i < text.Length && text[i] == '\t')
                {
                    column++;
                    i++;
                }
                else
                {
                    if (i < text.Length && text[i] == '\r')
                    {
                        i++;
                    }
                    if (i < text.Length && text[i] == '\n')
                    {
                        i++;
                    }
                    row++;
                    column = 1;
                }
            }
            return worksheet;
        }
    }
}
