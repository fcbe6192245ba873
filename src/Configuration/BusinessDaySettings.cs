/*
 * Reads business day settings from system configuration on each access: the hour the business day
 * starts, parsed from text such as "07:00PM", and the default showtime grouping with a fallback.
 */
using System;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Configuration
{
	public class BusinessDaySettings : IBusinessDaySettings
	{
		private readonly IConfigurationRepository _configurationRepository;

		public BusinessDaySettings(IConfigurationRepository configurationRepository)
		{
			_configurationRepository = configurationRepository;
		}

		public int StartTimeOfDay
		{
			get
			{
				var startTimeOfDayString = _configurationRepository.GetSystemSetting<string>("StartTimeOfDay");
				return ConvertStartTimeOfDayStringToInt(startTimeOfDayString);
			}
		}

		public ShowtimeGrouping DefaultShowtimeGrouping
		{
			get
			{
				string defaultShowtimeGroupingSetting = _configurationRepository.GetSystemSetting<string>("DefaultShowtimeGrouping");
				ShowtimeGrouping defaultShowtimeGroup;
				// Null or unparsable text, including a name in the wrong case, falls back to
				// CalendarDay.
				if (!Enum.TryParse(defaultShowtimeGroupingSetting, out defaultShowtimeGroup))
				{
					return ShowtimeGrouping.CalendarDay;
				}

				return defaultShowtimeGroup;
			}
		}

		/// <summary>
		/// Expects two hour digits at the start and an AM or PM suffix from index 5. The suffix is
		/// everything from there, so "07:00 PM" keeps 7, and text without a suffix, such as
		/// "13:00", returns 13 unchanged.
		/// </summary>
		internal static int ConvertStartTimeOfDayStringToInt(string startTimeOfDayString)
		{
			var hourSubstring = startTimeOfDayString.Substring(0, 2);
			var startTimeHour = int.Parse(hourSubstring);

			var hourAMPM = startTimeOfDayString.Substring(5);
			if (startTimeHour == 12 && (hourAMPM.Equals("AM", StringComparison.OrdinalIgnoreCase) || hourAMPM.Equals("PM", StringComparison.OrdinalIgnoreCase)))
			{
				startTimeHour = 0;
			}
			if (hourAMPM.Equals("PM", StringComparison.OrdinalIgnoreCase))
			{
				// "12:00PM" gives 12, and "12:00AM" gives 0, because the twelve o'clock hour counts from 0.
				startTimeHour += 12;
			}

			return startTimeHour;
		}
	}
}
