namespace Calrevel.Connect.Loyalty.CustomerRatings
{
    /// <summary>
    /// Film and trailer rating statistics gathered for one film.
    /// </summary>
    public class FilmRatingSummary
    {
        /// <summary>
        /// The film these stats relate to
        /// </summary>
        public LoyaltyFilmIdentifier FilmIdentifier { get; set; }

        /// <summary>
        /// Stats about "Film" ratings
        /// </summary>
        public FilmRatingStatistics FilmRatingStatistics { get; set; }

        /// <summary>
        /// Stats about the trailer ratings
        /// </summary>
        public FilmTrailerRatingStatistics FilmTrailerRatingStatistics { get; set; }
    }
}
