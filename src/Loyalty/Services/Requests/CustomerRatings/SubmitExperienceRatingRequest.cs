/*
 * Wraps one experience rating and its member; a null Rating makes the submission throw
 * InvalidDataException.
 */
using Calrevel.Connect.Loyalty.CustomerRatings;

namespace Calrevel.Connect.Loyalty.Services.Requests.CustomerRatings
{
  public class SubmitExperienceRatingRequest
  {
    public string MembershipId { get; set; }

    public ExperienceRating Rating { get; set; }

    public string IetfLanguageCode { get; set; }
  }
}
