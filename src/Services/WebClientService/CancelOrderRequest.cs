/*
 * Request data contract whose only serialized member is a user session identifier.
 */
namespace Calrevel.Connect.Services.WebClientService
{
    using System.Runtime.Serialization;

    [DataContract]
    public class CancelOrderRequest
    {
        [DataMember]
        public string UserSessionId { get; set; }
    }
}
