/*
 * Exports articles to a new Excel workbook through Office interop and leaves it open for the user.
 * The constructor only stores the persistence manager, optional search text, category id and set
 * of attribute keys. The export method loads that category's articles, either all of them or the
 * search matches, then writes one header row and one row per article and formats the sheet. Column
 * positions are not fixed: a running counter gives the next column to each selected attribute in a
 * set order, and the header pass and the data pass use the same order so that they line up. Each
 * critical substance gets its own column, which every data row finds again through an id-to-column
 * table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;

namespace DorraVex.ImportExport
{
    class ArticleExcelExport
    {

        /// <summary>
        /// Used to get the article master data manager and to load the category by id.
        /// </summary>
        private PersistenceManager pm;
        /// <summary>
        /// Filled by exortArticles and holds the articles of the current export.
        /// </summary>
        private ICollection<Article> articles;
        /// <summary>
        /// When null, all articles of the category are exported; otherwise only the articles that
        /// match the search.
        /// </summary>
        private string searchString;
        private int articleCategoryId;
        /// <summary>
        /// Attribute keys chosen for export, where each recognised key adds one column. Keys must
        /// match the strings tested below exactly, for example "NutrientCarbonHyrate" as spelled
        /// there; a key that is not tested adds no column.
        /// </summary>
        private HashSet<string> SelectedArticleAttributes;


        /// <summary>
        /// Only stores the arguments. No data is read and Excel is not started until exortArticles
        /// runs, so the attribute set is read at export time.
        /// </summary>
        public ArticleExcelExport(PersistenceManager pm, string searchString, int articleCategoryId, HashSet<string> SelectedArticleAttributes)
        {
            this.pm = pm;
            this.searchString = searchString;
            this.articleCategoryId = articleCategoryId;
            this.SelectedArticleAttributes = SelectedArticleAttributes;
        }


        /// <summary>
        /// Runs the whole export in one call: query, header row, data rows, formatting, then
        /// showing Excel. It returns without saving, and the workbook stays open in a visible Excel
        /// instance.
        /// </summary>
        public void exortArticles()
        {
            ArticleMasterDataManager amdm = pm.GetArticleMasterDataManager();
            // The category loaded here is passed to both queries to restrict which articles are
            // returned.
            ArticleCategory category = (ArticleCategory)pm.Get(typeof(ArticleCategory), articleCategoryId);
            // Only null means no filter; an empty string still goes to the search branch.
            if (searchString == null)
            {
                articles = amdm.GetAllArticles(category);
            }
            else
            {
                articles = amdm.SearchAllArticles(searchString, category);
            }


            Microsoft.Office.Interop.Excel.Application excel;
            // Starts a new Excel application through COM.
            excel = new Microsoft.Office.Interop.Excel.Application();
            if (excel == null)
            {
                Console.WriteLine("EXCEL could not be started. Check that your office installation and project references are correct.");
                return;
            }


            // The xlWBATWorksheet template gives a workbook with one worksheet, which is fetched
            // next by index 1 because Excel collections are 1-based.
            Workbook wb = (Workbook)excel.Workbooks.Add(XlWBATemplate.xlWBATWorksheet);

            Worksheet ws = (Worksheet)wb.Worksheets[1];
            ws.Name = "Lebensmittelliste";
            if (ws == null)
            {
                Console.WriteLine("Worksheet could not be created. Check that your office installation and project references are correct.");
            }


            // Running column counter that each written header advances, so column numbers depend
            // on the selection. Example: with only Id, Price and Kcal selected, they land in
            // columns 1, 2 and 3.
            int col = 1;


            // The order of these checks fixes the column order. The row loop below repeats it
            // exactly, so any attribute added here must be added at the same position there.
            if (SelectedArticleAttributes.Contains("Id"))
            {
                ws.Cells[1, col++].Value = "Lebensmittel-ID";
            }
            if (SelectedArticleAttributes.Contains("Name"))
            {
                ws.Cells[1, col++].Value = "Lebensmittel-Bezeichnung";
            }
            if (SelectedArticleAttributes.Contains("ArticleCategoryId"))
            {
                ws.Cells[1, col++].Value = "Lebensmittelkategorie-ID";
            }
            if (SelectedArticleAttributes.Contains("ArticleCategoryName"))
            {
                ws.Cells[1, col++].Value = "Lebensmittelkategorie-Name";
            }
            if (SelectedArticleAttributes.Contains("ArticleClassName"))
            {
                ws.Cells[1, col++].Value = "Klasse";
            }
            if (SelectedArticleAttributes.Contains("SupplierId"))
            {
                ws.Cells[1, col++].Value = "Lieferant-ID";
            }
            if (SelectedArticleAttributes.Contains("SupplierName"))
            {
                ws.Cells[1, col++].Value = "Lieferant-Name";
            }
            if (SelectedArticleAttributes.Contains("UnitId"))
            {
                ws.Cells[1, col++].Value = "Einheit-ID";
            }
            if (SelectedArticleAttributes.Contains("UnitName"))
            {
                ws.Cells[1, col++].Value = "Einheit";
            }
            if (SelectedArticleAttributes.Contains("Price"))
            {
                ws.Cells[1, col++].Value = "Preis";
            }
            if (SelectedArticleAttributes.Contains("NutrientCarbonHyrate"))
            {
                ws.Cells[1, col++].Value = "Kohlenhydrate";
            }
            if (SelectedArticleAttributes.Contains("NutrientProtein"))
            {
                ws.Cells[1, col++].Value = "Eiweiß";
            }
            if (SelectedArticleAttributes.Contains("NutrientFat"))
            {
                ws.Cells[1, col++].Value = "Fett";
            }
            if (SelectedArticleAttributes.Contains("Kcal"))
            {
                ws.Cells[1, col++].Value = "Kalorien";
            }
            if (SelectedArticleAttributes.Contains("OrderId"))
            {
                ws.Cells[1, col++].Value = "Bestellungsnummer";
            }
            if (SelectedArticleAttributes.Contains("OrderUnitText"))
            {
                ws.Cells[1, col++].Value = "Bestelleinheit";
            }
            if (SelectedArticleAttributes.Contains("ShowInOrderList"))
            {
                ws.Cells[1, col++].Value = "In Bestellung zeigen";
            }
            if (SelectedArticleAttributes.Contains("TargetQuantityStored"))
            {
                ws.Cells[1, col++].Value = "Lagerzielmenge";
            }
            if (SelectedArticleAttributes.Contains("PurchaseListPosition"))
            {
                ws.Cells[1, col++].Value = "Position";
            }
            if (SelectedArticleAttributes.Contains("DynamicCalculationFactor"))
            {
                ws.Cells[1, col++].Value = "Menge g/Stk";
            }

            Hashtable hash = null;
            ICollection<CriticalSubstance> criticalSubstances = null;

            // Substance columns come after all fixed columns, one per substance returned by the
            // manager.
            if (SelectedArticleAttributes.Contains("CriticalSubstances"))
            {
                criticalSubstances = amdm.GetAllCriticalSubstances();
                if (criticalSubstances != null && criticalSubstances.Count > 0)
                {
                    hash = new Hashtable();
                    foreach (CriticalSubstance cs in criticalSubstances)
                    {
                        // The header shows the substance name followed by its id between # marks,
                        // such as " #7#" for id 7.
                        ws.Cells[1, col].Value = cs.ShortOrFullName + " #" + cs.Id + "#";
                        // Records the column of each substance id so the row loop can put a mark
                        // in the right column, whatever order the article's list uses.
                        hash.Add(cs.Id, col);
                        ++col;
                    }
                }
            }

            {
                Microsoft.Office.Interop.Excel.Range range1 = ws.Cells[1, 1];
                // After the loops, col points one past the last header, and decrementing it gives
                // the last header column. For example, 5 headers leave col at 6, and the bold
                // range spans columns 1 to 5.
                Microsoft.Office.Interop.Excel.Range range2 = ws.Cells[1, --col];
                Microsoft.Office.Interop.Excel.Range range = ws.get_Range(range1, range2);
                range.Font.Bold = true;
            }

            // Row 1 holds the headers, so data starts at row 2.
            int row = 2;

            foreach (Article article in articles)
            {
                // Reset for each article so that this row's cells use the same column numbers as
                // the headers.
                col = 1;


                if (SelectedArticleAttributes.Contains("Id"))
                {
                    ws.Cells[row, col++].Value = article.Id;
                }
                if (SelectedArticleAttributes.Contains("Name"))
                {
                    ws.Cells[row, col++].Value = article.Name;
                }
                if (SelectedArticleAttributes.Contains("ArticleCategoryId"))
                {
                    // The column is consumed even when the category is missing, so later columns
                    // do not shift and the cell just stays empty. The other optional references
                    // below follow the same pattern.
                    Microsoft.Office.Interop.Excel.Range range = ws.Cells[row, col++];
                    if (article.ArticleCategory != null)
                    {
                        range.Value = article.ArticleCategory.Id;
                    }
                }
                if (SelectedArticleAttributes.Contains("ArticleCategoryName"))
                {
                    Microsoft.Office.Interop.Excel.Range range = ws.Cells[row, col++];
                    if (article.ArticleCategory != null)
                    {
                        range.Value = article.ArticleCategory.Name;
                    }
                }
                if (SelectedArticleAttributes.Contains("ArticleClassName"))
                {
                    Microsoft.Office.Interop.Excel.Range range = ws.Cells[row, col++];
                    if (article.ArticleClass != null && article.ArticleClass.Name != null)
                    {
                        range.Value = article.ArticleClass.Name;
                    }
                }
                if (SelectedArticleAttributes.Contains("SupplierId"))
                {
                    Microsoft.Office.Interop.Excel.Range range = ws.Cells[row, col++];
                    if ( article.Supplier != null)
                    {
                        range.Value = article.Supplier.Id;
                    }
                }
                if (SelectedArticleAttributes.Contains("SupplierName"))
                {
                    Microsoft.Office.Interop.Excel.Range range = ws.Cells[row, col++];
                    if (article.Supplier != null && article.Supplier.Name != null)
                    {
                        range.Value = article.Supplier.Name;
                    }
                }
                if (SelectedArticleAttributes.Contains("UnitId"))
                {
                    Microsoft.Office.Interop.Excel.Range range = ws.Cells[row, col++];
                    if (article.Unit != null)
                    {
                        range.Value = article.Unit.Id;
                    }
                }
                if (SelectedArticleAttributes.Contains("UnitName"))
                {
                    Microsoft.Office.Interop.Excel.Range range = ws.Cells[row, col++];
                    // Prefers the unit's short name and falls back to its full name; the cell
                    // stays empty if neither is set.
                    if (article.Unit != null && article.Unit.ShortName != null )
                    {
                        range.Value = article.Unit.ShortName;
                    }
                    else if (article.Unit != null && article.Unit.Name != null)
                            {
                                range.Value = article.Unit.Name;
                            }
                }
                if (SelectedArticleAttributes.Contains("Price"))
                {
                    Microsoft.Office.Interop.Excel.Range range = ws.Cells[row, col++];
                    // The format is set before the zero check, so a zero price leaves an empty
                    // cell that still carries the two-decimal format. The nutrient and Kcal
                    // columns below behave the same way.
                    range.NumberFormat = "#0.00";
                    if (article.Price != 0)
                    {
                        // The value is converted through its string form into a double, so Excel
                        // receives a number rather than text.
                        range.Value = Convert.ToDouble(article.Price.ToString());
                    }
                }
                if (SelectedArticleAttributes.Contains("NutrientCarbonHyrate"))
                {
                    Microsoft.Office.Interop.Excel.Range range = ws.Cells[row, col++];
                    range.NumberFormat = "#0.00";
                     if (article.NutrientCarbonHyrate != 0)
                     {
                        range.Value = Convert.ToDouble(article.NutrientCarbonHyrate.ToString());
                     }
                }
                if (SelectedArticleAttributes.Contains("NutrientProtein"))
                {
                    Microsoft.Office.Interop.Excel.Range range = ws.Cells[row, col++];
                    range.NumberFormat = "#0.00";
                    if (article.NutrientProtein != 0)
                    {
                        range.Value = Convert.ToDouble(article.NutrientProtein.ToString());
                    }
                }
                if (SelectedArticleAttributes.Contains("NutrientFat"))
                {
                    Microsoft.Office.Interop.Excel.Range range = ws.Cells[row, col++];
                    range.NumberFormat = "#0.00";
                    if (article.NutrientFat != 0)
                    {
                        range.Value = Convert.ToDouble(article.NutrientFat.ToString());
                    }
                }
                if (SelectedArticleAttributes.Contains("Kcal"))
                {
                    Microsoft.Office.Interop.Excel.Range range = ws.Cells[row, col++];
                    range.NumberFormat = "#0.00";
                    if (article.Kcal != 0)
                    {
                        range.Value = Convert.ToDouble(article.Kcal.ToString());
                    }
                }
                if (SelectedArticleAttributes.Contains("OrderId"))
                {
                    Microsoft.Office.Interop.Excel.Range range = ws.Cells[row, col++];
                    if (article.OrderId != null)
                    {
                        range.Value = article.OrderId;
                    }
                }
                if (SelectedArticleAttributes.Contains("OrderUnitText"))
                {
                    Microsoft.Office.Interop.Excel.Range range = ws.Cells[row, col++];
                    if (article.OrderUnitText != null)
                    {
                        range.Value = article.OrderUnitText;
                    }
                }
                if (SelectedArticleAttributes.Contains("ShowInOrderList"))
                {
                    // These three values are written with no null or zero check, so they always
                    // fill their cells.
                    ws.Cells[row, col++].Value = article.ShowInOrderList;
                }
                if (SelectedArticleAttributes.Contains("TargetQuantityStored"))
                {
                    ws.Cells[row, col++].Value = article.TargetQuantityStored;
                }
                if (SelectedArticleAttributes.Contains("PurchaseListPosition"))
                {
                    ws.Cells[row, col++].Value = article.PurchaseListPosition;
                }

                // The factor is written only for units whose type equals
                // ArticleMasterDataManager.DYNAMIC_UNIT_TYPE; other articles get an empty cell,
                // and so do articles without a unit.
                if (SelectedArticleAttributes.Contains("DynamicCalculationFactor"))
                {
                    Microsoft.Office.Interop.Excel.Range range = ws.Cells[row, col++];
                    if (article.Unit != null) 
                    {
                        if (article.Unit.UnitType == ArticleMasterDataManager.DYNAMIC_UNIT_TYPE)
                        {
                            range.Value = Convert.ToDouble(article.DynamicCalculationFactor.ToString());
                        }
                    }
                }


                if (SelectedArticleAttributes.Contains("CriticalSubstances"))
                {
                    // Puts "x" in the column of each of the article's substances that has a
                    // header; substances missing from the table are skipped. col is overwritten
                    // here, but no later column in this row uses it.
                    foreach (CriticalSubstance cs in article.CriticalSubstancesList)
                    {
                        if (hash.Contains(cs.Id))
                        {
                            col = (int)hash[cs.Id];
                            ws.Cells[row, col].Value = "x";
                        }
                    }
                }


                ++row;

            }

            // AutoFit sizes every column to its content, header text included.
            ws.Columns.AutoFit();

            if (SelectedArticleAttributes.Contains("CriticalSubstances"))
            {
                // The loop starts at the number of selected keys. Example: keys Id, Name and
                // CriticalSubstances give a1 = 3; with 4 substances, columns 3 to 6 get width 10,
                // which are exactly the substance columns, since CriticalSubstances itself takes
                // no fixed column.
                int a1 = SelectedArticleAttributes.Count;
                int b1 = criticalSubstances.Count;
                for (int i = a1; i < ( a1 + b1 ); ++i)
                {
                    // This fixed width replaces the AutoFit width of the substance columns, whose
                    // long name headers would otherwise make them wide.
                    ws.Cells[1, i].ColumnWidth = 10;
                }
            }
            

            // Freezes the header row and the first two columns, such as ID and name when both are
            // selected, so they stay in view while scrolling.
            excel.ActiveWindow.SplitRow = 1;
            excel.ActiveWindow.SplitColumn = 2;
            excel.ActiveWindow.FreezePanes = true;

            // Hands the workbook to the user; nothing has been saved at this point.
            excel.Visible = true;

            // Drops this method's reference to the Excel application, while the visible instance
            // keeps running.
            excel = null;

        }
    }
}
