/*
 * Cinema payment flags; AppendCinemaIdForPayments is read by CinemaPaymentUtilities to suffix the
 * workstation name.
 */
namespace Calrevel.Connect.Configuration.Cinema
{
    public interface ICinemaPaymentSettings
    {
        bool AppendCinemaIdForPayments { get; }
        bool GiftCardPaymentEnabled { get; }

        bool EnableUnpaidBookingsForAllSites { get; }
        bool RestrictUnpaidBookingsToLoyaltyMembers { get; }
    }
}
