/*
 * Lists the manual rewards a member can redeem with points, and buys one. Each listing sends a
 * manual-recognition request to the loyalty web service and parses the returned XML into
 * recognition types, item groups, item classes and rewards, with reward titles and descriptions
 * chosen by configuration. A purchase fetches a fresh listing, checks that the reward exists, that
 * enough stock remains and that the member's matching balance covers the cost. It then resolves
 * the reward's item class and group and sends the redeem request. On success it reloads the member
 * and updates the session cache. It may send a confirmation email, then lists the rewards again so
 * the caller sees the new stock. Expected refusals come back as flags on the response, and
 * inconsistent data or service errors throw.
 */
using System;
using System.Linq;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Email;
using Calrevel.Connect.LoyaltyClient;
using Calrevel.Connect.Services.Requests.LoyaltyEmail;
using Calrevel.Connect.Services.Requests.LoyaltyMember;
using Calrevel.Connect.Services.Requests.LoyaltyRewards;
using Calrevel.Connect.Services.Responses.LoyaltyRewards;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Utilities;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Loyalty.Interpreter.DataTypes;
using Calrevel.Loyalty.Interpreter.MessageParsers;
using Calrevel.Web;
using Recognition = Calrevel.Loyalty.Interpreter.DataTypes.Recognition;
using Calrevel.Connect.Exceptions;
using System.Globalization;


namespace Calrevel.Connect.Services
{
    public class LoyaltyRewardService : ILoyaltyRewardService
    {
        private readonly ILoyaltyWebServiceClient _loyaltyWebServiceClient;
        private readonly ILoyaltyMemberService _loyaltyMemberService;
        private readonly ILoyaltyMemberUserSessionCacheService _loyaltyMemberUserSessionCacheService;
        private readonly ILoyaltyEmailService _loyaltyEmailService;
        private readonly ILoyaltyRewardConfigurationService _loyaltyRewardConfigurationService;
        private readonly ILogger _logger;
        private readonly ILoyaltyPreferenceService _loyaltyPreferenceservice;

        public LoyaltyRewardService(ILoyaltyWebServiceClient loyaltyWebServiceClient, ILoyaltyMemberService loyaltyMemberService,
            ILoyaltyMemberUserSessionCacheService loyaltyMemberUserSessionCacheService, ILoyaltyEmailService loyaltyEmailService,
            ILoyaltyRewardConfigurationService loyaltyRewardConfigurationService, ILoyaltyPreferenceService loyaltyPreferenceService, ILogger logger)
        {
            _loyaltyWebServiceClient = loyaltyWebServiceClient;
            _loyaltyMemberService = loyaltyMemberService;
            _loyaltyMemberUserSessionCacheService = loyaltyMemberUserSessionCacheService;
            _loyaltyEmailService = loyaltyEmailService;
            _loyaltyRewardConfigurationService = loyaltyRewardConfigurationService;
            _loyaltyPreferenceservice = loyaltyPreferenceService; 
            _logger = logger;
        }


        /// <summary>
        /// Every call makes a new web service request; rewards are not cached between calls.
        /// </summary>
        public GetManualRewardsForMemberResponse GetManualRewardsForMember(GetManualRewardsForMemberRequest request)
        {
            return GetManualRewardsFromLoyalty(request.MembershipId);
        }

        public GetManualRewardResponse GetManualReward(GetManualRewardRequest request)
        {
            var manualRewardsResponse = GetManualRewardsFromLoyalty(request.MembershipId);

            // Reward is null when the recognition id is not in the member's current list.
            var manualReward = manualRewardsResponse.Rewards.FirstOrDefault(r => r.Recognition.Id == request.RecognitionId);

            return new GetManualRewardResponse
            {
                Reward = manualReward
            };
        }

        public PurchaseManualRewardResponse PurchaseManualReward(PurchaseManualRewardRequest request)
        {
          
            // The list is fetched again instead of trusting the caller's copy, so stock and costs
            // reflect the loyalty service at purchase time.
            var rewardsResponse = GetManualRewardsFromLoyalty(request.MembershipId);
            var rewardToPurchase = rewardsResponse.Rewards.FirstOrDefault(r => r.Recognition.Id == request.RecognitionId);

            if (rewardToPurchase == null)
            {
                return new PurchaseManualRewardResponse { RecognitionNotFound = true };
            }

            // Example: TotalAvailable 2 with Quantity 3 returns RecognitionNoLongerAvailable,
            // while Quantity 2 passes on.
            if (rewardToPurchase.Recognition.TotalAvailable < request.Quantity)
            {
                return new PurchaseManualRewardResponse { RecognitionNoLongerAvailable = true };
            }

            // Member details come from the member service by membership id, not from the session
            // cache, so the balance check uses current balances.
            var member = _loyaltyMemberService.GetLoyaltyMemberDetails(new GetLoyaltyMemberDetailsRequest
            {
                MembershipId = request.MembershipId
            }).Member;

            if (member == null)
            {
                throw new Exception(string.Format("Member with membershipId {0} returned as null from loyalty", request.MembershipId));
            }

            // check points
            var balanceType = GetBalanceTypeForRecognition(member, rewardToPurchase.Recognition);

            // A member with no balance list, or no balance of the recognition's type, cannot pay,
            // so this is reported as insufficient points.
            if (balanceType == null)
            {
                return new PurchaseManualRewardResponse { InsufficientPoints = true };
            }

            // Example: 500 points remaining against a cost of 600 returns InsufficientPoints
            // before any redeem request is sent.
            if (balanceType.PointsRemaining < rewardToPurchase.Recognition.PointsCost)
            {
                return new PurchaseManualRewardResponse { InsufficientPoints = true };
            }

            // The redeem message needs both the item class code and its group name, so a missing
            // class or group in the same listing is treated as an error.
            var itemClass = rewardsResponse.ItemClasses.FirstOrDefault(m => m.Code == rewardToPurchase.Recognition.Item.ItemClassCode);

            if (itemClass == null)
            {
                throw new Exception(string.Format("ItemClass {0} not found", rewardToPurchase.Recognition.Item.ItemClassCode));
            }

            var itemGroup = rewardsResponse.ItemGroups.FirstOrDefault(m => m.Name == itemClass.ItemGroupName);

            if (itemGroup == null)
            {
                throw new Exception(string.Format("ItemGroup {0} not found", itemClass.ItemGroupName));
            }

            var msgBuilder = new MsgBuilder();

            // The recognition id and the optional cinema id are sent as invariant-culture strings;
            // without a cinema id that argument is null.
            msgBuilder.BuildRedeemManualRecognition(request.MembershipId, null, itemGroup.Name, itemClass.Code, rewardToPurchase.Recognition.Item.Code,
                request.Quantity, request.RecognitionId.ToString(CultureInfo.InvariantCulture), request.LoyaltyCinemaId.HasValue ? request.LoyaltyCinemaId.Value.ToString(CultureInfo.InvariantCulture) : null);

            var webClientResponse = _loyaltyWebServiceClient.ExecuteLoyaltyRequest(new LoyaltyWebServiceClientRequest
            {
                LoyaltyRequestMessage = msgBuilder
            });

            // Any other non-zero code throws, and the member reload and cache update below are
            // skipped.
            if (webClientResponse.LoyaltyResultCode != 0)
            {
                //ILS returns -41 (INSUFFICIENT POINTS) error code when the balance is insufficient for redeeming a reward
                if(webClientResponse.LoyaltyResultCode == (int)ResponseCodeEnum.PointsAreInsufficient)
                    return new PurchaseManualRewardResponse { InsufficientPoints = true };
                else
                throw new CalrevelLoyaltyException(string.Format("Unexpected error getting recognitions - response code {0} - {1}", webClientResponse.LoyaltyResultCode, webClientResponse.ResultDescription));
            }

            //Purchase sucessful, update the member and the session cache
            var loyaltyMemberResponse = _loyaltyMemberService.GetLoyaltyMemberDetails(new GetLoyaltyMemberDetailsRequest
            {
                MembershipId = request.MembershipId
            });

            // By this point the redeem request has succeeded; throwing here does not reverse it,
            // and the session cache is left unchanged.
            if (loyaltyMemberResponse.Member == null)
            {
                throw new Exception("No member found");
            }

            // The cache is updated before the email step, so it holds the post-redemption balances
            // even if the email fails.
            _loyaltyMemberUserSessionCacheService.UpdateLoyaltyMemberSessionCache(new UpdateLoyaltyMemberSessionCacheRequest
            {
                LoyaltyMember = loyaltyMemberResponse.Member,
                LoyaltyMemberMsgXml = loyaltyMemberResponse.MemberLoyaltyXml,
                UserSessionId = request.UserSessionId
            });

            if (request.EmailData != null)
            {
               // Email failures are logged and swallowed, so a purchase that the loyalty service
               // accepted still reports success.
               try
               {
                // IsAltLang selects between each primary string and its Alt counterpart when the
                // email text is built.
                var localisableStringChooser = new LocalisableStringChooser(request.EmailData.IsAltLang);

                var sendConfirmationEmailRequest = new SendLoyaltyRewardPurchaseConfirmationEmailRequest
                {
                    LoyaltyMember = loyaltyMemberResponse.Member,
                    RewardName = localisableStringChooser.GetLocalisedStringOrDefault(rewardToPurchase.Name, rewardToPurchase.NameAlt),
                    CollectionInstructions = localisableStringChooser.GetLocalisedStringOrDefault(rewardToPurchase.Recognition.CollectionInstructions, rewardToPurchase.Recognition.CollectionInstructionsAlt),
                    CollectionDueInstructions = request.EmailData.AdditionalCollectionInstructions
                };

                // The pickup location is set only when a cinema id was given, by matching its
                // invariant string against the preferred site IDs; if no site matches, it stays
                // unset.
                if(request.LoyaltyCinemaId.HasValue)
                {
                    // Redeemed from Loyalty site

                    var loyaltyCinema = _loyaltyPreferenceservice.GetPreferredSiteList(null).FirstOrDefault(c => c.ID == request.LoyaltyCinemaId.Value.ToString(CultureInfo.InvariantCulture));

                    if(loyaltyCinema != null)
                    { 
                       sendConfirmationEmailRequest.PickupLocation = localisableStringChooser.GetLocalisedStringOrDefault(loyaltyCinema.Name, loyaltyCinema.NameAlt);
                    }
                }

                _loyaltyEmailService.SendRewardPurchaseConfirmation(sendConfirmationEmailRequest);
               }
                catch(Exception ex)
               {
                   _logger.LogException(ex);
               }              
            }

            //update the list of rewards to reflect the reduced qty in stock

            var updatedRewardsResponse = GetManualRewardsFromLoyalty(request.MembershipId);

            // UpdatedReward is null if the refreshed list no longer contains the purchased
            // recognition id.
            var updatedReward = updatedRewardsResponse.Rewards.FirstOrDefault(r => r.Recognition.Id == request.RecognitionId);

            return new PurchaseManualRewardResponse
                {
                    // Send response
                    PurchaseSuccessful = true,
                    UpdatedMember = loyaltyMemberResponse.Member,
                    UpdatedReward = updatedReward
                };
            
        }

        /// <summary>
        /// A non-zero result code throws a plain Exception, so no partial list is ever returned.
        /// </summary>
        private GetManualRewardsForMemberResponse GetManualRewardsFromLoyalty(string membershipId)
        {
            var itemParser = new GetRewardItemsResponseParser();

            // build recognitions request
            var msgBuilder = new MsgBuilder();
            msgBuilder.BuildManualRecognitionWithId(membershipId);

            // execute request
            var webClientResponse = _loyaltyWebServiceClient.ExecuteLoyaltyRequest(new LoyaltyWebServiceClientRequest
            {
                LoyaltyRequestMessage = msgBuilder
            });

            if (webClientResponse.LoyaltyResultCode != 0)
            {
                throw new Exception(string.Format("Unexpected error getting recognitions - response code {0} - {1}", webClientResponse.LoyaltyResultCode, webClientResponse.ResultDescription));
            }

            // Parse response into rewards
            var response = new GetManualRewardsForMemberResponse();
            // The same response XML is parsed four times, once for each collection; rewards are
            // then built in the same order as the recognitions.
            response.RecognitionTypes = itemParser.GetRecognitionTypes(webClientResponse.LoyaltyResponseXml);
            response.ItemGroups = itemParser.GetItemGroups(webClientResponse.LoyaltyResponseXml);
            response.ItemClasses = itemParser.GetItemClasses(webClientResponse.LoyaltyResponseXml);
            var recognitions = itemParser.GetRecognitions(webClientResponse.LoyaltyResponseXml);
            response.Rewards = recognitions.Select(BuildLoyaltyReward).ToList();
            return response;
        }

        /// <summary>
        /// Returns null when the member or its balance list is missing, and callers treat that as
        /// insufficient points.
        /// </summary>
        private BalanceType GetBalanceTypeForRecognition(LoyaltyMember member, Recognition recognition)
        {
            if (member == null || member.BalanceList == null)
            {
                return null;
            }

            // Cast throws InvalidCastException if any element of BalanceList is not a BalanceType.
            var balances = member.BalanceList.Cast<BalanceType>();

            // The match is by string: BalanceTypeId 3 becomes "3" and matches a BalanceTypeID of
            // "3", but not one of "03".
            var balance = balances.FirstOrDefault(b => b.BalanceTypeID == recognition.BalanceTypeId.ToString(CultureInfo.InvariantCulture));

            return balance;
        }

        /// <summary>
        /// The title source and description source are read from configuration for every reward
        /// built.
        /// </summary>
        private ManualReward BuildLoyaltyReward(Recognition recognition)
        {
            var reward = new ManualReward();
            reward.Recognition = recognition;
            var titleSource = _loyaltyRewardConfigurationService.LoyaltyRewardTitleSource;

            if (titleSource == ManualRewardTitleSource.RecognitionName)
            {
                reward.Name = recognition.Name;
                reward.NameAlt = recognition.NameAlt;
            }
            else if (titleSource == ManualRewardTitleSource.RecognitionDescription)
            {
                reward.Name = recognition.Description;
                reward.NameAlt = recognition.DescriptionAlt;
            }
            else
            {
                // Any title source other than the two named ones falls back to the item's name.
                reward.Name = recognition.Item.Name;
                reward.NameAlt = recognition.Item.NameAlt;
            }

            var descriptionSource = _loyaltyRewardConfigurationService.LoyaltyRewardDescriptionSource;

            if (descriptionSource == ManualRewardDescriptionSource.PosMessage)
            {
                reward.Description = recognition.PosMessage;
                reward.DescriptionAlt = recognition.PosMessageAlt;
            }
            else
            {
                // Any description source other than PosMessage uses the recognition's own
                // description.
                reward.Description = recognition.Description;
                reward.DescriptionAlt = recognition.DescriptionAlt;
            }

            return reward;
        }
    }
}
