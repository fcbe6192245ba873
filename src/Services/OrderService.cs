using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Loyalty.Services;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Services
{
    /// <summary>
    /// Finds, creates and classifies the visitor's order. Orders are keyed by the user session id
    /// from IUserSessionService, so every lookup here is scoped to the current online session.
    /// </summary>
    public class OrderService : IOrderService
    {
        private readonly IUserSessionService _userSessionService;
        private readonly IOrderRepository _orderRepository;
        private readonly IOrderTicketRepository _orderTicketRepository;
        private readonly IOrderConcessionRepository _orderConcessionRepository;
        private readonly ILoyaltyMemberSessionRepository _loyaltyMemberSessionRepository;
        private readonly IOrderDeliveryRepository _orderDeliveryRepository;
        private readonly ILoyaltyItemSettings _loyaltyItemSettings;
        private readonly IMembershipProgramService _membershipProgramService;
        private readonly IOrderConcessionService _orderConcessionService;

        
        public OrderService(IUserSessionService userSessionService, IOrderRepository orderRepository, 
                            IOrderTicketRepository orderTicketRepository, IOrderConcessionRepository orderConcessionRepository,
                            ILoyaltyMemberSessionRepository loyaltyMemberSessionRepository, IOrderDeliveryRepository orderDeliveryRepository,
                            ILoyaltyItemSettings loyaltyItemSettings, IMembershipProgramService membershipProgramService,
                            IOrderConcessionService orderConcessionService)
        {
            _userSessionService = userSessionService;
            _orderRepository = orderRepository;
            _orderTicketRepository = orderTicketRepository;
            _orderConcessionRepository = orderConcessionRepository;
            _loyaltyMemberSessionRepository = loyaltyMemberSessionRepository;
            _orderDeliveryRepository = orderDeliveryRepository;
            _loyaltyItemSettings = loyaltyItemSettings;
            _membershipProgramService = membershipProgramService;
            _orderConcessionService = orderConcessionService;
        }

        /// <summary>
        /// The null check runs before the session id is read, so a missing cinema fails fast. The
        /// order returned has no id and no child collections loaded.
        /// </summary>
        public Order CreateNewOrder(Cinema cinema)
        {
            // This method creates a new Order object in memory (does not persist in database)
            if (cinema == null)
                throw new ArgumentNullException("cinema");

            string userSessionId = _userSessionService.GetUserSessionId();
            
            return new Order { UserSessionId = userSessionId, CinemaId = cinema.ID };
        }

        /// <summary>
        /// Gets the ticket booking in progress order for the user's online session.
        /// </summary>
        /// <param name="orderPropertiesToLoad">Which child objects of the order to load.</param>
        /// <returns></returns>
        public Order GetInProgressOrder(OrderPropertiesToLoad orderPropertiesToLoad)
        {
            // Only tickets can be loaded on request here. Concessions, deliveries and the loyalty
            // member stay unloaded; use GetEntireInProgressOrder when those are needed.
            Order order = GetInProgressOrder();

            if(order == null)
                return null;

            if (orderPropertiesToLoad.LoadTickets)
            {
                _orderTicketRepository.LoadTicketsForOrder(order);
            }

            return order;
        }

        /// <summary>
        /// This uses GetByUserSessionId rather than the in-progress lookup, so it can return the
        /// session's order whatever its state.
        /// </summary>
        public Order GetEntireOrder(ILoyaltyMemberContext loyaltyMemberContext = null)
        {
            string userSessionId = _userSessionService.GetUserSessionId();
            var order = _orderRepository.GetByUserSessionId(userSessionId);
            if (order == null)
                return null;

            LoadEntireOrder(loyaltyMemberContext, order);

            return order;
        }

        /// <summary>
        /// Gets an entire order and child objects (tickets and concessions) in a single call, number of database calls is optimised
        /// to reduce database load.
        /// </summary>
        /// <param name="loyaltyMemberContext">If not null then load the specified loyalty member information also.</param>
        /// <returns></returns>
        public Order GetEntireInProgressOrder(ILoyaltyMemberContext loyaltyMemberContext = null)
        {
            Order order = GetInProgressOrder();
            if (order == null)
                return null;

            LoadEntireOrder(loyaltyMemberContext, order);

            return order;
        }

        /// <summary>
        /// When no in-progress order exists, the fallback is an unsaved in-memory order with no
        /// tickets or concessions. Callers must persist it themselves.
        /// </summary>
        public Order GetOrderOrCreateIfNotExists(Cinema cinema, ILoyaltyMemberContext loyaltyMemberContext = null)
        {
            Order order = GetEntireInProgressOrder(loyaltyMemberContext);
            order = order ?? CreateNewOrder(cinema);

            return order;
        }

        /// <summary>
        /// Works out what the purpose of the Order is. (loyalty registration/renew/online shop/ticket booking etc)
        /// This is required to make business decsions about the user experience and what data may or may not stored about the
        /// customer.
        /// </summary>
        /// <returns></returns>
        public OrderPurchaseType GetOrderPurchaseType(Order order)
        {
            // The order of these checks is the precedence, and the first match wins. A renewal is
            // tested before the activation and shop flags, so an order that also carries those
            // flags is still classed as a renewal.
            if (IsOrderLoyaltyRenewalPurchase(order))
                return OrderPurchaseType.LoyaltyRenewalPurchase;
            if (order.IsLoyaltyActivationPurchase)
                return OrderPurchaseType.LoyaltyActivationPurchase;
            if (order.IsOnlineShopOrder)
                return OrderPurchaseType.OnlineShopOrder;

            return OrderPurchaseType.TicketBooking;
        }

        public bool OrderRequiresDeliveryInformation(Order order)
        {
            // Orders that are not online shop orders never need delivery details.
            if (!order.IsOnlineShopOrder)
                return false;

            // If loyalty signup or renewal then fulfilment system will handle the delivery of renewal pass, not this system, hence no
            // requirement to display shipping because the system has already dispatched/facilitated the delivery of the renew pass.
            OrderPurchaseType purchaseType = GetOrderPurchaseType(order);
            if (purchaseType == OrderPurchaseType.LoyaltyActivationPurchase ||
                purchaseType == OrderPurchaseType.LoyaltyRenewalPurchase)
                return false;
            
            // People who order a BOX TO GIFT are buying giftcards and require them to be stored.
            bool containsGiftBox = _orderConcessionService.GetItemsForOrderConcessions(order).Values.Any(ci => ci.IsGiftShopPickupOnly);
            // A single pickup-only item turns off delivery for the whole order, even if other
            // items are physical.
            if (containsGiftBox)
                return false;

            // Delivery is needed only when at least one gift store concession is not delivered
            // electronically. With no gift store concessions this returns false.
            return order.GiftStoreConcessions.Any(c => !c.IsElectronicallyDelivered);
        }

        #region
        private Order GetInProgressOrder()
        {
            string userSessionId = _userSessionService.GetUserSessionId();
            Order order = _orderRepository.GetInProgressOrder(userSessionId);

            return order;
        }

        private void LoadEntireOrder(ILoyaltyMemberContext loyaltyMemberContext, Order order)
        {
            // Tickets and concessions are always loaded. Deliveries are loaded only for shop
            // orders, and the loyalty member only when a context is passed in.
            _orderTicketRepository.LoadTicketsForOrder(order);
            _orderConcessionRepository.LoadConcessionsForOrder(order);
            if (order.IsOnlineShopOrder)
            {
                _orderDeliveryRepository.LoadDeliveriesForOrder(order);
            }

            // Loyalty program purchases
            if (loyaltyMemberContext != null)
            {
                _loyaltyMemberSessionRepository.LoadLoyaltyMemberForOrder(order, loyaltyMemberContext);
            }
        }
        
        /// <summary>
        /// A renewal needs a loyalty member, no tickets, and exactly one concession whose code
        /// equals the RenewItemId of one of the member's club programs. If the program list is
        /// null, the result is false.
        /// </summary>
        private bool IsOrderLoyaltyRenewalPurchase(Order order)
        {
            if (order.LoyaltyMember is null)
                return false;

            // This can be anything from cash to gift box no reason they cannot mix it up.
            if (order.AllTickets.Any() || order.AllConcessions.Count() != 1)
                return false;

            /// Checking if they are purchasing a concession that has same headOfficeItemCode as the item the customer has got
            /// for sale already and the programme sale period for that item is upcoming (yet to commence) or in progress right now.
            /// The only way this would be possible is if the customer has activated the item this round and it is due to expire very soon
            /// which means that represents a renewal purchase.
            /// This works for programs where a concesion signs a person up, as well as those that do not ie. signup off player experience.
            Concession singleOrderedConcession = order.AllConcessions.First();

            // The matching scheme decides which code is compared. ByHeadOfficeItemCode uses
            // HeadOfficeItemCode, and any other scheme uses ItemCode.
            LoyaltyItemCodeMatchingScheme codeMatchingScheme = _loyaltyItemSettings.GetLoyaltyItemCodeMatchingScheme();

            // Get the concession ID that is used for identifying this concession in matching it to membership programs, the renewalItemId
            // is stored as a concessionId not an Item Code unfortunately so that it can be compared with our concessionIdForMatching
            string concessionIdForRecogMatching = codeMatchingScheme == LoyaltyItemCodeMatchingScheme.HOCodes ? singleOrderedConcession.HeadOfficeItemCode : singleOrderedConcession.ItemCode;

            IEnumerable<MembershipProgram> clubsMembershipPrograms = _membershipProgramService.GetMembershipProgramsForClub(order.LoyaltyMember.ClubID);
            if (clubsMembershipPrograms == null)
                return false;
            // Programs with a null or empty RenewItemId are dropped, so they can never match a
            // concession.
            IEnumerable<string> membershipRenewalItemIdsForClub = clubsMembershipPrograms.Where(p => !string.IsNullOrEmpty(p.RenewItemId)).Select(p => p.RenewItemId);

            bool isOrderRenewalConcession = membershipRenewalItemIdsForClub.Any(renewalItemId => renewalItemId == concessionIdForRecogMatching);

            return isOrderRenewalConcession;
        }

        /// <summary>
        /// Only relevant for renewals.
        /// Gets the membership programme details for the renewal concession on the order or NULL if there is no renewal in progress.
        /// </summary>
        /// <returns></returns>
        public MembershipProgram GetOrderedLoyaltyRenewalProgram(Order order)
        {
            // Same preconditions as IsOrderLoyaltyRenewalPurchase. On top of those, the concession
            // must also appear in the member's offers for sale at the current time.
            if (order.LoyaltyMember is null)
                return null;

            // This can be anything from cash to gift box no reason they cannot mix it up.
            if (order.AllTickets.Any() || order.AllConcessions.Count() != 1)
                return null;

            /// Checking if they are purchasing a concession that has same headOfficeItemCode as the item the customer has got
            /// for sale already and the programme sale period for that item is upcoming (yet to commence) or in progress right now.
            /// The only way this would be possible is if the customer has activated the item this round and it is due to expire very soon
            /// which means that represents a renewal purchase.
            /// This works for programs where a concesion signs a person up, as well as those that do not ie. signup off player experience.
            
            Concession singleOrderedConcession = order.AllConcessions.First();

            LoyaltyItemCodeMatchingScheme codeMatchingScheme = _loyaltyItemSettings.GetLoyaltyItemCodeMatchingScheme();

            // Get the concession ID that is used for identifying this concession in matching it to membership programs, the renewalItemId
            // is stored as a concessionId not an Item Code unfortunately so that it can be compared with our concessionIdForMatching
            string concessionIdForRecogMatching = codeMatchingScheme == LoyaltyItemCodeMatchingScheme.HOCodes ? singleOrderedConcession.HeadOfficeItemCode : singleOrderedConcession.ItemCode;


            // Find the LoyaltyWebOffer i.e. LoyaltyConcessionOffer object that matches the concessionId on the order - as well as having the same recognition Id.
            // Extracting the LoyaltyWebOffer here gives us back the heavyweight concession not the CTR row
            Calrevel.Loyalty.Interpreter.Concession heavyweightConcession = (Calrevel.Loyalty.Interpreter.Concession)order.LoyaltyMember.GetConcessionListForSaleTime(DateTime.Now)
                .Cast<Calrevel.Loyalty.Interpreter.Concession>()
                .FirstOrDefault(r => (singleOrderedConcession.RecognitionId.HasValue && int.Parse(r.RecognitionID) == singleOrderedConcession.RecognitionId.Value)
                                        && r.CalrevelID == concessionIdForRecogMatching);

            // An offer matches only when the order concession has a RecognitionId. Because
            // HasValue is checked first, int.Parse is reached only when there is an id to compare
            // with. The offer's CalrevelID must also equal the chosen code. With no matching
            // offer, the result is null even if a club program would match.
            if (heavyweightConcession == null)
                return null; // concession on order has no loyalty offer

            IEnumerable<MembershipProgram> clubsMembershipPrograms = _membershipProgramService.GetMembershipProgramsForClub(order.LoyaltyMember.ClubID);
            if (clubsMembershipPrograms == null)
                return null;

            // The first club program with the matching RenewItemId wins. Null means the club has
            // no renewal program for this code.
            MembershipProgram program = clubsMembershipPrograms.FirstOrDefault(p => !string.IsNullOrEmpty(p.RenewItemId) && p.RenewItemId == concessionIdForRecogMatching);

            return program;
        }

        /// <summary>
        /// Only relevant for loyalty signups.
        /// Gets the membership programme details for the signup concession on the order or NULL if there is no signup in progress.
        /// </summary>
        /// <returns></returns>
        public MembershipProgram GetOrderedLoyaltySignupProgram(Order order)
        {
            // For activation orders, First assumes at least one concession and throws if there are
            // none. Programs come from all clubs, not just the member's club.
            if (!order.IsLoyaltyActivationPurchase)
                return null;

            IEnumerable<MembershipProgram> allMembershipPrograms = _membershipProgramService.GetAllMembershipPrograms();

            Concession singleOrderedConcession = order.AllConcessions.First();

            LoyaltyItemCodeMatchingScheme codeMatchingScheme = _loyaltyItemSettings.GetLoyaltyItemCodeMatchingScheme();

            // Get the concession ID that is used for identifying this concession in matching it to membership programs, the renewalItemId
            // is stored as a concessionId not an Item Code unfortunately so that it can be compared with our concessionIdForMatching
            string concessionIdForRecogMatching = codeMatchingScheme == LoyaltyItemCodeMatchingScheme.HOCodes ? singleOrderedConcession.HeadOfficeItemCode : singleOrderedConcession.ItemCode;

            // ActivateItemId is compared directly, with no empty check. The first match wins.
            MembershipProgram program = allMembershipPrograms.FirstOrDefault(p => p.ActivateItemId == concessionIdForRecogMatching);

            return program;
        }

        /// <summary>
        /// Used for default purchases to generate the latest showing time key (key used for identifying session on order).
        /// Purpose: allows CurrentSessionId to differ from the orginal sale, giving site ability to add new showings.
        /// </summary>
        public void SetDefaultCurrentSessionId(Order order)
        {
            // A zero is treated the same as null. The id becomes the first session's id, or null
            // when the order has no sessions, and it is written to the repository in both cases.
            if (order.CurrentSessionId == null || order.CurrentSessionId.Value == 0)
            {
                int? defaultSessionId = null;
                SessionOrder defaultSession = order.Sessions.FirstOrDefault();
                if (defaultSession != null)
                    defaultSessionId = defaultSession.Id;

                order.CurrentSessionId = defaultSessionId;
                _orderRepository.SetCurrentSessionId(order);
            }
        }

        #endregion
    }
}
