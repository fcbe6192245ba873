/*
 * Builds the subject and body of the loyalty membership purchase confirmation email by filling a
 * localized template. LoadData must be called first: it stores each placeholder token with its
 * value taken from the order, the membership item, the member and the club. The two getters then
 * fetch the template for the current user language and substitute every stored token.
 */
using System;
using System.Collections.Generic;
using Calrevel.Connect.Services;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Connect.Loyalty;
using Calrevel.Web.Email;

namespace Calrevel.Connect.Email
{
    internal class LoyaltyMembershipPurchaseConfirmationTemplate : EmailTemplate
    {
        private const string TemplateName = "LoyaltyMembershipPurchaseConfirmation";
        private readonly ITemplateProvider _templateProvider;
        private readonly IFormattingService _formattingService;
        private readonly IUserLanguageService _userLanguageService;
        /// <summary>
        /// Maps each placeholder token to its replacement text; keys are written by index, so a
        /// second LoadData call overwrites values instead of throwing on duplicate keys.
        /// </summary>
        private readonly Dictionary<string, string> _data;

        public LoyaltyMembershipPurchaseConfirmationTemplate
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

            // Names are translated with the language context at load time, while the getters fetch
            // templates with the context that is current when they run.
            var userLanguageContext = _userLanguageService.GetUserLanguageContext();

            this._data["<CUSTOMER_NAME>"] = order.CustomerFullName;
            this._data["<ORDER_NUMBER>"] = order.BookingNumber.ToString();
            this._data["<ORDER_REFERENCE>"] = (order.BookingId);
            this._data["<MBR_CARD_NUMBER>"] = loyaltyMember.CardNumber;
            this._data["<MEMBERSHIP_NAME>"] = membershipActivationItem.GetDisplayDescription().GetTranslation(userLanguageContext);
            this._data["<CLUB_NAME>"] = club.GetDisplayName().GetTranslation(userLanguageContext);
            // The level is bracketed only when present: a level name Gold gives "(Gold)", and a
            // null or empty name gives an empty string.
            this._data["<MEMBERSHIP_LEVEL>"] = string.IsNullOrEmpty(loyaltyMember.MemberLevelName) 
                                              ? noMemberLevel : (memberLevelOpenBracket + loyaltyMember.MemberLevelName + memberLevelCloseBracket);
            this._data["<MEMBERSHIP_EXPIRY_DATE>"] = _formattingService.FormatDate(loyaltyMember.ExpiryDate);
            this._data["<ORDER_TOTAL>"] = _formattingService.FormatCurrency(order.TotalPrice, true, null, true);
        }

        /// <summary>
        /// Returns the template unchanged when LoadData has not run, and returns a null or empty
        /// template as it came. Each token is replaced at every occurrence, one dictionary entry
        /// after another.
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
        /// Applies the same substitution as the body to the subject template of the same name.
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
