/*
 * Rating settings: a flag for showing averages, plus per-rating-type checks for scores, comments,
 * or any rating across several types.
 */
using System.Collections.Generic;

namespace Calrevel.Connect.Configuration
{
    public interface ILoyaltyCustomerRatingSettings
    {
        bool DisplayAverageCustomerRatings { get; }

        bool AreAnyRatingsEnabledForRatingTypes(IEnumerable<string> ratingTypes);

        bool AreScoresEnabledForRatingType(string ratingType);

        bool AreCommentsEnabledForRatingType(string ratingType);
    }
}
