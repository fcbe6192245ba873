namespace Calrevel.Connect.Loyalty.CustomerRatings
{
    /// <summary>
    /// A member's score and comment for one film.
    /// </summary>
    public class FilmRating
    {
        /// <summary>
        /// The film that is being rated.
        /// </summary>
        public LoyaltyFilmIdentifier FilmIdentifier { get; set; }

        /// <summary>
        /// Null when no score was given.
        /// </summary>
        public int? Score { get; set; }
        public string Comment { get; set; }

    }
}
