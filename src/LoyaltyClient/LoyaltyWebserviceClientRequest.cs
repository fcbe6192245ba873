/*
 * Wraps the loyalty MsgBuilder message that LoyaltyWebServiceClient executes.
 */
using Calrevel.Connect.LoyaltyClient;

namespace Calrevel.Connect.LoyaltyClient{
    using Calrevel.Loyalty.Interpreter;

    public class LoyaltyWebServiceClientRequest
    {
        public MsgBuilder LoyaltyRequestMessage { get; set; }
    }
}
