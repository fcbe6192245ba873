/*
 * Fetches one loyalty member's transactions for a date range from the loyalty web service and
 * keeps only those that have activity, optionally capped at a maximum count. GetTransactionHistory
 * validates the request, builds a return-transactions message with MsgBuilder and sends it through
 * the injected web client. It copies the result code and both descriptions onto the response. Only
 * result code 0 passes the reply XML to the injected parser, code 1 yields an empty list, and any
 * other code leaves MemberTransactions unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Loyalty.Services.Requests.LoyaltyTransactionHistory;
using Calrevel.Connect.Loyalty.Services.Responses.LoyaltyTransactionHistoryResponse;
using Calrevel.Connect.LoyaltyClient;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Loyalty.Interpreter.DataTypes;
using Calrevel.Loyalty.Interpreter.MessageParsers;
using Calrevel.Loyalty.Interpreter.RequestParameters;

namespace Calrevel.Connect.Loyalty.Services
{
    public class LoyaltyTransactionHistoryService : ILoyaltyTransactionHistoryService
    {
        private readonly ILoyaltyWebServiceClient _loyaltyWebServiceClient;
        private readonly IMemberTransactionResponseParser _memberTransactionResponseParser;

        public LoyaltyTransactionHistoryService(ILoyaltyWebServiceClient loyaltyWebServiceClient, IMemberTransactionResponseParser memberTransactionResponseParser)
        {
            _loyaltyWebServiceClient = loyaltyWebServiceClient;
            _memberTransactionResponseParser = memberTransactionResponseParser;
        }

        public LoyaltyTransactionHistoryResponse GetTransactionHistory(LoyaltyTransactionHistoryRequest request)
        {
            var response = new LoyaltyTransactionHistoryResponse();

            // Validation has to run before the message is built, because the builder call reads
            // request.LoyaltyMember.MemberID.
            Validate(request);

            var messageBuilder = new MsgBuilder();

            messageBuilder.BuildReturnTransactions(ReturnMemberTransactionsParameters.FromDateRangeFactory(
                request.LoyaltyMember.MemberID,
                request.DateFrom, request.DateTo, ReturnMemberTransactionsMode.WithFilter, 0, request.CustomerLanguageTag));

            var webClientRequest = new LoyaltyWebServiceClientRequest
            {
                LoyaltyRequestMessage = messageBuilder
            };

            var webClientResponse = _loyaltyWebServiceClient.ExecuteLoyaltyRequest(webClientRequest);
            
            response.LoyaltyResponseCode = webClientResponse.LoyaltyResultCode;
            response.UserFriendlyResultDescription = webClientResponse.UserFriendlyResultDescription;
            response.ResultDescription = webClientResponse.ResultDescription;

            // Code 1 returns an empty list, while other nonzero codes return below with
            // MemberTransactions never assigned.
            if (webClientResponse.LoyaltyResultCode == 1)
            {
                response.MemberTransactions = new List<Calrevel.Loyalty.Interpreter.DataTypes.MemberTransaction>();
                return response;
            }

            if (webClientResponse.LoyaltyResultCode != 0)
            {
                return response;
            }

            // Where and Take are deferred LINQ operators, so the HasActivity filter and the cap
            // are applied when the caller enumerates MemberTransactions.
            var transactions = _memberTransactionResponseParser
                .GetMemberTransactions(webClientResponse.LoyaltyResponseXml)
                .Where(mt => mt.HasActivity);
            
            // The cap counts transactions after filtering. For example, MaxResults 5 with 8 active
            // out of 12 parsed gives the first 5 active ones, and a null MaxResults gives all 8.
            response.MemberTransactions = request.MaxResults.HasValue ? transactions.Take(request.MaxResults.Value) :  transactions;
            return response;
        }

        /// <summary>
        /// Throws ArgumentNullException for a missing request and ArgumentException for a missing
        /// member. Dates and the language tag are not checked.
        /// </summary>
        private static void Validate(LoyaltyTransactionHistoryRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            if (request.LoyaltyMember == null)
            {
                throw new ArgumentException("request.LoyaltyMember");
            }
        }
    }
}
