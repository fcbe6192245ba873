/*
 * Data contract that SetSelectedSeats posts to order/seats. It names the cinema, session and user
 * session and carries the parsed seat list, with ReturnOrder always set true by that caller.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Calrevel.Connect.Services.WebClientService
{
    [DataContract]
    public class SetSelectedSeatsRequest
    {
        [DataMember]
        public string OptionalClientClass { get; set; }

        [DataMember]
        public string OptionalClientId { get; set; }

        [DataMember]
        public string OptionalClientName { get; set; }

        [DataMember]
        public string CinemaId { get; set; }

        [DataMember]
        public string SessionId { get; set; }

        [DataMember]
        public string UserSessionId { get; set; }
        
        [DataMember]
        public bool ReturnOrder { get; set; }

        /// <summary>
        /// Each entry comes from one four-field group of the seat string, in the order the groups
        /// appear.
        /// </summary>
        [DataMember]
        public List<SelectedSeat> SelectedSeats { get; set; }
    }
}
