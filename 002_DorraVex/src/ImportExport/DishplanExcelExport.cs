/*
 * Builds a weekly meal plan as a new, unsaved Excel workbook through COM interop and then makes
 * Excel visible to the user. The constructor stores the persistence manager, calendar week, meal
 * type id and nutrient flag. exportDishplan loads the meal type, its labels and the meals from
 * Monday to Sunday of that week. It lays them out as a grid with one row per served weekday and
 * one column per label. Two Hashtables filled during the header passes map weekday names to rows
 * and label names to columns, so the header and day rows must be written before any meal is
 * placed. Each meal cell gets its name, superscripted substance codes and optionally a grey
 * nutrient line, and the collected substances and a nutrient legend go below the table;
 * _exportDishplan follows the same layout but assembles each cell from the meal's components.
 */
namespace DorraVex.ImportExport
{
    using Microsoft.Office.Interop.Excel;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Holds the export settings for one week and meal type; each export call opens its own Excel
    /// instance and workbook.
    /// </summary>
    internal class DishplanExcelExport
    {
        /// <summary>
        /// Source of the meal type, labels and meals; it is queried anew on each export call.
        /// </summary>
        private DorraVexBusinessObjects.Persistence.PersistenceManager pm;
        /// <summary>
        /// Built from the constructor's year and week; its Monday is recomputed wherever the export
        /// needs a start date.
        /// </summary>
        private DorraVex.Utils.CalendarWeek CurrentWeek;
        private int CurrentMealTypeId;
        /// <summary>
        /// When true, meal cells get a nutrient line and a legend row is written under the table.
        /// </summary>
        private bool showNutrientValues;
        public DishplanExcelExport(DorraVexBusinessObjects.Persistence.PersistenceManager pm, int year, int week, int CurrentMealTypeId, bool showNutrientValues)
        {
            this.pm = pm;
            this.CurrentWeek = new DorraVex.Utils.CalendarWeek(year, week);
            this.CurrentMealTypeId = CurrentMealTypeId;
            this.showNutrientValues = showNutrientValues;
        }

        /// <summary>
        /// Public entry point. It reads all data first, then fills the sheet top-down: title in row
        /// 1, column headers in row 3, day rows from row 4, meal cells, borders, equal row heights
        /// and footers. Nothing is saved; Excel is left visible for the user.
        /// </summary>
        public void exportDishplan()
        {
            DorraVexBusinessObjects.Persistence.MealMasterDataManager MealDataManager = this.pm.GetMealMasterDataManager();
            // The meal type's WeekDaysCode picks the days that get rows, and its Name goes into
            // the title.
            DorraVexBusinessObjects.Domain.MealType CurrentMealType = ((DorraVexBusinessObjects.Domain.MealType) this.pm.Get(typeof(DorraVexBusinessObjects.Domain.MealType), this.CurrentMealTypeId));
            System.Collections.Generic.ICollection<DorraVexBusinessObjects.Domain.MealLabel> MealLabels = MealDataManager.GetAllMealLabels(CurrentMealType);
            // The span covers seven days, Monday through Monday plus 6, so every meal of that week
            // for this meal type is loaded.
            System.DateTime d = DorraVex.Utils.CalendarWeek.GetMondayOfWeekDate(this.CurrentWeek.Week, this.CurrentWeek.Year);
            System.Collections.Generic.ICollection<DorraVexBusinessObjects.Domain.Meal> Meals = this.pm.GetMealMasterDataManager().GetMealsByTimespan(d, d.AddDays(6D), CurrentMealType);
            // Excel is started through its COM class. Creating it throws rather than returning null
            // when Excel is not registered.
            Microsoft.Office.Interop.Excel.Application excel = new Microsoft.Office.Interop.Excel.Application();
            if (excel == null)
            {
                Console.WriteLine("EXCEL could not be started. Check that your office installation and project references are correct.");
                return;
            }
            // xlWBATWorksheet creates a workbook with one worksheet, which is taken at index 1
            // because COM collections are 1-based.
            Microsoft.Office.Interop.Excel.Workbook workbook = excel.Workbooks.Add(Microsoft.Office.Interop.Excel.XlWBATemplate.xlWBATWorksheet);
            Microsoft.Office.Interop.Excel.Worksheet worksheet = ((Microsoft.Office.Interop.Excel.Worksheet) workbook.Worksheets[1]);
            if (worksheet == null)
            {
                Console.WriteLine("Worksheet could not be created. Check that your office installation and project references are correct.");
            }
        
            // Monday of the week again, used here for the date range in the title.
            System.DateTime date = DorraVex.Utils.CalendarWeek.GetMondayOfWeekDate(this.CurrentWeek.Week, this.CurrentWeek.Year);

            Microsoft.Office.Interop.Excel.Range headerTitleCell = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[1, 1]);
            // The title reads like " Speiseplan <type> - KW <week> / <year> (<Monday as dd.MM.> -
            // <Sunday as dd.MM.yyyy>)"; the leading space is part of the text.
            headerTitleCell.Value = " Speiseplan " + CurrentMealType.Name + " - KW " + this.CurrentWeek.Week.ToString() + " / " + this.CurrentWeek.Year.ToString() + " (" + date.ToString("dd.MM.") + " - " + date.AddDays(6).ToString("dd.MM.yyyy") + ")";
            headerTitleCell.Font.Size = 18;
            headerTitleCell.Font.Bold = true;

            // Maps label name to column number and English weekday name to row number; meal
            // placement later depends on both.
            System.Collections.Hashtable MealLabelIndexHashtable = new System.Collections.Hashtable();
            System.Collections.Hashtable WeekDayIndexHashtable = new System.Collections.Hashtable();

            // Row 2 stays empty as a gap between the title and the table header.
            int indexRow = 3;

            Microsoft.Office.Interop.Excel.Range cell = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[indexRow, 1]);
            cell.Value = "Datum";
            cell.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
            cell.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter;
            cell.Font.Bold = true;
            cell.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(192, 192, 192));
            // Setting RowHeight on this cell sets the height of the whole header row.
            cell.RowHeight = 35;
            cell.ColumnWidth = 12;

            cell = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[indexRow, 2]);
            cell.Value = "Wochentag";
            cell.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
            cell.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter;
            cell.Font.Bold = true;
            cell.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(192, 192, 192));
            cell.ColumnWidth = 14;
            // Labels take columns 3 onward, in the collection's enumeration order, after the Datum
            // and Wochentag columns.
            for (int i = 0; i < MealLabels.Count; i++)
            {
                // Despite its name this is a column number: label 0 goes to column 3, label 1 to
                // column 4.
                int rowIndex = i + 3;
                string key = System.Linq.Enumerable.ElementAt(MealLabels, i).Name;


                cell = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[indexRow, rowIndex]);
                cell.Value = key;
                cell.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
                cell.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter;
                cell.Font.Bold = true;
                cell.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(192, 192, 192));
                cell.ColumnWidth = 25;

                // Hashtable.Add throws on a duplicate key, so two labels of this meal type with
                // the same name stop the export here.
                MealLabelIndexHashtable.Add(key, rowIndex);
            }

            // Resets date to Monday, because the day loop below advances it by one day per pass.
            date = DorraVex.Utils.CalendarWeek.GetMondayOfWeekDate(this.CurrentWeek.Week, this.CurrentWeek.Year);

            // Day rows start at row 4, right below the header. indexRow advances only for days
            // that get a row, so skipped days leave no gap.
            indexRow = 4;
            for (int i = 1; i <= 7; i++)
            {
                // Takes the first two letters of the English enum name (Monday gives "Mo",
                // Thursday "Th") and keeps the day only if that pair occurs in the meal type's
                // WeekDaysCode.
                if (CurrentMealType.WeekDaysCode.IndexOf(date.DayOfWeek.ToString().Substring(0, 2)) > -1)
                {
                    cell = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[indexRow, 1]);
                    cell.Value = date.ToString("dd.MM.yyyy");
                    cell.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
                    cell.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter;
                    cell.Font.Bold = true;
                    cell.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(230, 230, 230));

                    cell = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[indexRow, 2]);
                    // "dddd" is formatted with the current culture, while the Hashtable key below
                    // uses the culture-independent enum name.
                    cell.Value = date.ToString("dddd");
                    cell.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
                    cell.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter;
                    cell.Font.Bold = true;
                    cell.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(230, 230, 230));



                    // The key is the full enum name, such as "Monday", and is matched later
                    // against each meal's date.
                    WeekDayIndexHashtable.Add(date.DayOfWeek.ToString(), indexRow);

                    indexRow++;
                }
                date = date.AddDays(1);

            }
            // Moves indexRow back onto the last day row. With Monday to Friday served, rows 4 to 8
            // are written, the loop leaves 9, and this yields 8; with no served day it yields 3,
            // the header row.
            indexRow--;
            // Collects each distinct substance across all meals, by Id, for the footnote under the
            // table.
            List<DorraVexBusinessObjects.Domain.CriticalSubstance> CriticalSubstancesForFootnote = new List<DorraVexBusinessObjects.Domain.CriticalSubstance>();

            foreach (DorraVexBusinessObjects.Domain.Meal m in Meals)
            {
                // Every meal must fall on a weekday that got a row and carry a label that got a
                // column; otherwise the lookup returns null and the int cast throws.
                int rowIndex = ((int) WeekDayIndexHashtable[m.Date.DayOfWeek.ToString()]);
                int columnIndex = ((int) MealLabelIndexHashtable[m.MealLabel.Name]);

                cell = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[rowIndex, columnIndex]);

                // Only the size-1 values feed the nutrient line.
                float totalValueCarbonHydrateSize1 = m.GetCarbonHydrateSize1();
                float totalValueFatSize1 = m.GetFatSize1();
                float totalValueKCalSize1 = m.GetKCalSize1();
                float totalValueProteinSize1 = m.GetProteinSize1();

                string critcalSubstancesOfDish = "";
                List<DorraVexBusinessObjects.Domain.CriticalSubstance> CriticalSubstances = m.GetCriticalSubstancesList();
                // Sorting with the shared comparer gives the same order here as in the footnote,
                // which is sorted with it too.
                CriticalSubstances.Sort(DorraVexBusinessObjects.Persistence.ArticleMasterDataManager.CompareCriticalSubstances);
               
                // Builds a comma-separated list of the substances' IdOrShortName and adds each
                // unseen Id to the footnote list, keeping the first occurrence.
                for(int i = 0; i < CriticalSubstances.Count; i++)
                {
                    DorraVexBusinessObjects.Domain.CriticalSubstance cs = System.Linq.Enumerable.ElementAt(CriticalSubstances, i);
                    if(i > 0)
                    {
                        critcalSubstancesOfDish += ", ";
                    }
                    critcalSubstancesOfDish += cs.IdOrShortName;
                    bool alreadyExists = false;
                    foreach(DorraVexBusinessObjects.Domain.CriticalSubstance csBackup in CriticalSubstancesForFootnote)
                    {
                      
                        if(csBackup.Id == cs.Id)
                        {
                            alreadyExists = true;
                            break;
                        }
                    }
                    if(!alreadyExists)
                    {
                        CriticalSubstancesForFootnote.Add(cs);
                    }

                }




                // A single space separates the name from the substance list; the superscript
                // offset below relies on exactly this layout.
                cell.Value = m.ExportName + " " + critcalSubstancesOfDish;

             

                // Length of the name plus substances, before any nutrient line; the text after
                // this point is formatted separately.
                int lengthOfHeader = cell.Value.Length;
               
               
              

                if(showNutrientValues)
                {
                    // The nutrient line is added only if at least one size-1 value is positive.
                    // Math.Round to 0 digits rounds halves to even, so 12.5 g shows as 12 and 13.5
                    // as 14.
                    if(totalValueKCalSize1 > 0 || totalValueCarbonHydrateSize1 > 0 || totalValueFatSize1 > 0 || totalValueProteinSize1 > 0)
                    {
                        // The CR LF puts the nutrient line on its own line inside the wrapped
                        // cell.
                        cell.Value += "\r\nKH:" + Math.Round(totalValueCarbonHydrateSize1, 0) + ", EW:" + Math.Round(totalValueProteinSize1, 0) + ", F:" + Math.Round(totalValueFatSize1, 0) + ", kcal:" + Math.Round(totalValueKCalSize1, 0);
                   }

                    int totalCellLength = cell.Value.Length;
                    // get_Characters is 1-based, so lengthOfHeader + 1 is the first character
                    // after the dish text, and the length covers everything appended after it.
                    Microsoft.Office.Interop.Excel.Characters nutrientsRange = cell.get_Characters(lengthOfHeader + 1, totalCellLength - lengthOfHeader);
                    nutrientsRange.Font.Size = 8;
                    nutrientsRange.Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(102, 102, 102));

                }


                if (critcalSubstancesOfDish != null && critcalSubstancesOfDish.Length > 0)
                {
                    // 1-based start of the substance list: the name length, plus one for the
                    // space, plus one. For "Soup", the text "Soup A, B" puts "A" at position 6.
                    int csStartIndex = m.ExportName.Length + 2;
                    int csLength = critcalSubstancesOfDish.Length;
                    cell.get_Characters(csStartIndex, csLength).Font.Superscript = true;
                }


                // Wrapping lets the nutrient line break onto its own line and can make rows grow;
                // the row-height pass below evens this out.
                cell.WrapText = true;
                cell.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignTop;
            }




            // The table spans row 3, column 1 to the last day row and the last label column (label
            // count + 2).
            Microsoft.Office.Interop.Excel.Range headerRange = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[3, 1]);
            Microsoft.Office.Interop.Excel.Range lastCell = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[indexRow, MealLabels.Count + 2]);
            Microsoft.Office.Interop.Excel.Range tableRange = ((Microsoft.Office.Interop.Excel.Range) ((Microsoft.Office.Interop.Excel._Worksheet) worksheet).get_Range(headerRange, lastCell));
            // Only the four outer edges of the whole range are set here, not the inner grid lines.
            tableRange.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeLeft].LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
            tableRange.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeRight].LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
            tableRange.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeTop].LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
            tableRange.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeBottom].LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
            tableRange.Borders.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Black);

            // Finds the tallest day row by reading column 1 of each row from 4 to indexRow; a
            // cell's RowHeight is its row's height.
            double maxRowHeigth = 0;

            for (int i = 4; i <= indexRow; i++)
            {
                Microsoft.Office.Interop.Excel.Range rangeCell = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[i, 1]);
                if (rangeCell.RowHeight > maxRowHeigth)
                {
                    maxRowHeigth = rangeCell.RowHeight;
                }
            }

            Microsoft.Office.Interop.Excel.Range firstRow = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[4, 1]);
            Microsoft.Office.Interop.Excel.Range bottomRow = ((Microsoft.Office.Interop.Excel.Range) ((Microsoft.Office.Interop.Excel._Worksheet) worksheet).get_Range(firstRow, lastCell));
            // Applies that height to all day rows at once, so every day of the plan is as tall as
            // the tallest one.
            bottomRow.RowHeight = maxRowHeigth;

            // The substance legend goes in the first row below the table. Its entries are sorted
            // with the same comparer as the cells and read "<IdOrShortName> - <Name>".
            if (CriticalSubstancesForFootnote.Count > 0)
            {
                Microsoft.Office.Interop.Excel.Range CriticalSubstanceFooterRange = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[indexRow + 1, 1]);
                CriticalSubstanceFooterRange.Font.Size = 8;
                if(CriticalSubstancesForFootnote.Count > 0)
                {
                    CriticalSubstanceFooterRange.Value = "Zusatzstoffe: ";
                    CriticalSubstancesForFootnote.Sort(DorraVexBusinessObjects.Persistence.ArticleMasterDataManager.CompareCriticalSubstances);
                    for(int i = 0; i < CriticalSubstancesForFootnote.Count; i++)
                    {
                        DorraVexBusinessObjects.Domain.CriticalSubstance cs = System.Linq.Enumerable.ElementAt(CriticalSubstancesForFootnote, i);
                        if(i > 0)
                        {
                            CriticalSubstanceFooterRange.Value += ", ";
                        }
                        CriticalSubstanceFooterRange.Value += cs.IdOrShortName + " - " + cs.Name;
                    }
                }
            }

            if(showNutrientValues)
            {
                // Written two rows below the table, leaving the substance legend row in between
                // whether or not that row was filled.
                Microsoft.Office.Interop.Excel.Range footerNoteRange = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[indexRow + 2, 1]);
                footerNoteRange.Font.Size = 8;
                footerNoteRange.Value = "Nährwertangaben in Gramm(g): KH - Kohlenhydrate, EW - Eiweiß, F - Fett";
            }

            // Hands the workbook to the user; it stays open and unsaved.
            excel.Visible = true;
            // Drops only this local reference to the COM object; Excel keeps running with the
            // workbook shown.
            excel = null;
        }


        /// <summary>
        /// Alternative layout that builds each meal cell from the meal's components instead of the
        /// meal's export name and totals. The grid, header, borders and footers match
        /// exportDishplan.
        /// </summary>
        private void _exportDishplan()
        {
            DorraVexBusinessObjects.Persistence.MealMasterDataManager MealDataManager = this.pm.GetMealMasterDataManager();
            DorraVexBusinessObjects.Domain.MealType CurrentMealType = ((DorraVexBusinessObjects.Domain.MealType) this.pm.Get(typeof(DorraVexBusinessObjects.Domain.MealType), this.CurrentMealTypeId));
            System.Collections.Generic.ICollection<DorraVexBusinessObjects.Domain.MealLabel> MealLabels = MealDataManager.GetAllMealLabels(CurrentMealType);
            System.DateTime d = DorraVex.Utils.CalendarWeek.GetMondayOfWeekDate(this.CurrentWeek.Week, this.CurrentWeek.Year);
            System.Collections.Generic.ICollection<DorraVexBusinessObjects.Domain.Meal> Meals = this.pm.GetMealMasterDataManager().GetMealsByTimespan(d, d.AddDays(6D), CurrentMealType);
            Microsoft.Office.Interop.Excel.Application excel = new Microsoft.Office.Interop.Excel.Application();
            if (excel == null)
            {
                Console.WriteLine("EXCEL could not be started. Check that your office installation and project references are correct.");
                return;
            }
            Microsoft.Office.Interop.Excel.Workbook workbook = excel.Workbooks.Add(Microsoft.Office.Interop.Excel.XlWBATemplate.xlWBATWorksheet);
            Microsoft.Office.Interop.Excel.Worksheet worksheet = ((Microsoft.Office.Interop.Excel.Worksheet) workbook.Worksheets[1]);
            if (worksheet == null)
            {
                Console.WriteLine("Worksheet could not be created. Check that your office installation and project references are correct.");
            }
        
            System.DateTime date = DorraVex.Utils.CalendarWeek.GetMondayOfWeekDate(this.CurrentWeek.Week, this.CurrentWeek.Year);

            Microsoft.Office.Interop.Excel.Range headerTitleCell = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[1, 1]);
            headerTitleCell.Value = " Speiseplan " + CurrentMealType.Name + " - KW " + this.CurrentWeek.Week.ToString() + " / " + this.CurrentWeek.Year.ToString() + " (" + date.ToString("dd.MM.") + " - " + date.AddDays(6).ToString("dd.MM.yyyy") + ")";
            headerTitleCell.Font.Size = 18;
            headerTitleCell.Font.Bold = true;

            System.Collections.Hashtable MealLabelIndexHashtable = new System.Collections.Hashtable();
            System.Collections.Hashtable WeekDayIndexHashtable = new System.Collections.Hashtable();

            int indexRow = 3;

            Microsoft.Office.Interop.Excel.Range cell = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[indexRow, 1]);
            cell.Value = "Datum";
            cell.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
            cell.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter;
            cell.Font.Bold = true;
            cell.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(192, 192, 192));
            cell.RowHeight = 35;
            cell.ColumnWidth = 12;

            cell = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[indexRow, 2]);
            cell.Value = "Wochentag";
            cell.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
            cell.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter;
            cell.Font.Bold = true;
            cell.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(192, 192, 192));
            cell.ColumnWidth = 14;
            for (int i = 0; i < MealLabels.Count; i++)
            {
                int rowIndex = i + 3;
                string key = System.Linq.Enumerable.ElementAt(MealLabels, i).Name;


                cell = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[indexRow, rowIndex]);
                cell.Value = key;
                cell.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
                cell.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter;
                cell.Font.Bold = true;
                cell.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(192, 192, 192));
                cell.ColumnWidth = 25;

                MealLabelIndexHashtable.Add(key, rowIndex);
            }

            date = DorraVex.Utils.CalendarWeek.GetMondayOfWeekDate(this.CurrentWeek.Week, this.CurrentWeek.Year);

            indexRow = 4;
            for (int i = 1; i <= 7; i++)
            {
                if (CurrentMealType.WeekDaysCode.IndexOf(date.DayOfWeek.ToString().Substring(0, 2)) > -1)
                {
                    cell = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[indexRow, 1]);
                    cell.Value = date.ToString("dd.MM.yyyy");
                    cell.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
                    cell.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter;
                    cell.Font.Bold = true;
                    cell.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(230, 230, 230));

                    cell = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[indexRow, 2]);
                    cell.Value = date.ToString("dddd");
                    cell.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
                    cell.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter;
                    cell.Font.Bold = true;
                    cell.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(230, 230, 230));



                    WeekDayIndexHashtable.Add(date.DayOfWeek.ToString(), indexRow);

                    indexRow++;
                }
                date = date.AddDays(1);

            }
            indexRow--;
            List<DorraVexBusinessObjects.Domain.CriticalSubstance> CriticalSubstancesForFootnote = new List<DorraVexBusinessObjects.Domain.CriticalSubstance>();


            foreach (DorraVexBusinessObjects.Domain.Meal m in Meals)
            {
                // As in exportDishplan, the meal's weekday and label must already have a row and a
                // column, or the int cast of the null lookup throws.
                int rowIndex = ((int) WeekDayIndexHashtable[m.Date.DayOfWeek.ToString()]);
                int columnIndex = ((int) MealLabelIndexHashtable[m.MealLabel.Name]);
                // Counts the components already written, so a comma goes before every component
                // but the first.
                int componentCount = 0;

                cell = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[rowIndex, columnIndex]);

                // Nutrient totals are summed over all components; only the size-1 sums reach the
                // cell.
                float totalValueCarbonHydrateSize1 = 0;
                float totalValueCarbonHydrateSize2 = 0;
                float totalValueFatSize1 = 0;
                float totalValueFatSize2 = 0;
                float totalValueKCalSize1 = 0;
                float totalValueKCalSize2 = 0;
                float totalValueProteinSize1 = 0;
                float totalValueProteinSize2 = 0;

                // Each entry holds a 1-based start and a length of one component's substance
                // codes, to be superscripted once the full text is written.
                System.Collections.Generic.List<int[]> postNumerals = new System.Collections.Generic.List<int[]>();
                foreach (DorraVexBusinessObjects.Domain.MealComponent mc in m.MealComponentsList)
                {
                    totalValueKCalSize1 += mc.DishCalculation.GetKCalSize1();
                    totalValueKCalSize2 += mc.DishCalculation.GetKCalSize2();
                    totalValueCarbonHydrateSize1 += mc.DishCalculation.GetCarbonHydrateSize1();
                    totalValueCarbonHydrateSize2 += mc.DishCalculation.GetCarbonHydrateSize2();
                    totalValueFatSize1 += mc.DishCalculation.GetFatSize1();
                    totalValueFatSize2 += mc.DishCalculation.GetFatSize1();
                    totalValueProteinSize1 += mc.DishCalculation.GetProteinSize1();
                    totalValueProteinSize2 += mc.DishCalculation.GetProteinSize2();

                    if (componentCount > 0)
                    {
                        cell.Value += ", ";
                    }

                    // The substance Ids follow directly after the name, with no space.
                    cell.Value += mc.DishCalculation.Name;



                    List<DorraVexBusinessObjects.Domain.CriticalSubstance> CriticalSubstances = mc.DishCalculation.GetCriticalSubstancesList();
                    CriticalSubstances.Sort(DorraVexBusinessObjects.Persistence.ArticleMasterDataManager.CompareCriticalSubstances);
                  

                    // Cell length before this component's codes; the difference from the length
                    // after the loop gives the span to superscript.
                    int csInitialIndex = cell.Value.Length;
                    for(int i = 0; i < CriticalSubstances.Count; i++)
                    {
                        DorraVexBusinessObjects.Domain.CriticalSubstance cs = System.Linq.Enumerable.ElementAt(CriticalSubstances, i);
                        if(i > 0)
                        {
                            cell.Value += ", ";
                        }

                        cell.Value += cs.Id;

                        bool alreadyExists = false;
                        foreach(DorraVexBusinessObjects.Domain.CriticalSubstance csBackup in CriticalSubstancesForFootnote)
                        {
                            if(csBackup.Id == cs.Id)
                            {
                                alreadyExists = true;
                                break;
                            }
                        }
                        if(!alreadyExists)
                        {
                            CriticalSubstancesForFootnote.Add(cs);
                        }
                       
                    }

                    int csEndIndex = cell.Value.Length;

                    if(csEndIndex > csInitialIndex)
                    {
                        // For example, the cell holds "Soup" (length 4) and codes "1, 3" are
                        // appended, giving length 8, so {5, 4} marks characters 5 to 8.
                        int[] posNumLocation = { csInitialIndex + 1, csEndIndex - csInitialIndex };
                        postNumerals.Add(posNumLocation);
                    }

                    componentCount++;
                }

                // Everything up to here is component text; anything appended later is the nutrient
                // line.
                int lengthOfHeader = cell.Value.Length;

                if(showNutrientValues)
                {
                    if(totalValueKCalSize1 > 0 || totalValueCarbonHydrateSize1 > 0 || totalValueFatSize1 > 0 || totalValueProteinSize1 > 0)
                    {
                        cell.Value += "\r\nKH:" + Math.Round(totalValueCarbonHydrateSize1, 0) + ", EW:" + Math.Round(totalValueProteinSize1, 0) + ", F:" + Math.Round(totalValueFatSize1, 0) + ", kcal:" + Math.Round(totalValueKCalSize1, 0);
                      
                    }
                }
                int totalCellLength = cell.Value.Length;
                // The span after the component text is shrunk and greyed whether or not a nutrient
                // line was appended.
                cell.get_Characters(lengthOfHeader + 1, totalCellLength - lengthOfHeader).Font.Size = 8;
                cell.get_Characters(lengthOfHeader + 1, totalCellLength - lengthOfHeader).Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(102, 102, 102));
                // Superscript is applied only after the text is final, since every += rewrites the
                // whole cell value.
                foreach (int[] postNumeralsLocation in postNumerals)
                {
                    cell.get_Characters(postNumeralsLocation[0], postNumeralsLocation[1]).Font.Superscript = true;
                }
                 
                cell.WrapText = true;
                cell.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignTop;
            }




            Microsoft.Office.Interop.Excel.Range headerRange = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[3, 1]);
            // Same table bounds as in exportDishplan: from row 3, column 1 to the last day row and
            // column label count + 2.
            Microsoft.Office.Interop.Excel.Range lastCell = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[indexRow, MealLabels.Count + 2]);
            Microsoft.Office.Interop.Excel.Range tableRange = ((Microsoft.Office.Interop.Excel.Range) ((Microsoft.Office.Interop.Excel._Worksheet) worksheet).get_Range(headerRange, lastCell));
            tableRange.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeLeft].LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
            tableRange.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeRight].LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
            tableRange.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeTop].LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
            tableRange.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeBottom].LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
            tableRange.Borders.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Black);

            double maxRowHeigth = 0;

            for (int i = 4; i <= indexRow; i++)
            {
                Microsoft.Office.Interop.Excel.Range rangeCell = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[i, 1]);
                if (rangeCell.RowHeight > maxRowHeigth)
                {
                    maxRowHeigth = rangeCell.RowHeight;
                }
            }

            Microsoft.Office.Interop.Excel.Range firstRow = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[4, 1]);
            Microsoft.Office.Interop.Excel.Range bottomRow = ((Microsoft.Office.Interop.Excel.Range) ((Microsoft.Office.Interop.Excel._Worksheet) worksheet).get_Range(firstRow, lastCell));
            bottomRow.RowHeight = maxRowHeigth;

            if(CriticalSubstancesForFootnote.Count > 0)
            {
                Microsoft.Office.Interop.Excel.Range CriticalSubstanceFooterRange = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[indexRow + 1, 1]);
                CriticalSubstanceFooterRange.Font.Size = 8;
                if(CriticalSubstancesForFootnote.Count > 0)
                {
                    // Unlike exportDishplan, this legend lists plain Ids in first-seen order,
                    // without sorting.
                    CriticalSubstanceFooterRange.Value = "Zusatzstoffe: ";
                    for(int i = 0; i < CriticalSubstancesForFootnote.Count; i++)
                    {
                        DorraVexBusinessObjects.Domain.CriticalSubstance cs = System.Linq.Enumerable.ElementAt(CriticalSubstancesForFootnote, i);
                        if(i > 0)
                        {
                            CriticalSubstanceFooterRange.Value += ", ";
                        }
                        CriticalSubstanceFooterRange.Value += cs.Id + " - " + cs.Name;
                    }
                }
            }

            if(showNutrientValues)
            {
                Microsoft.Office.Interop.Excel.Range footerNoteRange = ((Microsoft.Office.Interop.Excel.Range) worksheet.Cells[indexRow + 2, 1]);
                footerNoteRange.Font.Size = 8;
                footerNoteRange.Value = "Nährwertangaben in Gramm(g): KH - Kohlenhydrate, EW - Eiweiß, F - Fett";
            }
            excel.Visible = true;
            excel = null;
        }


    }
}
