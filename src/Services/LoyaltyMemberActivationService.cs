/*
 * Keeps one activation record per loyalty member ID, holding a random code and an activated flag,
 * and uses it to check activation, hand out codes and email activation links.
 * SendLoyaltyActivationCode turns an email and username into member IDs through the member
 * service, creates any missing records, and emails a link built from the member ID and code of the
 * first member still awaiting activation. Activate later compares a submitted code with the stored
 * one and saves the flag. Records are created lazily by GetActivationCode and
 * SendLoyaltyActivationCode, so a member without a record counts as not activated.
 */
using System;
using System.Linq;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Services.Requests.LoyaltyEmail;
using Calrevel.Connect.Services.Requests.LoyaltyMember;
using Calrevel.Connect.Services.Requests.LoyaltyMemberActivation;
using Calrevel.Connect.Services.Responses.LoyaltyMemberActivation;
using Calrevel.Web.Utilities;
using Calrevel.Connect.Email;
using Calrevel.Loyalty.Interpreter;

namespace Calrevel.Connect.Services
{
    public class LoyaltyMemberActivationService : ILoyaltyMemberActivationService
    {
        #region Constants

        /// <summary>
        /// Length requested from Generator.GetAlphanumericCode for each activation code.
        /// </summary>
        private const int CodeLength = 15;

        #endregion

        #region Fields

        private readonly ILoyaltyMemberActivationRepository _repository;
        private readonly ILoyaltyMemberService _loyaltyMemberService;
        private readonly ILoyaltyEmailService _loyaltyEmailService;

        #endregion

        #region Constructor(s)

        public LoyaltyMemberActivationService(ILoyaltyMemberActivationRepository repository, ILoyaltyMemberService loyaltyMemberService, ILoyaltyEmailService loyaltyEmailService)
        {
            _repository = repository;
            _loyaltyMemberService = loyaltyMemberService;
            _loyaltyEmailService = loyaltyEmailService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// A member with no activation record reads as not activated rather than as an error.
        /// </summary>
        public bool IsActivated(string memberId)
        {
            var loyaltyMemberActivation = _repository.GetByMemberId(memberId);
            return loyaltyMemberActivation != null && loyaltyMemberActivation.IsActivated;
        }

        /// <summary>
        /// Returns the stored code whether or not the member is already activated; with
        /// createIfNotFound a record with a fresh code is created and saved first, otherwise a
        /// missing record yields null.
        /// </summary>
        public string GetActivationCode(string memberId, bool createIfNotFound)
        {
            var loyaltyMemberActivation = _repository.GetByMemberId(memberId);

            if (loyaltyMemberActivation == null)
            {
                //if not found, and creation not requested, return null
                if (!createIfNotFound)
                {
                    return null;
                }

                //create new instance and save
                loyaltyMemberActivation = new LoyaltyMemberActivation
                                          {
                                              MemberId = memberId,
                                              ActivationCode = Generator.GetAlphanumericCode(CodeLength),
                                              IsActivated = false
                                          };
                _repository.Create(loyaltyMemberActivation);
            }

            return loyaltyMemberActivation.ActivationCode;
        }

        /// <summary>
        /// Returns false only on a code mismatch; an unknown member throws instead of returning
        /// false.
        /// </summary>
        public bool Activate(string memberId, string activationCode)
        {
            if (string.IsNullOrEmpty(memberId))
            {
                throw new ArgumentException("Member Id cannot be null or empty.", "memberId");
            }

            var loyaltyMemberActivation = _repository.GetByMemberId(memberId);

            if (loyaltyMemberActivation == null)
            {
                throw new Exception(String.Format("Could not find LoyaltyMemberActivation for Loyalty Member Id {0}", memberId));
            }

            // Checked before the activated flag, so a wrong code returns false even for a member
            // who is already activated.
            if (loyaltyMemberActivation.ActivationCode != activationCode)
            {
                return false;
            }

            // Repeating a successful activation returns true again without saving anything.
            if (loyaltyMemberActivation.IsActivated)
            {
                return true;
            }

            //all passed, update member
            loyaltyMemberActivation.IsActivated = true;
            _repository.Save(loyaltyMemberActivation);
            return true;
        }

        /// <summary>
        /// Outcomes are reported through response flags: MemberNotFound,
        /// UniqueMemberCannotBeIdentified, NoActivationRequiredForUser or Success; missing
        /// arguments and a member whose details cannot be loaded throw instead.
        /// </summary>
        public SendLoyaltyActivationCodeResponse SendLoyaltyActivationCode(SendLoyaltyActivationCodeRequest request)
        {
            //Ensure input is provided
            if (request == null)
            {
                throw new ArgumentNullException(LambdaExpressionUtilities.GetVariableName(() => request));
            }

            //check email is not null or empty
            if (string.IsNullOrWhiteSpace(request.Email))
            {
                throw new ArgumentNullException(LambdaExpressionUtilities.GetPropertyExpressionAsString<SendLoyaltyActivationCodeRequest>(f => f.Email));
            }

            //check activation url format has been specified
            if (string.IsNullOrWhiteSpace(request.ActivationUrlFormat))
            {
                throw new ArgumentNullException(LambdaExpressionUtilities.GetPropertyExpressionAsString<SendLoyaltyActivationCodeRequest>(f => f.ActivationUrlFormat));
            }

            //find member by id
            var searchCriteria = new MemberSearchDetails
                                 {
                                     Email = request.Email,
                                     UserName = request.Username,
                                     ReturnFormatOption = MemberSearchReturnFormat.MemberDetails
                                 };

            // The search uses both email and username; its result rows are grouped below, and each
            // row carries the MemberID used for the activation lookup.
            var memberDetails = _loyaltyMemberService.SearchLoyaltyMembers(new SearchLoyaltyMembersRequest
                                                                           {
                                                                               SearchCriteria = searchCriteria
                                                                           })
                                                     .Members;

            //attempt to find exact member by group or more than one for user/email combination
            var memberGroups = memberDetails
                .GroupBy(d => d.UserName + d.Email)
                .ToList();

            //unable to find
            if (!memberGroups.Any())
            {
                return new SendLoyaltyActivationCodeResponse
                       {
                           MemberNotFound = true
                       };
            }

            //multiple exist
            if (memberGroups.Count > 1)
            {
                // Two or more distinct username and email pairs matched, so no single person can
                // be chosen and nothing is created or sent.
                return new SendLoyaltyActivationCodeResponse
                       {
                           UniqueMemberCannotBeIdentified = true
                       };
            }

            //only one (user,email) member found (could possibly contain multiple membership ids)
            LoyaltyMemberActivation loyaltyMemberActivation = null;
            // Set to the first record found not activated; it stays null when every member ID in
            // the group is already activated.
            LoyaltyMemberActivation pendingActivation = null;
            LoyaltyMember loyaltyMember = null;
            // Members are visited in search order; each visited one lacking a record gets one
            // created, and the loop stops at the first not activated, so members after it are
            // neither checked nor given records.
            foreach (var username in memberGroups.First())
            {
                //find activation
                loyaltyMemberActivation = _repository.GetByMemberId(username.MemberID);

                //if not found, create new and save
                if (loyaltyMemberActivation == null)
                {
                    loyaltyMemberActivation = new LoyaltyMemberActivation
                                              {
                                                  MemberId = username.MemberID,
                                                  IsActivated = false,
                                                  ActivationCode = Generator.GetAlphanumericCode(CodeLength)
                                              };
                    _repository.Create(loyaltyMemberActivation);
                }

                //if username not activated, process
                if (!loyaltyMemberActivation.IsActivated)
                {
                    pendingActivation = loyaltyMemberActivation;
                    // Full member details are loaded only for the chosen member, because the email
                    // template needs them.
                    loyaltyMember = _loyaltyMemberService.GetLoyaltyMemberDetails(new GetLoyaltyMemberDetailsRequest { MembershipId = username.MemberID }).Member;

                    if (loyaltyMember == null)
                    {
                        throw new Exception("Unable to load member details for membership id " + username.MemberID);
                    }

                    break;
                }
            }

            // Every member ID in the group already has an activated record, so no email is sent.
            if (pendingActivation == null)
            {
                //no need for activation - just return
                return new SendLoyaltyActivationCodeResponse
                       {
                           NoActivationRequiredForUser = true
                       };
            }

            //generate link
            var emailRequest = new SendLoyaltyActivationCodeEmailTemplateRequest
                         {
                             LoyaltyMember = loyaltyMember,
                             ActivationUrl = string.Format(request.ActivationUrlFormat, pendingActivation.MemberId, pendingActivation.ActivationCode)
                         };

            // The response reports Success once this call returns; nothing is saved after sending.
            _loyaltyEmailService.SendLoyaltyActivationCodeEmail(emailRequest);

            return new SendLoyaltyActivationCodeResponse
                   {
                       Success = true
                   };
        }

        #endregion
    }
}
