using System;
using DorraVexBusinessObjects.Persistence;
using DorraVexBusinessObjects.Objects;
using Excel = Microsoft.Office.Interop.Excel;

namespace DorraVex.ImportExport
{
    /// <summary>
    /// Fills an Excel template for one calendar week and meal type by replacing '#...#'
    /// placeholders in a given range. Placeholders for meals and components that get no data are
    /// cleared, so no raw markers are left in the sheet.
    /// </summary>
    class DishplanExcelTemplateExport
    {
        private PersistenceManager pm;
        private DorraVex.Utils.CalendarWeek CurrentWeek;
        private int CurrentMealTypeId;
        private bool showNutrientValues;
        private string templateFileName;
        object missing = System.Reflection.Missing.Value;

        /// <summary>
        /// These limits must cover the highest meal and component numbers used in the template.
        /// Placeholders with a higher number are never cleared.
        /// </summary>
        private static int MAX_MEALS_FOR_EXPORT = 8;
        private static int MAX_MEAL_COMPONENTS_FOR_EXPORT = 12;

        public DishplanExcelTemplateExport(PersistenceManager pm, string templateFileName, int year, int week, int CurrentMealTypeId, bool showNutrientValues)
        {
            this.pm = pm;
            this.templateFileName = templateFileName;
            this.CurrentWeek = new Utils.CalendarWeek(year, week);
            this.CurrentMealTypeId = CurrentMealTypeId;
            this.showNutrientValues = showNutrientValues;
        }

        /// <summary>
        /// Clears every meal slot 1..MAX_MEALS_FOR_EXPORT for each weekday. That is 8 x 7 = 56
        /// calls, each running several Find/Replace passes over the range.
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
        /// Clears every placeholder of one meal slot, for example "MEAL-3-WED". Because each marker
        /// ends in '#', "#MEAL-3-WED#" is not a substring of "#MEAL-3-WED-NAME#". The partial-match
        /// search therefore touches only the intended marker.
        /// </summary>
        private void cleanMealPlaceholders(string PlaceholderMealPart, Excel.Range templateRange)
        {
            string emptyString = "";

            string placeholder = "#" + PlaceholderMealPart + "#";
            // This goes through replaceMeal rather than replacePlaceholder. With null substance
            // and nutrient text it writes an empty value into each matching cell.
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
        /// Clears component markers 1..MAX_MEAL_COMPONENTS_FOR_EXPORT of one meal. "-COMP-1#" does
        /// not match inside "-COMP-10#" because of the closing '#'.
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
        /// Writes the component name, plus any substance codes, into every cell containing the
        /// placeholder. The whole cell value is replaced, not just the marker, and the codes are
        /// set in superscript.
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

            // A partial match (xlPart) finds the placeholder anywhere inside a cell's text. The
            // search is not case-sensitive.
            currentFind = templateRange.Find(Placeholder, missing, Excel.XlFindLookIn.xlValues,
                Excel.XlLookAt.xlPart, Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlNext, false, missing, missing);

            // FindNext wraps around to the start of the range. The loop stops once the address
            // repeats the first hit, otherwise it would never end.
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
                    // Excel character positions are 1-based, and the +2 skips the joining space.
                    // For example, "Soup" (4 chars) with codes "1,3" gives "Soup 1,3": start 6,
                    // count 3.
                    int start = MealComponentName.Length + 2;
                    int count = CriticalSubstancesText.Length;
                    currentFind.get_Characters(start, count).Font.Superscript = true;
                }
                // Get the next one
                currentFind = templateRange.FindNext(currentFind);
            };
        }

        /// <summary>
        /// Like replaceMealComponent, but nutrient text can also go on a new line, in 8pt grey. The
        /// cell value is overwritten as a whole.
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
                // The nutrient text is placed after a CRLF so it shows on its own line in the
                // cell.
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
                    // The nutrient text always sits at the end of realText. For example, realText
                    // of length 20 with 8 nutrient chars gives start 13 (1-based), count 8.
                    int start = realText.Length - NutrientText.Length + 1;
                    int count = NutrientText.Length;
                    currentFind.get_Characters(start, count).Font.Size = 8;
                    // This sets the grey to RGB 102,102,102. The Interop Font.Color takes this
                    // value through COM.
                    currentFind.get_Characters(start, count).Font.Color = System.Drawing.Color.FromArgb(102, 102, 102);
                }
                // Get the next one
                currentFind = templateRange.FindNext(currentFind);
            };
        }
        /// <summary>
        /// Replaces only the marker text inside each cell, keeping any surrounding text. The
        /// initial Find only checks whether the marker occurs at all.
        /// </summary>
        public void replacePlaceholder(string Placeholder, string RealText, Excel.Range templateRange)
        {
            Excel.Range firstFind = null;
            Excel.Range currentFind = null;

            currentFind = templateRange.Find(Placeholder, missing, Excel.XlFindLookIn.xlValues,
                Excel.XlLookAt.xlPart, Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlNext, false, missing, missing);

            if (currentFind != null)
            {

                // Replacement texts longer than 255 characters are not passed to Range.Replace.
                // They go through per-cell string replacement instead.
                if (RealText.Length > 255)
                {
                    this.replaceBigPlaceholder(Placeholder, RealText, currentFind, templateRange);
                    return;
                    
                }
                // Range.Replace handles every occurrence in the range in one call, so no Find loop
                // is needed here.
                templateRange.Replace(Placeholder, RealText, Excel.XlLookAt.xlPart,
                missing, missing, missing, missing, missing);
            }
        }

        /// <summary>
        /// Replaces the marker inside the cell value using .NET string replacement. This keeps the
        /// text around it, starting from the cell already found.
        /// </summary>
        public void replaceBigPlaceholder(string Placeholder, string RealText, Excel.Range currentFind, Excel.Range templateRange)
        {
            while (currentFind != null)
           {
                  Excel.Range newS = currentFind;
                  newS.Value = currentFind.Value.Replace(Placeholder, RealText);
                  currentFind = templateRange.FindNext(currentFind);
            };

        }

    }
}
