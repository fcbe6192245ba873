/*
 * Returns the films of a season pass deal that are currently showing. It resolves the deal's
 * active cinema event, fetches that event's now-showing films without a loyalty member context,
 * and keeps those equal to one of the deal's films.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Loyalty;

namespace Calrevel.Connect.Services
{
    /// <summary>
    /// Service for handling SeasonPassDeal related business logic
    /// </summary>
    public class SeasonPassDealService : ISeasonPassDealService
    {
        private readonly IMovieService _movieService;
        private readonly ICinemaEventService _cinemaEventService;

        public SeasonPassDealService(IMovieService movieService, ICinemaEventService cinemaEventService)
        {
            _movieService = movieService;
            _cinemaEventService = cinemaEventService;
        }

        public IEnumerable<ScheduledFilm> GetNowShowingFilmsForSeasonPassDeal(SeasonPassDeal seasonPassDeal)
        {
            if (seasonPassDeal == null)
            {
                throw new ArgumentNullException("seasonPassDeal");
            }

            var cinemaEvent = _cinemaEventService.GetActiveEventById(seasonPassDeal.CinemaEventCode, null);
            if (cinemaEvent == null)
            {
                // A deal whose event code has no active event fails here rather than yielding an
                // empty list.
                throw new Exception("Cinema event for season pass deal could not be found.");
            }

            var nowShowingFilms = _movieService.GetNowShowing(cinemaEvent, loyaltyMemberContext: null);
            var seasonPassFilms = seasonPassDeal.AllSeasonPassFilms;
            // Each now-showing film is compared with Equals against every film in the deal, so the
            // result keeps the now-showing order.
            var seasonPassNowShowing = nowShowingFilms.Where(scheduledFilm => seasonPassFilms.Any(f => f.Equals(scheduledFilm)));

            // ToList runs the filter once, so callers enumerating the result do not repeat the
            // comparisons.
            return seasonPassNowShowing.ToList();
        }
    }
}
