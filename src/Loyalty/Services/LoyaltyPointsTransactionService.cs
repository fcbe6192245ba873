/*
 * Posts a points adjustment for a member to the loyalty web service. The request and its member
 * and balance type are checked first, then the parameters are built with transaction type "ADJUST"
 * and the current local time. They are sent as a single points-transaction message, and any
 * non-zero result code throws with the code and its description.
 */
using System;
using Calrevel.Connect.LoyaltyClient;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Loyalty.Interpreter.RequestParameters;
using Loyalty = Calrevel.Connect.Loyalty;

namespace Calrevel.Connect.Loyalty.Services
{
    public class LoyaltyPointsTransactionService : ILoyaltyPointsTransactionService
    {
        private readonly ILoyaltyWebServiceClient _loyaltyWebServiceClient;

        public LoyaltyPointsTransactionService(ILoyaltyWebServiceClient loyaltyWebServiceClient)
        {
            _loyaltyWebServiceClient = loyaltyWebServiceClient;
        }

        public void ProcessPointsTransaction(Loyalty.Services.Requests.PointsTransaction.PointsTransactionRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // Missing member or balance type throws ArgumentException with the property path as
            // its message.
            if (request.LoyaltyMember == null)
                throw new ArgumentException("request.LoyaltyMember");

            if (request.BalanceType == null)
                throw new ArgumentException("request.BalanceType");

            int balanceTypeId;
            
            // The TryParse result is ignored, so a non-numeric BalanceTypeID such as "abc" leaves
            // balanceTypeId at 0 and the request is still sent.
            int.TryParse(request.BalanceType.BalanceTypeID, out balanceTypeId);
            
            var transactionParameters = PointsTransactionRequestParameters.FromBalanceTypeFactory(
                request.LoyaltyMember.MemberID,
                balanceTypeId,
                DateTime.Now,
                request.Points,
                "ADJUST",
                request.PointSourceCode,
                request.PointReportingTypeCode,
                request.PointMetaDataCode,
                request.Reason);

            var msgBuilder = new MsgBuilder();
            msgBuilder.BuildTransPts(transactionParameters);

            var loyaltyClientRequest = new LoyaltyWebServiceClientRequest
                                         { LoyaltyRequestMessage = msgBuilder };

            var loyaltyClientResponse = _loyaltyWebServiceClient.ExecuteLoyaltyRequest(loyaltyClientRequest);

            // A non-zero result code throws with both code and description, so callers see nothing
            // unless it fails.
            if (loyaltyClientResponse.LoyaltyResultCode != 0)
            {
                throw new Exception(string.Format("Unexpected error processing points transaction - response code {0} - {1}", loyaltyClientResponse.LoyaltyResultCode, loyaltyClientResponse.ResultDescription));
            }
            
        }
    }
}
