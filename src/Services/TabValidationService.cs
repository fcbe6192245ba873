/*
 * Checks create and update tab requests, returning a ValidationResult whose ValidationError
 * carries one flag for the first failed check, or is left unset when all checks pass. Both paths
 * confirm the cinema exists and look up the loyalty member tied to the current user session. They
 * then refuse an expired member. When a card access token is supplied, they require a member for
 * whom the card wallet service accepts that token. The user session, loyalty and wallet services
 * are queried on each call, and nothing is kept between calls.
 */
using System;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Services.Requests.Tabs;
using Calrevel.Connect.Services.Responses.TabService;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Web;
using Calrevel.Web.Repository;
using Calrevel.Web.Utilities;

namespace Calrevel.Connect.Services
{
    public class TabValidationService : ITabValidationService
    {
        private readonly IUserSessionService _userSessionService;
        private readonly ILoyaltyMemberSessionRepository _loyaltyMemberSessionRepository;
        private readonly ICardWalletService _cardWalletService;
        private readonly IReadOnlyRepository<Cinema> _cinemaRepository;
        private readonly IDateTimeProvider _dateTimeProvider;

        public TabValidationService(IUserSessionService userSessionService, ILoyaltyMemberSessionRepository loyaltyMemberSessionRepository,
            ICardWalletService cardWalletService, IReadOnlyRepository<Cinema> cinemaRepository, IDateTimeProvider dateTimeProvider)
        {
            _userSessionService = userSessionService;
            _loyaltyMemberSessionRepository = loyaltyMemberSessionRepository;
            _cardWalletService = cardWalletService;
            _cinemaRepository = cinemaRepository;
            _dateTimeProvider = dateTimeProvider;
        }

        public ValidationResult<CreateTabValidationResult> ValidateCreateTab(CreateTabRequest request)
        {
            if (request == null) throw new ArgumentNullException("request");
            
            var errorResult = new ValidationResult<CreateTabValidationResult>();
            
            // A tab needs at least one of Identifier or Name; it fails only when both are null or
            // empty.
            if ( string.IsNullOrEmpty(request.Identifier) && string.IsNullOrEmpty(request.Name))
            {
                errorResult.ValidationError = new CreateTabValidationResult { EmptyIdentifierAndName = true };
                return errorResult;
            }
            
            if (! DoesCinemaExist(request.CinemaId))
            {
                errorResult.ValidationError = new CreateTabValidationResult { CinemaNotFound = true };
                return errorResult;
            }

            var loyaltyMember = TryGetLoyaltyMember();

            // Products added to the tab as a loyalty member will invoke a secure login,
            // so we should check if it has expired before hand.
            if (loyaltyMember != null && loyaltyMember.ExpiryDate < _dateTimeProvider.GetCurrentDateTime())
            {
                errorResult.ValidationError = new CreateTabValidationResult { ExpiredLoyaltyMember = true };
                return errorResult;
            }

            // card wallet access token
            if (!string.IsNullOrEmpty(request.CardAccessToken))
            {
                if (loyaltyMember == null)
                {
                    errorResult.ValidationError = new CreateTabValidationResult { SecureLoyaltyLoginRequired = true };
                    return errorResult;
                }

                var doesCardMatchMember = _cardWalletService.IsCardWalletAvailableForLoyaltyMember(loyaltyMember,
                                                                                                   request.CardAccessToken);
                if (!doesCardMatchMember)
                {
                    errorResult.ValidationError = new CreateTabValidationResult { InvalidCardAccessToken = true };
                    return errorResult;
                }
            }

            // Reaching here means every check passed and ValidationError was never assigned.
            return errorResult;
        }

        public ValidationResult<UpdateTabValidationResult> ValidateUpdateTab(UpdateTabRequest req)
        {
            var errorResult = new ValidationResult<UpdateTabValidationResult>();
            // Checks run tab code, then cinema id, then cinema existence, so an empty tab code is
            // reported even when the cinema id is also empty.
            if (string.IsNullOrEmpty(req.TabCode))
            {
                errorResult.ValidationError = new UpdateTabValidationResult { EmptyTabCode = true };
                return errorResult;
            }
            
            if (string.IsNullOrEmpty(req.CinemaId))
            {
                errorResult.ValidationError = new UpdateTabValidationResult { EmptyCinemaId = true };
                return errorResult;
            }

            if (! DoesCinemaExist(req.CinemaId))
            {
                errorResult.ValidationError = new UpdateTabValidationResult {CinemaNotFound = true};
                return errorResult;
            }



            var loyaltyMember = TryGetLoyaltyMember();

            // Products added to the tab as a loyalty member will invoke a secure login,
            // so we should check if it has expired before hand.
            if (loyaltyMember != null && loyaltyMember.ExpiryDate < _dateTimeProvider.GetCurrentDateTime())
            {
                errorResult.ValidationError = new UpdateTabValidationResult { ExpiredLoyaltyMember = true };
                return errorResult;
            }

            // card wallet access token
            if (req.CardAccessToken != null && !string.IsNullOrEmpty(req.CardAccessToken.NewValue))
            {
                 if (loyaltyMember == null)
                {
                    errorResult.ValidationError = new UpdateTabValidationResult { SecureLoyaltyLoginRequired = true };
                    return errorResult;
                }

                var doesCardMatchMember = _cardWalletService.IsCardWalletAvailableForLoyaltyMember(loyaltyMember, req.CardAccessToken.NewValue);
                if (!doesCardMatchMember)
                {
                    errorResult.ValidationError = new UpdateTabValidationResult {InvalidCardAccessToken = true};
                    return errorResult;
                }
            }

            return errorResult;
        }

        private bool DoesCinemaExist(string cinemaId)
        {
            // The injected read-only repository is cast to the identifiable interface to reach
            // GetById; a repository that does not implement it throws InvalidCastException.
            var matchingCinema = ((IIdentifiableRepository<Cinema>)_cinemaRepository).GetById(cinemaId);
            return matchingCinema != null;
        }

        /// <summary>
        /// Returns null when there is no user session id or the repository finds no member; null is
        /// passed as the repository call's second argument.
        /// </summary>
        private LoyaltyMember TryGetLoyaltyMember()
        {
            LoyaltyMember result = null;

            string userSessionId = _userSessionService.GetUserSessionId();
            if (! string.IsNullOrEmpty(userSessionId))
            {
                result = _loyaltyMemberSessionRepository.GetLoyaltyMemberFromUserSessionId(userSessionId, null);
            }

            return result;
        }
    }
}
