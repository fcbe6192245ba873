/*
 * Decides whether price scheme pricing can be used: the price scheme setting must be on and
 * authentication must be enabled.
 */
using Calrevel.Connect.Repositories;
using Calrevel.WebServices.Security.Configuration;

namespace Calrevel.Connect.TicketPriceScheme
{
	public class PricingPlatformConfigurationValidator : IPricingPlatformConfigurationValidator
	{
		private readonly IPricingPlatformSettings _pricingPlatformSettings;
		private readonly ISecuritySettings _securitySettings;
		private readonly Web.ILogger _logger;
		
		public PricingPlatformConfigurationValidator(IPricingPlatformSettings pricingPlatformSettings, ISecuritySettings securitySettings, Web.ILogger logger)
		{
			_pricingPlatformSettings = pricingPlatformSettings;
			_securitySettings = securitySettings;
			_logger = logger;
		}

		public virtual bool VerifyPricingPlatformConfiguration()
		{
			// A disabled price scheme setting returns false without logging; only missing
			// authentication is logged.
			if (!_pricingPlatformSettings.CheckForPriceSchemes)
			{
				return false;
			}

			if (!_securitySettings.EnableAuthentication)
			{
				_logger.LogMessage("Can not get Price Scheme price. Connect Authentication is not enabled.");
				return false;
			}

			return true;
		}
	}
}
