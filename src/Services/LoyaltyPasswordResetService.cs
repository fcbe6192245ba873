/*
 * Runs a password reset for loyalty members in three calls. InitiatePasswordReset identifies one
 * member by email and username, replaces any earlier reset code with a new one and optionally
 * emails it. ValidatePasswordResetCode checks a code looked up by its own value.
 * CompletePasswordReset loads the code stored for a membership id, compares it with the supplied
 * one, saves the new password through the member service and deletes the code. The configured
 * expiry hours apply to every check, and a value of zero or less turns expiry off.
 */
using System;
using System.Linq;
using Calrevel.Connect.Email;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Services.Requests.LoyaltyMember;
using Calrevel.Connect.Services.Requests.LoyaltyMemberPasswordReset;
using Calrevel.Connect.Services.Responses.LoyaltyMemberPasswordReset;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Web.Utilities;

namespace Calrevel.Connect.Services
{
    public class LoyaltyPasswordResetService : ILoyaltyPasswordResetService
    {
        private readonly ILoyaltyMemberPasswordResetCodeRepository _passwordResetCodeRepository;
        private readonly ILoyaltyMemberService _loyaltyMemberService;
        private readonly IConfigurationService _configurationService;
        private readonly ILoyaltyEmailService _loyaltyEmailService;

        public LoyaltyPasswordResetService(ILoyaltyMemberPasswordResetCodeRepository passwordResetCodeRepository,
                                           ILoyaltyMemberService loyaltyMemberService,
                                           IConfigurationService configurationService,
                                           ILoyaltyEmailService loyaltyEmailService)
        {
            _passwordResetCodeRepository = passwordResetCodeRepository;
            _configurationService = configurationService;
            _loyaltyMemberService = loyaltyMemberService;
            _loyaltyEmailService = loyaltyEmailService;
        }

        public InitiatePasswordResetResponse InitiatePasswordReset(InitiatePasswordResetRequest passwordResetRequest)
        {
            if (passwordResetRequest == null)
            {
                throw new ArgumentNullException(LambdaExpressionUtilities.GetVariableName(() => passwordResetRequest));
            }

            var criteria = new MemberSearchDetails
            {
                Email = passwordResetRequest.EmailAddress,
                UserName = passwordResetRequest.Username,
                ReturnFormatOption = MemberSearchReturnFormat.Short
            };

            var request = new SearchLoyaltyMembersRequest
            {
                SearchCriteria = criteria
            };

            var members = _loyaltyMemberService.SearchLoyaltyMembers(request).Members;

            // Search hits with the same UserName and Email fall into one group, so duplicates of
            // one account do not count as ambiguous. For example, two hits for "ann" with the same
            // address make one group, while a second username makes two.
            var distinctMembers = (from foundMember in members
                                  group foundMember by foundMember.UserName + foundMember.Email
                                      into memberGroup
                                      select memberGroup).ToList();

            if (!distinctMembers.Any())
            {
                return new InitiatePasswordResetResponse { MemberNotFound = true };
            }

            // More than one distinct username/email pair means no single member can be chosen, so
            // nothing is created or sent.
            if (distinctMembers.Count > 1)
            {
                return new InitiatePasswordResetResponse { UniqueMemberCannotBeIdentified = true };
            }

            // With a single group, the first raw search hit supplies the MemberID used from here
            // on.
            var memberDetails = members.First();
            // The full details are re-read, and this returns null when the service gave no XML or
            // no MemberID.
            var member = LookupLoyaltyMemberDetails(memberDetails.MemberID);
            if (member == null)
            {
                return new InitiatePasswordResetResponse { MemberNotFound = true };
            }

            // Any code already stored for this member is removed before the new one is created.
            _passwordResetCodeRepository.Delete(member.MemberID);

            var expiryHours = _configurationService.LoyaltyPasswordResetCodeExpiryInHours;
            if (expiryHours > 0)
            {
                // double expiry hours just as a cleaning up precaution
                var purgeCutoff = DateTime.Now.AddHours(-1 * (expiryHours * 2));
                // For example, 24 expiry hours give a cutoff 48 hours before now, which is passed
                // to the repository purge.
                _passwordResetCodeRepository.PurgeExpiredCodes(purgeCutoff);
            }

            var passwordResetCode = _passwordResetCodeRepository.Create(memberDetails.MemberID);
            // The email is sent only when email data is supplied. The code is returned in every
            // case, so the caller can deliver it itself.
            if (passwordResetRequest.EmailData != null)
            {
                _loyaltyEmailService.SendPasswordResetEmail(passwordResetRequest.EmailData, member, passwordResetCode.ResetCode);
            }
            return new InitiatePasswordResetResponse
            {
                PasswordResetCode = passwordResetCode,
                Member = member
            };
        }

        public ValidatePasswordResetCodeResponse ValidatePasswordResetCode(ValidatePasswordResetCodeRequest validatePasswordResetCodeRequest)
        {
            if (validatePasswordResetCodeRequest == null)
            {
                throw new ArgumentNullException(LambdaExpressionUtilities.GetVariableName(() => validatePasswordResetCodeRequest));
            }

            var resetCode = validatePasswordResetCodeRequest.ResetCode;
            var expiryHours = _configurationService.LoyaltyPasswordResetCodeExpiryInHours;
            // The code is found by its value alone, and no membership id is involved.
            var code = _passwordResetCodeRepository.GetByResetCode(resetCode);
            if (code == null)
            {
                return new ValidatePasswordResetCodeResponse { IsResetCodeValid = false };
            }

            if (expiryHours > 0)
            {
                // For example, a code created 30 hours ago with a 24-hour expiry is invalid. At
                // exactly 24 hours it is still valid, because the comparison is strict. Elapsed
                // time is measured against local DateTime.Now.
                var elapsedTimeInHours = DateTime.Now.Subtract(code.DateCreated).TotalHours;
                if (elapsedTimeInHours > expiryHours)
                {
                    return new ValidatePasswordResetCodeResponse { IsResetCodeValid = false };
                }
            }

            // A code whose member can no longer be loaded is reported as invalid rather than
            // raising an error.
            var member = LookupLoyaltyMemberDetails(code.MembershipId);
            if (member == null)
            {
                return new ValidatePasswordResetCodeResponse { IsResetCodeValid = false };
            }

            return new ValidatePasswordResetCodeResponse
            {
                Member = member,
                IsResetCodeValid = true
            };
        }

        public CompletePasswordResetResponse CompletePasswordReset(CompletePasswordResetRequest completePasswordResetRequest)
        {
            if (completePasswordResetRequest == null)
            {
                throw new ArgumentNullException(LambdaExpressionUtilities.GetVariableName(() => completePasswordResetRequest));
            }
            if (string.IsNullOrWhiteSpace(completePasswordResetRequest.MembershipId))
            {
                throw new ArgumentNullException(LambdaExpressionUtilities.GetPropertyExpressionAsString<CompletePasswordResetRequest>(m => m.MembershipId));
            }
            // An empty Guid is treated the same as a missing reset code.
            if (completePasswordResetRequest.ResetCode == Guid.Empty)
            {
                throw new ArgumentNullException(LambdaExpressionUtilities.GetPropertyExpressionAsString<CompletePasswordResetRequest>(m => m.ResetCode));
            }

            // The stored code is fetched by membership id and then compared below, so a code that
            // belongs to another member fails the match.
            var passwordResetCode = _passwordResetCodeRepository.GetByMembershipId(completePasswordResetRequest.MembershipId);
            if (passwordResetCode == null)
            {
                return new CompletePasswordResetResponse { IsResetCodeValid = false };
            }

            var expiryHours = _configurationService.LoyaltyPasswordResetCodeExpiryInHours;
            var elapsedTimeInHours = DateTime.Now.Subtract(passwordResetCode.DateCreated).TotalHours;
            if (expiryHours > 0 && elapsedTimeInHours > expiryHours)
            {
                return new CompletePasswordResetResponse { IsResetCodeValid = false };
            }

            if (passwordResetCode.ResetCode != completePasswordResetRequest.ResetCode)
            {
                return new CompletePasswordResetResponse { IsResetCodeValid = false };
            }

            // Unlike validation, a missing member here throws, because the code has already
            // matched.
            var member = LookupLoyaltyMemberDetails(passwordResetCode.MembershipId);
            if (member == null)
            {
                throw new Exception("Cannot load member for membership: " + passwordResetCode.MembershipId);
            }
            
            // NewPassword is not checked and is sent as given.
            member.Password = completePasswordResetRequest.NewPassword;

            // UpdateLoyaltyMemberDetails throws on any nonzero result. In that case the delete
            // below is skipped and the code stays usable.
            member = _loyaltyMemberService.UpdateLoyaltyMemberDetails(new Requests.LoyaltyMember.UpdateLoyaltyMemberDetailsRequest
                                                                          {
                                                                              Member = member
                                                                          }).Member;

            // Deleting the code after a successful update makes each code single-use.
            _passwordResetCodeRepository.Delete(completePasswordResetRequest.MembershipId);

            var response = new CompletePasswordResetResponse
                               {
                                   Member = member,
                                   IsResetCodeValid = true
                               };
            return response;
        }

        /// <summary>
        /// Returns null when the member service finds no member for the id.
        /// </summary>
        private LoyaltyMember LookupLoyaltyMemberDetails(string membershipId)
        {
            return _loyaltyMemberService.GetLoyaltyMemberDetails(new Connect.Services.Requests.LoyaltyMember.GetLoyaltyMemberDetailsRequest
            {
                MembershipId = membershipId
            }).Member;
        }
    }
}
