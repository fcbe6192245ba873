// Replacement for the maker's web framework (Calrevel.Web.Language): texts in a primary and an
// alternate language, with translations chosen by the user's language tag.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrevel.Web.Language
{
    public class Translation
    {
        public string LanguageTag { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// The language the current user reads: a language tag, and whether it is the site's primary
    /// or alternate language.
    /// </summary>
    public class UserLanguageContext
    {
        public string UserLanguageTag { get; set; }
        public bool IsPrimaryLanguage { get; set; }
        public bool IsAlternateLanguage { get; set; }
    }

    public class Translatable
    {
        private readonly string _text;
        private readonly string _altText;
        private readonly IEnumerable<Translation> _translations;

        public Translatable(string text, string altText)
            : this(text, altText, null)
        {
        }

        public Translatable(string text, string altText, IEnumerable<Translation> translations)
        {
            _text = text;
            _altText = altText;
            _translations = translations ?? new List<Translation>();
        }

        /// <summary>
        /// The primary text, or the alternate text where it has any; an empty alternate text falls
        /// back to the primary one.
        /// </summary>
        public virtual string GetTranslation(bool isPrimaryLang = true)
        {
            return isPrimaryLang || string.IsNullOrWhiteSpace(_altText) ? _text : _altText;
        }

        /// <summary>
        /// The translation for the user's language tag where one has text, else the primary or
        /// alternate text as the context says.
        /// </summary>
        public string GetTranslation(UserLanguageContext userLanguageContext)
        {
            if (userLanguageContext == null)
            {
                return GetTranslation();
            }

            var translation = _translations.FirstOrDefault(t => !string.IsNullOrWhiteSpace(t.Text)
                && string.Equals(t.LanguageTag, userLanguageContext.UserLanguageTag, StringComparison.OrdinalIgnoreCase));

            return translation != null ? translation.Text : GetTranslation(!userLanguageContext.IsAlternateLanguage);
        }
    }

    /// <summary>
    /// Texts of the site's language resources. No resource set ships with this back end, so each
    /// text is the default that its caller gives.
    /// </summary>
    public static class LanguageManager
    {
        public static string GetText(string section, string key, string defaultText)
        {
            return defaultText;
        }
    }
}
