using System;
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
		/// Read from the "DefaultDisplaySessionCutOffMins" setting, so the value is in minutes.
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
				return ConvertStartTimeOfDayStringToInt(startTimeOfDayString);
			}
		}

		/// <summary>
		/// Parses the same way as in BusinessDaySettings: "07:00PM" gives 19.
		/// </summary>
		private static int ConvertStartTimeOfDayStringToInt(string startTimeOfDayString)
		{
			var hourSubstring = startTimeOfDayString.Substring(0, 2);
			var startTimeHour = int.Parse(hourSubstring) % 12;

			var hourAMPM = startTimeOfDayString.Substring(5);
			if (hourAMPM.Equals("PM", StringComparison.OrdinalIgnoreCase))
			{
				startTimeHour += 12;
			}

			return startTimeHour;
		}
	}
}
