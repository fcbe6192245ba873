/*
 * Data contract posted to order/payment by RestSessionSeatDataService.CompleteOrder, which sends
 * PerformPayment false and the booking mode as its integer value.
 */
using System.Runtime.Serialization;

namespace Calrevel.Connect.Services.WebClientService
{
    [DataContract]
    public class CompleteOrderRequest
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
        public PaymentInfo PaymentInfo { get; set; }

        [DataMember]
        public string CustomerPhone { get; set; }

        [DataMember]
        public string CustomerName { get; set; }

        [DataMember]
        public bool PerformPayment { get; set; }

        /// <summary>
        /// Nullable here, though CompleteOrder always sets it.
        /// </summary>
        [DataMember]
        public int? BookingMode { get; set; }
    }

    [DataContract]
    public class PaymentInfo
    {
        /// <summary>
        /// Amount of the order in cents, as passed to CompleteOrder.
        /// </summary>
        [DataMember]
        public int PaymentValueCents { get; set; }
    }
}
