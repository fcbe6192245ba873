/*
 * Serialisable data contract stating how many points of one balance type expire on a given date.
 */
using System;
using System.Runtime.Serialization;

namespace Calrevel.Connect.Loyalty {

    [DataContract]
    public class ExpiryPoints
    {        
        [DataMember]
        public decimal PointsExpiring { get; set; }

        [DataMember]
        public DateTime ExpireOn { get; set; }

        [DataMember]
        public int BalanceTypeId { get; set; }
    }
}
