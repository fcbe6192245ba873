/*
 * Holds the outcome of an online voucher check: failure flags with a system message and a
 * user-facing message, and on success the ticket type code, PIN details and redemption limits.
 */
namespace Calrevel.Connect.Services.Responses.OnlineVoucherValidation
{
    public class ValidateOnlineVoucherResult
    {
        public string TicketTypeCode { get; set; }
        public string PIN { get; set; }
        public bool IsInvalidBarcode { get; set; }
        public bool VoucherRequiresPIN { get; set; }
        public bool ValidationFailed { get; set; }
        public string SystemErrorMessage { get; set; }
        public string UserFriendlyErrorMessage { get; set; }
        public int NumberOfRedemptionsRemaining { get; set; }
        public bool IsRestrictedToOneUsePerOrder { get; set; }
        public bool IsNumberOfRedemptionsRemainingExceeded { get; set; }
    }
}
