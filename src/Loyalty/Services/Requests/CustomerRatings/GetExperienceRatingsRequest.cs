/*
 * Carries the keys GetExperienceRatings sends to the loyalty service; the cinema, transaction and
 * session values are also copied onto every returned rating.
 */
using System;
using System.Collections.Generic;

namespace Calrevel.Connect.Loyalty.Services.Requests.CustomerRatings
{
  public class GetExperienceRatingsRequest
  {
    public string MembershipId { get; set; }

    public int LoyaltyCinemaId { get; set; }

    public int CinemaTransactionNumber { get; set; }

    public DateTime SessionTime { get; set; }

    public List<string> RatingTypes { get; set; }

    public string IetfLanguageCode { get; set; }
  }
}
