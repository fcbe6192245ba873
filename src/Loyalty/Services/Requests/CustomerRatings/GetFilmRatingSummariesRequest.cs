/*
 * Holds the film identifiers whose rating summaries are requested; it has no membership field.
 */
using System.Collections.Generic;

namespace Calrevel.Connect.Loyalty.Services.Requests.CustomerRatings
{
  public class GetFilmRatingSummariesRequest
  {
    public List<LoyaltyFilmIdentifier> FilmIdentifiers { get; set; }
  }
}
