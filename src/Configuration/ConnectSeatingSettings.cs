/*
 * Supplies seat selection settings: the default mode and manual selection come from system
 * configuration on each access, while the sofa seat values are fixed.
 */
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Configuration
{
	public class ConnectSeatingSettings : IConnectSeatingSettings
	{
		private readonly IConfigurationRepository _configurationRepository;

		public ConnectSeatingSettings(IConfigurationRepository configurationRepository)
		{
			_configurationRepository = configurationRepository;
		}

		public string DefaultSeatSelectionMode
		{
			get { return _configurationRepository.GetSystemSetting<string>("DefaultSeatSelectionMode"); }
		}

		/// <summary>
		/// Fixed: sofa seats are always shown, but seat selection for sofas is never automated.
		/// </summary>
		public bool DisplaySofaSeats
		{
			get
			{
				return true;
			}
		}

		public bool AutomateSeatSelectionForSofaSeating
		{
			get
			{
				return false;
			}
		}

		public bool EnableManualSeatSelection
		{
			get { return _configurationRepository.GetSystemSetting<bool>("IT_AllowManualSeatSelection"); }
		}
	}
}
