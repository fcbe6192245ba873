/*
 * Records a pending change of a loyalty member's email address under a random verification code,
 * can email a verification link to the new address, and later finds that change by member and code
 * so it can be marked verified. IntiateLoyaltyEmailChange writes the record through the
 * repository, Get looks it up again by member ID and code, and Verify sets its flag and saves it.
 * The code goes back to the caller in the response as well as into the link, so a caller that
 * sends no email data can still deliver it.
 */
using System;
using System.Linq;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Services.Requests.LoyaltyEmailChange;
using Calrevel.Connect.Services.Requests.LoyaltyMember;
using Calrevel.Connect.Services.Responses.LoyaltyEmailChange;
using Calrevel.Connect.Email;

namespace Calrevel.Connect.Services
{
    public class LoyaltyEmailChangeService : ILoyaltyEmailChangeService
    {
        #region Constants

        /// <summary>
        /// Length requested from Generator.GetAlphanumericCode for every verification code made
        /// here.
        /// </summary>
        private const int CodeLength = 15;

        #endregion

        #region Fields

        private readonly ILoyaltyEmailChangeRepository _repository;
        private readonly ILoyaltyEmailService _loyaltyEmailService;
        private readonly ILoyaltyMemberService _loyaltyMemberService;

        #endregion

        #region Constructor(s)

        public LoyaltyEmailChangeService(ILoyaltyEmailChangeRepository repository, ILoyaltyEmailService loyaltyEmailService, ILoyaltyMemberService loyaltyMemberService)
        {
            _repository = repository;
            _loyaltyEmailService = loyaltyEmailService;
            _loyaltyMemberService = loyaltyMemberService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// GetByMemberId yields all change records of the member; the first whose code equals the
        /// given one (ordinal, case-sensitive string equality) is returned, or null when none
        /// matches.
        /// </summary>
        public LoyaltyEmailChange Get(string memberId, string verificationCode)
        {
            return _repository
                    .GetByMemberId(memberId)
                    .FirstOrDefault(a => a.VerificationCode == verificationCode);
        }

        /// <summary>
        /// No code is compared here; within this class the only code check is the match inside Get,
        /// so the change passed in should come from there.
        /// </summary>
        public void Verify(LoyaltyEmailChange change)
        {
            change.IsVerified = true;
            _repository.Save(change);
        }

        public InitiateLoyaltyEmailChangeResponse IntiateLoyaltyEmailChange(InitiateLoyaltyEmailChangeRequest request)
        {
            //create email change entity
            var loyaltyEmailChange = new LoyaltyEmailChange()
            {
                MemberId = request.MembershipId,
                VerificationCode = Generator.GetAlphanumericCode(CodeLength),
                IsVerified = false,
                NewEmail = request.NewEmailAddress
            };

            //add new loyalty email change.
            _repository.Create(loyaltyEmailChange);

            //load member details
            var member = _loyaltyMemberService.GetLoyaltyMemberDetails(new GetLoyaltyMemberDetailsRequest
                                                                       {
                                                                           MembershipId = request.MembershipId
                                                                       })
                                              .Member;

            //cannot find member
            if (member == null)
            {
                // A missing member ends the call before any link is built or email sent; this
                // response sets neither Success nor VerificationCode.
                return new InitiateLoyaltyEmailChangeResponse
                {
                    MemberNotFound = true
                };
            }


            // Without email data no link is built or sent, yet the response below still reports
            // success and carries the code.
            if (request.EmailData != null)
            {
                //format url
                var verificationUrl = string.Empty;
                try
                {
                    // Placeholder {0} receives the membership ID and {1} the code; for example the
                    // format "verify/{0}/{1}" with ID M42 gives "verify/M42/" followed by the
                    // code.
                    verificationUrl = string.Format(request.EmailData.VerificationUrlFormat, request.MembershipId,
                                                    loyaltyEmailChange.VerificationCode);
                }
                catch (Exception ex)
                {
                    // string.Format throws on a null format or on a placeholder index above 1 such
                    // as {2}; the rethrown exception names the format and keeps the original as
                    // its inner exception.
                    throw new Exception(
                        "Failed to format verification link from format " + request.EmailData.VerificationUrlFormat, ex);
                }

                //send verification email
                _loyaltyEmailService.SendEmailChangeVerificationEmail(request.NewEmailAddress, member, verificationUrl);
            }

            // Reached both when the email was sent and when EmailData was null.
            return new InitiateLoyaltyEmailChangeResponse
                   {
                       Success = true,
                       VerificationCode = loyaltyEmailChange.VerificationCode
                   };
        }

        #endregion
    }
}
