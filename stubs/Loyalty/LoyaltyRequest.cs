// Replacement for the maker's loyalty client library (Calrevel.Loyalty.Client): sends one loyalty
// request. The client settings string (src's LoyaltyLocalSettings) names the loyalty server; here it
// is the name a LoyaltyServerStandIn was started under, in this process.
using System.Collections.Generic;
using Calrevel.Loyalty.StandIn;

namespace Calrevel.Loyalty.Client
{
    public class Param
    {
        public Param(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public class LoyaltyRequest
    {
        private readonly Dictionary<string, string> _requestParams = new Dictionary<string, string>();

        public string ClientSettings { get; set; }
        public string ClientId { get; set; }
        public string AppID { get; set; }
        public string ClientDataItems { get; set; }
        public bool SkipParse { get; set; }
        public List<Param> ResponseParams { get; private set; }

        public void set_RequestParams(string name, string value)
        {
            _requestParams[name] = value;
        }

        /// <summary>
        /// Returns 0 when the server answered ("responsemsg" holds the answer XML), or -1 when no
        /// server is known by the client settings ("responsedesc" says why).
        /// </summary>
        public int Request(string message, string requestType)
        {
            var server = LoyaltyServerStandIn.Find(ClientSettings);
            if (server == null)
            {
                ResponseParams = new List<Param> { new Param("responsedesc", "No loyalty server at '" + ClientSettings + "'") };
                return -1;
            }

            ResponseParams = new List<Param> { new Param("responsemsg", server.Handle(requestType, _requestParams)), new Param("responsedesc", "") };
            return 0;
        }
    }
}
