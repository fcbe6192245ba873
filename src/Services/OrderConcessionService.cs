/*
 * Keeps an order's concessions and deliveries in step between the local order model and the web
 * client order that gets persisted. Gift store concessions are grouped into deliveries by how they
 * are fulfilled (electronic, shipped or pickup), and each delivery takes a method from the
 * cinema's list in the delivery method repository. The set and update methods load the web client
 * order by the order's user session, change its deliveries or concessions, then call PersistOrder
 * and log a failure rather than throw. The save methods rebuild concession lines per session on a
 * web client order they are given or create, with session 0 standing for the gift store. For the
 * gift store, deliveries are copied afresh and concessions are remapped to the new delivery codes
 * before the lines are written.
 */
namespace Calrevel.Connect.Services
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Linq.Expressions;

    using Calrevel.Connect.Repositories;
    using Calrevel.Connect.Utilities;
    using Calrevel.Connect.WebClient;
    using Calrevel.Web;
    using Concession = Calrevel.Connect.Concession;
    using Order = Calrevel.Connect.Order;

    /// <summary>
    /// Most lookups here use Single or First, so an order that refers to a delivery, item or method
    /// the repositories do not return raises an exception instead of giving a partial result.
    /// </summary>
    public class OrderConcessionService : IOrderConcessionService
    {
        private readonly IConcessionItemService _concessionItemService;

        private readonly ICinemaService _cinemaService;

        private readonly IDeliveryMethodRepository _deliveryMethodRepository;

        /// <summary>
        /// Receives persist failures from the set and update methods, which log and carry on
        /// instead of throwing.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Supplies client class, client ID and workstation name to a web client order that has no
        /// cinema ID yet, in the two save methods.
        /// </summary>
        private readonly IClientApplicationIdentifiers _clientApplicationIdentifiers;

        /// <summary>
        /// Only its AppId is used, when a save method has to create its own web client order.
        /// </summary>
        private readonly IDatabaseConnectionIdentifiers _databaseConnectionIdentifiers;

        public OrderConcessionService(
            IConcessionItemService concessionItemService,
            IDeliveryMethodRepository deliveryMethodRepository,
            ICinemaService cinemaService,
            ILogger logger,
            IClientApplicationIdentifiers clientApplicationIdentifiers,
            IDatabaseConnectionIdentifiers databaseConnectionIdentifiers)
        {
            _concessionItemService = concessionItemService;
            _deliveryMethodRepository = deliveryMethodRepository;
            _cinemaService = cinemaService;
            _logger = logger;
            _clientApplicationIdentifiers = clientApplicationIdentifiers;
            _databaseConnectionIdentifiers = databaseConnectionIdentifiers;
        }

        /// <summary>
        /// Maps each gift store concession to its delivery method in two hops: the concession's
        /// DeliveryCode finds the order delivery, and that delivery's DeliveryMethodCode finds the
        /// method among the cinema's methods. Single throws when either hop finds no match or more
        /// than one, and Add throws if the same concession appears twice.
        /// </summary>
        public IDictionary<Concession, DeliveryMethod> GetConcessionDeliveryMethodsForOrder(Order order)
        {
            var deliveryMethods = _deliveryMethodRepository.GetByCinemaId(order.CinemaId);
            var results = new Dictionary<Concession, DeliveryMethod>();

            foreach (var concession in order.GiftStoreConcessions)
            {
                var orderDelivery = order.Deliveries.Single(d => d.Code == concession.DeliveryCode);
                var deliveryMethod = deliveryMethods.Single(dm => dm.Code == orderDelivery.DeliveryMethodCode);
                results.Add(concession, deliveryMethod);
            }

            return results;
        }

        /// <summary>
        /// Resolves every concession on the order, across sessions and gift store, to its catalogue
        /// item by matching ItemCode against item Id.
        /// </summary>
        public IDictionary<Concession, ConcessionItem> GetItemsForOrderConcessions(Order order)
        {
            var cinema = _cinemaService.GetById(order.CinemaId);
            // ToList fetches the cinema's items once, so each Single below searches memory instead
            // of calling the service again. Single throws when an item code is missing from the
            // catalogue or matches more than one item.
            var giftShopItems = _concessionItemService.GetAllConcessionsForCinema(cinema).ToList();

            var results = new Dictionary<Concession, ConcessionItem>();
            foreach (var concessionOrder in order.AllConcessions)
            {
                var concessionItem = giftShopItems.Single(i => i.Id == concessionOrder.ItemCode);
                results.Add(concessionOrder, concessionItem);
            }

            return results;
        }

        /// <summary>
        /// Splits gift concessions into at most two new deliveries, both copied from
        /// deliveryDetails: one for electronically delivered items and one for shipped or pickup
        /// items. Each concession gets its delivery code and gift flag as it is added to the order.
        /// </summary>
        public void AddGiftStoreConcessions(
            Order order,
            OrderDelivery deliveryDetails,
            IEnumerable<Concession> giftConcessions,
            bool isGift)
        {
            // Gives deliveryDetails a code when it has none; each copy made below carries its own
            // freshly generated code instead.
            if (string.IsNullOrEmpty(deliveryDetails.Code))
            {
                deliveryDetails.SetUniqueDeliveryCode();
            }

            if (giftConcessions.Any(c => c.IsElectronicallyDelivered))
            {
                // The copy gets a new code, so the electronic items form their own delivery apart
                // from any postal one.
                var electronicDelivery = ShallowCopyOrderDelivery(deliveryDetails);
                // First throws if the cinema has no electronic method; with several, the first
                // listed wins.
                electronicDelivery.DeliveryMethodCode =
                    _deliveryMethodRepository.GetByCinemaId(order.CinemaId).First(d => d.IsElectronic).Code;

                foreach (var concession in giftConcessions.Where(c => c.IsElectronicallyDelivered))
                {
                    concession.IsGift = isGift;
                    concession.DeliveryCode = electronicDelivery.Code;
                    order.GiftStoreConcessions.Add(concession);
                }

                order.Deliveries.Add(electronicDelivery);
            }

            // A concession that is both shipped and electronic was already placed in the
            // electronic delivery, so it is excluded here. For example, A electronic, B shipped
            // and C pickup give two deliveries: one holding A, and one holding B and C that uses
            // the pickup method.
            if (giftConcessions.Any(c => (c.IsShipped && !c.IsElectronicallyDelivered) || c.IsGiftShopPickup))
            {
                var postalDelivery = ShallowCopyOrderDelivery(deliveryDetails);
                // One pickup item switches the whole postal delivery to the pickup method, since
                // all these concessions share a single delivery.
                if (giftConcessions.Any(c => c.IsGiftShopPickup))
                {
                    postalDelivery.DeliveryMethodCode =
                        _deliveryMethodRepository.GetByCinemaId(order.CinemaId).First(d => d.IsPickup).Code;
                }
                else
                {
                    // Otherwise the first method that is neither electronic nor pickup is taken as
                    // the ordinary shipping method; First throws if there is none.
                    postalDelivery.DeliveryMethodCode =
                        _deliveryMethodRepository.GetByCinemaId(order.CinemaId)
                            .First(d => !d.IsElectronic && !d.IsPickup)
                            .Code;
                }

                foreach (var concession in
                    giftConcessions.Where(c => (c.IsShipped && !c.IsElectronicallyDelivered) || c.IsGiftShopPickup))
                {
                    concession.IsGift = isGift;
                    concession.DeliveryCode = postalDelivery.Code;
                    order.GiftStoreConcessions.Add(concession);
                }

                // Deliveries added to order.Deliveries are what PopulateAndRemapDeliveries later
                // copies onto the web client order when the gift store session is saved.
                order.Deliveries.Add(postalDelivery);
            }
        }

        /// <summary>
        /// Adds a new delivery with the given method to the persisted web client order. It sets the
        /// order's freight to the method's minimum charge and points the non-gift concessions at
        /// that delivery.
        /// </summary>
        public void SetDeliveryMethod(Order order, string deliveryMethodCode)
        {
            var outcome = string.Empty;
            var webClientOrder = new WebClient.Order(order.UserSessionId, ref outcome);

            var deliveryMethod = _deliveryMethodRepository
                .GetByCinemaId(order.CinemaId)
                .FirstOrDefault(d => d.Code == deliveryMethodCode);

            // The code is checked against the cinema's methods before anything is added to the web
            // client order, so an unknown code throws without leaving a half-made delivery.
            if (deliveryMethod == null)
            {
                throw new InvalidOperationException("Delivery method not found: " + deliveryMethodCode);
            }

            var delivery = this.AddDeliveryMethod(webClientOrder, deliveryMethodCode);
            order.FreightValueInCents = deliveryMethod.MinimumChargeCents;
            // Uses the code read back from the web client delivery, not the method code, because
            // concessions refer to deliveries rather than methods.
            webClientOrder.Concessions.SetDeliveryCodeNonGift(delivery.DeliveryOrderCode);

            // A failed save is only logged; the freight value already set on the local order stays
            // changed.
            if (!webClientOrder.PersistOrder(ref outcome))
            {
                _logger.LogMessage(
                    string.Format(
                        "Failed to save order when setting delivery method. Method: {0}. Outcome: {1}",
                        deliveryMethodCode,
                        outcome));
            }
        }

        /// <summary>
        /// Chooses delivery methods for gift store concessions. Shipped or pickup items get a
        /// postal or pickup delivery, and the deliveries that hold electronic items are switched to
        /// the cinema's single electronic method. Orders without gift store concessions return
        /// before the web client order is loaded.
        /// </summary>
        public void SetDefaultDeliveryMethod(Order order)
        {
            if (order == null)
            {
                throw new ArgumentNullException("order");
            }

            order.EnsureGiftConcessionsLoaded();
            if (!order.GiftStoreConcessions.Any())
            {
                return;
            }

            var giftCinema = _cinemaService.GetGiftStore();
            // Pickup-only items come from the gift store cinema's catalogue. isPickup tests a
            // concession by its item code against that set, not by the concession's own
            // IsGiftShopPickup flag.
            var pickupItems = new HashSet<string>(
                _concessionItemService.GetAllConcessionsForCinema(giftCinema)
                    .Where(c => c.IsGiftShopPickupOnly)
                    .Select(c => c.Id));
            Func<Concession, bool> isPickup = c => pickupItems.Contains(c.ItemCode);

            // An electronic concession never counts as postal, even when it is also shipped or its
            // item is pickup-only. Gift store concessions that are neither electronic, shipped nor
            // pickup fall in neither list and keep their delivery code.
            var electronicConcessions = order.GiftStoreConcessions.Where(c => c.IsElectronicallyDelivered).ToList();
            var postalConcessions =
                order.GiftStoreConcessions.Where(c => !c.IsElectronicallyDelivered && (c.IsShipped || isPickup(c))).ToList();
            var deliveryMethods = _deliveryMethodRepository.GetByCinemaId(order.CinemaId).ToList();

            if (!deliveryMethods.Any())
            {
                throw new InvalidOperationException("No deilvery methods found for cinema " + order.CinemaId);
            }

            // Exactly one electronic method is required only when electronic items are present,
            // which is what lets the Single further down succeed.
            if (electronicConcessions.Any() && deliveryMethods.Count(d => d.IsElectronic) != 1)
            {
                throw new InvalidOperationException("One and only one electronic delivery method must be defined.");
            }

            var outcome = (string)null;
            var webClientOrder = new WebClient.Order(order.UserSessionId, ref outcome);

            if (postalConcessions.Any())
            {
                // The order's existing delivery is reused unless a pickup item needs a pickup
                // method and the existing one is not pickup. First throws if that delivery's
                // method code is not among the cinema's methods.
                var orderDelivery = order.OrderDelivery;
                var needPickup = postalConcessions.Any(isPickup);
                if (needPickup && orderDelivery != null)
                {
                    if (!deliveryMethods.First(d => d.Code == orderDelivery.DeliveryMethodCode).IsPickup)
                    {
                        orderDelivery = null;
                    }
                }

                // A new delivery is added to the web client order and mirrored in order.Deliveries
                // using the code read back from the web client delivery, so both sides hold the
                // same delivery code.
                if (orderDelivery == null)
                {
                    DeliveryMethod deliveryMethod;
                    if (needPickup)
                    {
                        deliveryMethod = deliveryMethods.FirstOrDefault(d => d.IsPickup);
                        if (deliveryMethod == null)
                        {
                            throw new InvalidOperationException("No pickup method specified.");
                        }
                    }
                    else
                    {
                        deliveryMethod = deliveryMethods.FirstOrDefault(d => !d.IsElectronic && !d.IsPickup);
                        if (deliveryMethod == null)
                        {
                            throw new InvalidOperationException("No normal delivery methods specified.");
                        }
                    }

                    var delivery = this.AddDeliveryMethod(webClientOrder, deliveryMethod.Code);
                    orderDelivery = new OrderDelivery()
                                        {
                                            Code = delivery.DeliveryOrderCode, 
                                            DeliveryMethodCode = delivery.DeliveryMethodCode
                                        };
                    order.Deliveries.Add(orderDelivery);
                }

                // Every postal concession, pickup or shipped, shares the one delivery chosen
                // above.
                foreach (var concession in postalConcessions)
                {
                    concession.DeliveryCode = orderDelivery.Code;
                }

                webClientOrder.Concessions.SetDeliveryCodeNonGift(orderDelivery.Code);
            }

            if (electronicConcessions.Any())
            {
                var electronicDelivery = deliveryMethods.Single(d => d.IsElectronic);

                // The delivery codes already held by electronic concessions identify which
                // deliveries to switch. The method code is changed on both the local deliveries
                // and the matching web client deliveries, so the two stay in agreement.
                var giftDeliveries =
                    new HashSet<string>(electronicConcessions.Select(c => c.DeliveryCode));
                Func<OrderDelivery, bool> isGiftDelivery = d => giftDeliveries.Contains(d.Code);
                foreach (var delivery in order.Deliveries.Where(isGiftDelivery))
                {
                    delivery.DeliveryMethodCode = electronicDelivery.Code;
                }

                Func<Calrevel.Connect.WebClient.Delivery, bool> isGiftDeliveryOrder =
                    d => giftDeliveries.Contains(d.DeliveryOrderCode);
                foreach (Calrevel.Connect.WebClient.Delivery delivery in webClientOrder.Deliveries.Cast<Delivery>().Where(isGiftDeliveryOrder))
                {
                    delivery.DeliveryMethodCode = electronicDelivery.Code;
                }
            }

            // Failure is logged, but the changes already made to the local order's deliveries and
            // concessions are kept.
            if (!webClientOrder.PersistOrder(ref outcome))
            {
                _logger.LogMessage("Failed to save order when setting default delivery method. Outcome: " + outcome);
            }
        }

        /// <summary>
        /// Copies gift wrap, gift message and both addresses from the given delivery onto the web
        /// client delivery with the same code, turning null strings into empty ones. First throws
        /// if no such delivery exists, and a null BillingAddress or DeliveryAddress would throw on
        /// access.
        /// </summary>
        public void UpdateDeliveryDetails(Order order, OrderDelivery delivery)
        {
            string outcome = null;

            var webClientOrder = new WebClient.Order(order.UserSessionId, ref outcome);

            var webDelivery =
                webClientOrder.Deliveries.Cast<Calrevel.Connect.WebClient.Delivery>()
                    .First(d => d.DeliveryOrderCode == delivery.Code);

            webDelivery.IsGiftWrapped = delivery.IsGiftWrapped;
            webDelivery.GiftMessage = delivery.GiftMessage ?? "";
            webDelivery.BillingAddress1 = delivery.BillingAddress.Address1 ?? "";
            webDelivery.BillingAddress2 = delivery.BillingAddress.Address2 ?? "";
            webDelivery.BillingAddress3 = delivery.BillingAddress.Address3 ?? "";
            webDelivery.BillingCompanyName = delivery.BillingAddress.CompanyName ?? "";
            webDelivery.BillingCountry = delivery.BillingAddress.Country ?? "";
            webDelivery.BillingEmail = delivery.BillingAddress.Email ?? "";
            webDelivery.BillingName = delivery.BillingAddress.Name ?? "";
            webDelivery.BillingPhoneNo = delivery.BillingAddress.PhoneNumber ?? "";
            webDelivery.BillingPostcode = delivery.BillingAddress.Postcode ?? "";
            webDelivery.BillingTown = delivery.BillingAddress.Town ?? "";

            webDelivery.DeliveryAddress1 = delivery.DeliveryAddress.Address1 ?? "";
            webDelivery.DeliveryAddress2 = delivery.DeliveryAddress.Address2 ?? "";
            webDelivery.DeliveryAddress3 = delivery.DeliveryAddress.Address3 ?? "";
            webDelivery.DeliveryCompanyName = delivery.DeliveryAddress.CompanyName ?? "";
            webDelivery.DeliveryCountry = delivery.DeliveryAddress.Country ?? "";
            webDelivery.DeliveryEmail = delivery.DeliveryAddress.Email ?? "";
            webDelivery.DeliveryName = delivery.DeliveryAddress.Name ?? "";
            webDelivery.DeliveryPhoneNo = delivery.DeliveryAddress.PhoneNumber ?? "";
            webDelivery.DeliveryPostcode = delivery.DeliveryAddress.Postcode ?? "";
            webDelivery.DeliveryTown = delivery.DeliveryAddress.Town ?? "";

            // The order is saved before concessions are re-sent. A save failure is only logged,
            // while the OrderConcessions result and outcome go to
            // EnsureWebClientMethodHasSucceeded with their own message.
            if (!webClientOrder.PersistOrder(ref outcome))
            {
                _logger.LogMessage("Failed to save order when updating delivery details. Outcome: " + outcome);
            }

            var ret = webClientOrder.OrderConcessions(true, ref outcome);
            WebClientUtilities.EnsureWebClientMethodHasSucceeded(
                "Unable to update delivery information on concessions.", 
                ret, 
                outcome);
        }

        /// <summary>
        /// Builds a new concession line from a catalogue item and a quantity. A promotion price
        /// becomes a per-unit discount applied to every unit: price 1200 and promotion price 900
        /// give DiscountInCents 300 and DiscountQuantity equal to quantity. Without a promotion,
        /// both discount fields keep their defaults.
        /// </summary>
        public Concession Map(ConcessionItem concessionItem, int quantity)
        {
            var concession = new Concession();
            concession.ItemCode = concessionItem.Id;
            concession.ItemClassCode = concessionItem.ItemClassCode;
            concession.HeadOfficeItemCode = concessionItem.HeadOfficeItemCode;
            concession.Description = concessionItem.Description;
            concession.Quantity = quantity;
            concession.PriceEachInCents = concessionItem.PriceInCents;
            concession.PromotionCode = concessionItem.PromotionCode;
            concession.PromotionReportCode = concessionItem.PromotionReportCode;
            if (concessionItem.PromotionPrice != null)
            {
                concession.DiscountInCents = concessionItem.PriceInCents - concessionItem.PromotionPrice.Value;
                concession.DiscountQuantity = quantity;
            }

            concession.DiscountReportCode = string.Empty;
            // The item's barcode-on-sale flag decides electronic delivery, which
            // AddGiftStoreConcessions and SetDefaultDeliveryMethod use to place the concession in
            // a delivery.
            concession.IsElectronicallyDelivered = concessionItem.GenerateBarcodeOnSale;
            concession.ShippingCode = concessionItem.ShippingMethod;
            concession.IsGiftShopPickup = concessionItem.IsGiftShopPickupOnly;

            // Loyalty cost and recognition fields are copied only for recognition items; other
            // items keep the defaults.
            if (concessionItem.IsRecognition)
            {
                concession.LoyaltyPointsCost = concessionItem.RecognitionPointsCost;
                concession.RecognitionId = concessionItem.RecognitionId;
                concession.RecognitionSequenceNumber = concessionItem.RecognitionSequenceNumber;
            }

            return concession;
        }

        /// <summary>
        /// Appends a delivery with only its method code set and returns the entry read back at the
        /// same position. The count is taken before Add, so with two deliveries already present,
        /// index 2 is the new one; callers then use its DeliveryOrderCode.
        /// </summary>
        private Calrevel.Connect.WebClient.Delivery AddDeliveryMethod(WebClient.Order webClientOrder, string deliveryMethodCode)
        {
            var index = webClientOrder.Deliveries.Count;
            webClientOrder.Deliveries.Add(new DeliveryData {DeliveryMethodCode = deliveryMethodCode});
            return webClientOrder.Deliveries[index];
        }

        /// <summary>
        /// Rewrites the concession lines of every session that appears on the order, including
        /// session 0 for the gift store, then persists the web client order and returns whether
        /// that succeeded. A caller may pass a web client order to add to; otherwise one is created
        /// for the order's user session.
        /// </summary>
        public bool SaveAllConcessionsAddedToOrder(Order order, WebClient.Order webClientOrder = null)
        {
            string outcome = null;
            if (webClientOrder == null)
            {
                webClientOrder = new WebClient.Order(
                    order.UserSessionId,
                    _databaseConnectionIdentifiers.AppId,
                    ref outcome,
                    false);
            }

            if (string.IsNullOrEmpty(webClientOrder.CinemaID))
            {
                // A web client order does not have basic data set if it has not been loaded.
                webClientOrder.CinemaID = order.CinemaId;
                webClientOrder.ClientClass = _clientApplicationIdentifiers.ClientClass;
                webClientOrder.ClientID = _clientApplicationIdentifiers.ClientId;
                webClientOrder.WorkstationName = _clientApplicationIdentifiers.WorkstationName;
            }

            // Each session is rebuilt once: rebuilding the gift store remaps its concessions to new
            // delivery codes, which a second pass would not find among the order's deliveries.
            foreach (var sessionId in order.AllConcessions.Select(c => c.SessionId).Distinct())
            {
                UpdateConcessionsOnOrder(order, sessionId, webClientOrder);
            }

            return webClientOrder.PersistOrder(ref outcome);
        }

        /// <summary>
        /// Works like SaveAllConcessionsAddedToOrder but for one session only; passing 0 rebuilds
        /// the gift store deliveries and concessions.
        /// </summary>
        public bool SaveConcessionsAddedToOrder(Order order, int sessionId, WebClient.Order webClientOrder = null)
        {
            string outcome = null;
            if (webClientOrder == null)
            {
                webClientOrder = new WebClient.Order(
                    order.UserSessionId,
                    _databaseConnectionIdentifiers.AppId,
                    ref outcome,
                    false);
            }

            if (string.IsNullOrEmpty(webClientOrder.CinemaID))
            {
                // A web client order does not have basic data set if it has not been loaded.
                webClientOrder.CinemaID = order.CinemaId;
                webClientOrder.ClientClass = _clientApplicationIdentifiers.ClientClass;
                webClientOrder.ClientID = _clientApplicationIdentifiers.ClientId;
                webClientOrder.WorkstationName = _clientApplicationIdentifiers.WorkstationName;
            }

            UpdateConcessionsOnOrder(order, sessionId, webClientOrder);
            return webClientOrder.PersistOrder(ref outcome);
        }

        private void UpdateConcessionsOnOrder(Order order, int sessionId, WebClient.Order webClientOrder)
        {
            IEnumerable<Concession> concessions;

            // Existing lines for the session are removed first, so writing them again does not
            // duplicate them. The session ID is formatted with the invariant culture to match.
            webClientOrder.Concessions.RemoveBySession(sessionId.ToString(CultureInfo.InvariantCulture));

            // Session 0 is the gift store. Its deliveries are rebuilt and concession delivery
            // codes remapped before the lines below copy DeliveryCode, so those lines point at the
            // new web client deliveries.
            if (sessionId == 0)
            {
                concessions = order.GiftStoreConcessions;
                PopulateAndRemapDeliveries(webClientOrder, order, concessions);
            }
            else
            {
                // First throws if the order has no session with this ID.
                concessions = order.Sessions.First(s => s.Id == sessionId).Concessions.ToList();
            }

            // Lines with zero or negative quantity are skipped, so a concession reduced to 0 stays
            // removed by the earlier RemoveBySession.
            foreach (var concession in concessions.Where(c => c.Quantity > 0))
            {
                // DiscountPrice is the per-unit price after discount, so 1200 less 300 gives 900.
                // ApplyDiscount is set only when some units are discounted.
                var concessionData = new Calrevel.Connect.WebClient.ConcessionData
                                         {
                                             ItemId = concession.ItemCode, 
                                             ApplyDiscount = concession.DiscountQuantity > 0, 
                                             DiscountLtyPointsCost = concession.LoyaltyPointsCost, 
                                             DiscountPrice =
                                                 (long)(concession.PriceEachInCents - concession.DiscountInCents),
                                             DiscountQty = concession.DiscountQuantity, 
                                             DiscountReportCode = concession.DiscountReportCode, 
                                             PriceInCents = concession.PriceEachInCents, 
                                             Qty = concession.Quantity, 
                                             SessionId = sessionId, 
                                             PromoCode = concession.PromotionCode, 
                                             PromoReportCode = concession.PromotionReportCode, 
                                             RecognitionId = concession.RecognitionId.ToString(), 
                                             DeliveryCode = concession.DeliveryCode, 
                                             IsGift = concession.IsGift, 
                                             HeadOfficeItemCode = concession.HeadOfficeItemCode, 
                                             GetBarcodeFromVGC = concession.IsElectronicallyDelivered
                                         };
                // The sequence is set only when present; otherwise the ConcessionData default
                // stays.
                if (concession.RecognitionSequenceNumber != null)
                {
                    concessionData.LoyaltyRecognitionSequence = concession.RecognitionSequenceNumber.Value;
                }

                webClientOrder.Concessions.Add(concessionData);
            }
        }

        /// <summary>
        /// Replaces all web client deliveries with copies of the order's deliveries, in order, and
        /// rewrites each given concession's delivery code from the old code to the code of its
        /// copy.
        /// </summary>
        private void PopulateAndRemapDeliveries(
            WebClient.Order webClientOrder,
            Order order,
            IEnumerable<Concession> concessions)
        {
            webClientOrder.Deliveries.Clear();
            var i = 0;
            var originalToNewMap = new Dictionary<string, string>();
            // After Clear, the i-th added delivery sits at index i, so the counter reads back the
            // copy just added. Add throws if two order deliveries share a code.
            foreach (var delivery in order.Deliveries)
            {
                webClientOrder.Deliveries.Add(MapOrderDeliveryData(delivery));
                originalToNewMap.Add(delivery.Code, webClientOrder.Deliveries[i].DeliveryOrderCode);
                i++;
            }

            // Concessions without a delivery code are left as they are. A code not among the
            // order's deliveries makes the map lookup below throw.
            var giftConcessionsByDelivery =
                concessions.Where(c => c.DeliveryCode != null).ToLookup(c => c.DeliveryCode);

            foreach (var deliveryGroup in giftConcessionsByDelivery)
            {
                var newDeliveryCode = originalToNewMap[deliveryGroup.Key];
                foreach (var concession in deliveryGroup)
                {
                    concession.DeliveryCode = newDeliveryCode;
                }
            }
        }

        /// <summary>
        /// Copies a delivery under a new code of 32 hex digits without hyphens (Guid format "N").
        /// BillingAddress and DeliveryAddress are assigned as they stand, not rebuilt.
        /// </summary>
        private static OrderDelivery ShallowCopyOrderDelivery(OrderDelivery delivery)
        {
            var clonedDelivery = new OrderDelivery()
                                     {
                                         Code = Guid.NewGuid().ToString("N"),
                                         DeliveryMethodCode = delivery.DeliveryMethodCode,
                                         BillingAddress = delivery.BillingAddress,
                                         DeliveryAddress = delivery.DeliveryAddress,
                                         GiftMessage = delivery.GiftMessage,
                                         IsGiftWrapped = delivery.IsGiftWrapped
                                     };

            return clonedDelivery;
        }

        /// <summary>
        /// Converts a local delivery to web client data, with null strings written as empty ones;
        /// both addresses must be non-null.
        /// </summary>
        private static DeliveryData MapOrderDeliveryData(OrderDelivery delivery)
        {
            var deliveryData = new DeliveryData
                                       {
                                           DeliveryMethodCode = delivery.DeliveryMethodCode ?? "",
                                           BillingAddress1 = delivery.BillingAddress.Address1 ?? "",
                                           BillingAddress2 = delivery.BillingAddress.Address2 ?? "",
                                           BillingAddress3 = delivery.BillingAddress.Address3 ?? "",
                                           BillingCompanyName = delivery.BillingAddress.CompanyName ?? "",
                                           BillingCountry = delivery.BillingAddress.Country ?? "",
                                           BillingEmail = delivery.BillingAddress.Email ?? "",
                                           BillingName = delivery.BillingAddress.Name ?? "",
                                           BillingPhoneNo = delivery.BillingAddress.PhoneNumber ?? "",
                                           BillingPostcode = delivery.BillingAddress.Postcode ?? "",
                                           BillingTown = delivery.BillingAddress.Town ?? "",
                                           DeliveryAddress1 = delivery.DeliveryAddress.Address1 ?? "",
                                           DeliveryAddress2 = delivery.DeliveryAddress.Address2 ?? "",
                                           DeliveryAddress3 = delivery.DeliveryAddress.Address3 ?? "",
                                           DeliveryCompanyName = delivery.DeliveryAddress.CompanyName ?? "",
                                           DeliveryCountry = delivery.DeliveryAddress.Country ?? "",
                                           DeliveryEmail = delivery.DeliveryAddress.Email ?? "",
                                           DeliveryName = delivery.DeliveryAddress.Name ?? "",
                                           DeliveryPhoneNo = delivery.DeliveryAddress.PhoneNumber ?? "",
                                           DeliveryPostcode = delivery.DeliveryAddress.Postcode ?? "",
                                           DeliveryTown = delivery.DeliveryAddress.Town ?? "",
                                           GiftMessage = delivery.GiftMessage ?? "",
                                           IsGiftWrapped = delivery.IsGiftWrapped
                                       };
            return deliveryData;
        }
    }
}
