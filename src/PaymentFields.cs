using System;

namespace Calrevel.Connect
{
    /// <summary>
    /// Holds the card and bank account details entered for a payment, a gateway authorisation id,
    /// and whether to save the card to a wallet, with no logic of its own.
    /// </summary>
    public class PaymentFields
    {
        public string CardType { get; set; }

        public string CardName { get; set; }

        public string CardNumber { get; set; }

        public string CardCVC { get; set; }
        
        public string CardIssueNumber { get; set; }

        public string ZipCode { get; set; }

        public string BankAccountNumber { get; set; }

        public string BankSortCode { get; set; }
        
        public string BankName { get; set; }

        /// <summary>
        /// Nullable, like the two card dates, so a missing value stays distinct from zero.
        /// </summary>
        public int? NumberOfInstalments { get; set; }

        public DateTime? CardExpiryDate { get; set; }
        
        public DateTime? CardValidFromDate { get; set; }

        public string GatewayAuthId { get; set; }

        public bool SaveCardToWallet { get; set; }
    }
}
