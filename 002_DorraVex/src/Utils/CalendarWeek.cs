using System;

namespace DorraVex.Utils
{
    /// <summary>
    /// Kalenderwoche nach ISO 8601 / DIN 1355: Woche 1 ist die Woche mit dem ersten Donnerstag
    /// des Jahres, die Woche beginnt am Montag.
    /// </summary>
    public class CalendarWeek
    {
        public int Year { get; set; }
        public int Week { get; set; }

        public CalendarWeek(int year, int week)
        {
            Year = year;
            Week = week;
        }

        /// <summary>
        /// The week and week year of a date. The Thursday of its week decides both, so 29
        /// December 2014 is week 1 of 2015 and 1 January 2016 is week 53 of 2015.
        /// </summary>
        public static CalendarWeek GetCalendarWeek2(DateTime date)
        {
            DateTime thursday = date.Date.AddDays(3 - daysSinceMonday(date));
            return new CalendarWeek(thursday.Year, (thursday.DayOfYear - 1) / 7 + 1);
        }

        /// <summary>
        /// The Monday of the given week. Week 0 and one past the last week are counted on from
        /// week 1, so they give the Monday of the neighbouring year's last or first week.
        /// </summary>
        public static DateTime GetMondayOfWeekDate(int week, int year)
        {
            // 4 January always lies in week 1.
            DateTime january4 = new DateTime(year, 1, 4);
            DateTime mondayOfWeek1 = january4.AddDays(-daysSinceMonday(january4));
            return mondayOfWeek1.AddDays(7 * (week - 1));
        }

        private static int daysSinceMonday(DateTime date)
        {
            return ((int)date.DayOfWeek + 6) % 7;
        }
    }
}
