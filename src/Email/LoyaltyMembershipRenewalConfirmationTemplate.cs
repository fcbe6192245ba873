/*
 * Builds the subject and body of the loyalty membership renewal confirmation email from a
 * localized template. It fills exactly the same placeholders as the purchase confirmation template
 * and differs from it only in the template name it looks up. Call LoadData before either getter,
 * since the getters only substitute tokens already stored.
 */
using System;
using System.Collections.Generic;
using Calrevel.Connect.Services;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Connect.Loyalty;
using Calrevel.Web.Email;

namespace Calrevel.Connect.Email
{
    internal class LoyaltyMembershipRenewalConfirmationTemplate : EmailTemplate
    {
        /// <summary>
        /// Name under which the provider looks up both the subject and body templates in the
        /// current user language.
        /// </summary>
        private const string TemplateName = "LoyaltyMembershipRenewalConfirmation";
        private readonly ITemplateProvider _templateProvider;
        private readonly IFormattingService _formattingService;
        private readonly IUserLanguageService _userLanguageService;
        /// <summary>
        /// Keyed by placeholder token; assignments by index mean that reloading replaces values
        /// rather than adding duplicates.
        /// </summary>
        private readonly Dictionary<string, string> _data;


        public LoyaltyMembershipRenewalConfirmationTemplate
            (
                ITemplateProvider templateProvider, 
                IFormattingService formattingService,
                IUserLanguageService userLanguageService
            )
            : base(templateProvider)
        {
            _templateProvider = templateProvider;
            _formattingService = formattingService;
            _userLanguageService = userLanguageService;
            _data = new Dictionary<string, string>();
        }

        public void LoadData
            (
                Order order, Concession membershipActivationItem,
                LoyaltyMember loyaltyMember, Club club
            )
        {
            const string noMemberLevel = "";
            const string memberLevelOpenBracket = "(";
            const string memberLevelCloseBracket = ")";

            // Translations of the membership and club names use this context, captured when data
            // is loaded rather than when the email text is produced.
            var userLanguageContext = _userLanguageService.GetUserLanguageContext();

            this._data["<CUSTOMER_NAME>"] = order.CustomerFullName;
            this._data["<ORDER_NUMBER>"] = order.BookingNumber.ToString();
            this._data["<ORDER_REFERENCE>"] = (order.BookingId);
            this._data["<MBR_CARD_NUMBER>"] = loyaltyMember.CardNumber;
            this._data["<MEMBERSHIP_NAME>"] = membershipActivationItem.GetDisplayDescription().GetTranslation(userLanguageContext);
            this._data["<CLUB_NAME>"] = club.GetDisplayName().GetTranslation(userLanguageContext);
            // For example, a member level name Silver becomes "(Silver)", and a member with no
            // level name leaves the placeholder empty.
            this._data["<MEMBERSHIP_LEVEL>"] = string.IsNullOrEmpty(loyaltyMember.MemberLevelName) 
                                              ? noMemberLevel : (memberLevelOpenBracket + loyaltyMember.MemberLevelName + memberLevelCloseBracket);
            this._data["<MEMBERSHIP_EXPIRY_DATE>"] = _formattingService.FormatDate(loyaltyMember.ExpiryDate);
            this._data["<ORDER_TOTAL>"] = _formattingService.FormatCurrency(order.TotalPrice, true, null, true);
        }

        /// <summary>
        /// A null or empty template is returned as is; otherwise every occurrence of each stored
        /// token is replaced, so tokens missing from the dictionary stay in the text.
        /// </summary>
        public override String GetEmailBody()
        {
            var userLanguageContext = _userLanguageService.GetUserLanguageContext();
            var body = _templateProvider.GetBodyTemplate(TemplateName, userLanguageContext);

            if (!string.IsNullOrEmpty(body))
            {
                foreach (var mapping in this._data)
                {
                    body = body.Replace(mapping.Key, mapping.Value);
                }
            }

            return body;
        }

        /// <summary>
        /// Mirrors GetEmailBody, using the subject template.
        /// </summary>
        public override String GetEmailSubject()
        {
            var userLanguageContext = _userLanguageService.GetUserLanguageContext();
            var subject = _templateProvider.GetSubjectTemplate(TemplateName, userLanguageContext);

            if (!string.IsNullOrEmpty(subject))
            {
                foreach (var mapping in this._data)
                {
                    subject = subject.Replace(mapping.Key, mapping.Value);
                }
            }

            return subject;
        }
    }
}
