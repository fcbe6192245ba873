/*
 * Exposes cinema payment switches, each read as a boolean system setting on every access:
 * appending the cinema ID for payments, gift card payments, and unpaid bookings for all sites or
 * only loyalty members.
 */
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Configuration.Cinema
{
	public class CinemaPaymentSettings : ICinemaPaymentSettings
	{
		private readonly IConfigurationRepository _configurationRepository;

		public CinemaPaymentSettings(IConfigurationRepository configurationRepository)
		{
			_configurationRepository = configurationRepository;
		}

		public bool AppendCinemaIdForPayments
		{
			get { return _configurationRepository.GetSystemSetting<bool>("IT_AppendCinemaIdForPayments"); }
		}

		public bool GiftCardPaymentEnabled
		{
			get { return _configurationRepository.GetSystemSetting<bool>("IT_GiftCardPaymentEnabled"); }
		}

		public bool EnableUnpaidBookingsForAllSites
		{
			get { return _configurationRepository.GetSystemSetting<bool>("IT_EnableUnpaidBookingsForAllSites"); }
		}

		/// <summary>
		/// This is read separately from EnableUnpaidBookingsForAllSites; this class does not
		/// combine the two.
		/// </summary>
		public bool RestrictUnpaidBookingsToLoyaltyMembers
		{
			get { return _configurationRepository.GetSystemSetting<bool>("IT_RestrictUnpaidBookingsToLoyaltyMembers"); }
		}
	}
}
