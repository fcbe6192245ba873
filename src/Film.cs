/*
 * Holds one film's catalogue data: titles, ratings and synopses in a base form, an alternate form
 * and per-language translations, plus people, genre, cinema links and customer rating statistics.
 * The constructor creates both statistics objects up front, so a freshly built film never reports
 * them as null. The three translation properties pair each base text with its alternate and its
 * translation collection. TwitterTag falls back to the title when no tag is stored.
 */
using System;
using System.Collections.Generic;
using Calrevel.Connect.Loyalty.CustomerRatings;
using Calrevel.Web.Domain;
using Calrevel.Web.Language;

namespace Calrevel.Connect
{
    public class Film : IIdentifiable
    {
        private string _twitterTag;

        /// <summary>
        /// Both statistics objects start out empty here, so code reading ratings on a new film does
        /// not have to check for null; a setter can still replace them later, including with null.
        /// </summary>
        public Film ()
        {
            CustomerRatingStatistics = new FilmRatingStatistics();
            CustomerRatingTrailerStatistics = new FilmTrailerRatingStatistics();
        }

        public string ID { get; set; }
        public string Title { get; set; }
        public string Rating { get; set; }
        public string RatingDescription { get; set; }
        public string Synopsis { get; set; }
        public string ShortSynopsis { get; set; }
        public string HOFilmCode { get; set; } 
        public string CorporateFilmId { get; set; }
        public int? RunTime { get; set; }
        public DateTime? OpeningDate { get; set; }
        public string TrailerUrl { get; set; }
        public bool IsComingSoon { get; set; }
        public string ShortCode { get; set; }
        public bool IsScheduledAtCinema { get; set; }

        public string TitleAlt { get; set; }
        public string RatingAlt { get; set; }
        public string RatingDescriptionAlt { get; set; }
        public string SynopsisAlt { get; set; }
        public string ShortSynopsisAlt { get; set; }
        
        public IEnumerable<FilmPersonLink> People { get; set; }

        public string WebsiteUrl { get; set; }
        public string GenreId { get; set; }
        public FilmGenre Genre { get; set; }

        public string TwitterTag
        {
            // An unset or empty tag yields Title instead, e.g. tag "" and Title "Heat" gives
            // "Heat"; if both are unset the result is null.
            get { return !String.IsNullOrEmpty(_twitterTag) ? _twitterTag : Title; }
            set { _twitterTag = value; }
        }

        public ICollection<Calrevel.Web.Language.Translation> TitleTranslations { get; set; }
        public ICollection<Calrevel.Web.Language.Translation> SynopsisTranslations { get; set; }
        public ICollection<Calrevel.Web.Language.Translation> RatingDescriptionTranslations { get; set; }

        public FilmRatingStatistics CustomerRatingStatistics { get; set; }
        public FilmTrailerRatingStatistics CustomerRatingTrailerStatistics { get; set; }

        /// <summary>
        /// Each read builds a new Translatable from the current Synopsis, SynopsisAlt and
        /// SynopsisTranslations, so later changes to those properties show up on the next read.
        /// </summary>
        public Translatable SynopsisTranslation
        {
            get { return new Translatable(Synopsis, SynopsisAlt, SynopsisTranslations); }
        }

        public Translatable TitleTranslation
        {
            get { return new Translatable(Title, TitleAlt, TitleTranslations); }
        }

        public Translatable RatingDescriptionTranslation
        {
            get
            {
                return new Translatable(RatingDescription, RatingDescriptionAlt, RatingDescriptionTranslations);
            }
        }

        public string FilmWebId { get; set; }

        public string Hopk { get; set; }

        // The movies display sequence (we allow this to be null even though it should never be)
        public int? DisplaySequence { get; set; }

        public DateTime? AdvanceBookingDate { get; set; }

        public CinemaAttributeLink[] CinemaAttributeLinks { get; set; }
        public IEnumerable<string> CinemaIds { get; set; }

        /// <summary>
        /// Pairs one cinema ID with the short names of the attributes linked to this film at that
        /// cinema.
        /// </summary>
        public class CinemaAttributeLink
        {
            public string CinemaId { get; set; }
            public string[] AttributeShortNames { get; set; }
        }
    }
}
