/*
 * Exposes two gift store switches, gift wrapping and whether gift stores are shown, each read as a
 * boolean system setting on every access with no caching in this class.
 */
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Configuration.GiftStore
{
	public class GiftStoreSettings : IGiftStoreSettings
	{
		private readonly IConfigurationRepository _configurationRepository;

		public GiftStoreSettings(IConfigurationRepository configurationRepository)
		{
			_configurationRepository = configurationRepository;
		}

		public bool AllowGiftWrapping
		{
			get { return _configurationRepository.GetSystemSetting<bool>("AllowGiftWrapping"); }
		}

		public bool DisplayGiftStores
		{
			get { return _configurationRepository.GetSystemSetting<bool>("DisplayGiftStores"); }
		}
	}
}
