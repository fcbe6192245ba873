/*
 * Serializable data about a voucher-backed ticket: barcode and optional PIN, ticket type, price in
 * cents, loyalty and complimentary flags, and remaining redemptions.
 */
using System;

namespace Calrevel.Connect
{
    [Serializable]
    public class VoucherTicket
    {
        public string TicketTypeCode { get; set; }
        public string TicketAreaCategorySequenceNumber { get; set; }
        public bool IsLoyaltyTicket { get; set; }
        public bool IsComplimentaryTicket { get; set; }
        public long TicketPriceInCents { get; set; }
        public bool RequiresPIN { get; set; }
        public string Barcode { get; set; }
        public string PIN { get; set; }
        public int NumberOfRemainingRedemptions { get; set; }
        public int? TotalTicketFeePerTicketAmountInCents { get; set; }
    }
}
