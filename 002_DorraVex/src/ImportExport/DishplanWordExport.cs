/*
 * Builds a Word document holding one week's dish plan for a single meal type, driving Word through
 * COM automation. The constructor only stores the persistence manager, the calendar week, the meal
 * type id and the nutrient switch. exportDishplan then loads the meal type, its labels and the
 * week's meals, writes a header row and one row per serving day, and gathers each printed additive
 * for a legend. Word is never read back, and the finished document is left open and unsaved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorraVex.Utils;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace DorraVex.ImportExport
{
    class DishplanWordExport
    {
        /// <summary>
        /// Source of the meal type, its labels and the meals; it is read only inside
        /// exportDishplan.
        /// </summary>
        private PersistenceManager pm;
        /// <summary>
        /// Week to export, built from the year and week number passed to the constructor.
        /// </summary>
        private CalendarWeek CurrentWeek;
        private int CurrentMealTypeId;
        /// <summary>
        /// When true, each meal can get a nutrient line, and a note explaining the abbreviations is
        /// added below the table.
        /// </summary>
        private bool showNutrientValues;

        public DishplanWordExport(PersistenceManager pm, int year, int week, int CurrentMealTypeId, bool showNutrientValues)
        {
            this.pm = pm;
            this.CurrentWeek = new CalendarWeek(year, week);
            this.CurrentMealTypeId = CurrentMealTypeId;
            this.showNutrientValues = showNutrientValues;
        }

        /// <summary>
        /// Writes the week's dish plan of the meal type into a new Word document laid out as the
        /// Excel export: a title, then a table with one row per day the meal type is served and one
        /// column per meal label, each meal with its additive codes and, if wanted, its nutrient
        /// values; below it the legend of the additives. Word is shown, the document not saved.
        /// </summary>
        public void exportDishplan()
        {
            MealMasterDataManager MealDataManager = pm.GetMealMasterDataManager();
            MealType CurrentMealType = (MealType)pm.Get(typeof(MealType), CurrentMealTypeId);
            ICollection<MealLabel> MealLabels = MealDataManager.GetAllMealLabels(CurrentMealType);
            // The meals are fetched from this Monday through the following Sunday,
            // monday.AddDays(6), for this meal type only.
            DateTime monday = CalendarWeek.GetMondayOfWeekDate(CurrentWeek.Week, CurrentWeek.Year);
            ICollection<Meal> Meals = MealDataManager.GetMealsByTimespan(monday, monday.AddDays(6), CurrentMealType);

            Word.Application word = new Word.Application();
            if (word == null)
            {
                Console.WriteLine("WORD could not be started. Check that your office installation and project references are correct.");
                return;
            }
            Word.Document document = word.Documents.Add();

            Word.Paragraph title = document.Paragraphs.Add();
            title.Range.Text = "Speiseplan " + CurrentMealType.Name + " - KW " + CurrentWeek.Week.ToString() + " / " + CurrentWeek.Year.ToString() + " (" + monday.ToString("dd.MM.") + " - " + monday.AddDays(6).ToString("dd.MM.yyyy") + ")";
            title.Range.Font.Size = 18;
            title.Range.Font.Bold = 1;

            // Only the days whose first two letters occur in WeekDaysCode get a row, as in the
            // Excel export.
            List<DateTime> days = new List<DateTime>();
            for (int i = 0; i < 7; i++)
            {
                // DayOfWeek names are English, so Monday gives "Mo" and Thursday "Th"; a
                // WeekDaysCode without "Th" leaves Thursday out of the table.
                if (CurrentMealType.WeekDaysCode.IndexOf(monday.AddDays(i).DayOfWeek.ToString().Substring(0, 2)) > -1)
                {
                    days.Add(monday.AddDays(i));
                }
            }

            // Word tables are indexed from 1. Row 1 is the header, and columns 1 and 2 hold the
            // date and the weekday. With 5 days and 3 labels, the table is 6 rows by 5 columns.
            Word.Table table = document.Tables.Add(document.Paragraphs.Add().Range, days.Count + 1, MealLabels.Count + 2);
            table.Borders.Enable = 1;
            table.Cell(1, 1).Range.Text = "Datum";
            table.Cell(1, 2).Range.Text = "Wochentag";
            for (int i = 0; i < MealLabels.Count; i++)
            {
                table.Cell(1, i + 3).Range.Text = MealLabels.ElementAt(i).Name;
            }
            for (int column = 1; column <= MealLabels.Count + 2; column++)
            {
                table.Cell(1, column).Range.Font.Bold = 1;
            }

            List<CriticalSubstance> CriticalSubstancesForFootnote = new List<CriticalSubstance>();
            for (int row = 0; row < days.Count; row++)
            {
                table.Cell(row + 2, 1).Range.Text = days[row].ToString("dd.MM.yyyy");
                // The weekday name follows the current culture.
                table.Cell(row + 2, 2).Range.Text = days[row].ToString("dddd");
                table.Cell(row + 2, 1).Range.Font.Bold = 1;
                table.Cell(row + 2, 2).Range.Font.Bold = 1;

                for (int i = 0; i < MealLabels.Count; i++)
                {
                    // Only the first meal that matches both the label and the day is printed; a
                    // cell with no meal stays empty.
                    Meal m = Meals.FirstOrDefault(meal => meal.MealLabel.Id == MealLabels.ElementAt(i).Id && meal.Date.Date == days[row]);
                    if (m == null)
                    {
                        continue;
                    }

                    string mealText = m.ExportName;
                    List<CriticalSubstance> CriticalSubstances = m.GetCriticalSubstancesList();
                    // The same comparer orders the legend, so codes appear in a fixed order. The
                    // first code follows the meal name after a space and the rest follow commas,
                    // giving text like "Soup 1, 3".
                    CriticalSubstances.Sort(ArticleMasterDataManager.CompareCriticalSubstances);
                    for (int j = 0; j < CriticalSubstances.Count; j++)
                    {
                        CriticalSubstance cs = CriticalSubstances[j];
                        mealText += (j > 0 ? ", " : " ") + cs.IdOrShortName;
                        // The legend names each substance once, however many meals contain it.
                        if (!CriticalSubstancesForFootnote.Any(csBackup => csBackup.Id == cs.Id))
                        {
                            CriticalSubstancesForFootnote.Add(cs);
                        }
                    }

                    if (showNutrientValues)
                    {
                        float totalValueCarbonHydrateSize1 = m.GetCarbonHydrateSize1();
                        float totalValueFatSize1 = m.GetFatSize1();
                        float totalValueKCalSize1 = m.GetKCalSize1();
                        float totalValueProteinSize1 = m.GetProteinSize1();
                        // The line is left out when all four values are zero or less. Math.Round
                        // with zero digits rounds halves to even, so 12.5 prints as 12.
                        if (totalValueKCalSize1 > 0 || totalValueCarbonHydrateSize1 > 0 || totalValueFatSize1 > 0 || totalValueProteinSize1 > 0)
                        {
                            // "\r" is Word's paragraph mark: the values go on a line of their own.
                            mealText += "\rKH:" + Math.Round(totalValueCarbonHydrateSize1, 0) + ", EW:" + Math.Round(totalValueProteinSize1, 0) + ", F:" + Math.Round(totalValueFatSize1, 0) + ", kcal:" + Math.Round(totalValueKCalSize1, 0);
                        }
                    }
                    table.Cell(row + 2, i + 3).Range.Text = mealText;
                }
            }

            if (CriticalSubstancesForFootnote.Count > 0)
            {
                // Substances were gathered in meal order, so they are sorted again before the
                // legend is written.
                CriticalSubstancesForFootnote.Sort(ArticleMasterDataManager.CompareCriticalSubstances);
                Word.Paragraph footnote = document.Paragraphs.Add();
                footnote.Range.Text = "Zusatzstoffe: " + string.Join(", ", CriticalSubstancesForFootnote.Select(cs => cs.IdOrShortName + " - " + cs.Name));
                footnote.Range.Font.Size = 8;
            }
            // This note is added even when no meal printed nutrient values.
            if (showNutrientValues)
            {
                Word.Paragraph footerNote = document.Paragraphs.Add();
                footerNote.Range.Text = "Nährwertangaben in Gramm(g): KH - Kohlenhydrate, EW - Eiweiß, F - Fett";
                footerNote.Range.Font.Size = 8;
            }

            // Word is made visible only once the document is complete.
            word.Visible = true;
            // Only the local reference is cleared; Word is not quit, so the visible document stays
            // open.
            word = null;
        }
    }
}
