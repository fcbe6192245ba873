/*
 * Holds one payment recorded against an order, filled by the order payment repository from either
 * the live or the history payment table. Money amounts are whole cents, and card month and year
 * values are kept as strings.
 */
using System;
namespace Calrevel.Connect
{
    public class OrderPayment
    {
        public int Id { get; set; }
        public Order Order { get; set; }
        public string UserId { get; set; }
        public string PaymentTypeCode { get; set; }
        public int AmountInCents { get; set; }
        public DateTime DateProcessed { get; set; }
        public string Status { get; set; }
        public string NameOnCard { get; set; }
        public string CardNumber { get; set; }
        public string CardExpiryMonth { get; set; }
        public string CardExpiryYear { get; set; }
        public string CardType { get; set; }
        public string CardValidMonth { get; set; }
        public string CardValidYear { get; set; }
        public string TenderCategory { get; set; }
        public string PaymentStatus { get; set; }
        public int PaymentSequence { get; set; }
        public int BilledAmountInCents { get; set; }
        public string TransactionReference { get; set; }
        /// <summary>
        /// Not read from a column. It is set true when Status is "P" in either case.
        /// </summary>
        public bool IsPaid { get; set; }
    }
}
