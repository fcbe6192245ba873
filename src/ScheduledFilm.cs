/*
 * Represents a film scheduled at a cinema. It holds titles, ratings, synopsis, codes, sessions,
 * play-through films, booking dates and rating statistics. Each Get*Display method pairs a main
 * text with its Alt counterpart in a Translatable. Flags such as HasFutureSessions and
 * HasSessionsAvailable are stored values, not computed from Sessions. GetAttributes derives the
 * film's attributes from the attributes of its sessions.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Calrevel.Connect.Loyalty.CustomerRatings;
using Calrevel.Web.Domain;
using Calrevel.Web.Language;

namespace Calrevel.Connect
{
    [DebuggerDisplay("{ID} - {Title}")]
    public class ScheduledFilm : IIdentifiable, IScheduledFilmIdentifiable
    {
        /// <summary>
        /// Sessions, Starring, PlayThroughFilms and both statistics objects start empty, and ticket
        /// sales start allowed. FirstDaysSessions and FutureSessions are left null.
        /// </summary>
        public ScheduledFilm()
        {
            Sessions = new List<Session>();
            Starring = new List<Person>();
            CustomerRatingStatistics = new FilmRatingStatistics();
            CustomerRatingTrailerStatistics = new FilmTrailerRatingStatistics();
            PlayThroughFilms = new List<ScheduledFilm>();
            AllowTicketSales = true;
        }

        /// <summary>
        /// The setter discards its value, so ID always reflects what GetId returns for this film.
        /// </summary>
        public string ID { get { return this.GetId(); } set { } }

        public string Title { get; set; }
        public string TitleAlt { get; set; }

        public Translatable GetDisplayTitle()
        {
            return new Translatable(Title, TitleAlt);
        }
        
        public string Rating { get; set; }
        public string RatingAlt { get; set; }
        
        public Translatable GetDisplayRating()
        {
            return new Translatable(Rating, RatingAlt);
        }
        
        public string RatingDescription { get; set; }
        public string RatingDescriptionAlt { get; set; }
        
        public Translatable GetDisplayDescription()
        {
            return new Translatable(RatingDescription, RatingDescriptionAlt);
        }
        
        public string Synopsis { get; set; }
        public string SynopsisAlt { get; set; }
        
        public Translatable GetDisplaySynopsis()
        {
            return new Translatable(Synopsis, SynopsisAlt);
        }
        
        public System.DateTime? OpeningDate { get; set; }
        public int? RunTime { get; set; }
        
        public string FilmHOPK { get; set; }
        public string FilmHOCode { get; set; }
        public string ShortCode { get; set; }

        public string ScheduledFilmId { get; set; }

        public string CinemaId { get; set; }

        public string TrailerUrl { get; set; }
        
        public ICollection<Person> Starring { get; set; }
        
        public ICollection<Session> Sessions { get; set; }
        public ICollection<Session> FirstDaysSessions { get; set; }
        public ICollection<Session> FutureSessions { get; set; }

        public bool HasFutureSessions { get; set; }

        public System.Nullable<int> DisplaySequence { get; set; }

        public string TwitterTag { get; set; }

        public bool HasSalesProfileRules { get; set; }
        public bool HasSessionsAvailable { get; set; }
        public bool HasDynamicallyPricedTicketsAvailable { get; set; }
        public ICollection<ScheduledFilm> PlayThroughFilms { get; set; }
        public bool IsPlayThroughMarketingFilm { get; set; }
        public string PlayThroughParentFilmId { get; set; }
        public string PlayThroughId { get; set; }

        public FilmRatingStatistics CustomerRatingStatistics { get; set; }
        
        public FilmTrailerRatingStatistics CustomerRatingTrailerStatistics { get; set; }

        /// <summary>
        /// Returns an empty list when Sessions is null. Otherwise it flattens every session's
        /// attributes and removes duplicates using Attribute's default equality, so the result is
        /// lazy.
        /// </summary>
        public IEnumerable<Attribute> GetAttributes()
        {
            return Sessions == null ? Enumerable.Empty<Attribute>().ToList() : Sessions.SelectMany(s => s.Attributes).Distinct();
        }
        
        public bool AllowTicketSales { get; set; }

        public bool AdvertiseAdvanceBookingDate { get; set; }
        
        public System.DateTime? AdvanceBookingDate { get; set; }
        
        public System.DateTime? LoyaltyAdvanceBookingDate { get; set; }

        public string CinemaName { get; set; }

        public string CinemaNameAlt { get; set; }
    }
}
