/*
 * Defines the inputs and results of loyalty member validation. Parameters can be constructed only
 * through the static factories, each of which fills one way of identifying a member and leaves the
 * other fields null. ValidateParameters then checks that the set is usable. LoyaltyResult carries
 * the member and the session expiry, and LoyaltyValidateResult adds login-specific flags.
 */
using System;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Loyalty.Client;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Extensions;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using Calrevel.Connect.Loyalty.Preferences;
using Calrevel.Connect.Services.WebClientService;


namespace Calrevel.Connect.Services
{
    public class LoyaltyValidateParameters
    {
        public static LoyaltyValidateParameters FromUsernamePasswordFactory(string userSessionId, string username, string password, string clubId)
        {
            return new LoyaltyValidateParameters(userSessionId, username, password, clubId, null, null);
        }

        public static LoyaltyValidateParameters FromCardNumberFactory(string userSessionId, string cardNumber)
        {
            return new LoyaltyValidateParameters(userSessionId, null, null, null, cardNumber, null);
        }

        /// <summary>
        /// This overload and the two-argument one differ only in whether a club id accompanies the
        /// member id.
        /// </summary>
        public static LoyaltyValidateParameters FromMemberIdFactory(string userSessionId, string clubId, string memberId)
        {
            return new LoyaltyValidateParameters(userSessionId, null, null, clubId, null, memberId);
        }

        public static LoyaltyValidateParameters FromMemberIdFactory(string userSessionId, string memberId)
        {
            return new LoyaltyValidateParameters(userSessionId, null, null, null, null, memberId);
        }

        /// <summary>
        /// The constructor is private, so callers must pick a factory, and each factory passes null
        /// for the fields it does not use.
        /// </summary>
        private LoyaltyValidateParameters(string userSessionId, string username, string password, string clubId, string cardNumber, string memberId)
        {
            UserSessionId = userSessionId;
            Username = username;
            MemberPassword = password;
            ClubId = clubId;
            MemberCardNumber = cardNumber;
            MemberId = memberId;
        }

        public string UserSessionId { get; set; }
        public string Username { get; set; }
        public string MemberPassword { get; set; }
        public string MemberCardNumber { get; set; }
        public string MemberId { get; set; }
        public string ClubId { get; set; }

        public bool ValidateParameters()
        {
            // Without a session id the parameters are rejected, whatever the other fields hold.
            if (String.IsNullOrEmpty(UserSessionId))
            {
                return false;
            }

            // At least one of username, password, card number or member id must be non-empty.
            // ClubId is not checked, so FromMemberIdFactory with a club id but a null member id
            // returns false here.
            if (String.IsNullOrEmpty(Username) &&
                String.IsNullOrEmpty(MemberPassword) &&
                String.IsNullOrEmpty(MemberCardNumber) &&
                String.IsNullOrEmpty(MemberId))
            {
                return false;
            }

            return true;
        }

    }



    public class LoyaltyResult
    {
        public Boolean Success { get; set; }

        public LoyaltyMember LoyaltyMember { get; set; }

        public DateTime? LoyaltyMemberSessionExpiry { get; set; }
    }

    public class LoyaltyValidateResult : LoyaltyResult
    {
        public bool InvalidUserNameOrPassword { get; set; }
        public bool IsWebAccountActivated { get; set; }
    }
}
