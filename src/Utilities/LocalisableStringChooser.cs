/*
 * Picks between default and alternate language strings, with the language choice fixed at
 * construction.
 */
namespace Calrevel.Connect.Utilities
{
    public class LocalisableStringChooser
    {
        private readonly bool _isAltLang;

        public LocalisableStringChooser(bool isAltLang)
        {
            _isAltLang = isAltLang;
        }

        /// <summary>
        /// Falls back to the default string when the alternate is null or whitespace, even in
        /// alternate mode.
        /// </summary>
        public string GetLocalisedStringOrDefault(string defaultLanguageString, string alternativeLanguageString)
        {
            return _isAltLang && !string.IsNullOrWhiteSpace(alternativeLanguageString) ? alternativeLanguageString : defaultLanguageString ;
        }
    }
}
