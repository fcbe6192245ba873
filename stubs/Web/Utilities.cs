// Replacement for the maker's web framework (Calrevel.Web.Utilities): the clock and date helpers.
using System;

namespace Calrevel.Web.Utilities
{
    public interface IDateTimeProvider
    {
        DateTime GetCurrentDateTime();
        DateTime GetCurrentUTCDateTime();
    }

    public class DateTimeProvider : IDateTimeProvider
    {
        public DateTime GetCurrentDateTime()
        {
            return DateTime.Now;
        }

        public DateTime GetCurrentUTCDateTime()
        {
            return DateTime.UtcNow;
        }
    }

    public static class DateTimeExtensions
    {
        public static DateTime StartOfMonth(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1, 0, 0, 0, date.Kind);
        }
    }
}
