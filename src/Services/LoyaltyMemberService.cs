/*
 * Wraps three loyalty web-service calls: member search, member detail lookup and member update.
 * Each one builds a message with MsgBuilder, sends it through the injected web client and reads
 * the reply XML with MsgReader. The client application identifiers supply the client class for
 * detail lookups. The session cache service is refreshed after a successful update, but only when
 * a user session id is supplied. The password reset and username reminder services call
 * SearchLoyaltyMembers and GetLoyaltyMemberDetails, and the reset service also calls
 * UpdateLoyaltyMemberDetails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.LoyaltyClient;
using Calrevel.Connect.Services.Requests.LoyaltyMember;
using Calrevel.Connect.Services.Responses.LoyaltyMember;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Loyalty.Interpreter.RequestParameters;
using Calrevel.Web.Utilities;

namespace Calrevel.Connect.Services
{
    public class LoyaltyMemberService : ILoyaltyMemberService
    {
        private readonly ILoyaltyWebServiceClient _loyaltyWebServiceClient;
        private readonly IClientApplicationIdentifiers _clientApplicationIdentifiers;
        private readonly ILoyaltyMemberUserSessionCacheService _loyaltyMemberUserSessionCacheService;

        public LoyaltyMemberService(ILoyaltyWebServiceClient loyaltyWebServiceClient,
                                             IClientApplicationIdentifiers clientApplicationIdentifiers,
                                             ILoyaltyMemberUserSessionCacheService loyaltyMemberUserSessionCacheService)
        {
            _loyaltyWebServiceClient = loyaltyWebServiceClient;
            _clientApplicationIdentifiers = clientApplicationIdentifiers;
            _loyaltyMemberUserSessionCacheService = loyaltyMemberUserSessionCacheService;
        }

        public SearchLoyaltyMembersResponse SearchLoyaltyMembers(SearchLoyaltyMembersRequest request)
        {
            if (request == null)
            {
                // The parameter name for the exception is taken from the lambda, so it keeps
                // matching if the parameter is renamed.
                throw new ArgumentNullException(LambdaExpressionUtilities.GetVariableName(() => request));
            }

            if (request.SearchCriteria == null)
            {
                throw new ArgumentNullException(LambdaExpressionUtilities.GetPropertyExpressionAsString<SearchLoyaltyMembersRequest>(r => r.SearchCriteria));
            }

            var messageBuilder = new MsgBuilder();
            messageBuilder.BuildMemberSearch(request.SearchCriteria);

            var clientRequest = new LoyaltyWebServiceClientRequest
            {
                LoyaltyRequestMessage = messageBuilder,
            };

            var response = _loyaltyWebServiceClient.ExecuteLoyaltyRequest(clientRequest);

            var members = new List<MemberDetails>();

            // The result code is not checked here. An empty or whitespace reply simply produces an
            // empty Members list, which callers treat as "member not found".
            if (!string.IsNullOrWhiteSpace(response.LoyaltyResponseXml))
            {
                // position and validationMessage are passed by ref to the reader; their values
                // after the call are not used.
                var position = 0;
                string validationMessage = null;
                var loadedMembers = MsgReader.LoadMemberList(response.LoyaltyResponseXml, ref position, ref validationMessage);
                // Cast throws InvalidCastException if the reader returns any item that is not
                // MemberDetails.
                members.AddRange(loadedMembers.Cast<MemberDetails>());
            }

            var searchLoyaltyMembersResponse = new SearchLoyaltyMembersResponse
            {
                Members = members,
            };

            return searchLoyaltyMembersResponse;
        }

        public GetLoyaltyMemberDetailsResponse GetLoyaltyMemberDetails(GetLoyaltyMemberDetailsRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(LambdaExpressionUtilities.GetVariableName(() => request));
            }

            if (request.MembershipId == null)
            {
                throw new ArgumentNullException(LambdaExpressionUtilities.GetPropertyExpressionAsString<GetLoyaltyMemberDetailsRequest>(r => r.MembershipId));
            }

            // The lookup uses GetMemberDetails mode with only the membership id and the client
            // class set; the other arguments are null.
            var returnMemberRequestParameters = ReturnMemberRequestParameters.FromMemberIdFactory(request.MembershipId,
                null, 
                _clientApplicationIdentifiers.ClientClass, 
                ReturnMemberMode.GetMemberDetails,
                null,
                null);

            var messageBuilder = new MsgBuilder();
            messageBuilder.BuildReturnMember(returnMemberRequestParameters);

            var clientRequest = new LoyaltyWebServiceClientRequest
            {
                LoyaltyRequestMessage = messageBuilder
            };

            var response = _loyaltyWebServiceClient.ExecuteLoyaltyRequest(clientRequest);
            LoyaltyMember member = null;
            // The raw reply is kept so that it is returned even when Member ends up null.
            var loyaltyMemberXml = response.LoyaltyResponseXml;
            if (!string.IsNullOrWhiteSpace(response.LoyaltyResponseXml))
            {
                var xmlDoc = new System.Xml.XmlDocument();
                // With a null resolver, the XmlDocument does not fetch external DTDs or entities
                // referenced by the reply.
                xmlDoc.XmlResolver = null;
                // Malformed reply XML makes LoadXml throw XmlException, which propagates to the
                // caller.
                xmlDoc.LoadXml(response.LoyaltyResponseXml);
                var validationMessage = string.Empty;
                var position = 0;
                member = MsgReader.LoadMemberData(xmlDoc.InnerXml, ref position, ref validationMessage);
                // A reply that parses but carries no MemberID is reported as no member, so callers
                // only need a null check on Member.
                if (member == null || string.IsNullOrWhiteSpace(member.MemberID))
                {
                    member = null;
                }
            }

            return new GetLoyaltyMemberDetailsResponse
            {
                Member = member,
                MemberLoyaltyXml = loyaltyMemberXml
            };
        }

        public UpdateLoyaltyMemberDetailsResponse UpdateLoyaltyMemberDetails(UpdateLoyaltyMemberDetailsRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(LambdaExpressionUtilities.GetVariableName(() => request));
            }
            if (request.Member == null)
            {
                throw new ArgumentNullException(LambdaExpressionUtilities.GetPropertyExpressionAsString<UpdateLoyaltyMemberDetailsRequest>(r => r.Member));
            }

            var messageBuilder = new MsgBuilder();
            // The main activate-member node is built first and its sub-nodes second, both on the
            // same builder that is sent below as the request message.
            messageBuilder.BuildActivateMember(request.Member, false, "");
            messageBuilder.BuildActivateMemberSubNodes(request.Member,
                true, true, true);


            var clientRequest = new LoyaltyWebServiceClientRequest
            {
                LoyaltyRequestMessage = messageBuilder
            };

            var clientResponse = _loyaltyWebServiceClient.ExecuteLoyaltyRequest(clientRequest);
            // Only result code 0 counts as success. Any other code falls through to the exception
            // carrying the code and the description.
            if (clientResponse.LoyaltyResultCode == 0)
            {
                var xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.XmlResolver = null;
                // No whitespace check here, unlike the lookup, so an empty reply with code 0 makes
                // LoadXml throw.
                xmlDoc.LoadXml(clientResponse.LoyaltyResponseXml);
                var validationMessage = string.Empty;
                var position = 0;
                var member = MsgReader.LoadMemberData(xmlDoc.InnerXml, ref position, ref validationMessage);

                // The cache is refreshed only when a session id is given. CompletePasswordReset
                // sends none, so that path skips the refresh.
                if(!string.IsNullOrWhiteSpace(request.UserSessionId))
                { 
                    _loyaltyMemberUserSessionCacheService.RefreshLoyaltyMemberInSessionCache(request.UserSessionId);
                }

                return new UpdateLoyaltyMemberDetailsResponse
                           {
                               Member = member,
                           };
            }

            throw new Exception(string.Format("Failed to update Loyalty Member: {0} - {1}", clientResponse.LoyaltyResultCode, clientResponse.ResultDescription));
        }
    }
}
