using DorraVex.Utils;
using DorraVexBusinessObjects.Persistence;
using Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace DorraVex.ImportExport
{
    /// <summary>
    /// Holds the week, meal type and nutrient flag that a word-processor export of one week's dish
    /// plan needs; the constructor only stores them.
    /// </summary>
    class DishplanWordExport
    {
        private PersistenceManager pm;
        private CalendarWeek CurrentWeek;
        private int CurrentMealTypeId;
        private bool showNutrientValues;

        public DishplanWordExport(PersistenceManager pm, int year, int week, int CurrentMealTypeId, bool showNutrientValues)
        {
            this.pm = pm;
            // Year and week are turned into a CalendarWeek once here, so later code never works
            // from the raw numbers.
            this.CurrentWeek = new CalendarWeek(year, week);
            this.CurrentMealTypeId = CurrentMealTypeId;
            this.showNutrientValues = showNutrientValues;
        }
    }
}
