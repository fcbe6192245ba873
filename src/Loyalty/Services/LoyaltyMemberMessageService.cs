/*
 * Marks a loyalty member message as read. It builds a request message from the member, recognition
 * and message ids, sends it through the injected loyalty web service client, and turns the numeric
 * result code into a success flag. A nonzero code is logged with its description and reported as a
 * failure, not thrown.
 */
using Calrevel.Connect.LoyaltyClient;
using Calrevel.Connect.Services.Requests.LoyaltyMemberMessage;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Web;

namespace Calrevel.Connect.Loyalty.Services
{

    public class LoyaltyMemberMessageService : ILoyaltyMemberMessageService
    {
        private readonly ILoyaltyWebServiceClient _loyaltyWebServiceClient;
        private readonly ILogger _logger;

        public LoyaltyMemberMessageService(ILoyaltyWebServiceClient loyaltyWebServiceClient, ILogger logger)
        {
            _loyaltyWebServiceClient = loyaltyWebServiceClient;
            _logger = logger;

        }

        public MarkMessageAsReadResponse MarkMessageAsRead(MarkMessageAsReadRequest request)
        {
            // A fresh builder is created on each call, so no message state is shared between
            // calls.
            var msgBuilder = new MsgBuilder();
            msgBuilder.BuildMarkMessageAsRead(request.MemberId, request.RecognitionId, request.MessageId);

            var webServiceResponse =
                _loyaltyWebServiceClient.ExecuteLoyaltyRequest(
                    new LoyaltyWebServiceClientRequest
                    {
                        LoyaltyRequestMessage = msgBuilder
                    });

            // Zero is the only success code, and the same test sets Success below, so every logged
            // failure also returns Success false.
            if (webServiceResponse.LoyaltyResultCode != 0)
            {
                _logger.LogMessage(string.Format("Unable to mark message as read. ResultCode: {0}, ResultDescription: {1}",
                                                 webServiceResponse.LoyaltyResultCode,
                                                 webServiceResponse.ResultDescription));
            }

            var response = new MarkMessageAsReadResponse
            {
                Success = webServiceResponse.LoyaltyResultCode == 0
            };

            return response;
        }
    }
}
