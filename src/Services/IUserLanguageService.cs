/*
 * Declares checks for the primary or alternate user language and access to the language context.
 */
using Calrevel.Web.Language;

namespace Calrevel.Connect.Services
{
    public interface IUserLanguageService
    {
        bool IsPrimaryLang();
        bool IsAltLang();
        UserLanguageContext GetUserLanguageContext();
    }
}
