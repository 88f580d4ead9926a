/*
 * Declares one method that loads a given year and week number.
 */
namespace DorraVex.Utils
{
    public interface ICalendarWeekLoader
    {
        void loadCalendarWeek(int year, int week);
    }
}
