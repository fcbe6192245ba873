/*
 * Film rating aggregate: a rating count and an average score that may be absent.
 */
namespace Calrevel.Connect.Loyalty.CustomerRatings
{
    public class FilmRatingStatistics
    {
        public int RatingCount { get; set; }
        public decimal? AverageScore { get; set; }
    }
}
