/*
 * Resolves the primary and alternate data languages: each access reads a language ID from system
 * configuration and looks it up in the language repository, with nothing held in this class
 * between reads.
 */
using Calrevel.Connect.Repositories;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Configuration
{
	public class LanguageSettings : ILanguageSettings
	{
		private readonly IConfigurationRepository _configurationRepository;
		private readonly IReadOnlyRepository<Language> _languageRepository;

		public LanguageSettings(IConfigurationRepository configurationRepository, IReadOnlyRepository<Language> languageRepository)
		{
			_configurationRepository = configurationRepository;
			_languageRepository = languageRepository;
		}

		public Language PrimaryDataLanguage
		{
			get
			{
				var primaryDataLanguageId = _configurationRepository.GetSystemSetting<string>("PrimaryDataLanguage");
				// The repository's GetById decides what comes back for an unknown or missing ID.
				return _languageRepository.GetById(primaryDataLanguageId);
			}
		}

		public Language AlternateDataLanguage
		{
			get
			{
				var alternateDataLanguageId = _configurationRepository.GetSystemSetting<string>("AlternateDataLanguage");
				return _languageRepository.GetById(alternateDataLanguageId);
			}
		}
	}
}
