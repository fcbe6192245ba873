/*
 * Reports whether member tickets must go on a separate order, read as a boolean system setting on
 * every access.
 */
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Configuration
{
	public class ThirdPartyMemberTicketsSettings : IThirdPartyMemberTicketsSettings
	{
		private readonly IConfigurationRepository _configurationRepository;

		public ThirdPartyMemberTicketsSettings(IConfigurationRepository configurationRepository)
		{
			_configurationRepository = configurationRepository;
		}

		public bool EnforceMemberTicketsOnSeperateOrder
		{
			get { return _configurationRepository.GetSystemSetting<bool>("EnforceMemberTicketsOnSeparateOrder"); }
		}
	}
}
