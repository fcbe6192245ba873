/*
 * Fills the placeholder values for the username reminder email built from the "UsernameReminder"
 * template; unlike the activation email it adds the member's email address and has no link.
 * LoadData must be called before the body or subject is read.
 */
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Services;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Web.Email;

namespace Calrevel.Connect.Email
{
    internal class UsernameReminderEmailTemplate : SimpleEmailTemplate
    {
        private const string TemplateName = "UsernameReminder";

        public UsernameReminderEmailTemplate(ITemplateProvider templateProvider, IUserLanguageService userLanguageService)
            : base(TemplateName, userLanguageService, templateProvider)
        {
        }

        public void LoadData(LoyaltyMember loyaltyMember, string emailDisplayName)
        {
            Data["<MBR_FNAME>"] = loyaltyMember.FirstName;
            Data["<MBR_LNAME>"] = loyaltyMember.LastName;
            Data["<MBR_UNAME>"] = loyaltyMember.UserName;
            Data["<MBR_EMAIL>"] = loyaltyMember.Email;
            Data["<EML_DISPLAY_NAME>"] = emailDisplayName;
        }
    }
}
