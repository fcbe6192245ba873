/*
 * Fetches a customer's film, trailer and experience ratings, and per-film rating summaries, from
 * the loyalty web service. Each public method builds a request message with an interpreter builder
 * and sends it through the shared web-service client. It throws if the result code is non-zero,
 * then parses the response XML and maps the parsed items into connect-side rating types. Film
 * identifiers go through the translation service twice: they become loyalty film codes before
 * sending, and the codes in the reply become identifiers again. Identifiers that yield no code are
 * logged at trace level and skipped rather than failing the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Loyalty.Services;
using Calrevel.Connect.Loyalty.Services.Requests.CustomerRatings;
using Calrevel.Connect.Loyalty.Services.Responses.CustomerRatings;
using Calrevel.Connect.LoyaltyClient;
using Calrevel.Loyalty.Interpreter.MessageBuilders;
using Calrevel.Loyalty.Interpreter.MessageParsers.CustomerRatings;
using Calrevel.Web;

namespace Calrevel.Connect.Loyalty.Services
{
  public class LoyaltyCustomerRatingQueryService : ILoyaltyCustomerRatingQueryService
  {
    /// <summary>
    /// Shared by all three queries to send built messages and receive the result code and response
    /// XML.
    /// </summary>
    private readonly Connect.LoyaltyClient.ILoyaltyWebServiceClient _loyaltyWebServiceClient;
    /// <summary>
    /// Used in both directions: identifier to film code when building requests, and film code back
    /// to identifier when mapping replies.
    /// </summary>
    private readonly ILoyaltyFilmIdentifierTranslationService _loyaltyFilmIdentifierTranslationService;
    private readonly ILogger _logger;

    public LoyaltyCustomerRatingQueryService(Connect.LoyaltyClient.ILoyaltyWebServiceClient loyaltyWebServiceClient, ILoyaltyFilmIdentifierTranslationService loyaltyFilmIdentifierTranslationService, ILogger logger)
    {
      _loyaltyWebServiceClient = loyaltyWebServiceClient;
      _loyaltyFilmIdentifierTranslationService = loyaltyFilmIdentifierTranslationService;
      _logger = logger;
    }

    /// <summary>
    /// Returns empty FilmRatings and FilmTrailerRatings lists, never null, when no identifiers are
    /// given or none translate, because the response constructor creates both lists and the service
    /// is then not called.
    /// </summary>
    public GetRatingsResponse GetRatings(GetRatingsRequest request)
    {
      var response = new GetRatingsResponse();
      // If no FilmIdentifiers are supplied return an empty response
      if (request.FilmIdentifiers == null || !request.FilmIdentifiers.Any())
      {
        return response;
      }

      // extract the loyalty film codes for the each film
      var loyaltyFilmCodes = new List<string>();
      // Order is kept and duplicates are not removed, so two identifiers that yield the same code
      // send that code twice.
      foreach (var filmIdentifier in request.FilmIdentifiers)
      {
        var filmCode = _loyaltyFilmIdentifierTranslationService.ExtractLoyaltyFilmCode(filmIdentifier);
        if (string.IsNullOrWhiteSpace(filmCode))
        {
          _logger.LogTrace("GetRatings", "LoyaltyCustomerRatingQueryService", $"Cannot extract loyalty film code for identifier {filmIdentifier}");
          continue;
        }

        loyaltyFilmCodes.Add(filmCode);
      }

      // If no loyalty film codes are available return an empty response.
      if (!loyaltyFilmCodes.Any())
      {
        return response;
      }

      var customerRatingsBuilder = new ReturnCustomerRatingsBuilder();
      // The rating-type list holds one element, "FILM|TRAILER", not two separate entries, which is
      // why one call returns both film and trailer ratings.
      var loyaltyRequestMessage = customerRatingsBuilder.Build(request.MembershipId, loyaltyFilmCodes, new List<string> { string.Join("|", "FILM", "TRAILER") }, request.IetfLanguageCode);

      var loyaltyResponse = _loyaltyWebServiceClient.ExecuteLoyaltyRequest(new LoyaltyWebServiceClientRequest { LoyaltyRequestMessage = loyaltyRequestMessage });

      // Any code other than zero is a failure; the generic Exception carries the code and the
      // user-friendly description.
      if (loyaltyResponse.LoyaltyResultCode != 0)
      {
        throw new Exception($"Failed to return customer ratings from loyalty {loyaltyResponse.LoyaltyResultCode}: {loyaltyResponse.UserFriendlyResultDescription}");
      }

      // One parser over the same XML feeds both the film and the trailer lists.
      var ratingsParser = new RatingsParser(loyaltyResponse.LoyaltyResponseXml);
      response.FilmRatings = ratingsParser.GetFilmRatings().Select(
        s => new CustomerRatings.FilmRating
        {
          Score = s.Score,
          Comment = s.Comment,
          FilmIdentifier = _loyaltyFilmIdentifierTranslationService.CreateLoyaltyFilmIdentifier(s.FilmCode)
        }).ToList();

      response.FilmTrailerRatings = ratingsParser.GetFilmTrailerRatings().Select(
        s => new CustomerRatings.FilmTrailerRating
        {
          Liked = s.Liked,
          Comment = s.Comment,
          FilmIdentifier = _loyaltyFilmIdentifierTranslationService.CreateLoyaltyFilmIdentifier(s.FilmCode)
        }).ToList();

      return response;
    }

    /// <summary>
    /// Unlike GetRatings there is no early return: if no identifier translates, the builder gets an
    /// empty code list and the service is still called. The message carries only film codes and
    /// rating types, with no membership or language.
    /// </summary>
    public GetFilmRatingSummariesResponse GetFilmRatingSummaries(GetFilmRatingSummariesRequest request)
    {
      // extract the loyalty film codes for the each film
      var loyaltyFilmCodes = new List<string>();
      foreach (var filmIdentifier in request.FilmIdentifiers)
      {
        var filmCode = _loyaltyFilmIdentifierTranslationService.ExtractLoyaltyFilmCode(filmIdentifier);
        if (string.IsNullOrWhiteSpace(filmCode))
        {
          _logger.LogTrace("GetFilmRatingSummaries", "LoyaltyCustomerRatingQueryService", $"Cannot extract loyalty film code for identifier {filmIdentifier}");
          continue;
        }

        loyaltyFilmCodes.Add(filmCode);
      }
      var customerRatingsBuilder = new ReturnAverageCustomerRatingsBuilder();
      var loyaltyRequestMessage = customerRatingsBuilder.Build(loyaltyFilmCodes, new List<string> { string.Join("|", "FILM", "TRAILER") });

      var loyaltyResponse = _loyaltyWebServiceClient.ExecuteLoyaltyRequest(new LoyaltyWebServiceClientRequest { LoyaltyRequestMessage = loyaltyRequestMessage });

      if (loyaltyResponse.LoyaltyResultCode != 0)
      {
        throw new Exception($"Failed to return average customer ratings from loyalty {loyaltyResponse.LoyaltyResultCode}: {loyaltyResponse.UserFriendlyResultDescription}");
      }

      var filmRatingSummariesParser = new FilmRatingSummariesParser(loyaltyResponse.LoyaltyResponseXml);
      var response = new GetFilmRatingSummariesResponse
      {
        RatingSummaries = filmRatingSummariesParser.GetFilmRatingSummaries().Select(MapFromInterpreter).ToList()
      };

      return response;
    }

    /// <summary>
    /// Copies statistics only when the interpreter object has them, so a missing block stays null
    /// on the output rather than becoming zero counts.
    /// </summary>
    private CustomerRatings.FilmRatingSummary MapFromInterpreter(Calrevel.Loyalty.Interpreter.DataTypes.CustomerRatings.FilmRatingSummary interpreterFilmRatingSummary)
    {
      var filmRatingSummary = new CustomerRatings.FilmRatingSummary();
      filmRatingSummary.FilmIdentifier = _loyaltyFilmIdentifierTranslationService.CreateLoyaltyFilmIdentifier(interpreterFilmRatingSummary.FilmCode);
      if (interpreterFilmRatingSummary.FilmRatingStatistics != null)
      {
        filmRatingSummary.FilmRatingStatistics = new CustomerRatings.FilmRatingStatistics
        {
          AverageScore = interpreterFilmRatingSummary.FilmRatingStatistics.AverageScore,
          RatingCount = interpreterFilmRatingSummary.FilmRatingStatistics.RatingCount
        };
      }

      if (interpreterFilmRatingSummary.FilmTrailerRatingStatistics != null)
      {
        filmRatingSummary.FilmTrailerRatingStatistics = new CustomerRatings.FilmTrailerRatingStatistics
        {
          RatingCount = interpreterFilmRatingSummary.FilmTrailerRatingStatistics.RatingCount,
          RatingCountLiked = interpreterFilmRatingSummary.FilmTrailerRatingStatistics.RatingCountLiked
        };
      }

      return filmRatingSummary;
    }


    /// <summary>
    /// No film translation here. The cinema id, transaction number and session time on each
    /// returned rating are copied from the request, while only comment, score and rating type come
    /// from the parsed reply.
    /// </summary>
    public GetExperienceRatingsResponse GetExperienceRatings(GetExperienceRatingsRequest request)
    {
      var response = new GetExperienceRatingsResponse();
      var customerRatingsBuilder = new ReturnCustomerExperienceRatingBuilder();
      // RatingTypes from the request are passed to the builder as given.
      var loyaltyRequestMessage = customerRatingsBuilder.Build(request.MembershipId, request.LoyaltyCinemaId, request.CinemaTransactionNumber, request.SessionTime, request.RatingTypes, request.IetfLanguageCode);

      var loyaltyResponse = _loyaltyWebServiceClient.ExecuteLoyaltyRequest(new LoyaltyWebServiceClientRequest { LoyaltyRequestMessage = loyaltyRequestMessage });

      if (loyaltyResponse.LoyaltyResultCode != 0)
      {
        throw new Exception($"Failed to return customer ratings from loyalty {loyaltyResponse.LoyaltyResultCode}: {loyaltyResponse.UserFriendlyResultDescription}");
      }

      var ratingsParser = new RatingsParser(loyaltyResponse.LoyaltyResponseXml);
      var customerRatings = ratingsParser.GetExperienceRatings();
      response.Ratings = customerRatings.Select(rating => new CustomerRatings.ExperienceRating
      {
        CinemaTransactionNumber = request.CinemaTransactionNumber,
        Comment = rating.Comment,
        LoyaltyCinemaId = request.LoyaltyCinemaId,
        Score = rating.Score,
        SessionTime = request.SessionTime,
        RatingType = rating.RatingType
      }).ToList();

      return response;
    }
  }
}
