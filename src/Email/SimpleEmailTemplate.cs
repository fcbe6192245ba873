/*
 * Builds emails by placeholder substitution: a subclass stores placeholder-to-value pairs in Data,
 * then GetEmailBody and GetEmailSubject fetch the named template in the current user's language
 * and replace every occurrence of each placeholder with its value. Template and language are
 * looked up again on every call, so Data changes made between calls appear in the next result.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Services;
using Calrevel.Web.Email;

namespace Calrevel.Connect.Email
{
    internal abstract class SimpleEmailTemplate : EmailTemplate
    {
        private readonly ITemplateProvider _templateProvider;
        private readonly string _templateName;
        private readonly IUserLanguageService _userLanguageService;

        /// <summary>
        /// Keyed by the literal placeholder text, brackets included; assigning an existing key
        /// overwrites its value.
        /// </summary>
        protected Dictionary<string, string> Data;

        internal SimpleEmailTemplate(
            string templateName,
            IUserLanguageService userLanguageService,
            ITemplateProvider templateProvider)
            : base(templateProvider)
        {
            _templateName = templateName;
            _userLanguageService = userLanguageService;
            _templateProvider = templateProvider;
            Data = new Dictionary<string, string>();
        }

        public override string GetEmailBody()
        {
            string bodyTemplate = _templateProvider.GetBodyTemplate(_templateName, _userLanguageService.GetUserLanguageContext());

            // A null or empty template is returned as is, with no substitution.
            if (!string.IsNullOrEmpty(bodyTemplate))
            {
                // A null value removes its placeholder, since string.Replace treats a null
                // replacement as empty.
                bodyTemplate = Data.Aggregate(bodyTemplate, (current, kv) => current.Replace(kv.Key, kv.Value));
            }

            return bodyTemplate;
        }

        public override string GetEmailSubject()
        {
            string subjectTemplate = _templateProvider.GetSubjectTemplate(_templateName, _userLanguageService.GetUserLanguageContext());

            if (!string.IsNullOrEmpty(subjectTemplate))
            {
                subjectTemplate = Data.Aggregate(subjectTemplate, (current, kv) => current.Replace(kv.Key, kv.Value));
            }

            return subjectTemplate;
        }
    }
}
