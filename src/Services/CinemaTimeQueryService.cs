/*
 * Finds the earliest current local time among a set of cinemas. It falls back to every cinema in
 * the repository when the list is empty, and to the provider's current time when there are no
 * cinemas at all.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Web.Repository;
using Calrevel.Web.Utilities;

namespace Calrevel.Connect.Services
{
    public class CinemaTimeQueryService : ICinemaTimeQueryService
    {
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly IReadOnlyRepository<Cinema> _cinemaRepository;

        public CinemaTimeQueryService(IDateTimeProvider dateTimeProvider, IReadOnlyRepository<Cinema> cinemaRepository)
        {
            _dateTimeProvider = dateTimeProvider;
            _cinemaRepository = cinemaRepository;
        }

        public System.DateTime GetEarliestNowForCinemas(List<Cinema> cinemas)
        {
            var earliestDateTime = _dateTimeProvider.GetCurrentDateTime();

            List<Cinema> candidateCinemas = new List<Cinema>(cinemas);
            if (!candidateCinemas.Any())
            {
                candidateCinemas = _cinemaRepository.GetAll().ToList();
            }

            if (candidateCinemas.Any())
            {
                // Only one cinema per TimeZoneId is kept, since cinemas sharing a zone have the
                // same local time; with zones at 09:00 and 14:00 the result is 09:00.
                var uniqueTimeZoneCinemas = candidateCinemas.GroupBy(s => s.TimeZoneId).Select(s => s.First());

                var earliestCinemaForAnyTimeZone = uniqueTimeZoneCinemas.OrderBy(c => c.GetCurrentLocalTime(_dateTimeProvider)).First();

                earliestDateTime = earliestCinemaForAnyTimeZone.GetCurrentLocalTime(_dateTimeProvider);
            }

            return earliestDateTime;
        }
    }
}
