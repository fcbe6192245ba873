/*
 * Gathers the inputs for validating an online voucher: the barcode, session and cinema are set by
 * the constructor, and the other properties add options such as a PIN, an area category, a seat
 * reservation check, a temporary transaction id, a language tag and a ticket quantity.
 */
namespace Calrevel.Connect.Services.Requests.OnlineVoucherValidation
{
    public class ValidateOnlineVoucherRequest
    {
        /// <summary>
        /// Only the barcode, session and cinema are set here; the other properties keep their
        /// defaults (false, null or zero) until a caller assigns them.
        /// </summary>
        public ValidateOnlineVoucherRequest(string voucherBarcode, Session session, Cinema cinema)
        {
            VoucherBarcode = voucherBarcode;
            Cinema = cinema;
            Session = session;
        }

        public Cinema Cinema { get; set; }
        public Session Session { get; set; }
        public string VoucherBarcode { get; set; }
        public bool ValidateIndividually { get; set; }
        public string VoucherPin { get; set; }
        public string AreaCategoryCode { get; set; }
        public bool ValidateAgainstSeatReservation { get; set; }
        public string TempTransactionId { get; set; }
        public string CustomerLanguageTag { get; set; }
        public int VoucherTicketQuantity { get; set; }
    }
}
