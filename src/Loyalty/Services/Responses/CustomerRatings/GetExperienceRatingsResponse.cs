/*
 * Experience ratings parsed from the reply, each completed with cinema, transaction and session
 * values from the request.
 */
using System.Collections.Generic;
using Calrevel.Connect.Loyalty.CustomerRatings;

namespace Calrevel.Connect.Loyalty.Services.Responses.CustomerRatings
{
  public class GetExperienceRatingsResponse
  {
    public List<ExperienceRating> Ratings { get; set; } 
  }
}
