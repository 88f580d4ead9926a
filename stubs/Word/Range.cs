// Stand-in for Microsoft Word (Microsoft.Office.Interop.Word): paragraphs, tables and the ranges of
// text in them, with the members the dish plan's Word export calls.
namespace Microsoft.Office.Interop.Word
{
    public class Paragraphs
    {
        private Document document;

        internal Paragraphs(Document document)
        {
            this.document = document;
        }

        /// <summary>
        /// A new, empty paragraph at the end of the document.
        /// </summary>
        public Paragraph Add()
        {
            Paragraph paragraph = new Paragraph();
            document.Content.Add(paragraph);
            return paragraph;
        }
    }

    public class Paragraph
    {
        private Range range;

        internal Paragraph()
        {
            range = new Range(this);
        }

        public Range Range
        {
            get { return range; }
        }
    }

    /// <summary>
    /// The text of a paragraph or a table cell.
    /// </summary>
    public class Range
    {
        internal Paragraph Paragraph;
        private string text = "";
        private Font font = new Font();

        internal Range(Paragraph paragraph)
        {
            Paragraph = paragraph;
        }

        /// <summary>
        /// Setting null leaves the range empty, as in Word.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value ?? ""; }
        }

        public Font Font
        {
            get { return font; }
        }
    }

    public class Font
    {
        public int Bold { get; set; }
        public float Size { get; set; }
    }

    public class Tables
    {
        private Document document;

        internal Tables(Document document)
        {
            this.document = document;
        }

        /// <summary>
        /// The table takes the place of the paragraph the range belongs to.
        /// </summary>
        public Table Add(Range Range, int NumRows, int NumColumns)
        {
            Table table = new Table(NumRows, NumColumns);
            document.Content[document.Content.IndexOf(Range.Paragraph)] = table;
            return table;
        }
    }

    public class Table
    {
        internal Cell[,] Cells;
        private Borders borders = new Borders();

        internal Table(int rows, int columns)
        {
            Cells = new Cell[rows, columns];
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    Cells[row, column] = new Cell();
                }
            }
        }

        public Borders Borders
        {
            get { return borders; }
        }

        /// <summary>
        /// Row and column count from 1, as in Word.
        /// </summary>
        public Cell Cell(int Row, int Column)
        {
            return Cells[Row - 1, Column - 1];
        }
    }

    public class Cell
    {
        private Range range = new Range(null);

        public Range Range
        {
            get { return range; }
        }
    }

    /// <summary>
    /// Enable = 1 draws every border line of the table.
    /// </summary>
    public class Borders
    {
        public int Enable { get; set; }
    }
}
