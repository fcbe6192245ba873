/*
 * Maps date-times to business dates, where a business day begins StartTimeOfDay hours after
 * midnight. It also picks the date under which a session's showtime is grouped.
 */
using System;
using Calrevel.Connect.Configuration;

namespace Calrevel.Connect.Services
{
    public class BusinessDayService : IBusinessDayService
    {
        private readonly IBusinessDaySettings _businessDaySettings;

        public BusinessDayService(IBusinessDaySettings businessDaySettings)
        {
            _businessDaySettings = businessDaySettings;
        }

        public DateTime GetBusinessDate(DateTime dateTime)
        {
            // With StartTimeOfDay set to 6, 02:30 shifts to 20:30 the day before, so it belongs to
            // the previous business date; 07:00 stays on its own date.
            return dateTime.AddHours(-_businessDaySettings.StartTimeOfDay).Date;
        }

        public DateTime GetShowtimeDate(Session session)
        {
            if (session == null) throw new ArgumentNullException("session");

            if (_businessDaySettings.DefaultShowtimeGrouping == ShowtimeGrouping.BusinessDay)
            {
                return GetBusinessDate(session.Showtime);
            }

            return session.Showtime.Date;
        }
    }
}
