/*
 * Defines calendar-day versus business-day showtime grouping and the settings choosing the default
 * grouping.
 */
namespace Calrevel.Connect.Configuration
{
    public enum ShowtimeGrouping
    {
        CalendarDay, 
        BusinessDay, 
    }

    public interface IBusinessDaySettings
    {
        int StartTimeOfDay { get; }
        ShowtimeGrouping DefaultShowtimeGrouping { get; }
    }
}
