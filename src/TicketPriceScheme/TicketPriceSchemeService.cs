/*
 * Replaces a session ticket type's price with a price scheme price from the pricing platform. The
 * request is filled in first, with the film and cinema operator loaded from the session and a
 * client ID taken from the current API client identity. It is then validated, and only a complete
 * request is sent to the price scheme service. Every failure (configuration, validation or no
 * price found) returns quietly and leaves the ticket type unchanged, and validation failures are
 * logged. On success, the price, maximum service fee and scheme ID are written onto the request's
 * SessionTicketType in place.
 */
using System;
using System.Linq;
using Calrevel.Connect.Repositories;
using Calrevel.PricingPlatform.PricingEngine;
using Calrevel.Web;
using Calrevel.WebServices.Security.Services;

namespace Calrevel.Connect.TicketPriceScheme
{
    public class TicketPriceSchemeService : ITicketPriceSchemeService
    {
        readonly IPriceSchemeService _priceSchemeService;
        readonly ICinemaOperatorRepository _cinemaOperatorRepository;
        readonly IFilmRepository _filmRepository;
        readonly ILogger _logger;
        readonly IPricingPlatformConfigurationValidator _pricingPlatformConfigurationValidator;
        readonly IClientApiIdentityService _clientApiIdentityService;
        readonly IClientApiTokenRepository _clientApiTokenRepository;

        public TicketPriceSchemeService(IPriceSchemeService priceSchemeService, 
            ICinemaOperatorRepository cinemaOperatorRepository, 
            IFilmRepository filmRepository, 
            ILogger logger, 
            IPricingPlatformConfigurationValidator pricingPlatformConfigurationValidator,
            IClientApiIdentityService clientApiIdentityService,
            IClientApiTokenRepository clientApiTokenRepository)
        {
            _priceSchemeService = priceSchemeService;
            _cinemaOperatorRepository = cinemaOperatorRepository;
            _filmRepository = filmRepository;
            _logger = logger;
            _pricingPlatformConfigurationValidator = pricingPlatformConfigurationValidator;
            _clientApiIdentityService = clientApiIdentityService;
            _clientApiTokenRepository = clientApiTokenRepository;
        }

        public void ApplyTicketContractPricing(TicketPriceSchemeRequest request)
        {
            // Skips all lookups when the pricing platform configuration does not verify.
            if (!_pricingPlatformConfigurationValidator.VerifyPricingPlatformConfiguration())
            {
                return;
            }

            // Population runs before validation because the validator checks the film, operator
            // and client ID that these steps supply.
            PopulateRequestFilmIfNotSet(request);
            PopulateRequestCinemaOperatorIfNotSet(request);
            PopulateClientIdIfNotSet(request);
            if (!ValidateRequest(request))
            {
                return;
            }

            // Identifies the operator, client, film, ticket type and session attributes by their
            // head office keys, alongside the session's time and ID.
            var priceSchemeRequest = new PriceSchemeRequest()
            {
                CinemaHopk = request.CinemaOperator.HoOperatorCode,
                ClientHopk = request.ClientId,
                FilmHopk = request.Film.HOFilmCode,
                SessionDateTime = request.Session.Showtime,
                TicketTypeHopk = request.SessionTicketType.HOPK,
                SessionId = request.Session.SessionId,
                SessionAttributeHopks =
                    request.Session.Attributes.Select(a => a.HOPK)
            };

            var priceSchemeResponse = _priceSchemeService.GetPriceSchemePrice(priceSchemeRequest);
            // Any response code other than PriceFound leaves the existing price in place.
            if (!priceSchemeResponse.ResponseCode.Equals(PriceSchemeResponseCode.PriceFound))
            {
                return;
            }

            // Converts currency amounts to cents by multiplying by 100 and converting to a whole
            // number, so 12.50 becomes 1250.
            request.SessionTicketType.PriceInCents = Convert.ToInt64(priceSchemeResponse.Price.DefaultPrice * 100);
            request.SessionTicketType.MaxServiceFeeInCents =
                Convert.ToInt64(priceSchemeResponse.Price.MaxServiceFee * 100);
            request.SessionTicketType.PriceSchemeId = priceSchemeResponse.Price.PricingSchemeId;
        }

        /// <summary>
        /// Checks run in dependency order: later log messages read Session and SessionTicketType,
        /// so those two are checked first. A missing session, ticket type or client ID is logged as
        /// an exception, and the remaining gaps are logged as messages. Returns false on the first
        /// failure found.
        /// </summary>
        bool ValidateRequest(TicketPriceSchemeRequest request)
        {
            if (request.Session == null)
            {
                _logger.LogException(
                    new Exception(
                        string.Format(
                            "Could not find Price Scheme for ticket. Session can not be null")));
                return false;
            }
            if (request.SessionTicketType == null)
            {
                _logger.LogException(new Exception("Could not find Price Scheme price for ticket. SessionTicketType can not be null"));
                return false;
            }
            if (string.IsNullOrEmpty(request.ClientId))
            {
                _logger.LogException(
                    new Exception(
                        string.Format("Can not get Price Scheme price. Client Id not found, check if client is authenticated")));
                return false;
            }
            if (request.SessionTicketType.HOPK == null)
            {
                _logger.LogMessage(
                    string.Format(
                        "Could not find Price Scheme price for ticket type {0} on Session {1}. Ticket Type HOPK is not set",
                        request.SessionTicketType.TicketTypeCode, request.Session.ID));
                return false;
            }
            if (request.Film == null)
            {
                _logger.LogMessage(
                    "Cold not find Price Scheme price for ticket type - Cannot load Film for session: " +
                    request.Session);
                return false;
            }
            if (request.Film.HOFilmCode == null)
            {
                _logger.LogMessage(
                    string.Format(
                        "Could not find contract price for ticket type {0} on Session {1}. Film HOPK is not set: {2}",
                        request.SessionTicketType.TicketTypeCode, request.Session.ID, request.Film.ID));
                return false;
            }
            if (request.CinemaOperator == null)
            {
                _logger.LogMessage(
                   string.Format(
                       "Can not retrieve contract pricing for tickets in session {0}. Could not retrieve cinema operator {1}",
                       request.Session.ID, request.Session.CinemaOperatorCode));
                return false;
            }
            if (string.IsNullOrEmpty(request.CinemaOperator.HoOperatorCode))
            {
                _logger.LogMessage(
                   string.Format(
                       "Could not find Price Scheme price for ticket type {0} on Session {1}. Film HOPK is not set: {2}",
                       request.SessionTicketType.TicketTypeCode, request.Session.ID, request.Film.ID));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads the film only when a Session is present, so a null Session is left for validation
        /// to log.
        /// </summary>
        void PopulateRequestFilmIfNotSet(TicketPriceSchemeRequest request)
        {
            if (request.Film == null && request.Session != null)
            {
                request.Film = _filmRepository.GetFilmForScheduledFilm(request.Session.CinemaId, request.Session.ScheduledFilmId);
            }
        }

        /// <summary>
        /// As with the film, the lookup runs only when a Session is present. The operator is found
        /// by the session's cinema ID and operator code.
        /// </summary>
        void PopulateRequestCinemaOperatorIfNotSet(TicketPriceSchemeRequest request)
        {
            if (request.CinemaOperator == null && request.Session != null)
            {
                var cinemaOperator = _cinemaOperatorRepository.GetCinemaOperatorByCinemaIdAndOperatorCode(request.Session.CinemaId, request.Session.CinemaOperatorCode);
                request.CinemaOperator = cinemaOperator;
            }
        }

        /// <summary>
        /// Sets ClientId from the token repository whenever the current API identity carries a
        /// token, replacing any value already on the request. With no identity or no token, the
        /// request is left as it is.
        /// </summary>
        void PopulateClientIdIfNotSet(TicketPriceSchemeRequest request)
        {
            if (_clientApiIdentityService.GetClientApiIdentity() == null || _clientApiIdentityService.GetClientApiIdentity().ClientApiToken == null) return;

            var clientApiToken = _clientApiTokenRepository.GetById(_clientApiIdentityService.GetClientApiIdentity().ClientApiToken.Token);
            request.ClientId = clientApiToken.ClientId;
        }
    }

    /// <summary>
    /// Carries the inputs for one price scheme lookup. Film, CinemaOperator and ClientId may be
    /// left unset for the service to fill in.
    /// </summary>
    public class TicketPriceSchemeRequest
    {
        public SessionTicketType SessionTicketType { get; set; }
        public Session Session { get; set; }
        public Film Film { get; set; }
        public CinemaOperator CinemaOperator { get; set; }
        public string ClientId { get; set; }
    }
}
