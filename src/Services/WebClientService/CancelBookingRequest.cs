/*
 * Request data contract naming a booking number plus cinema and client identifiers, each
 * serialized as a DataMember.
 */
namespace Calrevel.Connect.Services.WebClientService
{
    using System.Runtime.Serialization;

    [DataContract]
    public class CancelBookingRequest
    {
        [DataMember]
        public int BookingNumber { get; set; }

        [DataMember]
        public string CinemaId { get; set; }

        [DataMember]
        public string ClientId { get; set; }
    }
}
