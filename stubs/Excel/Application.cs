// Stand-in for Microsoft Excel (Microsoft.Office.Interop.Excel), the program every export and the
// article import drive through COM: the application with its workbooks, held in memory. Showing the
// application writes each worksheet as tab-separated text into <temp>/DorraVex-Excel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        private Workbooks workbooks = new Workbooks();
        private bool visible = false;

        public Workbooks Workbooks
        {
            get { return workbooks; }
        }

        /// <summary>
        /// The window of the workbook added or opened last; null while there is none.
        /// </summary>
        public Window ActiveWindow
        {
            get { return workbooks.List.Count > 0 ? workbooks.List[workbooks.List.Count - 1].Window : null; }
        }

        /// <summary>
        /// Showing the application hands its workbooks to the user: every worksheet is written to
        /// "<temp>/DorraVex-Excel/<workbook>-<worksheet>.txt", for example "Mappe3-Inventurliste.txt".
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                if (visible)
                {
                    string directory = Path.Combine(Path.GetTempPath(), "DorraVex-Excel");
                    Directory.CreateDirectory(directory);
                    foreach (Workbook workbook in workbooks.List)
                    {
                        foreach (Worksheet worksheet in workbook.Worksheets.List)
                        {
                            worksheet.Save(Path.Combine(directory, workbook.Name + "-" + worksheet.Name + ".txt"));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Split and frozen panes only change what the user sees while scrolling.
    /// </summary>
    public class Window
    {
        public int SplitRow { get; set; }
        public int SplitColumn { get; set; }
        public bool FreezePanes { get; set; }
    }

    public class Workbooks
    {
        /// <summary>
        /// New workbooks are numbered through the whole program run, so a second export does not
        /// overwrite the text of the first.
        /// </summary>
        private static int numberOfNewWorkbooks = 0;

        internal List<Workbook> List = new List<Workbook>();

        /// <summary>
        /// Template is either XlWBATemplate.xlWBATWorksheet (or its value -4167), which gives a
        /// workbook with one empty worksheet, or the file name of a workbook in the stand-in's text
        /// format, whose worksheet the new workbook starts with; the file itself stays unchanged.
        /// </summary>
        public Workbook Add(object Template)
        {
            int number = Interlocked.Increment(ref numberOfNewWorkbooks);
            Workbook workbook;
            if (Template is string)
            {
                string fileName = (string)Template;
                workbook = new Workbook(this, Path.GetFileNameWithoutExtension(fileName) + number);
                workbook.Worksheets.List.Add(Worksheet.Open(fileName, Path.GetFileNameWithoutExtension(fileName)));
            }
            else
            {
                workbook = new Workbook(this, "Mappe" + number);
                workbook.Worksheets.List.Add(new Worksheet("Tabelle1"));
            }
            List.Add(workbook);
            return workbook;
        }

        /// <summary>
        /// Reads a workbook the stand-in wrote, or one written the same way: tab-separated text, one
        /// line a row. The file always is in that format, so the format, delimiter and other
        /// arguments are not needed; nothing is ever written back to it.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            Workbook workbook = new Workbook(this, Path.GetFileName(Filename));
            workbook.Worksheets.List.Add(Worksheet.Open(Filename, Path.GetFileNameWithoutExtension(Filename)));
            List.Add(workbook);
            return workbook;
        }
    }

    public class Workbook
    {
        private Workbooks workbooks;
        private Sheets worksheets = new Sheets();
        internal Window Window = new Window();

        internal Workbook(Workbooks workbooks, string name)
        {
            this.workbooks = workbooks;
            Name = name;
        }

        public string Name { get; private set; }

        public Sheets Worksheets
        {
            get { return worksheets; }
        }

        /// <summary>
        /// The only workbook ever closed is the import file, opened read-only, so there is nothing
        /// to save: the workbook is only taken out of the application.
        /// </summary>
        public void Close(object SaveChanges)
        {
            workbooks.List.Remove(this);
        }
    }

    public class Sheets
    {
        internal List<Worksheet> List = new List<Worksheet>();

        /// <summary>
        /// Index counts from 1, as in Excel.
        /// </summary>
        [IndexerName("_Default")]
        public object this[object Index]
        {
            get { return get_Item(Index); }
        }

        public object get_Item(object Index)
        {
            return List[Convert.ToInt32(Index) - 1];
        }
    }
}
