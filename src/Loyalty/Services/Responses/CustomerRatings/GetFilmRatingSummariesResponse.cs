/*
 * One summary per film the parser returned; either statistics block on a summary may be null when
 * the service sent none.
 */
using System.Collections.Generic;
using Calrevel.Connect.Loyalty.CustomerRatings;

namespace Calrevel.Connect.Loyalty.Services.Responses.CustomerRatings
{
  public class GetFilmRatingSummariesResponse
  {
    public List<FilmRatingSummary> RatingSummaries { get; set; } 
  }
}
