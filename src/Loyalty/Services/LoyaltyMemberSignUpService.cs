/*
 * Signs up loyalty members, either directly in the loyalty system or through a membership program
 * that is bought as a concession item on a web order. Both routes validate the member first and
 * return only the validation errors when that fails. The program route puts the activation item on
 * the order of a session and stores the member to activate when that order completes. It then
 * returns a payment-required result or, for a zero-priced item, completes the order and sends the
 * creation email. A failed add, a failed member-storage result or a failed completion cancels the
 * session's order.
 */
using System;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Email;
using Calrevel.Connect.Services;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Web;

namespace Calrevel.Connect.Loyalty.Services
{
    public class LoyaltyMemberSignUpService : ILoyaltyMemberSignUpService
    {
        private readonly ILoyaltyMemberCreationService _loyaltyMemberCreationService;
        private readonly ILoyaltyMemberValidationService _loyaltyMemberValidationService;
        private readonly IUserSessionService _userSessionService;
        private readonly ILoyaltyMembershipOrderService _loyaltyMembershipOrderService;
        private readonly ILoyaltyItemSettings _loyaltyItemSettings;
        private readonly IOrderCancellationService _orderCancellationService;
        private readonly ILogger _logger;
        private readonly ILoyaltyEmailService _emailService;

        public LoyaltyMemberSignUpService
        (
            ILoyaltyMemberCreationService loyaltyMemberCreationService,
            ILoyaltyMemberValidationService loyaltyMemberValidationService,
            IUserSessionService userSessionService,
            ILoyaltyMembershipOrderService loyaltyMembershipOrderService,
            ILoyaltyItemSettings loyaltyItemSettings,
            IOrderCancellationService orderCancellationService,
            ILogger logger,
            ILoyaltyEmailService emailService
        )
        {
            _loyaltyMemberCreationService = loyaltyMemberCreationService;
            _loyaltyMemberValidationService = loyaltyMemberValidationService;
            _userSessionService = userSessionService;
            _loyaltyMembershipOrderService = loyaltyMembershipOrderService;
            _loyaltyItemSettings = loyaltyItemSettings;
            _orderCancellationService = orderCancellationService;
            _logger = logger;
            _emailService = emailService;
        }

        /// <summary>
        /// Direct route: no order or session is involved, and creation failures come back as flags
        /// rather than exceptions.
        /// </summary>
        public LoyaltyMemberSignUpResult SignUp(LoyaltyMember member)
        {
            var memberValidationResult = _loyaltyMemberValidationService.Validate(member);
       
            if (!memberValidationResult.IsValid)
                return GetFailedValidationSignUpResult(memberValidationResult);

            var createMemberResult = _loyaltyMemberCreationService.CreateMemberInLoyaltySystem(member);
            if (!createMemberResult.Success)
            {
                return new LoyaltyMemberSignUpResult { UsernameAlreadyExists = createMemberResult.UsernameAlreadyExists, ConnectionTimedOut = createMemberResult.ConnectionTimedOut};
            }

            // A successful creation must carry a member; a missing one throws instead of returning
            // a success with no member.
            if (createMemberResult.LoyaltyMember == null)
                throw new Exception("Null LoyaltyMember returned from successful signup");

            return new LoyaltyMemberSignUpResult { Success = true, LoyaltyMember = createMemberResult.LoyaltyMember };
        }

        /// <summary>
        /// Program route: the session whose order receives the activation item is chosen by whether
        /// the program is paid.
        /// </summary>
        public LoyaltyMemberSignUpResult SignUp(MembershipProgram membershipProgram, LoyaltyMember member, string userLanguageIETFCode)
        {
            var memberValidationResult = _loyaltyMemberValidationService.Validate(member);

            if (!memberValidationResult.IsValid)
                return GetFailedValidationSignUpResult(memberValidationResult);
            
            string sessionId;
            // A paid activation uses the user's current session, so the item lands on the order
            // the user will go on to pay.
            if (membershipProgram.IsPaidActivation)
            {
                sessionId = _userSessionService.GetUserSessionId();
            }
            else
            {
                // A free activation runs on a newly generated session id, so its order is kept
                // apart from the user's current session.
                sessionId = UserSessionIdGenerator.GenerateNew();
            }

            return MembershipProgramSignUp(membershipProgram, member, sessionId, userLanguageIETFCode);
        }

        /// <summary>
        /// Order of steps: add the item, store the member, then pay only when the price is zero.
        /// Each later step relies on the order built by the earlier ones under the same session id.
        /// </summary>
        private LoyaltyMemberSignUpResult MembershipProgramSignUp(MembershipProgram membershipProgram, LoyaltyMember member, string userSessionId, string userLanguageIETFCode)
        {
            var membershipActivationItem = GetMembershipActivationItem(membershipProgram);

            // GetMembershipActivationItem returns null only for a null program, so this stops a
            // null program here.
            if (membershipActivationItem == null)
                throw new Exception("membershipActivationItem is null");

            // The item identifier stored on the member follows the configured matching scheme.
            // HOCodes uses the head-office code, and any other scheme uses the item Id.
            member.MemberItemId = _loyaltyItemSettings.GetLoyaltyItemCodeMatchingScheme() == LoyaltyItemCodeMatchingScheme.HOCodes
                    ? membershipActivationItem.HeadOfficeItemCode
                    : membershipActivationItem.Id;

            try
            {
                _loyaltyMembershipOrderService.AddLoyaltyActivateConcessionItem(membershipActivationItem, userSessionId);
            }
            catch (Exception ex)
            {
                // The order is cancelled before rethrowing, and the original exception is kept as
                // the inner exception.
                _orderCancellationService.CancelOrder(userSessionId);
                throw new Exception("Failed to add loyalty activate item to order.", ex);
            }

            var result = _loyaltyMembershipOrderService.SetMemberToActivateOnOrderComplete(member, userSessionId);
            if (!result.Success)
            {
                // The order is cancelled on every failed storage result, including the
                // duplicate-username case that returns normally below.
                _orderCancellationService.CancelOrder(userSessionId);

                if (result.UsernameAlreadyExists)
                {
                    return new LoyaltyMemberSignUpResult { UsernameAlreadyExists = true };
                }

                throw new Exception("Failed to store member for activation.");
            }
            // Any non-zero price stops here. For example, an item priced 1500 returns Success with
            // RequiresPaymentToComplete and no member, while an item priced 0 goes on to complete
            // the order now.
            if (membershipActivationItem.PriceInCents != 0)
            {
                return new LoyaltyMemberSignUpResult {RequiresPaymentToComplete = true, Success = true};
            }

            LoyaltyAccountActivationResult signUpResult;
            try 
            {
                signUpResult =
                    _loyaltyMembershipOrderService.CompleteZeroValueLoyaltyActivationOrder(member, userSessionId, userLanguageIETFCode);
            }
            catch (Exception ex)
            {
                _logger.LogMessage("Unable to complete membership program sign up. Complete Order failed.", ex);
                // A failed cancellation is only logged, so it cannot hide the completion failure.
                try
                {
                    _orderCancellationService.CancelOrder(userSessionId);
                }
                catch (Exception ex2)
                {
                    _logger.LogMessage("Unable to cancel order after zero value order completion failed.", ex2);
                }
                // A bare throw rethrows the completion exception with its original stack trace.
                throw;
            }

            // We need to send this email here because we've finished processing the membership sign up
            _emailService.SendCreateEmail(signUpResult.LoyaltyMember, "", "");

            return new LoyaltyMemberSignUpResult {Success = true, LoyaltyMember = signUpResult.LoyaltyMember};
            
        }

        /// <summary>
        /// The failure result carries only the validation errors; Success stays false.
        /// </summary>
        private static LoyaltyMemberSignUpResult GetFailedValidationSignUpResult(ValidationResult<LoyaltyMemberErrors> validationResult)
        {
            return new LoyaltyMemberSignUpResult
                       {
                           ValidationErrors = validationResult.ValidationError
                       };
        }

        /// <summary>
        /// A null program gives null, but a program without its activation item throws with the
        /// missing ActivateItemId.
        /// </summary>
        private static ConcessionItem GetMembershipActivationItem(MembershipProgram membershipProgram)
        {
            ConcessionItem activationItem = null;

            if (membershipProgram != null)
            {
                activationItem = membershipProgram.ActivateConcessionItem;
                if (activationItem == null)
                {
                    throw new Exception("Membership item not found. ItemId: " + membershipProgram.ActivateItemId);
                }
            }

            return activationItem;
        }
    }
}
