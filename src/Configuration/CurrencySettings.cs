/*
 * Exposes the currency scale as an integer read on every access; with a scale of 2, 350 minor
 * units are 3.50.
 */
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Configuration
{
	public class CurrencySettings : ICurrencySettings
	{
		private readonly IConfigurationRepository _configurationRepository;

		public CurrencySettings(IConfigurationRepository configurationRepository)
		{
			_configurationRepository = configurationRepository;
		}

		public int CurrencyScale
		{
			// The value comes from the "CurrencyScale" setting.
			get { return _configurationRepository.GetSystemSetting<int>("CurrencyScale"); }
		}
	}
}
