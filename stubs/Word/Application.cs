// Stand-in for Microsoft Word (Microsoft.Office.Interop.Word), which the dish plan's Word export
// drives through COM: the application with its documents, held in memory. Showing the application
// writes each document as text into <temp>/DorraVex-Word.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace Microsoft.Office.Interop.Word
{
    public class Application
    {
        private Documents documents = new Documents();
        private bool visible = false;

        public Documents Documents
        {
            get { return documents; }
        }

        /// <summary>
        /// Showing the application hands its documents to the user: each is written to
        /// "<temp>/DorraVex-Word/<document>.txt", for example "Dokument2.txt".
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                if (visible)
                {
                    string directory = Path.Combine(Path.GetTempPath(), "DorraVex-Word");
                    Directory.CreateDirectory(directory);
                    foreach (Document document in documents.List)
                    {
                        document.Save(Path.Combine(directory, document.Name + ".txt"));
                    }
                }
            }
        }
    }

    public class Documents
    {
        /// <summary>
        /// New documents are numbered through the whole program run, so a second export does not
        /// overwrite the text of the first.
        /// </summary>
        private static int numberOfNewDocuments = 0;

        internal List<Document> List = new List<Document>();

        public Document Add()
        {
            Document document = new Document("Dokument" + Interlocked.Increment(ref numberOfNewDocuments));
            List.Add(document);
            return document;
        }
    }

    /// <summary>
    /// The document's content: its paragraphs and tables, in order. Formatting cannot show in a
    /// text file and is kept with the range it was set on.
    /// </summary>
    public class Document
    {
        internal List<object> Content = new List<object>();
        private Paragraphs paragraphs;
        private Tables tables;

        internal Document(string name)
        {
            Name = name;
            paragraphs = new Paragraphs(this);
            tables = new Tables(this);
        }

        public string Name { get; private set; }

        public Paragraphs Paragraphs
        {
            get { return paragraphs; }
        }

        public Tables Tables
        {
            get { return tables; }
        }

        /// <summary>
        /// A paragraph is a line, a table one line a row with its cells separated by tabs; a
        /// paragraph mark ("\r") inside them starts a new line. A cell holding a tab, a line break
        /// or a quote is put in quotes, its quotes doubled.
        /// </summary>
        internal void Save(string fileName)
        {
            StringBuilder text = new StringBuilder();
            foreach (object part in Content)
            {
                if (part is Paragraph)
                {
                    text.Append(((Paragraph)part).Range.Text.Replace("\r", "\r\n")).Append("\r\n");
                }
                else
                {
                    Table table = (Table)part;
                    for (int row = 1; row <= table.Cells.GetLength(0); row++)
                    {
                        for (int column = 1; column <= table.Cells.GetLength(1); column++)
                        {
                            string cellText = table.Cell(row, column).Range.Text;
                            if (cellText.IndexOfAny(new char[] { '\t', '\r', '\n', '"' }) >= 0)
                            {
                                cellText = "\"" + cellText.Replace("\"", "\"\"") + "\"";
                            }
                            text.Append(column > 1 ? "\t" : "").Append(cellText.Replace("\r", "\r\n"));
                        }
                        text.Append("\r\n");
                    }
                }
            }
            File.WriteAllText(fileName, text.ToString(), Encoding.UTF8);
        }
    }
}
