/*
 * Exports the articles of one category, optionally narrowed by a search string, into a new Excel
 * inventory sheet and leaves Excel open for the user. Filter values are stored by the constructor,
 * and the single export method loads the articles and then writes the sheet. The sheet has a bold
 * header row, one row per article (ID, name, unit, price, a quantity starting at zero, and a row
 * total formula), and a grand total below the last article.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorraVexBusinessObjects.Persistence;
using DorraVexBusinessObjects.Domain;
using Excel = Microsoft.Office.Interop.Excel;

namespace DorraVex.ImportExport
{
    class ArticleInventoryExcelExport
    {
        private PersistenceManager pm;
        /// <summary>
        /// Filled by exortArticles from the category query and then walked once to write the data
        /// rows.
        /// </summary>
        private ICollection<Article> articles;
        private string searchString;
        private int articleCategoryId;

        /// <summary>
        /// Only stores the filter values; no query runs until exortArticles is called.
        /// </summary>
        public ArticleInventoryExcelExport(PersistenceManager pm, string searchString, int articleCategoryId)
        {
            this.pm = pm;
            this.searchString = searchString;
            this.articleCategoryId = articleCategoryId;            
        }

        public void exortArticles()
        {
            ArticleMasterDataManager amdm = pm.GetArticleMasterDataManager();

            //Die Kategorie der zu exportierenden Lebensmittel muss immer angegeben werden
            ArticleCategory articleCategory = (ArticleCategory)pm.Get(typeof(ArticleCategory), articleCategoryId);

            // A null search string loads every article of the category; any other value, including
            // an empty string, goes to SearchAllArticles.
            if (searchString == null)
            {
                articles = amdm.GetAllArticles(articleCategory);
            }
            else
            {
                articles = amdm.SearchAllArticles(searchString, articleCategory);
            }
            
            // Passed to Workbooks.Add as the template argument so the new workbook starts from a
            // single worksheet, which is then taken as Worksheets[1].
            const int XLxlWBatWorksheet = -4167;            
            
            Excel.Application ObjExcel = new Excel.Application();
            if (ObjExcel == null)
            {
                Console.WriteLine("EXCEL could not be started. Check that your office installation and project references are correct.");
                return;                
            }
            
            Excel.Workbook objWorkbook = ObjExcel.Workbooks.Add(XLxlWBatWorksheet);
            Excel.Worksheet objWorksheet = (Excel.Worksheet)objWorkbook.Worksheets[1];            
            objWorksheet.Name = "Inventurliste";
            if (objWorksheet == null)
            {
                Console.WriteLine("Worksheet could not be created. Check that your office installation and project references are correct.");
            }
            
            // Columns are filled left to right with colIndex++, so A is ID, B name, C unit, D
            // price, E quantity and F total; rows 1 and each data row follow this layout.
            int colIndex = 1;

            // ########################## Kopfzeile erstellen
            objWorksheet.Cells[1, colIndex++].Value = "Lebensmittel-ID";
            objWorksheet.Cells[1, colIndex++].Value = "Lebensmittel-Bezeichnung";
            objWorksheet.Cells[1, colIndex++].Value = "Einheit";
            objWorksheet.Cells[1, colIndex++].Value = "Preis";
            objWorksheet.Cells[1, colIndex].Value = "Menge(Anzahl)";
            objWorksheet.Cells[1, colIndex].HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
            objWorksheet.Cells[1, colIndex++].Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Green);
            objWorksheet.Cells[1, colIndex].Value = "Summe             ";            
            // After this line colIndex is 7, so the following --colIndex turns it into 6 and the
            // bold range covers A1:F1.
            objWorksheet.Cells[1, colIndex++].Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Blue);

            // fat schreiben
            objWorksheet.get_Range((Excel.Range)objWorksheet.Cells[1, 1], (Excel.Range)objWorksheet.Cells[1, --colIndex]).Font.Bold = true;
            
            int row = 2;
            foreach (Article article in articles)
            {
                colIndex = 1;
                objWorksheet.Cells[row, colIndex++].Value = article.Id;
                objWorksheet.Cells[row, colIndex++].Value = article.Name;

                Excel.Range cell = objWorksheet.Cells[row, colIndex++];
                // The short unit name is preferred, then the full name; with no unit, or neither
                // name set, the unit cell stays empty.
                if (article.Unit != null && article.Unit.ShortName != null)
                {
                    cell.Value = article.Unit.ShortName;
                }
                else if(article.Unit != null && article.Unit.Name != null)
                {
                    cell.Value = article.Unit.Name;
                }               

                cell = objWorksheet.Cells[row, colIndex++];
                cell.NumberFormat = "#,##0.00 €";

                // A zero price leaves the cell blank; the row total formula then yields 0.
                if (article.Price != 0.0f)
                {
                    cell.Value = Convert.ToDouble(article.Price.ToString());
                }
                
                cell = objWorksheet.Cells[row, colIndex++];
                // Quantity starts at "0" and is meant to be typed in by the user in Excel, which
                // updates the row total.
                cell.Value = "0";                

                cell.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;                
                cell.Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Green);
                

                // hier die Summenformel eintragen:
                cell = objWorksheet.Cells[row, colIndex++];
                cell.NumberFormat = "#,##0.00 €";
                // For row 2 this writes "=D2*E2", that is price times quantity.
                cell.Formula = String.Format("=D{0}*E{0}", row);
                cell.Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Blue);
                

                row++;
            }

            // One empty row separates the data from the grand total; with three articles (rows 2
            // to 4), row ends at 5, the label goes in D6, D6:E6 is merged and F6 gets
            // "=SUM(F2:F5)".
            int summenRow = row+1;
            objWorksheet.Cells[summenRow, 4].Value = "Inventursumme:";
            objWorksheet.Cells[summenRow, 6].Formula = String.Format("=SUM(F2:F{0})", row);
            objWorksheet.get_Range(String.Concat("D", summenRow.ToString()), String.Concat("E", summenRow.ToString())).Merge(System.Type.Missing);
            

            // Alle relevanten Spalten automatisch anpassen
            objWorksheet.Columns.AutoFit();

            // Kopfzeile fest anheften
            ObjExcel.ActiveWindow.SplitRow = 1;
            // Freezes the header row and the ID and name columns, so they stay visible while
            // scrolling.
            ObjExcel.ActiveWindow.SplitColumn = 2;
            ObjExcel.ActiveWindow.FreezePanes = true;

            // The workbook is only shown, not saved; saving is left to the user.
            ObjExcel.Visible = true;

            //set NULL to the Marshal object wrappers
            ObjExcel = null;
        }
    }
}
