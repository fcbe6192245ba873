/*
 * Keeps loyalty member data cached against a user session through the session repository: callers
 * can store member XML, delete it, or push back its expiry by the configured loyalty connection
 * timeout. RefreshLoyaltyMemberInSessionCache reads the cached member, sends a ReturnMember
 * request for that member to the loyalty web service, and writes the returned XML back under the
 * same session.
 */
using System;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.LoyaltyClient;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Services.Requests.LoyaltyMember;
using Calrevel.Connect.Services.Responses.LoyaltyMember;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Loyalty.Interpreter.RequestParameters;

namespace Calrevel.Connect.Services
{
    public class LoyaltyMemberUserSessionCacheService : ILoyaltyMemberUserSessionCacheService
    {
        private readonly ILoyaltyMemberSessionRepository _loyaltyMemberSessionRepository;
        private readonly ILoyaltyCommunicationSettings _loyaltyCommunicationSettings;
        private readonly IClientApplicationIdentifiers _clientApplicationIdentifiers;
        private readonly ILoyaltyWebServiceClient _loyaltyWebServiceClient;

        public LoyaltyMemberUserSessionCacheService(ILoyaltyCommunicationSettings loyaltyCommunicationSettings, ILoyaltyMemberSessionRepository loyaltyMemberSessionRepository, IClientApplicationIdentifiers clientApplicationIdentifiers,
            ILoyaltyWebServiceClient loyaltyWebServiceClient)
        {
			_loyaltyMemberSessionRepository = loyaltyMemberSessionRepository;
			_clientApplicationIdentifiers = clientApplicationIdentifiers;
            _loyaltyCommunicationSettings = loyaltyCommunicationSettings;
            _loyaltyWebServiceClient = loyaltyWebServiceClient;
        }

        /// <summary>
        /// Only the session id and the member XML reach the repository; other request fields are
        /// not passed on.
        /// </summary>
        public void UpdateLoyaltyMemberSessionCache(UpdateLoyaltyMemberSessionCacheRequest request)
        {
            _loyaltyMemberSessionRepository.UpdateUserSessionMemberData(request.UserSessionId, request.LoyaltyMemberMsgXml);
        }

        public void DeleteLoyaltyMemberSessionCache(DeleteLoyaltyMemberSessionCacheRequest request)
        {
            _loyaltyMemberSessionRepository.DeleteUserSessionMemberData(request.UserSessionId);
        }

        public UpdateLoyaltyMemberSessionCacheExpiryResponse UpdateLoyaltyMemberSessionCacheExpiry(UpdateLoyaltyMemberSessionCacheExpiryRequest request)
        {
            // The repository works out and returns the new expiry from the timeout in seconds, and
            // the response passes that date back unchanged.
            var newExpiryDate = _loyaltyMemberSessionRepository.UpdateLoyaltySessionExpiry(request.UserSessionId, _loyaltyCommunicationSettings.LoyaltyConnectionTimeoutInSeconds);
            return new UpdateLoyaltyMemberSessionCacheExpiryResponse
            {
                NewExpiryDate = newExpiryDate
            };
        }

        public void RefreshLoyaltyMemberInSessionCache(string userSessionId)
        {
            // The exception message is just the parameter name; a null or empty id fails before
            // any repository or web call.
            if (string.IsNullOrEmpty(userSessionId))
                throw new ArgumentException("userSessionId");

            // With no member cached for the session there is nothing to reload, so the method
            // returns without calling the loyalty service.
            var member = _loyaltyMemberSessionRepository.GetLoyaltyMemberFromUserSessionId(userSessionId, null);

            if (member == null)
                return;

            // The member and club ids come from the cached copy, so the reload targets whichever
            // member the session already holds.
            var requestParams = ReturnMemberRequestParameters.FromMemberIdFactory(member.MemberID, member.ClubID, _clientApplicationIdentifiers.ClientClass, ReturnMemberMode.Normal, null, null);

            var msgBuilder = new MsgBuilder();
            
            msgBuilder.BuildReturnMember(requestParams);

            var request = new LoyaltyWebServiceClientRequest
            {
                LoyaltyRequestMessage = msgBuilder
            };

            var response = _loyaltyWebServiceClient.ExecuteLoyaltyRequest(request);

            // Only a successful reload replaces the cached data; a failed one leaves the cached
            // member as it was.
            if (response.LoyaltyResultCode == 0)
            {
                _loyaltyMemberSessionRepository.UpdateUserSessionMemberData(userSessionId, response.LoyaltyResponseXml);
            }

        }
    }
}
