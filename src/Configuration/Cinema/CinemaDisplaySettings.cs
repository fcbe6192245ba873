/*
 * Fixed display settings with IncludeCinOperatorSite always false.
 */
namespace Calrevel.Connect.Configuration.Cinema
{
	public class CinemaDisplaySettings : ICinemaDisplaySettings
	{
		public bool IncludeCinOperatorSite
		{
			get { return false; }
		}
	}
}
