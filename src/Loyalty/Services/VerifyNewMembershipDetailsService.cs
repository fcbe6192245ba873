/*
 * Checks whether a would-be loyalty member's user name, email and card number are already taken.
 * It sends one validate-membership message to the loyalty web service for each non-empty field and
 * merges the answers into one response. VerifyNewMembershipDetails checks user name, then email,
 * then card number, and passes each result to ProcessLoyaltyResponseCode, which sets an "already
 * in use" flag on the shared response. The code and descriptions come from the first call that
 * returns a non-zero code, or from the last call made if every code is zero. If no field is given,
 * the code stays 0 and no description is set.
 */
using System;
using Calrevel.Connect.LoyaltyClient;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Connect.Loyalty.Services.Requests.VerifyNewMember;
using Calrevel.Connect.Loyalty.Services.Responses.VerifyNewMember;
using Calrevel.Connect.Loyalty;
namespace Calrevel.Connect.Loyalty.Services
{
    public class VerifyNewMembershipDetailsService : IVerifyNewMembershipDetailsService
    {
        private const string Mode = "MinimalWeb";
        /// <summary>
        /// Codes 21 to 23 are the only ones ProcessLoyaltyResponseCode turns into flags. Any other
        /// non-zero code still reaches LoyaltyResponseCode but sets no flag.
        /// </summary>
        private const int MembershipValidationCodeEmailAlreadyInUse = 21;
        private const int MembershipValidationCodeUsernameAlreadyInUse = 22;
        private const int MembershipValidationCodeCardNumberAlreadyInUse = 23;
        private readonly ILoyaltyWebServiceClient _loyaltyWebServiceClient;
        private readonly Calrevel.Web.ILogger _logger;

        public VerifyNewMembershipDetailsService(ILoyaltyWebServiceClient loyaltyWebServiceClient, Calrevel.Web.ILogger logger)
        {
            _loyaltyWebServiceClient = loyaltyWebServiceClient;
            _logger = logger;
        }

        public VerifyNewMembershipDetailsResponse VerifyNewMembershipDetails(VerifyNewMembershipDetailsRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            var userName = request.UserName;
            var email = request.Email;
            var cardNumber = request.CardNumber;
            var clubId = request.ClubId;
            var salesChannel = request.SalesChannel;
            var customerLanguageTag = request.CustomerLanguageTag;

            var response = new VerifyNewMembershipDetailsResponse();
            // Zero means no failure so far. The email and card blocks test for it to decide
            // whether their result may replace what the response already holds.
            response.LoyaltyResponseCode = 0;

            if (!string.IsNullOrEmpty(userName))
            {
                // Only one field is filled per call, so the code that comes back belongs to that
                // field alone.
                var usernameResponse = ValidateFields(userName, null, null, clubId, salesChannel, Mode, customerLanguageTag);
                ProcessLoyaltyResponseCode(usernameResponse.LoyaltyResultCode, response);
                response.ResponseDescription = usernameResponse.ResultDescription;
                // The user name check runs first, so it writes its code and descriptions without
                // looking at what is there.
                response.LoyaltyResponseCode = usernameResponse.LoyaltyResultCode;
                response.UserFriendlyResponseDescription = usernameResponse.UserFriendlyResultDescription;
            }

            if (!string.IsNullOrEmpty(email))
            {
                var emailResponse = ValidateFields(null, email, null, clubId, salesChannel, Mode, customerLanguageTag);
                ProcessLoyaltyResponseCode(emailResponse.LoyaltyResultCode, response);

                // Keeps an earlier failure. If the user name call returned 22 and this one returns
                // 21, both flags are set, but the code stays 22 with the user name's descriptions.
                if (response.LoyaltyResponseCode == 0)
                {
                    response.LoyaltyResponseCode = emailResponse.LoyaltyResultCode;

                    response.ResponseDescription = emailResponse.ResultDescription;
                    response.UserFriendlyResponseDescription = emailResponse.UserFriendlyResultDescription;
                }
            }

            if (!string.IsNullOrEmpty(cardNumber))
            {
                var cardresponse = ValidateFields(null, null, cardNumber, clubId, salesChannel, Mode, customerLanguageTag);
                ProcessLoyaltyResponseCode(cardresponse.LoyaltyResultCode, response);

                if (response.LoyaltyResponseCode == 0)
                {
                    response.ResponseDescription = cardresponse.ResultDescription;
                    response.LoyaltyResponseCode = cardresponse.LoyaltyResultCode;
                    response.UserFriendlyResponseDescription = cardresponse.UserFriendlyResultDescription;
                }
            }

            return response;
        }

        /// <summary>
        /// Returns at once for 0. For the three known codes it sets one flag to true and never
        /// clears any, so a flag raised by an earlier call survives later ones.
        /// </summary>
        private static void ProcessLoyaltyResponseCode(int loyaltyResponseCode, VerifyNewMembershipDetailsResponse response)
        {
            if (loyaltyResponseCode == 0)
            {
                return;
            }

            switch (loyaltyResponseCode)
            {
                case MembershipValidationCodeUsernameAlreadyInUse:
                    response.UserNameAlreadyInUse = true;
                    break;

                case MembershipValidationCodeEmailAlreadyInUse:
                    response.EmailAlreadyInUse = true;
                    break;

                case MembershipValidationCodeCardNumberAlreadyInUse:
                    response.CardNumberAlreadyInUse = true;
                    break;
            }
        }

        /// <summary>
        /// Builds a LoyaltyMember holding only the given field plus the club id and turns it into a
        /// validate-membership message. It sends the message through the injected client and
        /// returns the client's response unchanged; exceptions from the client are not caught here.
        /// </summary>
        private LoyaltyWebServiceClientResponse ValidateFields(string userName, string email, string loyaltyCardNumber, string clubId, string salesChannel, string mode, string customerLanguageTag)
        {
            var member = new LoyaltyMember
            {
                CardNumber = loyaltyCardNumber,
                UserName = userName,
                Email = email,
                ClubID = clubId
            };

            var msgBuilder = new MsgBuilder();
            msgBuilder.BuildValidateMembership(member, salesChannel,
                                               null, mode, customerLanguageTag);

            var request = new LoyaltyWebServiceClientRequest { LoyaltyRequestMessage = msgBuilder };
            var response = _loyaltyWebServiceClient.ExecuteLoyaltyRequest(request);

            return response;
        }
    }
}
