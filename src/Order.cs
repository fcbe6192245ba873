/*
 * Models a customer order. It holds ticket sessions, gift store concessions, deliveries, payments,
 * customer details and payment-timing stamps, and derives totals, flags and lookups from them.
 * Many getters first call an Ensure method. For gift concessions, deliveries and payments, that
 * method throws InvalidOperationException when the collection is still null, so the collection
 * must be assigned before those getters are read. Deliveries and GiftStoreConcessions are
 * internally settable, and Payments is public. Ticket and concession getters flatten the
 * per-session collections of SessionOrder, so their results follow the order of Sessions.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Calrevel.Loyalty.Interpreter;

namespace Calrevel.Connect
{
    public class Order
    {
        /// <summary>
        /// Only Sessions is created here. Deliveries, GiftStoreConcessions and Payments stay null,
        /// so the Ensure-guarded getters throw until they are assigned.
        /// </summary>
        public Order()
        {
            Sessions = new List<SessionOrder>();
        }

        /// <summary>
        /// Chains to the parameterless constructor for Sessions, then starts Deliveries and
        /// GiftStoreConcessions as empty lists. Payments is still left null.
        /// </summary>
        public Order(string userSessionId, string cinemaId)
            : this()
        {
            UserSessionId = userSessionId;
            CinemaId = cinemaId;
            Deliveries = new List<OrderDelivery>();
            GiftStoreConcessions = new List<Concession>();
        }

        internal string TempTransactionId { get; set; }

        public string UserSessionId { get; set; }

        public System.Nullable<int> HistoryId { get; set; }

        public string CinemaId { get; set; }

        public System.DateTime? LastUpdatedTime { get; set; }

        public string BookingId { get; set; }

        public System.Nullable<int> CalrevelTransNumber { get; set; }

        public System.Nullable<int> BookingNumber { get; set; }

        public string CustomerFirstName { get; set; }

        public string CustomerLastName { get; set; }

        public string CustomerPhone { get; set; }

        public string CustomerEmail { get; set; }

        public System.DateTime? ExternalPaymentFinishing { get; set; }

        public System.DateTime? ExternalPaymentFailsafeFinishing { get; set; }

        public bool HasTransactionCompleted { get; set; }

        public string ClientId { get; set; }

        public string ClientClass { get; set; }

        public virtual int TotalPrice { get; set; }

        public int TotalRefundValue { get; set; }
        
        public int BookingFeeInCents { get; set; }

        public string PickupComments { get; set; }

        public string LastPromotionCode { get; set; }

        public string ZipCode { get; set; }

        public bool? HasSentEmailConfirmation { get; set; }

        public long FreightValueInCents { get; set; }

        public System.Nullable<int> TotalTicketFeeAmountInCents { get; set; }

        public System.Nullable<int> CurrentSessionId { get; set; }

        /// <summary>
        /// Returns null when no current id is set, and also when no session in Sessions has that
        /// id.
        /// </summary>
        public SessionOrder CurrentSession
        {
            get
            {
                if (!CurrentSessionId.HasValue)
                    return null;

                return Sessions.FirstOrDefault(s => s.Id == CurrentSessionId);
            }
        }

        public bool PaymentStarted { get; set; }

        public virtual ICollection<SessionOrder> Sessions { get; internal set; }

        /// <summary>
        /// Before flattening, asks each session to ensure its tickets are loaded. The result is
        /// lazy, so it is enumerated again each time it is read.
        /// </summary>
        public IEnumerable<Ticket> AllTickets
        {
            get
            {
                EnsureAllTicketsLoaded();
                return Sessions.SelectMany(s => s.Tickets);
            }
        }

        /// <summary>
        /// Only tickets whose VoucherBarcode is neither null nor empty are included.
        /// </summary>
        public IEnumerable<Ticket> VoucherTickets
        {
            get { return AllTickets.Where(t => !string.IsNullOrEmpty(t.VoucherBarcode)); }
        }

        /// <summary>
        /// Gift store concessions come first, then each session's concessions in session order.
        /// Throws when GiftStoreConcessions is null.
        /// </summary>
        public IEnumerable<Concession> AllConcessions
        {
            get
            {
                EnsureAllConcessionsLoaded();
                return GiftStoreConcessions.Concat(Sessions.SelectMany(s => s.Concessions));
            }
        }
        
        public ICollection<OrderDelivery> Deliveries { get; internal set; }

        public ICollection<Concession> GiftStoreConcessions { get; internal set; }

        internal void EnsureAllTicketsLoaded()
        {
            foreach (SessionOrder s in Sessions)
            {
                s.EnsureTicketsLoaded();
            }
        }

        internal void EnsureAllConcessionsLoaded()
        {
            EnsureGiftConcessionsLoaded();
            foreach (SessionOrder s in Sessions)
            {
                s.EnsureConcessionsLoaded();
            }
        }

        internal void EnsureGiftConcessionsLoaded()
        {
            if (GiftStoreConcessions == null)
            {
                throw new System.InvalidOperationException("Gift concessions have not been loaded for the order.");
            }
        }

        internal void EnsureDeliveriesLoaded()
        {
            if (Deliveries == null)
            {
                throw new System.InvalidOperationException("Order deliveries have not been loaded for the order.");
            }
        }

        internal void EnsureAllPaymentsLoaded()
        {
            if (Payments == null)
            {
                throw new System.InvalidOperationException("Payments have not been loaded for the order.");
            }
        }

        /// <summary>
        /// Picks the first gift store concession that is neither a gift nor electronically
        /// delivered, then returns the delivery whose Code equals that concession's DeliveryCode.
        /// It returns null when no such concession exists, when its DeliveryCode is empty, or when
        /// no delivery matches.
        /// </summary>
        public OrderDelivery OrderDelivery
        {
            get
            {
                EnsureGiftConcessionsLoaded();
                EnsureDeliveriesLoaded();

                var orderPhysicalProduct = GiftStoreConcessions.FirstOrDefault(c => !c.IsGift && !c.IsElectronicallyDelivered);
                if (orderPhysicalProduct == null || string.IsNullOrEmpty(orderPhysicalProduct.DeliveryCode))
                {
                    return null;
                }

                return Deliveries.FirstOrDefault(d => d.Code == orderPhysicalProduct.DeliveryCode);
            }
        }

        /// <summary>
        /// Collects the delivery codes of all gift concessions into a set, then returns a
        /// materialised list of deliveries whose Code is in that set. Several gifts sharing one
        /// code yield that delivery once per matching delivery entry.
        /// </summary>
        public IEnumerable<OrderDelivery> GiftDeliveries
        {
            get
            {
                EnsureGiftConcessionsLoaded();
                EnsureDeliveriesLoaded();

                var giftDeliveryCodes = new HashSet<string>(GiftStoreConcessions.Where(c => c.IsGift).Select(c => c.DeliveryCode));
                return Deliveries.Where(d => giftDeliveryCodes.Contains(d.Code)).ToList();
            }
        }

        public bool IsInHistoryTable
        {
            get { return HistoryId.HasValue; }
        }

        /// <summary>
        /// An order counts as an online shop order exactly when it has no sessions.
        /// </summary>
        public bool IsOnlineShopOrder
        {
            get { return !IsTicketPurchase; }
        }

        public bool IsTicketPurchase
        {
            get { return Sessions.Any(); }
        }

        /// <summary>
        /// True when every gift store concession has a non-empty DeliveryCode, including when there
        /// are none.
        /// </summary>
        public bool IsDeliveryMethodSet
        {
            get
            {
                return GiftStoreConcessions.All(c => !string.IsNullOrEmpty(c.DeliveryCode));
            }
        }

        public bool IsLoyaltyActivationPurchase
        {
            get { return AllConcessions.Any(c => c.IsLoyaltyMembershipActivation); }
        }

        public bool IsCancelled { get; internal set; }

        public bool HasAnyThirdPartyMemberTickets
        {
            get { return AllTickets.Any(t => t.IsThirdPartyMemberTicket); }
        }

        public IEnumerable<Ticket> ThirdPartyMemberTickets
        {
            get { return AllTickets.Where(t => t.IsThirdPartyMemberTicket); }
        }

        /// <summary>
        /// Returns false rather than throwing when Payments is null. Only payments whose Status is
        /// "P" count toward the sum. For example, with TotalPrice 1000, "P" payments of 600 and
        /// 400, and another payment of 500 with a different status, the amount paid is 1000 and the
        /// result is true.
        /// </summary>
        public bool IsFullyPaid
        {
            get
            {
                if (Payments == null)
                {
                    return false;
                }

                int amountPaid = Payments.Where(p => p.Status == "P").ToList().Sum(p => p.AmountInCents);
                return amountPaid >= TotalPrice;
            }
        }

        /// <summary>
        /// Reports which of the two finishing timestamps was set first. It returns null when
        /// neither is set, and the source of whichever is set when only one is. When both are set
        /// and the redirect time is strictly earlier, it returns ClientRedirect. Equal times give
        /// FailsafeNotification.
        /// </summary>
        public PaymentFinishingSources? ExternalPaymentFinishingSource
        {
            get
            {
                if (!ExternalPaymentFinishing.HasValue && !ExternalPaymentFailsafeFinishing.HasValue)
                {
                    return null;
                }

                if (!ExternalPaymentFinishing.HasValue)
                {
                    return PaymentFinishingSources.FailsafeNotification;
                }

                if (!ExternalPaymentFailsafeFinishing.HasValue)
                {
                    return PaymentFinishingSources.ClientRedirect;
                }

                return ExternalPaymentFinishing < ExternalPaymentFailsafeFinishing ? PaymentFinishingSources.ClientRedirect : PaymentFinishingSources.FailsafeNotification;
            }
        }

        /// <summary>
        /// Whitespace-only names count as missing. For example, first name "A" with last name "  "
        /// gives "A", and "A" with "B" gives "A B". Null is returned only when both are missing.
        /// </summary>
        public string CustomerFullName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(CustomerFirstName) && string.IsNullOrWhiteSpace(CustomerLastName))
                {
                    return null;
                }

                if (string.IsNullOrWhiteSpace(CustomerLastName))
                {
                    return CustomerFirstName;
                }

                if (string.IsNullOrWhiteSpace(CustomerFirstName))
                {
                    return CustomerLastName;
                }

                return CustomerFirstName + " " + CustomerLastName;
            }
        }

        public LoyaltyMember LoyaltyMember { get; set; }

        public bool HasLoggedInAsLoyaltyMember
        {
            get { return LoyaltyMember != null; }
        }

        public bool HasOrderedAnyElements
        {
            // Reading this runs both the ticket and the concession Ensure paths, so it throws
            // wherever AllConcessions would.
            get { return AllTickets.Any() || AllConcessions.Any(); }
        }

        public IEnumerable<OrderPayment> Payments { get; set; }

        /// <summary>
        /// Unlike IsFullyPaid, this throws InvalidOperationException when Payments is null instead
        /// of returning false.
        /// </summary>
        public virtual bool IsPaidBooking
        {
            get
            {
                EnsureAllPaymentsLoaded();
                return Payments.Any(p => p.IsPaid);
            }
        }

        /// <summary>
        /// Each ticket's SessionId is formatted with the invariant culture and compared as a
        /// string. A ticket with id 1234 matches only a session whose SessionId is exactly "1234".
        /// </summary>
        public IEnumerable<Ticket> GetTicketsForSession(Session session)
        {
            return AllTickets.Where(t => t.SessionId.ToString(CultureInfo.InvariantCulture) == session.SessionId);
        }

        /// <summary>
        /// Adds up each session's SubtotalInCents. Gift store concessions and the booking fee are
        /// not part of this sum.
        /// </summary>
        public long GetTotalPriceInCentsExcludingBookingFee()
        {
            return Sessions.Sum(s => s.SubtotalInCents);
        }

        public System.Nullable<int> OrderBookingFeeOverrideAmountInCents { get; set; }
    }
}
