/*
 * Counts trailer ratings in total and how many of them were liked.
 */
namespace Calrevel.Connect.Loyalty.CustomerRatings
{
    public class FilmTrailerRatingStatistics
    {
        public int RatingCount { get; set; }
        public int RatingCountLiked { get; set; }
    }
}
