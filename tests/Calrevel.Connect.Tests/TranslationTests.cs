/*
 * Tests that ScreenNameTranslatable returns the primary or alternate name depending on the
 * language context or flag, falls back to "Screen" and the number when the names are blank, and
 * gives null when there is no number either.
 */
namespace Calrevel.Connect.Tests
{
    using Calrevel.Connect.Localisation;
    using Calrevel.Web.Language;
    using Xunit;

    public class TranslationTests
    {
        [Fact]
        public void ScreenNameIsChosenByLanguageAndFallsBackToTheScreenNumber()
        {
            var named = new ScreenNameTranslatable("Screen One", "Salle Un", 1);
            Assert.Equal("Screen One", named.GetTranslation(new UserLanguageContext { IsPrimaryLanguage = true }));
            Assert.Equal("Salle Un", named.GetTranslation(new UserLanguageContext { IsAlternateLanguage = true }));

            var noAlternate = new ScreenNameTranslatable("Screen Two", "", 2);
            // The alternate name is empty, so the primary one is returned.
            Assert.Equal("Screen Two", noAlternate.GetTranslation(false));

            Assert.Equal("Screen 3", new ScreenNameTranslatable(" ", null, 3).GetTranslation());
            Assert.Null(new ScreenNameTranslatable(null, null, null).GetTranslation());
        }
    }
}
