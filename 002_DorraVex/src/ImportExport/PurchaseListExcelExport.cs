/*
 * Builds a purchase order sheet for one supplier in a new Excel workbook through Office interop
 * and then shows it to the user. The constructor stores the persistence manager and supplier id.
 * The export method loads the mandator with id 1, the supplier and that supplier's articles. It
 * writes both address blocks, a delivery date label, an order date line and a shaded five-column
 * header, then one numbered row per article. One row counter runs through all of these blocks and
 * decides where each line lands.
 */
using System;
using System.Collections.Generic;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using Microsoft.Office.Interop.Excel;
using System.Windows;

namespace DorraVex.ImportExport
{
    class PurchaseListExcelExport
    {



        /// <summary>
        /// Both fields are set only by the constructor and read only by the export method.
        /// </summary>
        private PersistenceManager pm;
        private int supplierId;

        public PurchaseListExcelExport(PersistenceManager pm, int supplierId)
        {
            this.pm = pm;
            this.supplierId = supplierId;
        }

        public void exortPurchaseList()
        {
            // The mandator is always fetched with id 1, and its address block opens the sheet.
            Mandator mandator = (Mandator)pm.Get(typeof(Mandator), 1);
            ArticleMasterDataManager amdm = pm.GetArticleMasterDataManager();
            Supplier supplier = (Supplier)pm.Get(typeof(Supplier), supplierId);

            
            // The collection's enumeration order becomes the order of the table rows.
            ICollection<Article> articles = amdm.GetAllArticles(supplier, 1);

            Microsoft.Office.Interop.Excel.Application xlApp = new Microsoft.Office.Interop.Excel.Application();

            // On these failures a message goes to the console and the method returns without
            // building a sheet.
            if (xlApp == null)
            {
                Console.WriteLine("EXCEL could not be started. Check that your office installation and project references are correct.");
                return;
            }


            // xlWBATWorksheet creates a workbook with a single worksheet, which is then taken by
            // its 1-based index.
            Microsoft.Office.Interop.Excel.Workbook xlWorkBook = xlApp.Workbooks.Add(XlWBATemplate.xlWBATWorksheet);
        
            Worksheet xlWorkSheet = (Microsoft.Office.Interop.Excel.Worksheet)xlWorkBook.Worksheets.get_Item(1);
               

            if (xlWorkSheet == null)
            {
                Console.WriteLine("Worksheet could not be created. Check that your office installation and project references are correct.");
                return;
            }

            // row holds the last row written, and each write uses ++row, so the first line lands
            // in row 1. If no mandator field is set, row stays 0.
            int row = 0;
            // Each contact field is written only when non-empty, one per row in column A, so a
            // missing field leaves no gap.
            if (mandator.Name != null && mandator.Name.Length > 0)
            {
                Range range = xlWorkSheet.Cells[++row, 1];
                range.Value2 = mandator.Name;
                range.Font.Bold = true;
            }
            if (mandator.ContactPerson != null && mandator.ContactPerson != "")
            {
                Range range = xlWorkSheet.Cells[++row, 1];
                range.Value2 = mandator.ContactPerson;
            }
            if (mandator.Street != null && mandator.Street.Length > 0)
            {
                Range range = xlWorkSheet.Cells[++row, 1];
                range.Value2 = mandator.Street;
                
            }
            if (mandator.City != null && mandator.City.Length > 0)
            {
                // Zip code and city share one line, e.g. zip "1010" and city "Wien" give "1010
                // Wien". Without a zip only the city is written, and without a city the zip is
                // dropped too.
                string city = "";
                if (mandator.Zipcode != null && mandator.Zipcode.Length > 0) {
                    city = mandator.Zipcode + " ";
                }
                city += mandator.City;

                Range range = xlWorkSheet.Cells[++row, 1];
                range.Value2 = city;
            }
            if (mandator.Phone != null && mandator.Phone.Length > 0)
            {
                Range range = xlWorkSheet.Cells[++row, 1];
                range.Value2 = "Tel.: " + mandator.Phone;

            }
            if (mandator.Fax != null && mandator.Fax.Length > 0)
            {
                Range range = xlWorkSheet.Cells[++row, 1];
                range.Value2 = "Fax: " + mandator.Fax;

            }
            if (mandator.Email != null && mandator.Email.Length > 0)
            {
                Range range = xlWorkSheet.Cells[++row, 1];
                range.Value2 = "E-Mail: " + mandator.Email;

            }
            // Adding 2 leaves two blank rows before the next ++row write. For example, after 4
            // mandator lines row becomes 6 and the supplier name goes to row 7. If nothing was
            // written, the supplier block starts at row 1.
            if (row > 0)
            {
                row = row + 2;
            }
            //Write Supplier Infos
            if (supplier.Name != null && supplier.Name.Length > 0)
            {
                Range range = xlWorkSheet.Cells[++row, 1];
                range.Value2 = supplier.Name;
                range.Font.Bold = true;
            }
            if (supplier.ContactPerson != null && supplier.ContactPerson != "")
            {
                Range range = xlWorkSheet.Cells[++row, 1];
                range.Value2 = supplier.ContactPerson;
            }
            if (supplier.Street != null && supplier.Street.Length > 0)
            {
                Range range = xlWorkSheet.Cells[++row, 1];
                range.Value2 = supplier.Street;

            }
            if (supplier.City != null && supplier.City.Length > 0)
            {
                string city = "";
                if (supplier.Zipcode != null && supplier.Zipcode.Length > 0)
                {
                    city = supplier.Zipcode + " ";
                }
                city += supplier.City;

                Range range = xlWorkSheet.Cells[++row, 1];
                range.Value2 = city;
            }
            if (supplier.Phone != null && supplier.Phone.Length > 0)
            {
                Range range = xlWorkSheet.Cells[++row, 1];
                range.Value2 = "Tel.: " + supplier.Phone;

            }
            if (supplier.Fax != null && supplier.Fax.Length > 0)
            {
                Range range = xlWorkSheet.Cells[++row, 1];
                range.Value2 = "Fax: " + supplier.Fax;

            }
            if (supplier.Email != null && supplier.Email.Length > 0)
            {
                Range range = xlWorkSheet.Cells[++row, 1];
                range.Value2 = "E-Mail: " + supplier.Email;
                
            }
            // Unlike the address lines, the delivery date label below is written unconditionally.
            if (row > 0)
            {
                row = row + 2;
            }
            Range xlCell = xlWorkSheet.Cells[++row, 1];
            xlCell.Value2 = "Lieferdatum:";
            xlCell.Font.Bold = true;
            // With the label at row r, this makes row r+2, so the order date lands at r+3 after
            // two blank rows.
            row = row + 2;
            DateTime dt = DateTime.Now;
            xlCell = xlWorkSheet.Cells[++row, 1];
            // The current local date is formatted as two-digit day, two-digit month and four-digit
            // year, separated by dots.
            xlCell.Value2 = "Bestellung vom " + dt.ToString("dd.MM.yyyy");
            xlCell.Font.Bold = true;

            // The header goes directly below the order date, with no blank row. Widths set through
            // header cells apply to the whole column.
            row++;
            Range headerCell =  xlWorkSheet.Cells[row, 1];
            headerCell.Value2 = "Pos.";
            headerCell.ColumnWidth = 6;

            headerCell = xlWorkSheet.Cells[row, 2];
            headerCell.Value2 = "Best.Nr.";
            headerCell.ColumnWidth = 16;

            headerCell = xlWorkSheet.Cells[row, 3];
            headerCell.Value2 = "Lebensmittel";
            headerCell.ColumnWidth = 44;

            headerCell = xlWorkSheet.Cells[row, 4];
            headerCell.Value2 = "Menge";
            headerCell.ColumnWidth = 8;

            headerCell = xlWorkSheet.Cells[row, 5];
            headerCell.Value2 = "Einheit";
            headerCell.ColumnWidth = 8;
            
            // leftCell is reused after the loop as the top-left corner of the bordered table.
            Range leftCell = xlWorkSheet.Cells[row,1];
            Range rightCell = xlWorkSheet.Cells[row,5];
            Range connectedCell = xlWorkSheet.get_Range(leftCell, rightCell);
            // ToOle converts the grey into the OLE colour value that Excel's Interior.Color
            // expects.
            connectedCell.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(192, 192, 192));
            connectedCell.Font.Bold = true;

            // Position numbers start at 1 and rise by one per article, independent of OrderId.
            int posNo = 1;

            foreach (Article ar in articles)
            {
                row++;
                Range cell  = xlWorkSheet.Cells[row, 1];
                cell.Value2 = posNo++;

                cell = xlWorkSheet.Cells[row, 2];
                // A null OrderId leaves the order number cell empty.
                if (ar.OrderId != null) {
                    cell.Value2 = ar.OrderId;
                }

                cell = xlWorkSheet.Cells[row, 3];
                cell.Value2 = ar.Name;

                // Column 4 (quantity) is never written for articles. The unit prefers ShortName,
                // falls back to Name, and stays empty when there is no unit.
                cell = xlWorkSheet.Cells[row, 5];
                if (ar.Unit != null && ar.Unit.ShortName != null) {
                    cell.Value2 = ar.Unit.ShortName;
                } else if (ar.Unit != null && ar.Unit.Name != null)
                {
                    cell.Value2 = ar.Unit.Name;
                }
            }

                // The frame spans from the header to the last article row. With no articles, row
                // still equals the header row, so only the header is framed. Only the outer edges
                // get lines, not inner gridlines.
                Range lastRightCell = xlWorkSheet.Cells[row, 5];
                Range lastConnectedCell = xlWorkSheet.get_Range(leftCell, lastRightCell);
                lastConnectedCell.Borders.get_Item(XlBordersIndex.xlEdgeLeft).LineStyle = XlLineStyle.xlContinuous;
                lastConnectedCell.Borders.get_Item(XlBordersIndex.xlEdgeRight).LineStyle = XlLineStyle.xlContinuous;
                lastConnectedCell.Borders.get_Item(XlBordersIndex.xlEdgeTop).LineStyle = XlLineStyle.xlContinuous;
                lastConnectedCell.Borders.get_Item(XlBordersIndex.xlEdgeBottom).LineStyle = XlLineStyle.xlContinuous;

                // The colour applies to the range's Borders collection, giving the frame lines set
                // above a black colour.
                lastConnectedCell.Borders.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Black);
            

            // Nothing is saved or closed here; the new workbook is left open in the visible Excel
            // window.
            xlApp.Visible = true;
            xlApp = null;

        }
    }
}
