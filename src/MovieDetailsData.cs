/*
 * Holds the display details for one film: titles, ratings, synopsis, cast, directors, trailer and
 * site links, codes, and customer rating statistics, along with a sequence of ScheduledFilm
 * entries. Each pair such as Title and TitleAlt holds a main text and an alternative text side by
 * side.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Loyalty.CustomerRatings;

namespace Calrevel.Connect
{
    public class MovieDetailsData
    {
        public MovieDetailsData()
        {
            // Collections and statistics start out empty rather than null. A caller can enumerate
            // Movies, Starring or Directors and read either statistics object before anything is
            // assigned. The public setters can still replace any of them, including with null.
            Movies = Enumerable.Empty<ScheduledFilm>();
            Starring = new List<Person>();
            Directors = new List<Person>();
            CustomerRatingStatistics = new FilmRatingStatistics();
            CustomerRatingTrailerStatistics = new FilmTrailerRatingStatistics();
        }

        public IEnumerable<ScheduledFilm> Movies { get; set; }
        public ICollection<Person> Starring { get; set; }
        public ICollection<Person> Directors { get; set; }

        public string Synopsis { get; set; }
        public string SynopsisAlt { get; set; }
        public string TrailerUrl { get; set; }
        public System.DateTime? OpeningDate { get; set; }
        public string Rating { get; set; }
        public string RatingAlt { get; set; }
        public string Title { get; set; }
        public string TitleAlt { get; set; }
        public int? RunTime { get; set; }
        public string MovieId { get; set; }
        public string FilmSiteUrl { get; set; }
        public string Genre { get; set; }
        public string RatingDescription { get; set; }
        public string RatingDescriptionAlt { get; set; }
        public bool IsComingSoon { get; set; }
        public string TwitterTag { get; set; }
        public string FilmHopk { get; set; }
        public string FilmHoCode { get; set; }
        public string FilmId { get; set; }
        public FilmRatingStatistics CustomerRatingStatistics { get; set; }
        public FilmTrailerRatingStatistics CustomerRatingTrailerStatistics { get; set; }
    }
}
