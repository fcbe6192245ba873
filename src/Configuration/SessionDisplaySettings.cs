/*
 * Supplies session display settings read from system configuration on every access: a start time
 * cut-off in minutes, switches for business date and attribute grouping, and the hour the business
 * day starts.
 */
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Configuration
{
	public class SessionDisplaySettings : ISessionDisplaySettings
	{
		private readonly IConfigurationRepository _configurationRepository;

		public SessionDisplaySettings(IConfigurationRepository configurationRepository)
		{
			_configurationRepository = configurationRepository;
		}

		/// <summary>
		/// The value is passed through as stored; the minutes unit comes from the setting key, and
		/// nothing here converts it.
		/// </summary>
		public int SessionStartTimeCutOff
		{
			get { return _configurationRepository.GetSystemSetting<int>("DefaultDisplaySessionCutOffMins"); }
		}

		public bool DisplaySessionsByBusinessDate
		{
			get { return _configurationRepository.GetSystemSetting<bool>("DisplaySessionsByBusinessDate"); }
		}

		public bool GroupSessionsByAttributes
		{
			get { return _configurationRepository.GetSystemSetting<bool>("GroupSessionsByAttributes"); }
		}

		public int StartTimeOfDay
		{
			get
			{
				var startTimeOfDayString = _configurationRepository.GetSystemSetting<string>("StartTimeOfDay");
				// Parsed as in BusinessDaySettings: "07:00PM" gives 19.
				return BusinessDaySettings.ConvertStartTimeOfDayStringToInt(startTimeOfDayString);
			}
		}
	}
}
