/*
 * Checks a loyalty member's sign-up data against configuration and collects every failed rule into
 * one LoyaltyMemberErrors object rather than stopping at the first. Validate runs six checks in
 * turn (username, preference limits, password length, mailing frequency, minimum age, email), each
 * adding a bit flag and, where useful, the limit that was broken. The result carries the errors
 * object only when at least one flag is set. Limits come from the client configuration, the
 * general configuration, the sign-up options and the preference types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Web;
using Calrevel.Connect.Email;
using Calrevel.Connect.Loyalty.Preferences;

namespace Calrevel.Connect.Services
{
    /// <summary>
    /// Holds the failed rules as bits of one flags value, with public boolean views for callers and
    /// the broken limits kept alongside.
    /// </summary>
    public class LoyaltyMemberErrors
    {
        /// <summary>
        /// Each member is a distinct power of two, so any mix of failures stays distinguishable;
        /// for example a missing username plus an age failure gives 64 | 16 = 80.
        /// </summary>
        [Flags]
        private enum Key
        {
            None = 0,
            PreferencesMax = 1,
            PasswordMax = 2,
            PasswordMin = 4,
            MailingFrequency = 8,
            AgeMin = 16,
            EmailRequiredForUsername = 32,
            UsernameRequired = 64
        }

        /// <summary>
        /// True once any Add method has run, because each one ORs a nonzero bit into Errors.
        /// </summary>
        internal bool HasErrors { get { return Errors != Key.None; } }

        private Key Errors { get; set; }

        // ReSharper disable UnusedAutoPropertyAccessor.Local

        // For maxed out preference(s)
        public bool MaxPreferenceExceeded { get { return Errors.HasFlag(Key.PreferencesMax); } }
        /// <summary>
        /// Filled only together with the PreferencesMax flag; until then it keeps its default
        /// value. MinLength, MaxLength and MinAge likewise stay 0 unless their own flag was added.
        /// </summary>
        public IDictionary<string, int> PreferencesExceeded { get; private set; } // Preference Name => Max Selection Limit

        // For password below minimum length
        public bool PasswordBelowMinLength { get { return Errors.HasFlag(Key.PasswordMin); } }
        public int MinLength { get; private set; }

        // For password above maximum length
        public bool PasswordOverMaxLength { get { return Errors.HasFlag(Key.PasswordMax); } }
        public int MaxLength { get; private set; }

        // For mailing frequency not specified
        public bool MailingFrequencyNotSpecified { get { return Errors.HasFlag(Key.MailingFrequency); } }

        // For age too young
        public bool AgeBelowMinimum { get { return Errors.HasFlag(Key.AgeMin); } }
        public int MinAge { get; private set; }

        public bool EmailRequiredForUsername { get { return Errors.HasFlag(Key.EmailRequiredForUsername); } }

        public bool UsernameRequired { get { return Errors.HasFlag(Key.UsernameRequired); } }

        internal void AddUsernameRequired() {Errors |= Key.UsernameRequired;}

        internal void AddPreferencesExceeded(IDictionary<string, int> preferencesExceeded)
        {
            Errors |= Key.PreferencesMax;
            PreferencesExceeded = preferencesExceeded;
        }

        internal void AddPasswordBelowMinLength(int minLength)
        {
            Errors |= Key.PasswordMin;
            MinLength = minLength;
        }

        internal void AddPasswordOverMaxLength(int maxLength)
        {
            Errors |= Key.PasswordMax;
            MaxLength = maxLength;
        }

        internal void AddMailingFrequencyNotSpecified()
        {
            Errors |= Key.MailingFrequency;
        }

        internal void AddAgeBelowMin(int minAge)
        {
            Errors |= Key.AgeMin;
            MinAge = minAge;
        }

        internal void AddEmailRequiredForUsername()
        {
            Errors |= Key.EmailRequiredForUsername;
        }

        // ReSharper restore UnusedAutoPropertyAccessor.Local
    }

    public class LoyaltyMemberValidationService : ILoyaltyMemberValidationService
    {
        #region Fields
        private readonly ILoyaltyPreferenceService _loyaltyPreferenceService;
        private readonly IClientApplicationConfigurationService _clientConfigurationService;
        private readonly IConfigurationService _configurationService;
        private readonly ILoyaltySignUpOptions _loyaltySignUpOptions;
        #endregion

        #region Constructor(s)
        public LoyaltyMemberValidationService(ILoyaltyPreferenceService loyaltyPreferenceService, IClientApplicationConfigurationService clientConfigurationService, IConfigurationService configurationService, ILoyaltySignUpOptions loyaltySignUpOptions)
        {
            _clientConfigurationService = clientConfigurationService;
            _configurationService = configurationService;
            _loyaltyPreferenceService = loyaltyPreferenceService;
            _loyaltySignUpOptions = loyaltySignUpOptions;
        }
        #endregion

        #region Methods
        /// <summary>
        /// All checks run on the same errors object, so several failures are reported together.
        /// </summary>
        public ValidationResult<LoyaltyMemberErrors> Validate(LoyaltyMember member)
        {
            var validationErrors = new LoyaltyMemberErrors();

            ValidateUsername(member, validationErrors);

            ValidatePreferences(member, validationErrors);

            ValidatePassword(member, validationErrors);

            ValidateEmailFrequency(member, validationErrors);

            ValidateMemberAge(member, validationErrors);

            ValidateMemberEmail(member, validationErrors);

            var result = new ValidationResult<LoyaltyMemberErrors>();

            if (validationErrors.HasErrors)
            {
                // With no errors ValidationError is left unassigned, which is how callers can tell
                // the member passed.
                result.ValidationError = validationErrors;
            }

            return result;
        }

        private void ValidateUsername(LoyaltyMember member, LoyaltyMemberErrors errors)
        {
            // When sign-up without a username is allowed the username is not checked at all;
            // otherwise an empty or whitespace-only name fails.
            if (_loyaltySignUpOptions.AllowSignUpWithNoUsername)
                return;

            if (string.IsNullOrWhiteSpace(member.UserName))
            {
                errors.AddUsernameRequired();
            }
        }

        private void ValidatePreferences(LoyaltyMember member, LoyaltyMemberErrors errors)
        {
            // lookup of preferenceID to preference type
            var typeLookup = _loyaltyPreferenceService.GetAllPreferenceTypes()
                .SelectMany(t => t.Preferences, (t, p) => new { p.ID, t })
                .ToDictionary(kv => kv.ID, kv => kv.t);

            // bucket all the preferences the member has selected by preference type, by looking up with the preferenceID
            var memberPrefsByType = member.PreferenceList.Cast<Favourite>()
                .Select(pref => pref.FavouriteID)
                .GroupBy(p => typeLookup[p])
                ;

            var preferencesExceeded = new Dictionary<string, int>();

            foreach (var type in memberPrefsByType
                .Where(g => g.Count() > g.Key.MaxSelection)
                .Select(g => g.Key)
                .Where(type => type.MaxSelection != null))
            {
                preferencesExceeded[type.Name] = type.MaxSelection.Value;
            }

            if (preferencesExceeded.Any())
            {
                errors.AddPreferencesExceeded(preferencesExceeded);
            }
        }

        private void ValidatePassword(LoyaltyMember member, LoyaltyMemberErrors errors)
        {
            // A null password is measured as empty, so with a positive minimum it fails as too
            // short.
            var password = member.Password ?? "";

            var minLength = _clientConfigurationService.LoyaltyMinPasswordLength;
            // A limit of 0 or less turns that bound off; for example a minimum of 8 with the
            // password "abc" records 8 as MinLength.
            if (minLength > 0 && password.Length < minLength)
            {
                errors.AddPasswordBelowMinLength(minLength);
            }

            var maxLength = _clientConfigurationService.LoyaltyMaxPasswordLength;
            if (maxLength > 0 && password.Length > maxLength)
            {
                errors.AddPasswordOverMaxLength(maxLength);
            }
        }

        private void ValidateEmailFrequency(LoyaltyMember member, LoyaltyMemberErrors errors)
        {
            // A frequency is required only when the member asked for the newsletter.
            if (member.SendNewsletter && member.MailingFrequency == null)
            {
                errors.AddMailingFrequencyNotSpecified();
            }
        }

        private void ValidateMemberAge(LoyaltyMember member, LoyaltyMemberErrors errors)
        {
            var minAge = _clientConfigurationService.LoyaltyMinAge;  
            // A configured minimum age of 0 switches the age check off.
            if (minAge == 0)
            {
                return;
            }

            // Turns a date into an integer whose digits read year, month, day, so subtracting two
            // of them keeps whole years in the digits above the last four.
            Func<DateTime, int> toInt = d => int.Parse(d.ToString("yyyyMMdd")); 

            var todayInt = toInt(DateTime.Today);
            
            var dobInt = toInt(member.DateOfBirth);

            var diff = todayInt - dobInt;
           
            // Dividing by 10000 leaves completed years, because a month-day part of today smaller
            // than the birth one borrows from the year digits: a year gap of 18 with today at 0315
            // and the birthday at 0316 gives 180000 - 1 = 179999, which is 17 years.
            var years = diff / (int)Math.Pow(10, 4);

            if (years < minAge)
            {
                errors.AddAgeBelowMin(minAge);
            }
        }

        private void ValidateMemberEmail(LoyaltyMember member, LoyaltyMemberErrors errors)
        {
            // Email becomes mandatory only when sign-in by email is configured; the flag set here
            // is the one named EmailRequiredForUsername.
            if (_configurationService.LoyaltySignInUsingEmail && string.IsNullOrWhiteSpace(member.Email))
            {
                errors.AddEmailRequiredForUsername();
            }
        }
        #endregion
    }
}
