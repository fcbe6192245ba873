/*
 * Activates a new member in the loyalty system and turns the reply into a result. An
 * activate-member message is built and sent through the loyalty web service client; a non-zero
 * service result code throws. Otherwise the reply XML is translated into a member, and the
 * translation outcome code sets the success, duplicate-username and timeout flags.
 */
using System;
using Calrevel.Connect.LoyaltyClient;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Connect.WebClient;
using Calrevel.Web;

namespace Calrevel.Connect.Loyalty.Services
{
    public class LoyaltyMemberCreationService : ILoyaltyMemberCreationService
    {
        private readonly ILoyaltyWebServiceClient _loyaltyWebServiceClient;
        private readonly ILogger _logger;

        public LoyaltyMemberCreationService(ILoyaltyWebServiceClient loyaltyWebServiceClient, ILogger logger)
        {
            _loyaltyWebServiceClient = loyaltyWebServiceClient;
            _logger = logger;
        }

        public CreateMemberInLoyaltyResult CreateMemberInLoyaltySystem(LoyaltyMember memberDetailsForCreate)
        {
            var msgBuilder = new MsgBuilder();

            //The optionalUserName's just there to make use of the 2-part existing function to be backwards-compatible.
            msgBuilder.BuildActivateMember(memberDetailsForCreate, Loyalty_UseEmailAsUsername: true, OptionalUserName: "");

            // The sub-nodes are added after the main activate node, onto the same builder that is
            // sent below.
            msgBuilder.BuildActivateMemberSubNodes(memberDetailsForCreate);
            
            var activateMemberResponse = _loyaltyWebServiceClient.ExecuteLoyaltyRequest(new LoyaltyWebServiceClientRequest{ LoyaltyRequestMessage = msgBuilder});
            if (activateMemberResponse.LoyaltyResultCode != 0)
                throw new Exception(string.Format("Unable to create Loyalty Membership. Outcome: {0}", activateMemberResponse.ResultDescription));

            // Both initial values are overwritten through the ref parameters of the translation
            // call.
            var aMemberOutcome = 0;
            var aMemberOutcomeText = (string)null;
            var loyaltyMember = WebClient.Order.LoyaltyMemberDataTranslation(activateMemberResponse.LoyaltyResponseXml, ref aMemberOutcome, ref aMemberOutcomeText);

            var success = aMemberOutcome == 0;
            // A failed outcome is only logged; the caller sees it through Success being false.
            if (!success) _logger.LogMessage(string.Format("Unable to parse Loyalty Member XML. Outcome: {0}", aMemberOutcomeText));

            // Outcome mapping: 0 gives Success true; 3 gives Success false with
            // UsernameAlreadyExists true; -25 gives Success false with ConnectionTimedOut true;
            // any other non-zero value gives Success false with both flags false.
            return new CreateMemberInLoyaltyResult
                {
                    Success = success,
                    UsernameAlreadyExists = aMemberOutcome == 3,
                    ConnectionTimedOut = aMemberOutcome == -25,
                    LoyaltyMember = loyaltyMember
                };
        }
    }
}
