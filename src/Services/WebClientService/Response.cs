/*
 * Result-code holder that, unlike its neighbours, carries no DataContract attributes.
 */
using Calrevel.Connect.DataContracts;

namespace Calrevel.Connect.Services.WebClientService
{
    public class Response
    {
        public ResultCode Result { get; set; }
    }
}
