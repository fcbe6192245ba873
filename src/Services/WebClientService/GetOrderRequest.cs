/*
 * Data contract for reading a user's order. RestSessionSeatDataService.GetOrder fills it with the
 * booking mode as an integer and ProcessOrderValue false.
 */
using System.Runtime.Serialization;

namespace Calrevel.Connect.Services.WebClientService
{
    [DataContract]
    public class GetOrderRequest
    {
        [DataMember]
        public string OptionalClientClass { get; set; }

        [DataMember]
        public string OptionalClientId { get; set; }

        [DataMember]
        public string OptionalClientName { get; set; }

        [DataMember]
        public string UserSessionId { get; set; }

        [DataMember]
        public bool ProcessOrderValue { get; set; }

        [DataMember]
        public int BookingMode { get; set; }
    }
}
