/*
 * Serializable base request that carries the caller's user session id along with an optional
 * client id, client name and client class; each property is a data member.
 */
namespace Calrevel.Connect.DataContracts{
    using System.Runtime.Serialization;

    [DataContract]
    public class Request
    {
        [DataMember]
        public string UserSessionId { get; set; }

        [DataMember]
        public string OptionalClientId { get; set; } 

        [DataMember]
        public string OptionalClientName { get; set; }

        [DataMember]
        public string OptionalClientClass { get; set; }
    }
}
