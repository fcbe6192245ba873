/*
 * Turns system settings into typed values for the rest of the service layer. Most properties read
 * one named key from the configuration repository on every get, with no caching, through
 * GetSystemSetting<T>. Some properties derive their value: cultures from culture names with an
 * optional currency symbol, enums parsed from strings, language file names looked up by ID, and
 * the start of the next business week from a configured day. Loyalty local settings come from a
 * separate repository. A few members return fixed values without reading any setting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Calrevel.Connect.Configuration.Ticketing;
using Calrevel.Connect.Repositories;
using Calrevel.Web.Repository;
using Calrevel.Web.Utilities;

namespace Calrevel.Connect.Services
{
    public class ConfigurationService : IConfigurationService
    {
        private readonly IConfigurationRepository _configurationRepository;
        private readonly ILoyaltyConfigurationRepository _loyaltyConfigurationRepository;
        private readonly IGetAllRepository<Language> _languageRepository;

        public ConfigurationService(
            IConfigurationRepository configurationRepository,
            ILoyaltyConfigurationRepository loyaltyConfigurationRepository,
            IGetAllRepository<Language> languageRepository)
        {
            this._configurationRepository = configurationRepository;
            _loyaltyConfigurationRepository = loyaltyConfigurationRepository;
        	_languageRepository = languageRepository;
        }

        public bool LoyaltyUsesHOCodes
        {
            get
            {
                return _configurationRepository.GetSystemSetting<bool>("LoyaltyUsesHOCodes");
            }
        }

        /// <summary>
        /// Lookups use the key string, not the property name, and several differ from the property
        /// name. Examples are SMTPServer, EPurchasesAdminEmail, CdnUri and
        /// OverrideBaseCultureCurrencySymbol, so renaming a property leaves the stored key
        /// unchanged.
        /// </summary>
        public string SmtpServer
        {
            get
            {
                return _configurationRepository.GetSystemSetting<string>("SMTPServer");
            }
        }

        public string SmtpSenderConnect
        {
            get
            {
                return _configurationRepository.GetSystemSetting<string>("SMTPSenderConnect");
            }
        }

        public string SmtpSenderDisplayNameConnect
        {
            get
            {
                return _configurationRepository.GetSystemSetting<string>("SMTPSenderDisplayNameConnect");
            }
        }

        public bool SendBookingConfirmationEmails
        {
            get
            {
                return _configurationRepository.GetSystemSetting<bool>("SendBookingConfirmationEmails");
            }
        }

        public string ConfirmationEmailCopyAddress
        {
            get
            {
                return _configurationRepository.GetSystemSetting<string>("ConfirmationEmailCopyAddress");
            }
        }

        public bool SendPrintAtHomeTicketWithEmail
        {
            get
            {
                return _configurationRepository.GetSystemSetting<bool>("SendPrintAtHomeTicketWithEmail");
            }
        }

        public bool SendPassesWithEmail
        {
            get
            {
                return _configurationRepository.GetSystemSetting<bool>("SendPassesWithEmail");
            }
        }

        public string LongDateDisplayFormat
        {
            get
            {
                return _configurationRepository.GetSystemSetting<string>("LongDateDisplayFormat");
            }
        }

        public string ShortDateDisplayFormat
        {
            get
            {
                return _configurationRepository.GetSystemSetting<string>("ShortDateDisplayFormat");
            }
        }

        public string RowSeatSeparator
        {
            get
            {
                return _configurationRepository.GetSystemSetting<string>("RowSeatSeparator");
            }
        }

        public string TimeDisplayFormat
        {
            get
            {
                return _configurationRepository.GetSystemSetting<string>("TimeDisplayFormat");
            }
        }

        /// <summary>
        /// A new CultureInfo is built on every get. A missing or empty BaseCulture falls back to
        /// the current culture. A non-empty currency override then replaces the symbol. Example:
        /// BaseCulture "en-GB" with override "GBP" gives en-GB formatting with the symbol "GBP".
        /// </summary>
        public CultureInfo PrimaryLanguageCultureInfo
        {
            get
            {
                var baseCulture = _configurationRepository.GetSystemSetting<string>("BaseCulture");

                CultureInfo cultureInfo;

                if (string.IsNullOrEmpty(baseCulture))
                {
                    // CultureInfo.CurrentCulture can be read-only, and setting CurrencySymbol on a
                    // read-only culture throws InvalidOperationException. The clone is writable
                    // and leaves the thread's culture untouched.
                    cultureInfo = (CultureInfo)CultureInfo.CurrentCulture.Clone();
                }
                else
                {
                    // An unknown culture name makes this constructor throw
                    // CultureNotFoundException, so a bad BaseCulture setting surfaces on every
                    // read.
                    cultureInfo = new CultureInfo(baseCulture);
                }

                // CurrencySymbolOverride is another repository read, so this getter reads settings
                // twice, or three times when the override is applied.
                if (!string.IsNullOrEmpty(CurrencySymbolOverride))
                {
                    cultureInfo.NumberFormat.CurrencySymbol = CurrencySymbolOverride;
                }

                return cultureInfo;
            }
        }

        /// <summary>
        /// Returns null when the setting is missing or empty. IsDualLanguage depends on that null.
        /// </summary>
        public CultureInfo AlternateLangugeCultureInfo
        {
            get
            {
                var alternateLanguageCulture = _configurationRepository.GetSystemSetting<string>("AlternateLanguageCulture");

                if (!string.IsNullOrEmpty(alternateLanguageCulture))
                {
                    return new CultureInfo(alternateLanguageCulture);
                }

                return null;
            }
        }

        [Obsolete("Use Calrevel.Connect.Configuration.ILanguageSettings instead")]
		public string PrimaryDataLanguage
		{
			get
			{
				var key = _configurationRepository.GetSystemSetting<string>("PrimaryDataLanguage");
				// The language whose ID equals the setting is looked up. Where comes before
				// AsEnumerable, so the filter is part of the repository query. A missing key or
				// unmatched ID gives null, not a file name.
				var language = _languageRepository.GetAll().Where(l => l.ID == key).AsEnumerable().FirstOrDefault();
				
				return language == null ? null : language.FileName;
			}
		}

        [Obsolete("Use Calrevel.Connect.Configuration.ILanguageSettings instead")]
		public string AlternateDataLanguage
		{
			get
			{
				var key = _configurationRepository.GetSystemSetting<string>("AlternateDataLanguage");
				var language = _languageRepository.GetAll().Where(l => l.ID == key).AsEnumerable().FirstOrDefault();

				return language == null ? null : language.FileName;
			}
		}

        public bool IsDualLanguage
        {
            get
            {
                // This builds the alternate CultureInfo just to test it. An invalid
                // AlternateLanguageCulture name therefore throws here as well.
                return this.AlternateLangugeCultureInfo != null;
            }
        }

        public bool HasLoyaltyIntegration
        {
            get
            {
                return _configurationRepository.GetSystemSetting<bool>("LoyaltyIntegration");
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and anything unmatched, including a missing
        /// setting, falls back to All. Example: "none" in lower case gives All, not None.
        /// </summary>
        public PrintAtHomeSites PrintAtHomeSites
        {
            get
            {
                var printAtHomeSitesSetting = _configurationRepository.GetSystemSetting<string>("PrintAtHomeSites");

                switch (printAtHomeSitesSetting)
                {
                    case "All Sites":
                        return PrintAtHomeSites.All;
                    case "Selected Sites":
                        return PrintAtHomeSites.Selected;
                    case "None":
                        return PrintAtHomeSites.None;
                    default:
                        return PrintAtHomeSites.All;
                }
            }
        }

        public string DefaultWebClientServiceUri
        {
            get
            {
                return _configurationRepository.GetSystemSetting<string>("DefaultWebClientServiceUri");
            }
        }

        /// <summary>
        /// Always an empty sequence, with no setting read.
        /// </summary>
        public IEnumerable<string> CinemasClosedForSales
        {
            get
            {
                return Enumerable.Empty<string>();
            }
        }

        public bool LoyaltySignInUsingEmail 
        {
            get
            {
                return _configurationRepository.GetSystemSetting<bool>("LoyaltySignInUsingEmail");
            } 
        }

        public string LoyaltyDefaultCinema
        {
            get
            {
                return _configurationRepository.GetSystemSetting<string>("LoyaltyDefaultCinema");
            } 
        }

        public int LoyaltyPasswordResetCodeExpiryInHours
        {
            get
            {
                return _configurationRepository.GetSystemSetting<int>("LoyaltyPasswordResetCodeExpiryInHours");
            }
        }

        [Obsolete("Use the property on the client configuration service instead")]
        public string ClientId
        {
            get
            {
                return _configurationRepository.GetSystemSetting<string>("IT_ClientID");
            }
        }

        [Obsolete("Use the property on the client configuration service instead")]
        public string ClientClass
        {
            get
            {
                return _configurationRepository.GetSystemSetting<string>("IT_ClientClass");
            }
        }

        public bool LoyaltyViaSalesServer
        {
            get
            {
                return _configurationRepository.GetSystemSetting<bool>("LoyaltyViaSalesServer");
            }
        }

        /// <summary>
        /// ToUpper makes matching case-insensitive, so "upper" and "Upper" both give UpperCase. An
        /// unknown value throws with the raw setting in the message. A null setting throws
        /// NullReferenceException at ToUpper.
        /// </summary>
        public VoucherTextFormat VoucherTextFormat
        {
            get
            {
                var voucherTextFormatSetting = _configurationRepository.GetSystemSetting<string>("VoucherTextFormat");
                
                switch (voucherTextFormatSetting.ToUpper())
                {
                    case "DEFAULT":
                        return VoucherTextFormat.Default;
                    case "UPPER":
                        return VoucherTextFormat.UpperCase;
                    case "LOWER":
                        return VoucherTextFormat.LowerCase;
                }
                
                throw new Exception(string.Format("Setting 'VoucherTextFormat' contains an unknown value: {0}", voucherTextFormatSetting));
            }
        }

        public string CorporateVouchersSiteUri
        {
            get
            {
                return this._configurationRepository.GetSystemSetting<string>("CorporateVouchersSiteUri");
            }
        }

        /// <summary>
        /// The client class is passed straight to the loyalty configuration repository, and its
        /// result comes back unchanged.
        /// </summary>
        public string LoyaltyLocalSettings(string clientClass)
        {
            return _loyaltyConfigurationRepository.GetLoyaltyLocalSettings(clientClass);
        }

        /// <summary>
        /// Returns "CREDIT" for every card type.
        /// </summary>
        public string GetPaymentTenderCategory(string cardType)
        {
            return "CREDIT";
        }

        public bool LoyaltyAllowLoginReset
        {
            get
            {
                return this._configurationRepository.GetSystemSetting<bool>("LoyaltyAllowLoginReset");
            }
        }

        public string StartDayOfWeek
        {
            get
            {
                var startDayOfWeek = _configurationRepository.GetSystemSetting<string>("StartDayOfWeek");

                return startDayOfWeek;
            }
        }

        /// <summary>
        /// The configured day name is parsed, and an unparsable value throws. The parsed day and
        /// the local date at midnight (time of day dropped) then go to the Following extension with
        /// false.
        /// </summary>
        public DateTime NextBusinessWeekStart()
        {
            DayOfWeek startDayOfWeek;

            // Enum.TryParse with this overload is case-sensitive. "Monday" parses but "monday"
            // does not, and the failure message shows the raw setting.
            if (!DayOfWeek.TryParse(StartDayOfWeek, out startDayOfWeek))
            {
                throw new Exception("StartDayOfWeek system setting not a valid DayOfWeek: " + StartDayOfWeek);
            }

            return DateTime.Now.Date.Following(startDayOfWeek, false);
        }

        public IEnumerable<string> GetSupportedCardTypes()
        {
            // A missing setting becomes an empty string before splitting. A null result from the
            // splitter becomes an empty list, so callers never get null.
            var supportedPaymentCardTypes = _configurationRepository.GetSystemSetting<string>("IT_SupportedPaymentCardTypes") ?? string.Empty;

            var result = StringUtilities.GetStringListFromPipeDelimitedString(supportedPaymentCardTypes);

            return result ?? new List<string>();
        }

        public int DynamicTicketAvailabilityCacheMaxAgeInSeconds
        {
            get
            {
                return _configurationRepository.GetSystemSetting<int>("DynamicTicketAvailabilityCacheMaxAge");
            }
        }

        public string CurrencySymbolOverride
        {
            get
            {
                return _configurationRepository.GetSystemSetting<string>("OverrideBaseCultureCurrencySymbol");
            }
        }

        public string ConnectCdnUri
        {
            get
            {
                return this._configurationRepository.GetSystemSetting<string>("CdnUri");
            }
        }

        public string BrowsingUri
        {
            get
            {
                return this._configurationRepository.GetSystemSetting<string>("BrowsingUri");
            }
        }

        public bool DisplayGiftStores
        {
            get
            {
                return this._configurationRepository.GetSystemSetting<bool>("DisplayGiftStores");
            }
        }

        public string EPurchaseAdminEmail
        {
            get
            {
                return this._configurationRepository.GetSystemSetting<string>("EPurchasesAdminEmail");
            }
        }

        public bool CinemaSpecificFromEmailAddress
        {
            get
            {
                return this._configurationRepository.GetSystemSetting<bool>("CinemaSpecificFromEmailAddress");
            }
        }

        public string SignUpTermsAndConditionsUrl
        {
            get
            {
                return this._configurationRepository.GetSystemSetting<string>("IT_SignUpTermsAndConditionsUrl");
            }
        }

        public string MobileIosUrlScheme
        {
            get
            {
                return _configurationRepository.GetSystemSetting<string>("Mobile_IosUrlScheme");
            }
        }

        public string WebRoutingUrl
        {
            get
            {
                return this._configurationRepository.GetSystemSetting<string>("WebRoutingUrl");
            }
        }

        /// <summary>
        /// A missing or empty setting gives NotExplicit. Any other value is parsed
        /// case-insensitively. A name that is not a member of ETicketFeeDisplayMode throws
        /// ArgumentException.
        /// </summary>
        public ETicketFeeDisplayMode TicketFeeDisplayMode
        {
            get
            {
                var ticketFeeDisplayMode = this._configurationRepository.GetSystemSetting<string>("TicketFeeDisplayMode");
                if (string.IsNullOrEmpty(ticketFeeDisplayMode))
                {
                    return ETicketFeeDisplayMode.NotExplicit;
                }

                return (ETicketFeeDisplayMode)Enum.Parse(typeof (ETicketFeeDisplayMode), ticketFeeDisplayMode, true);
            }
        }
    }
}
