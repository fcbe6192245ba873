/*
 * Holds the values collected for a web payment: user and customer details, mobile device make and
 * model, card number, type and expiry, the SMS opt-in, a loyalty card number, the attempt number,
 * a token, a bank service and a transaction reference. It has no behaviour of its own. Card expiry
 * month and year are kept as strings.
 */
namespace Calrevel.Connect
{
    public class OrderWebPaymentData
    {
        public string UserId { get; set; }

        public string CustomerName { get; set; }

        public string CustomerPhone { get; set; }

        public string CustomerMobileMake { get; set; }

        public string CustomerMobileModel { get; set; }

        public string CardNumber { get; set; }

        public string CardType { get; set; }

        public string CardExpiryMonth { get; set; }

        public string CardExpiryYear { get; set; }

        public bool HasCheckedSendSMS { get; set; }

        public string LoyaltyCardNumber { get; set; }

        public int AttemptNumber { get; set; }

        public string Token{ get; set; }

        public string BankService{ get; set; }

        public string CalrevelTransRef { get; set; }
    }
}
