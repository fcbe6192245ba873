/*
 * Checks card hash details from a payment provider against the current user session. IsValid
 * answers with a CardHashDetailValidationResult: a provider-failure message for null input, a
 * card-brand message when IsCardBrandValid is not "True", a token message when the session or hash
 * check fails, otherwise success. The brand flag arrives as a string, not a bool.
 */
using System;
using Calrevel.Connect.Services;

namespace Calrevel.Connect.CreditCard
{
    public class CardHashDetail
    {
        public string IsCardBrandValid { get; set; }
        public string CardHash { get; set; }
        public string UniqueToken { get; set; }
    }

    public class CardHashDetailValidationResult
    {
        public bool IsValid { get; set; }
        public string ValidationMessage { get; set; }
    }

    public class CardHashValidator
    {
        private readonly IUserSessionService _userSessionService;
        public CardHashValidator(IUserSessionService userSessionService)
        {
            _userSessionService = userSessionService;
        }

        public CardHashDetailValidationResult IsValid(CardHashDetail cardHashDetail)
        {
            const string cardBrandNotValidMessage = "The promotion is not available with this credit card.";
            const string uniqueTokenNotValidMessage = "Failed to validate the card details for the current session id.";
            // Starts as the failure result and later branches change only its message, so every
            // path except success returns IsValid false.
            var validationResult = new CardHashDetailValidationResult
            {
                IsValid = false,
                ValidationMessage = "Failed to obtain card hash details from the provider"
            };

            if (cardHashDetail == null)
            {
                return validationResult;
            }
            // A null IsCardBrandValid is treated as not valid.
            if (string.Equals(cardHashDetail.IsCardBrandValid, "True", StringComparison.CurrentCultureIgnoreCase))
            {
                var userSessionId = _userSessionService.GetUserSessionId();
                // UniqueToken must match the session id exactly (ordinal, case-sensitive) and
                // CardHash must be non-blank; either failure yields the token message.
                if (userSessionId == cardHashDetail.UniqueToken && !string.IsNullOrWhiteSpace(cardHashDetail.CardHash))
                {
                    return new CardHashDetailValidationResult { IsValid = true, ValidationMessage = "Successfully validated" };
                }

                validationResult.ValidationMessage = uniqueTokenNotValidMessage;
            }
            else
            {
                validationResult.ValidationMessage = cardBrandNotValidMessage;
            }
            return validationResult;
        }
    }
}
