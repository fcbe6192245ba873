/*
 * Holds a member's film and trailer ratings. The constructor starts both lists empty, so the early
 * returns in GetRatings yield empty lists rather than null, and callers can enumerate them without
 * checking.
 */
using System.Collections.Generic;

namespace Calrevel.Connect.Loyalty.Services.Responses.CustomerRatings
{
  public class GetRatingsResponse
  {
    public GetRatingsResponse()
    {
      FilmRatings = new List<Loyalty.CustomerRatings.FilmRating>();
      FilmTrailerRatings = new List<Loyalty.CustomerRatings.FilmTrailerRating>();
    }
    public List<Loyalty.CustomerRatings.FilmRating> FilmRatings { get; set; }

    public List<Loyalty.CustomerRatings.FilmTrailerRating> FilmTrailerRatings { get; set; }
  }
}
