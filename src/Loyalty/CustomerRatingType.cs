/*
 * Holds one customer rating category with its active, score-allowed and comment-allowed flags.
 */
using Calrevel.Web.Domain;

namespace Calrevel.Connect.Loyalty
{
    public class CustomerRatingType : IIdentifiable
    {
        public string ID { get; set; }

        public string RatingType { get; set; }
        public bool IsActive { get; set; }
        public bool AllowScoreRating { get; set; }
        public bool AllowComment { get; set; }
    }
}
