using System;
using DorraVex.Utils;
using Xunit;

namespace DorraVex.Tests
{
    /// <summary>
    /// Week navigation of the dish plan and its print: week 0 and one past the last week
    /// are asked for, and GetCalendarWeek2 normalizes them into the neighbouring year.
    /// </summary>
    public class CalendarWeekTests
    {
        private static void AssertWeek(int year, int week, CalendarWeek actual)
        {
            Assert.Equal(year, actual.Year);
            Assert.Equal(week, actual.Week);
        }

        [Fact]
        public void WeeksAtTheTurnOfTheYearFollowIso8601()
        {
            // 1 January 2015 is a Thursday: its week is week 1 of 2015, the first Monday week 2.
            AssertWeek(2015, 1, CalendarWeek.GetCalendarWeek2(new DateTime(2014, 12, 29)));
            AssertWeek(2015, 2, CalendarWeek.GetCalendarWeek2(new DateTime(2015, 1, 5)));
            // 2015 has 53 weeks; 1 January 2016, a Friday, still belongs to its last one.
            AssertWeek(2015, 53, CalendarWeek.GetCalendarWeek2(new DateTime(2016, 1, 1)));

            // Back from week 1 of 2015 and forward from week 53, as DishplanPrintPopupWindow does.
            DateTime monday = CalendarWeek.GetMondayOfWeekDate(0, 2015);
            Assert.Equal(new DateTime(2014, 12, 22), monday);
            AssertWeek(2014, 52, CalendarWeek.GetCalendarWeek2(monday));
            monday = CalendarWeek.GetMondayOfWeekDate(54, 2015);
            Assert.Equal(new DateTime(2016, 1, 4), monday);
            AssertWeek(2016, 1, CalendarWeek.GetCalendarWeek2(monday));
        }
    }
}
