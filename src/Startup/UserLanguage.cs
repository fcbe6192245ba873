using System.Threading;
using Calrevel.Connect.Services;
using Calrevel.Web.Language;

namespace Calrevel.Connect.Startup
{
    /// <summary>
    /// The language of the request being served, kept per call context: the host sets Context when
    /// a request starts; unset, the user reads the primary language.
    /// </summary>
    public class UserLanguage : IUserLanguageService
    {
        private readonly AsyncLocal<UserLanguageContext> _context = new AsyncLocal<UserLanguageContext>();

        public UserLanguageContext Context
        {
            get { return _context.Value; }
            set { _context.Value = value; }
        }

        public bool IsPrimaryLang()
        {
            return GetUserLanguageContext().IsPrimaryLanguage;
        }

        public bool IsAltLang()
        {
            return GetUserLanguageContext().IsAlternateLanguage;
        }

        public UserLanguageContext GetUserLanguageContext()
        {
            return Context ?? new UserLanguageContext { IsPrimaryLanguage = true };
        }
    }
}
