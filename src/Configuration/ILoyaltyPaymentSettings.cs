using Calrevel.Connect.Configuration;
using Calrevel.Connect.Configuration.Cinema;

namespace Calrevel.Connect.Configuration
{
    /// <summary>
    /// Settings related to loyalty payment options (cash, card, balance)
    /// </summary>
    public interface ILoyaltyPaymentSettings
    {
        /// <summary>
        /// Determines whether this verion of the software is configured 
        /// to allow loyalty balance as a payment type
        /// </summary>
        bool LoyaltyBalanceAsPayType { get; }

        /// <summary>
        /// Whether card wallet payments are allowed.
        /// </summary>
        bool AllowCardWalletPayments { get; }
    }
}
