/*
 * Internal serializable response that pairs a result code with an array of matching Address
 * records.
 */
namespace Calrevel.Connect.DataContracts.Utility{
    using System.Runtime.Serialization;
    using Calrevel.Connect.DataContracts.Utility;

    [DataContract]
    class ValidateAddressResponse
    {
        [DataMember]
        public ResultCode ResultCode { get; set; }

        [DataMember]
        public Address[] Addresses { get; set; }
    }
}
