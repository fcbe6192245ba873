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

		public int CurrencySale
		{
			// The value comes from the "CurrencyScale" setting even though the property is named
			// CurrencySale.
			get { return _configurationRepository.GetSystemSetting<int>("CurrencyScale"); }
		}
	}
}
