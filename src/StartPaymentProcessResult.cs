namespace Calrevel.Connect
{
    public class StartPaymentProcessResult
    {
        /// <summary>
        /// When Succeeded is false, check UnpaidBookingsNoLongerAvailable to see whether the cause
        /// was that the booking spots are gone.
        /// </summary>
        public bool Succeeded { get; set; }

        public PaymentProcessType PaymentProcessType { get; set; }

        public string ExternallyHostedPaymentUrl { get; set; }

        /// <summary>
        /// If the result has succeeded is false this may return true if the booking spots are no longer available.
        /// </summary>
        public bool UnpaidBookingsNoLongerAvailable { get; set; }
    }
}
