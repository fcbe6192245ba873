/*
 * Submits a customer's film, trailer or experience rating to the loyalty web service. Each public
 * method checks that a rating was supplied and fills one interpreter CustomerRating. It then hands
 * that object to SubmitCustomerRating, which builds the message, sends it and throws on a non-zero
 * result code. The film and trailer paths first translate the film identifier to a loyalty film
 * code, and here a missing code aborts the submission with InvalidDataException instead of being
 * skipped. Nothing is returned on success.
 */
using System;
using System.IO;
using Calrevel.Connect.Loyalty.Services.Requests.CustomerRatings;
using Calrevel.Connect.LoyaltyClient;
using Calrevel.Loyalty.Interpreter.MessageBuilders;
using Calrevel.Web;

namespace Calrevel.Connect.Loyalty.Services
{
  public class LoyaltyCustomerRatingSubmissionService : ILoyaltyCustomerRatingSubmissionService
  {
    private readonly Connect.LoyaltyClient.ILoyaltyWebServiceClient _loyaltyWebServiceClient;
    private readonly ILoyaltyFilmIdentifierTranslationService _loyaltyFilmIdentifierTranslationService;
    private readonly ILogger _logger;

    public LoyaltyCustomerRatingSubmissionService(Connect.LoyaltyClient.ILoyaltyWebServiceClient loyaltyWebServiceClient, ILoyaltyFilmIdentifierTranslationService loyaltyFilmIdentifierTranslationService, ILogger logger)
    {
      _loyaltyWebServiceClient = loyaltyWebServiceClient;
      _loyaltyFilmIdentifierTranslationService = loyaltyFilmIdentifierTranslationService;
      _logger = logger;
    }

    /// <summary>
    /// Sets Score, and sets RatingType to "FILM" regardless of input.
    /// </summary>
    public void SubmitFilmRating(SubmitFilmRatingRequest filmRatingRequest)
    {
      if (filmRatingRequest.Rating == null)
      {
        throw new InvalidDataException("Rating not supplied");
      }

      // extract the loyalty film code for the film
      var filmCode = _loyaltyFilmIdentifierTranslationService.ExtractLoyaltyFilmCode(filmRatingRequest.Rating.FilmIdentifier);
      // Logged at trace level and then thrown, so the caller sees an InvalidDataException naming
      // the identifier.
      if (string.IsNullOrWhiteSpace(filmCode))
      {
        _logger.LogTrace("SubmitFilmRating", "LoyaltyCustomerRatingSubmissionService", $"Cannot extract loyalty film code for identifier {filmRatingRequest.Rating.FilmIdentifier}");
        throw new InvalidDataException($"Film Identifier {filmRatingRequest.Rating.FilmIdentifier} does not map to valid Loyalty Film");
      }

      var customerRating = new Calrevel.Loyalty.Interpreter.DataTypes.CustomerRatings.CustomerRating
      {
        MembershipId = filmRatingRequest.MembershipId,
        FilmCode = filmCode,
        Score = filmRatingRequest.Rating.Score,
        Comment = filmRatingRequest.Rating.Comment,
        RatingType = "FILM"
      };

      SubmitCustomerRating(customerRating);

    }

    public void SubmitFilmTrailerRating(SubmitFilmTrailerRatingRequest filmRatingRequest)
    {
      if (filmRatingRequest.Rating == null)
      {
        throw new InvalidDataException("Rating not supplied");
      }

      // extract the loyalty film code for the film
      var filmCode = _loyaltyFilmIdentifierTranslationService.ExtractLoyaltyFilmCode(filmRatingRequest.Rating.FilmIdentifier);
      if (string.IsNullOrWhiteSpace(filmCode))
      {
        _logger.LogTrace("SubmitFilmTrailerRating", "LoyaltyCustomerRatingSubmissionService", $"Cannot extract loyalty film code for identifier {filmRatingRequest.Rating.FilmIdentifier}");
        throw new InvalidDataException($"Film Identifier {filmRatingRequest.Rating.FilmIdentifier} does not map to valid Loyalty Film");
      }

      // Trailer ratings carry a Liked flag instead of a Score, with RatingType fixed to "TRAILER".
      var customerRating = new Calrevel.Loyalty.Interpreter.DataTypes.CustomerRatings.CustomerRating
      {
        MembershipId = filmRatingRequest.MembershipId,
        FilmCode = filmCode,
        Liked = filmRatingRequest.Rating.Liked,
        Comment = filmRatingRequest.Rating.Comment,
        RatingType = "TRAILER"
      };

      SubmitCustomerRating(customerRating);
    }

    /// <summary>
    /// No film code is involved; the rating type comes from the caller, and the cinema id and
    /// session time identify what is being rated.
    /// </summary>
    public void SubmitExperienceRating(SubmitExperienceRatingRequest experienceRatingRequest)
    {
      if (experienceRatingRequest.Rating == null)
      {
        throw new InvalidDataException("Rating not supplied");
      }

      var customerRating = new Calrevel.Loyalty.Interpreter.DataTypes.CustomerRatings.CustomerRating
      {
        MembershipId = experienceRatingRequest.MembershipId,
        LoyaltyCinemaId = experienceRatingRequest.Rating.LoyaltyCinemaId,
        Comment = experienceRatingRequest.Rating.Comment,
        Score = experienceRatingRequest.Rating.Score,
        RatingType = experienceRatingRequest.Rating.RatingType,
        CalrevelTransactionNumber = experienceRatingRequest.Rating.CinemaTransactionNumber.ToString(),
        SessionTime = experienceRatingRequest.Rating.SessionTime
      };

      SubmitCustomerRating(customerRating);
    }

    /// <summary>
    /// Common send step for all three submission kinds. On failure the message names the rating
    /// type and uses ResultDescription, not the user-friendly description the query service
    /// reports.
    /// </summary>
    private void SubmitCustomerRating(Calrevel.Loyalty.Interpreter.DataTypes.CustomerRatings.CustomerRating customerRating)
    {
      var builder = new SubmitCustomerRatingMessageBuilder();
      var loyaltyRequestMessage = builder.Build(customerRating);
      var loyaltyResponse = _loyaltyWebServiceClient.ExecuteLoyaltyRequest(new LoyaltyWebServiceClientRequest { LoyaltyRequestMessage = loyaltyRequestMessage });

      if (loyaltyResponse.LoyaltyResultCode != 0)
      {
        throw new Exception($"Loyalty Submit Rating ({customerRating.RatingType}) failed with response code {loyaltyResponse.LoyaltyResultCode}: {loyaltyResponse.ResultDescription}");
      }
    }
  }
}
