/*
 * Exposes the CheckForPriceSchemes flag, fetched as a bool system setting from the configuration
 * repository on each property read.
 */
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.TicketPriceScheme
{
	public class PricingPlatformSettings : IPricingPlatformSettings
	{
		private readonly IConfigurationRepository _configurationRepository;
		
		public PricingPlatformSettings(IConfigurationRepository configurationRepository)
		{
			_configurationRepository = configurationRepository;
		}

		public bool CheckForPriceSchemes
		{
			get { return _configurationRepository.GetSystemSetting<bool>("CheckForPriceSchemes"); }
		}
	}
}
