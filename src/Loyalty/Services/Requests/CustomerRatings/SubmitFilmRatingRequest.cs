/*
 * Wraps one film rating and its member; submission throws InvalidDataException if Rating is null
 * or its identifier yields no film code.
 */
using Calrevel.Connect.Loyalty.CustomerRatings;

namespace Calrevel.Connect.Loyalty.Services.Requests.CustomerRatings
{
  public class SubmitFilmRatingRequest
  {
    public string MembershipId { get; set; }

    public FilmRating Rating { get; set; }

    public string IetfLanguageCode { get; set; }
  }
}
