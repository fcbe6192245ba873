/*
 * Collapses event rows, one per cinema, into one CinemaEvent per event code. The event's own
 * fields come from the first row of each group, and its cinema list comes from all of the group's
 * rows.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calrevel.Connect.Repositories.DbDataTypes
{
    internal class DbEventMapper
    {
        public static IEnumerable<CinemaEvent> MapDbEventsToCinemaEvents(IEnumerable<DbEvent> rawEvents)
        {
            var mappedEvents = new List<CinemaEvent>();
            // Events come out in the order in which each code first appears in rawEvents.
            var eventsByCode = rawEvents.GroupBy(e => e.Code);

            foreach (var eventRows in eventsByCode)
            {
                var cinemaEvent = new CinemaEvent();
                var dbEvent = eventRows.First();

                // Only the first row's status is read, so the other rows of the same event do not
                // affect it.
                switch (dbEvent.Status)
                {
                    case "A":
                        cinemaEvent.Status = CinemaEvent.EventStatus.Active;
                        break;
                    case "D":
                    // Any status other than "A", null included, maps to Deleted.
                    default:
                        cinemaEvent.Status = CinemaEvent.EventStatus.Deleted;
                        break;
                }

                cinemaEvent.Description = dbEvent.Description;
                cinemaEvent.DescriptionAlt = dbEvent.DescriptionAlt;
                cinemaEvent.ID = dbEvent.Code;
                cinemaEvent.Name = dbEvent.Name;
                cinemaEvent.NameAlt = dbEvent.NameAlt;
                cinemaEvent.StartDate = dbEvent.StartDate;
                cinemaEvent.HasSeasonPassTicketsAvailable = dbEvent.HasSeasonPassTicketsAvailable;
                // Example: rows (E1, C1), (E1, C2) and (E1, blank) give E1 the CinemaIDs C1 and
                // C2, because null or whitespace ids are dropped.
                cinemaEvent.CinemaIDs = eventRows.Where(c => !string.IsNullOrWhiteSpace(c.CinemaID)).Select(c => c.CinemaID).ToList();

                mappedEvents.Add(cinemaEvent);
            }

            return mappedEvents;
        }
    }
}
