/*
 * Holds a loyalty call's result code and descriptions as parsed from the response XML, together
 * with that raw XML.
 */
using Calrevel.Connect.LoyaltyClient;

namespace Calrevel.Connect.LoyaltyClient{
    public class LoyaltyWebServiceClientResponse
    {
        public int LoyaltyResultCode { get; set; }
        public string LoyaltyResponseXml { get; set; }
        public string ResultDescription { get; set; }
        public string UserFriendlyResultDescription { get; set; }
    }
}
