// Replacement for the maker's web framework (Calrevel.Web.Email): e-mail templates whose body and
// subject are read from text files, one pair a template and language.
using System.IO;
using Calrevel.Web.Language;

namespace Calrevel.Web.Email
{
    public interface ITemplateProvider
    {
        string GetBodyTemplate(string templateName, UserLanguageContext userLanguageContext);
        string GetSubjectTemplate(string templateName, UserLanguageContext userLanguageContext);
    }

    public abstract class EmailTemplate
    {
        protected EmailTemplate(ITemplateProvider templateProvider)
        {
            TemplateProvider = templateProvider;
        }

        protected ITemplateProvider TemplateProvider { get; private set; }

        public abstract string GetEmailBody();
        public abstract string GetEmailSubject();
    }

    /// <summary>
    /// Reads NAME.Body.txt and NAME.Subject.txt from the folder; NAME.TAG.Body.txt, for the user's
    /// language tag, is read first where it exists. A missing file gives null.
    /// </summary>
    public class TextFileTemplateProvider : ITemplateProvider
    {
        private readonly DirectoryInfo _folder;

        /// <summary>
        /// A folder written with Windows separators ("Templates\\Email\\") is read with this
        /// system's separator.
        /// </summary>
        public TextFileTemplateProvider(DirectoryInfo folder)
        {
            _folder = new DirectoryInfo(folder.FullName.Replace('\\', Path.DirectorySeparatorChar));
        }

        public TextFileTemplateProvider(string folder)
            : this(new DirectoryInfo(folder))
        {
        }

        public string GetBodyTemplate(string templateName, UserLanguageContext userLanguageContext)
        {
            return ReadTemplate(templateName, "Body", userLanguageContext);
        }

        public string GetSubjectTemplate(string templateName, UserLanguageContext userLanguageContext)
        {
            return ReadTemplate(templateName, "Subject", userLanguageContext);
        }

        private string ReadTemplate(string templateName, string part, UserLanguageContext userLanguageContext)
        {
            if (userLanguageContext != null && !string.IsNullOrEmpty(userLanguageContext.UserLanguageTag))
            {
                var languagePath = Path.Combine(_folder.FullName, string.Format("{0}.{1}.{2}.txt", templateName, userLanguageContext.UserLanguageTag, part));
                if (File.Exists(languagePath))
                {
                    return File.ReadAllText(languagePath);
                }
            }

            var path = Path.Combine(_folder.FullName, string.Format("{0}.{1}.txt", templateName, part));
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
    }
}
