// The project's own web-sales order layer (Calrevel.Connect.WebClient): payment requests, the
// interfaces its callers implement, and the ticketing service's seat layout area.
using System.Collections.Generic;

namespace Calrevel.Connect.WebClient.Services.Requests
{
    public class ActionCalrevelPaymentRequest
    {
        public string BookingName { get; set; }
        public bool UnpaidBooking { get; set; }
        public bool SetMemberOnPayment { get; set; }

        /// <summary>
        /// First phase of a payment taken outside: the cinema books the order, and the completion
        /// phase records the payment and completes it.
        /// </summary>
        public bool SplitPaymentProcess { get; set; }
        public bool GetPrintData { get; set; }
        public string PrintTemplate { get; set; }
        public bool PrintTickets { get; set; }
        public bool PrintReceipt { get; set; }
        public bool GenerateConcessionVoucherPrintStream { get; set; }
        public bool LoyaltyViaSalesServer { get; set; }
        public string LoyaltyLocalSettings { get; set; }
        public string BrowserSession { get; set; }
        public string UserLanguageTag { get; set; }
    }

    public class ActionCalrevelPaymentCompletionPhaseRequest : ActionCalrevelPaymentRequest
    {
        public PaymentData PayData { get; set; }
        public bool ExternalPayment { get; set; }
    }
}

namespace Calrevel.Connect.WebClient
{
    public interface IWebClientSessionTicketType
    {
    }

    public interface IWebClientLoyaltyCommunicationSettings
    {
    }
}

namespace Calrevel.Connect.WebClient.Interfaces
{
    public interface IWebClientSessionTicketTypeRepository
    {
        IWebClientSessionTicketType GetTicketType(string cinemaId, string sessionId, string ticketTypeCode);
    }
}

namespace Calrevel.Connect.WebClient.TicketService
{
    /// <summary>
    /// One area of a seat layout from the ticketing service.
    /// </summary>
    public class Area
    {
        public string AreaCategoryCode { get; set; }
        public int Number { get; set; }
        public string Description { get; set; }
        public IList<Calrevel.Connect.Services.WebClientService.Row> Rows { get; set; }
    }
}
