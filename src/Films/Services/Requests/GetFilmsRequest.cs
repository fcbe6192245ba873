using System.Collections.Generic;
using Calrevel.Connect.Loyalty;

namespace Calrevel.Connect.Films.Services.Requests
{
    public class GetFilmsRequest
    {
        public ILoyaltyMemberContext LoyaltyMemberContext { get; set; }

        public IEnumerable<string> CinemaIds { get; set; }

        public string SalesChannel { get; set; }

        public bool IncludeCurrentFilmsOnly { get; set; }

        /// <summary>
        /// Indicates if the film should load the unique advance booking dates for each film
        /// </summary>
        public bool LoadAdvanceBookingDates { get; set; }

        /// <summary>
        /// Indicates if the films should load the attributes for each film
        /// </summary>
        public bool LoadAttributes { get; set; }

        /// <summary>
        /// Indicates if the films should load the unique cinema IDs that each film is shown at
        /// </summary>
        public bool LoadCinemaIds { get; set; }

        /// <summary>
        /// Indicates if the films should load the genres for each film
        /// </summary>
        public bool LoadGenres { get; set; }

        /// <summary>
        /// Indicates if the films should load the people for each film
        /// </summary>
        public bool LoadPeople { get; set; }

        /// <summary>
        /// True when dates, attributes or cinema ids are requested. Genres and people do not need
        /// session data.
        /// </summary>
        internal bool LoadFilmSessionData 
        {
            get
            {
                return LoadAdvanceBookingDates || LoadAttributes || LoadCinemaIds;
            }
        }
    }
}
