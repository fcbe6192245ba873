/*
 * Emails a loyalty member a reminder of their username, found by email address. It searches the
 * member service by email, requires exactly one hit, loads the member's full details and passes
 * them to the email service. Outcomes are reported through the MemberNotFound,
 * UniqueMemberCannotBeIdentified and Success flags rather than through exceptions, except for a
 * missing request or email address.
 */
using System;
using System.Linq;
using Calrevel.Connect.Email;
using Calrevel.Connect.Services.Requests.LoyaltyMember;
using Calrevel.Connect.Services.Requests.LoyaltyMemberUsernameReminder;
using Calrevel.Connect.Services.Responses.LoyaltyMemberUsernameReminder;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Web.Utilities;

namespace Calrevel.Connect.Services
{
    public class LoyaltyUsernameReminderService : ILoyaltyUsernameReminderService
    {
        private readonly ILoyaltyEmailService _loyaltyEmailService;
        private readonly ILoyaltyMemberService _loyaltyMemberService;

        public LoyaltyUsernameReminderService(ILoyaltyEmailService loyaltyEmailService, ILoyaltyMemberService loyaltyMemberService)
        {
            _loyaltyEmailService = loyaltyEmailService;
            _loyaltyMemberService = loyaltyMemberService;
        }

        public SendUsernameReminderResponse SendUsernameReminder(SendUsernameReminderRequest usernameReminderRequest)
        {
            if (usernameReminderRequest == null)
            {
                throw new ArgumentNullException(LambdaExpressionUtilities.GetVariableName(() => usernameReminderRequest));
            }

            // A blank email address is rejected, because the search below would then have no
            // criterion to match on.
            if (string.IsNullOrWhiteSpace(usernameReminderRequest.EmailAddress))
            {
                throw new ArgumentNullException(LambdaExpressionUtilities.GetPropertyExpressionAsString<SendUsernameReminderRequest>(p => p.EmailAddress));
            }
            
            var request = new SearchLoyaltyMembersRequest
            {
                SearchCriteria = new MemberSearchDetails
                {
                    Email = usernameReminderRequest.EmailAddress,
                    ReturnFormatOption = MemberSearchReturnFormat.Short,
                }
            };
            var members = _loyaltyMemberService.SearchLoyaltyMembers(request).Members;

            // An empty search reply from the member service also ends here as not found.
            if (!members.Any())
            {
                return new SendUsernameReminderResponse { MemberNotFound = true };
            }

            // Raw hits are counted without grouping, unlike the password reset. Two hits for the
            // same username and address therefore count as not unique here.
            if (members.Count > 1)
            {
                return new SendUsernameReminderResponse { UniqueMemberCannotBeIdentified = true };
            }

            var memberDetails = members.First();
            // Member is null when the service returned no XML or no MemberID, and that is reported
            // as not found.
            var member = _loyaltyMemberService.GetLoyaltyMemberDetails(new GetLoyaltyMemberDetailsRequest {MembershipId = memberDetails.MemberID}).Member;

            if(member == null)
            {
                return new SendUsernameReminderResponse { MemberNotFound = true };
            }

            // Success is set only after the email call returns; any exception it raises propagates
            // to the caller.
            _loyaltyEmailService.SendUsernameReminderEmail(member);

            return new SendUsernameReminderResponse
                       {
                           Success = true
                       };
        }
    }
}
