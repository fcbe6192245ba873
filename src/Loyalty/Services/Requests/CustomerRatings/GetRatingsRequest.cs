/*
 * Input for GetRatings: a member, the films to look up, and a language code passed to the builder.
 */
using System.Collections.Generic;

namespace Calrevel.Connect.Loyalty.Services.Requests.CustomerRatings
{
  public class GetRatingsRequest
  {
    public string MembershipId { get; set; }
    public List<LoyaltyFilmIdentifier> FilmIdentifiers { get; set; }

    public string IetfLanguageCode { get; set; }
  }
}
