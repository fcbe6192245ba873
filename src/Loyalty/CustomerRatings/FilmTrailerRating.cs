namespace Calrevel.Connect.Loyalty.CustomerRatings
{
    /// <summary>
    /// A member's liked or not liked rating for a film trailer.
    /// </summary>
    public class FilmTrailerRating
    {
        /// <summary>
        /// The film that is being rated.
        /// </summary>
        public LoyaltyFilmIdentifier FilmIdentifier { get; set; }

        /// <summary>
        /// Factually - we are rating a trailer as to whether it was liked or not
        /// </summary>
        public bool? Liked { get; set; }
        /// <summary>
        /// Free text alongside the like flag.
        /// </summary>
        public string Comment { get; set; }

    }
}
