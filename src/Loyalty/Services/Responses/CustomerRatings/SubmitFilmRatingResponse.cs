/*
 * Holds a numeric response code and a message for a film rating submission.
 */
namespace Calrevel.Connect.Loyalty.Services.Responses.CustomerRatings
{
  public class SubmitFilmRatingResponse
  {
    public int ResponseCode { get; set; }
    public string ResponseMessage { get; set; }
  }
}
