/*
 * Exports dish calculations into a new Excel workbook through Office COM interop and leaves that
 * workbook open for the user. The constructor only stores the filter: a persistence manager, an
 * optional search string, a category id and the set of attribute keys to export.
 * exortDishCalculations loads the calculations and writes a bold header row with one column per
 * selected attribute. It then writes one row per dish. Header and data blocks test the attributes
 * in the same order, because column positions come only from a running counter, so both blocks
 * must change together. The workbook is shown in Excel but is not saved here.
 */
using DorraVexBusinessObjects;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorraVex.ImportExport
{
    /// <summary>
    /// Holds the export filter between construction and the export call; dishCalculations is filled
    /// by exortDishCalculations, not by the constructor.
    /// </summary>
    class DishCalculationExcelExport
    {
        PersistenceManager pm;
        ICollection<DishCalculation> dishCalculations;
        /// <summary>
        /// Null means all calculations of the category; any other value is passed to the search
        /// call instead.
        /// </summary>
        String searchString;
        int CategoryId;
        /// <summary>
        /// Attribute keys chosen for export; a key that is not one of the sixteen tested below has
        /// no effect on the sheet.
        /// </summary>
        HashSet<string> SelectedAttributes;

        /// <summary>
        /// Only stores references; no data is read until exortDishCalculations runs.
        /// </summary>
        public DishCalculationExcelExport(PersistenceManager pm, String searchString, int CategoryId, HashSet<string> SelectedAttributes)
        {
            this.pm = pm;
            this.searchString = searchString;
            this.CategoryId = CategoryId;
            this.SelectedAttributes = SelectedAttributes;
        }

        /// <summary>
        /// Runs the whole export in one pass: load data, start Excel, write headers, write rows,
        /// autofit, then show Excel.
        /// </summary>
        public void exortDishCalculations()
        {
            DishMasterDataManager dm = pm.GetDishMasterDataManager();
            // The category is fetched by id through the generic Get and cast, then passed to both
            // the list call and the search call.
            DishCategory dc = (DishCategory)pm.Get(typeof(DishCategory), CategoryId);
            if (searchString == null)
            {
                dishCalculations = dm.GetAllDishCalculations(dc); 
            } else 
            {
                dishCalculations = dm.SearchAllDishCalculations(searchString, dc); 
            }


            // Each export starts its own Excel instance through COM.
            Microsoft.Office.Interop.Excel.Application xlApp = new
          Microsoft.Office.Interop.Excel.Application();
            if (xlApp == null)
            {
                Console.WriteLine("EXCEL could not be started. Check that your office installation and project references are correct.");
                return;
            }
            // The single-worksheet template gives a workbook with exactly one sheet, which is
            // taken below.
            Microsoft.Office.Interop.Excel.Workbook xlWorkBook = xlApp.Workbooks.Add(XlWBATemplate.xlWBATWorksheet);

           

            // Excel collections are 1-based, so item 1 is the first sheet.
            Microsoft.Office.Interop.Excel.Worksheet xlWorkSheet = (Microsoft.Office.Interop.Excel.Worksheet)xlWorkBook.Worksheets.get_Item(1);
            if (xlWorkSheet == null)
            {
                Console.WriteLine("Worksheet could not be created. Check that your office installation and project references are correct.");
            }

            // Next free header column; after the header block it is one past the last column
            // written.
            int index = 1;

            // write Column Headings
            if (SelectedAttributes.Contains("Id"))
            {
                xlWorkSheet.Cells[1, index++].Value = "Speisen-ID";
            }
            if (SelectedAttributes.Contains("Name"))
            {
                xlWorkSheet.Cells[1, index++].Value = "Speisen-Bezeichnung";
            }
            if (SelectedAttributes.Contains("DishPrice"))
            {
                xlWorkSheet.Cells[1, index++].Value = "Preis Groß/Klein";
            }
            if (SelectedAttributes.Contains("DishCategoryId"))
            {
                xlWorkSheet.Cells[1, index++].Value = "Speisengruppen-ID";
            }
            if (SelectedAttributes.Contains("DishCategoryName"))
            {
                xlWorkSheet.Cells[1, index++].Value = "Speisengruppen-Name";
            }
            if (SelectedAttributes.Contains("ReleasingUnitId"))
            {
                xlWorkSheet.Cells[1, index++].Value = "Abgabeeinheit-ID";
            }
            if (SelectedAttributes.Contains("ReleasingUnitName"))
            {
                xlWorkSheet.Cells[1, index++].Value = "Abgabeeinheit";
            }
            if (SelectedAttributes.Contains("PortionSize1"))
            {
                xlWorkSheet.Cells[1, index++].Value = "Portionsgröße-Groß";
            }
            if (SelectedAttributes.Contains("PortionSize2"))
            {
                xlWorkSheet.Cells[1, index++].Value = "Portionsgröße-Klein";
            }
            if (SelectedAttributes.Contains("PortionCount"))
            {
                xlWorkSheet.Cells[1, index++].Value = "Portionsanzahl";
            }
            if (SelectedAttributes.Contains("ArticleIds"))
            {
                xlWorkSheet.Cells[1, index++].Value = "Lebensmittel-IDs";
            }
            if (SelectedAttributes.Contains("ArticleNames"))
            {
                xlWorkSheet.Cells[1, index++].Value = "Lebensmittel-Namen";
            }
            if (SelectedAttributes.Contains("ReleaseUnitQuantity1"))
            {
                xlWorkSheet.Cells[1, index++].Value = "Lebensmittelmengen-Groß";
            }
            if (SelectedAttributes.Contains("ReleaseUnitQuantity2"))
            {
                xlWorkSheet.Cells[1, index++].Value = "Lebensmittelmengen-Klein";
            }
            if (SelectedAttributes.Contains("PreparationText"))
            {
                xlWorkSheet.Cells[1, index++].Value = "Zubereitungshinweise";
            }
            if (SelectedAttributes.Contains("RegenerationText"))
            {
                xlWorkSheet.Cells[1, index++].Value = "Regenerierhinweise";
            }

            Microsoft.Office.Interop.Excel.Range xlRange = xlWorkSheet.Cells[1, 1];
            // Pre-decrementing steps back to the last written header, e.g. three selected
            // attributes leave index at 4, which becomes 3, so A1:C1 is made bold.
            Microsoft.Office.Interop.Excel.Range xlRange2 = xlWorkSheet.Cells[1, --index];
            xlWorkSheet.get_Range(xlRange, xlRange2).Font.Bold = true;
            
            
            // Data rows start under the header row.
            int row = 2;
            int col = 0;

            foreach (DishCalculation d in dishCalculations)
            {
                // col restarts at the first column for each dish. Every selected attribute
                // advances col even when its value is left blank, so cells stay under their
                // headers.
                col = 1;
                
                if (SelectedAttributes.Contains("Id"))
                {
                    xlWorkSheet.Cells[row, col++].Value = d.Id;
                }
                if (SelectedAttributes.Contains("Name"))
                {
                    xlWorkSheet.Cells[row, col++].Value = d.Name;
                }
                if (SelectedAttributes.Contains("DishPrice"))
                {
                    Microsoft.Office.Interop.Excel.Range price = xlWorkSheet.Cells[row, col++];
                    // The price is only computed when the dish has articles; otherwise the cell
                    // stays empty.
                    if (d.DishCalculationArticlesList != null && d.DishCalculationArticlesList.Count > 0)
                    {
                        float price1 = d.GetPortionSize1Price();
                        float price2 = d.GetPortionSize2Price();
                        // Each price is rounded to two places and shown with two decimals, e.g.
                        // 3.456 and 1.2 give "3.46€ / 1.20€". The decimal separator follows the
                        // current culture.
                        String priceS = Math.Round(price1, 2).ToString("0.00") + "€ / " + Math.Round(price2, 2).ToString("0.00") + "€";
                        price.Value = priceS;
                    }
                }
                if (SelectedAttributes.Contains("DishCategoryId"))
                {
                    Microsoft.Office.Interop.Excel.Range dcId = xlWorkSheet.Cells[row, col++];
                    // The column is still reserved when the category is null; only the value is
                    // skipped.
                    if (d.DishCategory != null)
                    {
                        dcId.Value = d.DishCategory.Id;
                    }
                }
                if (SelectedAttributes.Contains("DishCategoryName"))
                {
                    Microsoft.Office.Interop.Excel.Range dcName = xlWorkSheet.Cells[row, col++];
                    if (d.DishCategory != null && d.DishCategory.Name != null)
                    {
                        dcName.Value = d.DishCategory.Name;
                    }
                }
                if (SelectedAttributes.Contains("ReleasingUnitId"))
                {
                    Microsoft.Office.Interop.Excel.Range ruId = xlWorkSheet.Cells[row, col++];
                    if (d.ReleasingUnit != null)
                    {
                        ruId.Value = d.ReleasingUnit.Id;
                    }
                }
                if (SelectedAttributes.Contains("ReleasingUnitName"))
                {
                    Microsoft.Office.Interop.Excel.Range ruName = xlWorkSheet.Cells[row, col++];
                    // The short name is preferred, and the full name is used only when the short
                    // name is null.
                    if (d.ReleasingUnit != null && d.ReleasingUnit.ShortName != null)
                    {
                        ruName.Value = d.ReleasingUnit.ShortName;
                    }
                    else if (d.ReleasingUnit != null && d.ReleasingUnit.Name != null)
                    {
                        ruName.Value = d.ReleasingUnit.Name;
                    }
                }
                if (SelectedAttributes.Contains("PortionSize1"))
                {
                    Microsoft.Office.Interop.Excel.Range ps1 = xlWorkSheet.Cells[row, col++];
                    // A portion size of zero is treated as unset and leaves the cell blank, as are
                    // the portion count and the second size below.
                    if (d.PortionSize1 != 0)
                    {
                        ps1.Value = d.PortionSize1;
                    }
                }
                if (SelectedAttributes.Contains("PortionSize2"))
                {
                    Microsoft.Office.Interop.Excel.Range ps2 = xlWorkSheet.Cells[row, col++];
                    if (d.PortionSize2 != 0)
                    {
                        ps2.Value = d.PortionSize2;
                    }
                }
                if (SelectedAttributes.Contains("PortionCount"))
                {
                    Microsoft.Office.Interop.Excel.Range pc = xlWorkSheet.Cells[row, col++];
                    if (d.PortionCount != 0)
                    {
                        pc.Value = d.PortionCount;
                    }
                }
                if(SelectedAttributes.Contains("ArticleIds"))
                {
                    Microsoft.Office.Interop.Excel.Range aIds = xlWorkSheet.Cells[row, col++];
                    // The cell is formatted as text before the value is written, so Excel keeps
                    // the joined string as text, including a single id that would otherwise become
                    // a number.
                    aIds.NumberFormat = "@";
                    if (d.DishCalculationArticlesList != null && d.DishCalculationArticlesList.Count > 0)
                    {
                        String s = "";
                        // Ids are joined with "#" in list order, e.g. articles 12, 7 and 30 give
                        // "12#7#30"; the separator is added only once s is non-empty.
                        foreach (DishCalculationArticle dca in d.DishCalculationArticlesList)
                        {
                            if(s.Length > 0)
                            {
                                s = s + "#";
                            }
                            s = s + dca.Article.Id;
                        }
                        aIds.Value = s;
                    }
                }
                if (SelectedAttributes.Contains("ArticleNames"))
                {
                    Microsoft.Office.Interop.Excel.Range aNames = xlWorkSheet.Cells[row, col++];
                    // Names are joined with CR LF, so each article name sits on its own line
                    // within one cell; this column gets no text format.
                    if (d.DishCalculationArticlesList != null && d.DishCalculationArticlesList.Count > 0)
                    {
                        String s = "";
                        foreach (DishCalculationArticle dca in d.DishCalculationArticlesList)
                        {
                            if (s.Length > 0)
                            {
                                s = s + "\r\n";
                            }
                            s = s + dca.Article.Name;
                        }
                        aNames.Value = s;
                    }
                }
                if (SelectedAttributes.Contains("ReleaseUnitQuantity1"))
                {
                    Microsoft.Office.Interop.Excel.Range ru1 = xlWorkSheet.Cells[row, col++];
                    ru1.NumberFormat = "@";
                    if (d.DishCalculationArticlesList != null && d.DishCalculationArticlesList.Count > 0)
                    {
                        String s = "";
                        // Quantities use their default string conversion and are joined with "#"
                        // in the same order as the ids, so positions line up across the columns.
                        foreach (DishCalculationArticle dca in d.DishCalculationArticlesList)
                        {
                            if (s.Length > 0)
                            {
                                s = s + "#";
                            }
                            s = s + dca.ReleaseUnitQuantity1;
                        }
                        ru1.Value = s;
                    }
                }
                if (SelectedAttributes.Contains("ReleaseUnitQuantity2"))
                {
                    Microsoft.Office.Interop.Excel.Range ru2 = xlWorkSheet.Cells[row, col++];
                    ru2.NumberFormat = "@";
                    if (d.DishCalculationArticlesList != null && d.DishCalculationArticlesList.Count > 0)
                    {
                        String s = "";
                        // Same joining as the first quantity column, but using the second quantity
                        // of each article.
                        foreach (DishCalculationArticle dca in d.DishCalculationArticlesList)
                        {
                            if (s.Length > 0)
                            {
                                s = s + "#";
                            }
                            s = s + dca.ReleaseUnitQuantity2;
                        }
                        ru2.Value = s;
                    }
                }
                if (SelectedAttributes.Contains("PreparationText"))
                {
                    Microsoft.Office.Interop.Excel.Range pt = xlWorkSheet.Cells[row, col++];
                    // Null texts leave the cell blank while the column is still kept.
                    if (d.PreparationText != null)
                    {
                        pt.Value = d.PreparationText;
                    }
                }
                if (SelectedAttributes.Contains("RegenerationText"))
                {
                    Microsoft.Office.Interop.Excel.Range rt = xlWorkSheet.Cells[row, col++];
                    if (d.RegenerationText != null)
                    {
                        rt.Value = d.RegenerationText;
                    }
                }

                // Each dish writes exactly one row.
                row++;
            }

            // Autofit runs after all values are written, so widths and heights account for the
            // multi-line name cells.
            xlWorkSheet.Columns.AutoFit();
            xlWorkSheet.Rows.AutoFit();
            // Hands the open, unsaved workbook to the user by making the Excel window visible.
            xlApp.Visible = true;

            // Only this local reference is cleared; the Excel instance keeps running with the
            // workbook open.
            xlApp = null;
        }
        
    }
}
