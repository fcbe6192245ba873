/*
 * Internal serializable request carrying a street, city and post code to be validated.
 */
namespace Calrevel.Connect.DataContracts.Utility{
    using System.Runtime.Serialization;

    [DataContract]
    class ValidateAddressRequest
    {
        [DataMember]
        public string Street { get; set; }

        [DataMember]
        public string City { get; set; }

        [DataMember]
        public string PostCode { get; set; }
    }
}
