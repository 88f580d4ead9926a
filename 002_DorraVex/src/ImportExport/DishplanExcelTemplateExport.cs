/*
 * Fills an Excel template with one calendar week's meals of one meal type and leaves the filled
 * workbook open in a visible Excel window. exportDishplan loads the meal labels and the week's
 * meals, builds placeholder names from each meal's label position and weekday, such as
 * "#MEAL-2-TUE-NAME#", and passes them with the meal's texts to the three replace methods. All
 * three search the same used range of the first worksheet. replaceMeal and replaceMealComponent
 * overwrite whole cells and format parts of the new text, while replacePlaceholder swaps only the
 * marker and keeps the rest of the cell. After every meal is written, removeMealPlaceholders
 * blanks the unused placeholders for meals 1 to 8 and components 1 to 12, so filling has to come
 * before that cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorraVexBusinessObjects.Persistence;
using DorraVexBusinessObjects.Domain;
using Excel = Microsoft.Office.Interop.Excel;

namespace DorraVex.ImportExport
{
    /// <summary>
    /// Each instance is bound by its constructor to one template, week, meal type and nutrient
    /// setting, and exportDishplan reads only these fields.
    /// </summary>
    class DishplanExcelTemplateExport
    {
        private PersistenceManager pm;
        private DorraVex.Utils.CalendarWeek CurrentWeek;
        private int CurrentMealTypeId;
        /// <summary>
        /// When false, the nutrient lines and the -NUTRIENTS placeholders get empty text. The
        /// separate KH, PROTEIN, FAT, KCAL and KJ placeholders are filled either way.
        /// </summary>
        private bool showNutrientValues;
        private string templateFileName;
        /// <summary>
        /// Passed for every optional argument of the COM calls, so Excel uses its own default for
        /// that argument.
        /// </summary>
        object missing = System.Reflection.Missing.Value;

        /// <summary>
        /// The cleanup blanks only meal numbers 1 to 8 and component numbers 1 to 12. Unused
        /// placeholders with higher numbers stay in the sheet, although the filling itself has no
        /// such limit.
        /// </summary>
        private static int MAX_MEALS_FOR_EXPORT = 8;
        private static int MAX_MEAL_COMPONENTS_FOR_EXPORT = 12;

        // Stands for every CriticalSubstance.SubstanceType in getCriticalSubstancesText.
        private static int ALL_SUBSTANCE_TYPES = -1;

        /// <summary>
        /// Stores the settings only; the database and Excel are not touched until exportDishplan
        /// runs. year and week become the CalendarWeek whose Monday starts the exported span.
        /// </summary>
        public DishplanExcelTemplateExport(PersistenceManager pm, string templateFileName, int year, int week, int CurrentMealTypeId, bool showNutrientValues)
        {
            this.pm = pm;
            this.templateFileName = templateFileName;
            this.CurrentWeek = new Utils.CalendarWeek(year, week);
            this.CurrentMealTypeId = CurrentMealTypeId;
            this.showNutrientValues = showNutrientValues;
        }

        /// <summary>
        /// Fills a new workbook made from the template with the week's meals of the meal type and
        /// shows it. Meal n is the meal of the meal type's n-th label, so "#MEAL-2-TUE-NAME#"
        /// takes the name of Tuesday's meal of the second label. Placeholders of meals that do not
        /// exist are cleared at the end.
        /// </summary>
        public void exportDishplan()
        {
            // The label list fixes the meal numbers: a meal's number is its label's index in this
            // list plus one, so the order GetAllMealLabels returns decides which template
            // placeholders a meal fills.
            MealMasterDataManager MealDataManager = pm.GetMealMasterDataManager();
            MealType CurrentMealType = (MealType)pm.Get(typeof(MealType), CurrentMealTypeId);
            List<MealLabel> MealLabels = new List<MealLabel>(MealDataManager.GetAllMealLabels(CurrentMealType));
            DateTime monday = Utils.CalendarWeek.GetMondayOfWeekDate(CurrentWeek.Week, CurrentWeek.Year);
            // The span runs from Monday to monday.AddDays(6), the Sunday of the same week.
            ICollection<Meal> Meals = MealDataManager.GetMealsByTimespan(monday, monday.AddDays(6), CurrentMealType);

            Excel.Application excel = new Excel.Application();
            if (excel == null)
            {
                Console.WriteLine("EXCEL could not be started. Check that your office installation and project references are correct.");
                return;
            }
            // A workbook added from the template is a copy, so the template file stays unchanged.
            Excel.Workbook workbook = excel.Workbooks.Add(templateFileName);
            // Only the first worksheet is filled, and its used range is taken once here; every
            // search and replacement below works on this one range.
            Excel.Worksheet worksheet = (Excel.Worksheet)workbook.Worksheets[1];
            Excel.Range templateRange = worksheet.UsedRange;

            // Indexed by the day offset from Monday, 0 for Monday up to 6 for Sunday.
            string[] weekDays = { "MON", "TUE", "WED", "THU", "FRI", "SAT", "SUN" };
            foreach (Meal m in Meals)
            {
                // FindIndex gives -1 for a label that is not in the list, which makes the meal
                // number 0.
                int mealNumber = MealLabels.FindIndex(label => label.Id == m.MealLabel.Id) + 1;
                // The day is counted from the Monday of the week, e.g. "MEAL-1-WED".
                string placeholderMealPart = "MEAL-" + mealNumber.ToString() + "-" + weekDays[(m.Date.Date - monday).Days];
                // The suffix and closing "#" are added per call. Because every placeholder ends in
                // "#", "#MEAL-1-MON#" does not match inside "#MEAL-1-MON-NAME#", and "-COMP-1#"
                // does not match inside "-COMP-10#".
                string placeholder = "#" + placeholderMealPart;

                List<CriticalSubstance> CriticalSubstances = m.GetCriticalSubstancesList();
                // Sorting once here means the combined, additive and allergen texts below all list
                // their codes in the same order.
                CriticalSubstances.Sort(ArticleMasterDataManager.CompareCriticalSubstances);
                string nutrientText = "";
                if (showNutrientValues)
                {
                    // Only the portion size 1 values go into the meal's nutrient line.
                    nutrientText = getNutrientText(m.GetCarbonHydrateSize1(), m.GetProteinSize1(), m.GetFatSize1(), m.GetKCalSize1());
                }
                // A missing export name becomes an empty string, since replacePlaceholder reads
                // the text's Length.
                string mealName = m.ExportName ?? "";

                // Writes the whole cell: the name, the codes in superscript and, on a second line,
                // the small grey nutrient text, e.g. "Soup A, G" above "KH:62, EW:25, F:18,
                // kcal:520".
                this.replaceMeal(placeholder + "#", mealName, getCriticalSubstancesText(CriticalSubstances, ALL_SUBSTANCE_TYPES), nutrientText, templateRange);
                this.replacePlaceholder(placeholder + "-NAME#", mealName, templateRange);
                this.replacePlaceholder(placeholder + "-NUTRIENTS#", nutrientText, templateRange);

                MealCategory mealCategory = m.MealLabel.MealCategory;
                // A label without a category, or a category without a name, gives an empty text,
                // which simply clears the placeholder.
                this.replacePlaceholder(placeholder + "-MEALCATEGORY-NAME#", mealCategory != null ? mealCategory.Name ?? "" : "", templateRange);
                this.replacePlaceholder(placeholder + "-MEALCATEGORY-SHORTNAME#", mealCategory != null ? mealCategory.ShortName ?? "" : "", templateRange);

                // Format "0.00" always gives two decimals with the current culture's separator,
                // e.g. 3.5 becomes "3.50" or "3,50".
                this.replacePlaceholder(placeholder + "-COST-PS1#", m.GetPortionSize1Price().ToString("0.00"), templateRange);
                this.replacePlaceholder(placeholder + "-COST-PS2#", m.GetPortionSize2Price().ToString("0.00"), templateRange);

                // The first component carries the meal's portion counts, as on the dish plan.
                if (m.MealComponentsList.Count > 0)
                {
                    // Only reached for meals with components. For other meals the quantity
                    // placeholders stay until removeMealPlaceholders clears them.
                    MealComponent firstComponent = m.MealComponentsList.ElementAt(0);
                    this.replacePlaceholder(placeholder + "-QUANTITY-PS1#", firstComponent.PortionSize1Count.ToString(), templateRange);
                    this.replacePlaceholder(placeholder + "-QUANTITY-PS2#", firstComponent.PortionSize2Count.ToString(), templateRange);
                }

                this.replacePlaceholder(placeholder + "-PRICE-PG1-PS1#", m.SalesPricePG1PortionSize1.ToString("0.00"), templateRange);
                this.replacePlaceholder(placeholder + "-PRICE-PG2-PS1#", m.SalesPricePG2PortionSize1.ToString("0.00"), templateRange);
                this.replacePlaceholder(placeholder + "-PRICE-PG1-PS2#", m.SalesPricePG1PortionSize2.ToString("0.00"), templateRange);
                this.replacePlaceholder(placeholder + "-PRICE-PG2-PS2#", m.SalesPricePG2PortionSize2.ToString("0.00"), templateRange);

                this.replacePlaceholder(placeholder + "-CRITICALSUBSTANCES#", getCriticalSubstancesText(CriticalSubstances, ALL_SUBSTANCE_TYPES), templateRange);
                this.replacePlaceholder(placeholder + "-ADDITIVES#", getCriticalSubstancesText(CriticalSubstances, CriticalSubstance.ADDITIVE_TYPE), templateRange);
                this.replacePlaceholder(placeholder + "-ALLERGENES#", getCriticalSubstancesText(CriticalSubstances, CriticalSubstance.ALLERGEN_TYPE), templateRange);

                // Nutrient values are rounded to whole grams and kcal, as in the standard export.
                this.replacePlaceholder(placeholder + "-KH-PS1#", Math.Round(m.GetCarbonHydrateSize1(), 0).ToString(), templateRange);
                // Math.Round rounds halves to the even number, so 62.5 g gives "62" and 63.5 g
                // gives "64".
                this.replacePlaceholder(placeholder + "-KH-PS2#", Math.Round(m.GetCarbonHydrateSize2(), 0).ToString(), templateRange);
                this.replacePlaceholder(placeholder + "-PROTEIN-PS1#", Math.Round(m.GetProteinSize1(), 0).ToString(), templateRange);
                this.replacePlaceholder(placeholder + "-PROTEIN-PS2#", Math.Round(m.GetProteinSize2(), 0).ToString(), templateRange);
                this.replacePlaceholder(placeholder + "-FAT-PS1#", Math.Round(m.GetFatSize1(), 0).ToString(), templateRange);
                this.replacePlaceholder(placeholder + "-FAT-PS2#", Math.Round(m.GetFatSize2(), 0).ToString(), templateRange);
                this.replacePlaceholder(placeholder + "-KCAL-PS1#", Math.Round(m.GetKCalSize1(), 0).ToString(), templateRange);
                this.replacePlaceholder(placeholder + "-KCAL-PS2#", Math.Round(m.GetKCalSize2(), 0).ToString(), templateRange);
                // 1 kcal = 4.184 kJ
                this.replacePlaceholder(placeholder + "-KJ-PS1#", Math.Round(m.GetKCalSize1() * 4.184, 0).ToString(), templateRange);
                // For example, 500 kcal gives 500 × 4.184 = 2092 kJ.
                this.replacePlaceholder(placeholder + "-KJ-PS2#", Math.Round(m.GetKCalSize2() * 4.184, 0).ToString(), templateRange);

                // Components are numbered from 1 in MealComponentsList order, giving
                // "#MEAL-1-MON-COMP-1#", "#MEAL-1-MON-COMP-2#" and so on.
                int componentNumber = 1;
                foreach (MealComponent mc in m.MealComponentsList)
                {
                    // The codes and nutrients here come from the component's dish calculation, not
                    // from the meal.
                    List<CriticalSubstance> ComponentCriticalSubstances = mc.DishCalculation.GetCriticalSubstancesList();
                    ComponentCriticalSubstances.Sort(ArticleMasterDataManager.CompareCriticalSubstances);
                    string componentNutrientText = "";
                    if (showNutrientValues)
                    {
                        componentNutrientText = getNutrientText(mc.DishCalculation.GetCarbonHydrateSize1(), mc.DishCalculation.GetProteinSize1(), mc.DishCalculation.GetFatSize1(), mc.DishCalculation.GetKCalSize1());
                    }
                    // The component cell gets the print name with superscript codes. The
                    // component's nutrient text goes only to its separate -NUTRIENTS placeholder.
                    this.replaceMealComponent(placeholder + "-COMP-" + componentNumber.ToString() + "#", mc.DishCalculation.GetPrintName(), getCriticalSubstancesText(ComponentCriticalSubstances, ALL_SUBSTANCE_TYPES), templateRange);
                    this.replacePlaceholder(placeholder + "-COMP-" + componentNumber.ToString() + "-NUTRIENTS#", componentNutrientText, templateRange);
                    componentNumber++;
                }
            }

            // Every placeholder still left belongs to a meal or component that does not exist.
            removeMealPlaceholders(templateRange);

            // As with the standard export, the workbook is shown to the user and not saved.
            excel.Visible = true;
            // Only this local reference is dropped; the Excel window stays open with the unsaved
            // workbook.
            excel = null;
        }

        /// <summary>
        /// The codes of the substances of the given type, or of all types, joined by ", ".
        /// </summary>
        private static string getCriticalSubstancesText(List<CriticalSubstance> CriticalSubstances, int substanceType)
        {
            // Example: codes "A", "G" and "3" with ALL_SUBSTANCE_TYPES give "A, G, 3". An empty
            // list, or no substance of the asked type, gives "".
            string text = "";
            foreach (CriticalSubstance cs in CriticalSubstances)
            {
                if (substanceType == ALL_SUBSTANCE_TYPES || cs.SubstanceType == substanceType)
                {
                    if (text.Length > 0)
                    {
                        text += ", ";
                    }
                    text += cs.IdOrShortName;
                }
            }
            return text;
        }

        /// <summary>
        /// The nutrient line of the standard export, "KH:62, EW:25, F:18, kcal:520"; empty when all
        /// values are 0.
        /// </summary>
        private static string getNutrientText(float carbonHydrate, float protein, float fat, float kcal)
        {
            // The line is built when any value is above 0, so a meal with only kcal still shows
            // all four fields, with the others as 0.
            if (kcal > 0 || carbonHydrate > 0 || fat > 0 || protein > 0)
            {
                // Math.Round on a float yields a double rounded to a whole number, so each value
                // prints without decimals, e.g. 61.7 gives "62".
                return "KH:" + Math.Round(carbonHydrate, 0) + ", EW:" + Math.Round(protein, 0) + ", F:" + Math.Round(fat, 0) + ", kcal:" + Math.Round(kcal, 0);
            }
            return "";
        }

        /// <summary>
        /// Called once, after all meals are written, so any placeholder still present has no meal.
        /// The loop covers 8 meal numbers × 7 days, which is 56 placeholder sets.
        /// </summary>
        private void removeMealPlaceholders(Excel.Range templateRange)
        {
            string placeholderMealPart = null;

            for (int i = 1; i <= MAX_MEALS_FOR_EXPORT; i++)
            {
                placeholderMealPart = "MEAL-" + i.ToString() + "-MON";
                cleanMealPlaceholders(placeholderMealPart, templateRange);

                placeholderMealPart = "MEAL-" + i.ToString() + "-TUE";
                cleanMealPlaceholders(placeholderMealPart, templateRange);

                placeholderMealPart = "MEAL-" + i.ToString() + "-WED";
                cleanMealPlaceholders(placeholderMealPart, templateRange);

                placeholderMealPart = "MEAL-" + i.ToString() + "-THU";
                cleanMealPlaceholders(placeholderMealPart, templateRange);

                placeholderMealPart = "MEAL-" + i.ToString() + "-FRI";
                cleanMealPlaceholders(placeholderMealPart, templateRange);

                placeholderMealPart = "MEAL-" + i.ToString() + "-SAT";
                cleanMealPlaceholders(placeholderMealPart, templateRange);

                placeholderMealPart = "MEAL-" + i.ToString() + "-SUN";
                cleanMealPlaceholders(placeholderMealPart, templateRange);
            }
        }

        /// <summary>
        /// Blanks each placeholder kind that exportDishplan fills for one meal and day. A new
        /// placeholder added there needs its own line here, or it stays visible for missing meals.
        /// </summary>
        private void cleanMealPlaceholders(string PlaceholderMealPart, Excel.Range templateRange)
        {
            string emptyString = "";

            string placeholder = "#" + PlaceholderMealPart + "#";
            // With null codes and nutrients, replaceMeal writes "" to the whole cell, so any other
            // text in a cell holding "#MEAL-n-DAY#" is cleared as well.
            this.replaceMeal(placeholder, emptyString, null, null, templateRange);

            // alle Komponenten des Essens entfernen und so Zeilen einsparen
            removeMealComponentPlaceholders(PlaceholderMealPart, templateRange);

            placeholder = "#" + PlaceholderMealPart + "-NUTRIENTS#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);

            placeholder = "#" + PlaceholderMealPart + "-NAME#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);

            placeholder = "#" + PlaceholderMealPart + "-MEALCATEGORY-NAME#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);

            placeholder = "#" + PlaceholderMealPart + "-MEALCATEGORY-SHORTNAME#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);

            placeholder = "#" + PlaceholderMealPart + "-COST-PS1#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);
            placeholder = "#" + PlaceholderMealPart + "-COST-PS2#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);

            placeholder = "#" + PlaceholderMealPart + "-QUANTITY-PS1#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);
            placeholder = "#" + PlaceholderMealPart + "-QUANTITY-PS2#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);


            placeholder = "#" + PlaceholderMealPart + "-PRICE-PG1-PS1#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);

            placeholder = "#" + PlaceholderMealPart + "-PRICE-PG2-PS1#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);


            placeholder = "#" + PlaceholderMealPart + "-PRICE-PG1-PS2#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);

            placeholder = "#" + PlaceholderMealPart + "-PRICE-PG2-PS2#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);



            placeholder = "#" + PlaceholderMealPart + "-CRITICALSUBSTANCES#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);

            placeholder = "#" + PlaceholderMealPart + "-ADDITIVES#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);

            placeholder = "#" + PlaceholderMealPart + "-ALLERGENES#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);

            placeholder = "#" + PlaceholderMealPart + "-KH-PS1#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);
            placeholder = "#" + PlaceholderMealPart + "-KH-PS2#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);

            placeholder = "#" + PlaceholderMealPart + "-PROTEIN-PS1#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);
            placeholder = "#" + PlaceholderMealPart + "-PROTEIN-PS2#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);

            placeholder = "#" + PlaceholderMealPart + "-FAT-PS1#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);
            placeholder = "#" + PlaceholderMealPart + "-FAT-PS2#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);

            placeholder = "#" + PlaceholderMealPart + "-KCAL-PS1#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);
            placeholder = "#" + PlaceholderMealPart + "-KCAL-PS2#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);

            placeholder = "#" + PlaceholderMealPart + "-KJ-PS1#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);
            placeholder = "#" + PlaceholderMealPart + "-KJ-PS2#";
            this.replacePlaceholder(placeholder, emptyString, templateRange);
        }

        /// <summary>
        /// Blanks component numbers 1 to 12 for one meal and day, covering both the component cell
        /// and its -NUTRIENTS placeholder.
        /// </summary>
        private void removeMealComponentPlaceholders(string PlaceholderMealPart, Excel.Range templateRange)
        {
            string emptyString = "";
            for (int i = 1; i <= MAX_MEAL_COMPONENTS_FOR_EXPORT; i++)
            {
                string placeholder = "#" + PlaceholderMealPart + "-COMP-" + i.ToString() + "#";
                this.replacePlaceholder(placeholder, emptyString, templateRange);

                placeholder = "#" + PlaceholderMealPart + "-COMP-" + i.ToString() + "-NUTRIENTS#";
                this.replacePlaceholder(placeholder, emptyString, templateRange);
            }
        }

        /// <summary>
        /// Writes the name and codes into every cell of the range that contains the placeholder,
        /// replacing the whole cell value and not just the marker. The search ignores case and
        /// matches the placeholder anywhere within a cell's value.
        /// </summary>
        public void replaceMealComponent(string Placeholder, string MealComponentName, string CriticalSubstancesText, Excel.Range templateRange)
        {
            string realText = MealComponentName;
            if (CriticalSubstancesText != null &&
                CriticalSubstancesText.Length > 0)
            {
                realText += " " + CriticalSubstancesText;
            }
            Excel.Range firstFind = null;
            Excel.Range currentFind = null;

            currentFind = templateRange.Find(Placeholder, missing, Excel.XlFindLookIn.xlValues,
                Excel.XlLookAt.xlPart, Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlNext, false, missing, missing);

            // Each cell found is overwritten, so its placeholder is gone and FindNext moves on.
            // The loop ends when nothing is left or when the search wraps back to the first cell.
            while (currentFind != null)
            {
                // Keep track of the first range you find. 
                if (firstFind == null)
                    firstFind = currentFind;

                // If you didn't move to a new range, you are done.
                else if ((currentFind.get_Address(Excel.XlReferenceStyle.xlA1, missing, Excel.XlReferenceStyle.xlA1, missing, missing) == firstFind.get_Address(Excel.XlReferenceStyle.xlA1, missing, Excel.XlReferenceStyle.xlA1, missing, missing)))
                {
                    break;
                }
                currentFind.set_Value(missing, realText);

                if (CriticalSubstancesText != null &&
                    CriticalSubstancesText.Length > 0)
                {
                    // Excel's Characters are 1-based, and the codes follow the name and one space.
                    // In "Soup A, G" the name has 4 characters, so the codes start at 4 + 2 = 6
                    // and run for 4 characters.
                    int start = MealComponentName.Length + 2;
                    int count = CriticalSubstancesText.Length;
                    currentFind.get_Characters(start, count).Font.Superscript = true;
                }
                // Get the next one
                currentFind = templateRange.FindNext(currentFind);
            };
        }

        /// <summary>
        /// Works like replaceMealComponent, except that a non-empty nutrient text is appended after
        /// a line break and styled separately from the name and codes.
        /// </summary>
        public void replaceMeal(string Placeholder, string MealName, string CriticalSubstancesText, string NutrientText, Excel.Range templateRange)
        {
            string realText = MealName;
            if (CriticalSubstancesText != null &&
                CriticalSubstancesText.Length > 0)
            {
                realText += " " + CriticalSubstancesText;
            }
            if (NutrientText != null &&
                NutrientText.Length > 0)
            {
                // The "\r\n" puts the nutrients on a second line within the same cell.
                realText += "\r\n" + NutrientText;
            }
            Excel.Range firstFind = null;
            Excel.Range currentFind = null;

            currentFind = templateRange.Find(Placeholder, missing, Excel.XlFindLookIn.xlValues,
                Excel.XlLookAt.xlPart, Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlNext, false, missing, missing);

            while (currentFind != null)
            {
                // Keep track of the first range you find. 
                if (firstFind == null)
                    firstFind = currentFind;

                // If you didn't move to a new range, you are done.
                else if ((currentFind.get_Address(Excel.XlReferenceStyle.xlA1, missing, Excel.XlReferenceStyle.xlA1, missing, missing) == firstFind.get_Address(Excel.XlReferenceStyle.xlA1, missing, Excel.XlReferenceStyle.xlA1, missing, missing)))
                {
                    break;
                }
                currentFind.set_Value(missing, realText);

                if (CriticalSubstancesText != null &&
                    CriticalSubstancesText.Length > 0)
                {
                    int start = MealName.Length + 2;
                    int count = CriticalSubstancesText.Length;
                    currentFind.get_Characters(start, count).Font.Superscript = true;
                }
                if (NutrientText != null &&
                    NutrientText.Length > 0)
                {
                    // The nutrients are the last characters of the text. With 30 characters in all
                    // and a nutrient text of 20, they start at 30 - 20 + 1 = 11.
                    int start = realText.Length - NutrientText.Length + 1;
                    int count = NutrientText.Length;
                    currentFind.get_Characters(start, count).Font.Size = 8;
                    // This sets the grey to RGB 102,102,102, as the number Excel takes for a
                    // colour.
                    currentFind.get_Characters(start, count).Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(102, 102, 102));
                }
                // Get the next one
                currentFind = templateRange.FindNext(currentFind);
            };
        }
        /// <summary>
        /// Replaces only the marker inside each matching cell and keeps the text around it. Find
        /// serves only to check that the marker exists; Range.Replace then changes every matching
        /// cell in one call.
        /// </summary>
        public void replacePlaceholder(string Placeholder, string RealText, Excel.Range templateRange)
        {
            Excel.Range firstFind = null;
            Excel.Range currentFind = null;

            currentFind = templateRange.Find(Placeholder, missing, Excel.XlFindLookIn.xlValues,
                Excel.XlLookAt.xlPart, Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlNext, false, missing, missing);

            if (currentFind != null)
            {

                // Texts over 255 characters go to replaceBigPlaceholder instead, which works cell
                // by cell starting at the cell already found.
                if (RealText.Length > 255)
                {
                    this.replaceBigPlaceholder(Placeholder, RealText, currentFind, templateRange);
                    return;
                    
                }
                templateRange.Replace(Placeholder, RealText, Excel.XlLookAt.xlPart,
                missing, missing, missing, missing, missing);
            }
        }

        /// <summary>
        /// Replaces the marker inside the cell value using .NET string replacement. This keeps the
        /// text around it, starting from the cell already found. Like the Find, it ignores case.
        /// </summary>
        public void replaceBigPlaceholder(string Placeholder, string RealText, Excel.Range currentFind, Excel.Range templateRange)
        {
            // Each cell found loses its marker, so the next FindNext moves on, and the loop ends
            // when FindNext returns null.
            while (currentFind != null)
           {
                  Excel.Range newS = currentFind;
                  // Regex.Escape makes "#" and "-" literal, and the match evaluator returns
                  // RealText as it is, so a "$" in the text is not read as a substitution.
                  newS.Value = Regex.Replace((string)currentFind.Value, Regex.Escape(Placeholder), match => RealText, RegexOptions.IgnoreCase);
                  currentFind = templateRange.FindNext(currentFind);
            };

        }

    }
}
