/*
 * Carries the details of a refund to be recorded: the booking, amount, payment data, what was
 * refunded, reason and comment, plus optional ticket and concession lists and a LineItemsSpecified
 * flag.
 */
using System.Collections.Generic;
using Calrevel.Connect.WebClient;

namespace Calrevel.Connect.Refunds
{
    public class RecordRefundRequest
    {
        public Order Booking { get; set; }
        public IEnumerable<Ticket> Tickets { get; set; }
        public IEnumerable<Concession> Concessions { get; set; }
        public int AmountRefunded { get; set; }
        public PaymentData Paydata { get; set; }
        public bool HasRefundedBookingFee { get; set; }
        public bool HasRefundedInventory { get; set; }
        public string UserId { get; set; }
        public bool PriorDayRefund { get; set; }
        public string Reason { get; set; }
        public string Comment { get; set; }
        public bool LineItemsSpecified { get; set; }
    }
}
