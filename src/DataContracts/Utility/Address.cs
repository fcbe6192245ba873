/*
 * Serializable postal address with state, zip code, suburb, two address lines, city and a
 * validation reference. It is the element type of the address array returned by the
 * validate-address response.
 */
namespace Calrevel.Connect.DataContracts.Utility{
    using Calrevel.Connect.DataContracts.Utility;
    using System.Runtime.Serialization;

    [DataContract]
    public class Address
    {
        [DataMember]
        public string State { get; set; }
        
        [DataMember]
        public string ZipCode { get; set; }
        
        [DataMember]
        public string Suburb { get; set; }
        
        [DataMember]
        public string Address1 { get; set; }
        
        [DataMember]
        public string Address2 { get; set; }
        
        [DataMember]
        public string City { get; set; }

        [DataMember]
        public string ValidationReference { get; set; }
    }
}
