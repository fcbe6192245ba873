/*
 * Holds one experience rating: loyalty cinema and transaction numbers, an optional score, comment
 * and session time, and a rating type.
 */
using System;

namespace Calrevel.Connect.Loyalty.CustomerRatings
{
    public class ExperienceRating
    {
        public Int32 LoyaltyCinemaId { get; set; }
        public Int32 CinemaTransactionNumber { get; set; }
        public Int32? Score { get; set; }
        public String Comment { get; set; }
        public DateTime? SessionTime { get; set; }
        public String RatingType { get; set; }
    }
}
