/*
 * Decides when a scheduled film and each of its sessions open for ticket sales, and trims
 * per-order ticket quantities for loyalty members. Apply picks the advance booking for the sales
 * channel and moves its opening time earlier by a loyalty member's allowance, capped by the rule's
 * maximum. It then writes the sales flags and display dates onto the film and its sessions.
 * UpdateTicketQuantity runs Apply twice, first without and then with member bookings, and caps
 * quantities only when the general rule keeps the session closed but member allowances open the
 * film or the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Calrevel.Loyalty.Interpreter;
using Calrevel.Web.Domain;

namespace Calrevel.Connect
{
    public class AdvanceBookingRule : IIdentifiable
    {
        /// <summary>
        /// Raw value as assigned, including -1; only the property getter turns -1 into
        /// int.MaxValue.
        /// </summary>
        private int _maxAdvanceMinutesForLoyaltyMember;
 
        /// <summary>
        /// Starts the exceptions collection empty so callers can add to it without a null check.
        /// </summary>
        public AdvanceBookingRule()
        {
            AdvanceBookingRuleExceptions = new List<AdvanceBookingRuleException>();
        }

        /// <summary>
        /// Composite key built from cinema and rule id: CinemaId "C1" with rule 7 gives "C1-7". The
        /// setter discards any assigned value.
        /// </summary>
        public string ID
        {
            get { return string.Format("{0}-{1}", CinemaId, AdvanceBookingRuleId); }
            set { }
        }
        public string CinemaId { get; set; }

        public int AdvanceBookingRuleId { get; set; }
        public ICollection<AdvanceBookingRuleException> AdvanceBookingRuleExceptions { get; set; }
        public int DaysInAdvance { get; set; }
        public DateTime? BookingStartTime { get; set; }
        public string CalulateAdvanceBookingDateFrom { get; set; }
        public bool AdvertiseInAdvance { get; set; }

        /// <summary>
        /// If the value is set to -1, then this value is treated as infinite.
        /// </summary>
        /// <value>The max advance minutes for loyalty member.</value>
        public int MaxAdvanceMinutesForLoyaltyMember
        {
            // A stored -1 reads back as int.MaxValue, so the cap in
            // GetLoyaltyAdditionalAdvanceBookingMinutes never lowers a member's minutes.
            get { return (_maxAdvanceMinutesForLoyaltyMember == -1) ? int.MaxValue : _maxAdvanceMinutesForLoyaltyMember; }
            set { _maxAdvanceMinutesForLoyaltyMember = value; }
        }

        /// <summary>
        /// Sets the film's and sessions' AllowTicketSales flags and the displayed booking dates.
        /// The film opens once the channel's UTC opening time, moved earlier by the best member
        /// allowance across all sessions, has passed. Each session then rechecks against its own
        /// member booking, or against the general time if it has none. While the film is closed,
        /// every session is closed too.
        /// </summary>
        internal void Apply(ScheduledFilm scheduledFilm, string salesChannel, IList<AdvanceBooking> advanceBookings,
                            IDictionary<string, IList<Calrevel.Loyalty.Interpreter.AdvanceBooking>>
                                loyaltyAdvanceBookingsBySession)
        {
            // A missing film or an empty booking list leaves the film and its sessions untouched
            // rather than closing them.
            if (scheduledFilm == null
                ||
                advanceBookings == null
                ||
                !advanceBookings.Any())
            {
                return;
            }

            // A null session id makes the lookup pool every session's member bookings and take the
            // one with the most minutes.
            Calrevel.Loyalty.Interpreter.AdvanceBooking loyaltyMemberAdvanceBooking =
                GetLoyaltyMemberAdvanceBooking(null, loyaltyAdvanceBookingsBySession);

            AdvanceBooking advanceBooking = GetAdvanceBooking(advanceBookings, salesChannel);

            DateTime advanceBookingDateTime = CalculateAdvanceBookingDateTimeUtc(advanceBooking,
                                                                            loyaltyMemberAdvanceBooking);

            scheduledFilm.AdvertiseAdvanceBookingDate = AdvertiseInAdvance;
            // The displayed date is the local opening time with no member allowance. The loyalty
            // date is set only when a member booking exists, so otherwise it keeps its previous
            // value.
            scheduledFilm.AdvanceBookingDate = CalculateAdvanceBookingDateTime(advanceBooking);
            if (loyaltyMemberAdvanceBooking != null)
            {
                scheduledFilm.LoyaltyAdvanceBookingDate = CalculateAdvanceBookingDateTime(advanceBooking, loyaltyMemberAdvanceBooking);
            }

            // Example: general opening 10:00 UTC, best member allowance 90 minutes,
            // MaxAdvanceMinutesForLoyaltyMember 60. The film opens at 09:00, but a session with no
            // member booking stays closed until 10:00.
            if (advanceBookingDateTime <= DateTime.UtcNow)
            {
                scheduledFilm.AllowTicketSales = true;

                foreach (Session session in scheduledFilm.Sessions)
                {
                    loyaltyMemberAdvanceBooking = GetLoyaltyMemberAdvanceBooking(session.ID, loyaltyAdvanceBookingsBySession);

                    if (loyaltyMemberAdvanceBooking != null)
                    {
                        advanceBookingDateTime = CalculateAdvanceBookingDateTimeUtc(advanceBooking,
                                                                               loyaltyMemberAdvanceBooking);
                    }
                    else
                    {
                        // Without a member booking for this session, the general opening time
                        // applies.
                        advanceBookingDateTime = CalculateAdvanceBookingDateTimeUtc(advanceBooking);
                    }

                    session.AllowTicketSales = advanceBookingDateTime <= DateTime.UtcNow;
                }
            }
            else
            {
                scheduledFilm.AllowTicketSales = false;

                foreach (Session session in scheduledFilm.Sessions)
                {
                    session.AllowTicketSales = false;
                }
            }
        }

        /// <summary>
        /// Caps each ticket's QuantityAvailablePerOrder at the member's available quantity when
        /// only member early booking opens the sale. Apply changes the film's flags as it runs, so
        /// they end up reflecting whichever pass ran last.
        /// </summary>
        internal void UpdateTicketQuantity(ScheduledFilm scheduledFilm, Session session,
                                           IEnumerable<SessionTicketType> tickets, string salesChannel, IList<AdvanceBooking> advanceBookings,
                                           IDictionary<string, IList<Calrevel.Loyalty.Interpreter.AdvanceBooking>> loyaltyAdvanceBookingsBySession)
        {
            if (loyaltyAdvanceBookingsBySession == null
                ||
                !loyaltyAdvanceBookingsBySession.Any())
            {
                return;
            }

            if (!loyaltyAdvanceBookingsBySession.ContainsKey(session.ID)
                ||
                loyaltyAdvanceBookingsBySession[session.ID] == null)
            {
                return;
            }

            // Contains uses the collection's equality check, so pass a session taken from
            // scheduledFilm.Sessions.
            if (!scheduledFilm.Sessions.Contains(session))
            {
                throw new Exception("The session must be a child session of the scheduled film.");
            }

            // An empty dictionary makes Apply evaluate the general rule alone, with no member
            // allowance.
            var noMemberAdvanceBookings =
                new Dictionary<string, IList<Calrevel.Loyalty.Interpreter.AdvanceBooking>>();

            Apply(scheduledFilm, salesChannel, advanceBookings, noMemberAdvanceBookings);

            // Already open to everyone, so member quantities do not limit this session.
            if (scheduledFilm.AllowTicketSales &&
                scheduledFilm.Sessions.First(s => s.ID == session.ID).AllowTicketSales)
            {
                return;
            }

            Apply(scheduledFilm, salesChannel, advanceBookings, loyaltyAdvanceBookingsBySession);

            // Returns only when both film and session stay closed even with member allowances; if
            // either is open, the cap below applies.
            if (!scheduledFilm.AllowTicketSales
                &&
                !scheduledFilm.Sessions.First(s => s.ID == session.ID).AllowTicketSales)
            {
                return;
            }

            Calrevel.Loyalty.Interpreter.AdvanceBooking buyersAdvanceBooking =
                GetLoyaltyMemberAdvanceBooking(session.ID,
                                               loyaltyAdvanceBookingsBySession);

            if (buyersAdvanceBooking == null)
            {
                return;
            }

            // Example: QtyAvailable 2 lowers a ticket allowing 6 per order to 2 and leaves one
            // allowing 1 as is. A fractional 2.7 becomes 2 because the cast truncates.
            decimal recognitionTicketsAvailable = buyersAdvanceBooking.QtyAvailable;

            foreach (var ticket in tickets.Where(ticket => recognitionTicketsAvailable < ticket.QuantityAvailablePerOrder))
            {
                ticket.QuantityAvailablePerOrder = (int)recognitionTicketsAvailable;
            }
        }

        /// <summary>
        /// Returns the booking with the largest AdvanceBookingTimeInMinutes, taken from one
        /// session's list or, with a null or empty session id, from all sessions' lists combined.
        /// An unknown session or an empty list yields null, and on ties the earliest in list order
        /// wins.
        /// </summary>
        private static Calrevel.Loyalty.Interpreter.AdvanceBooking GetLoyaltyMemberAdvanceBooking
            (string sessionId, IDictionary<string, IList<Calrevel.Loyalty.Interpreter.AdvanceBooking>> loyaltyAdvanceBookingsBySession)
        {
            Calrevel.Loyalty.Interpreter.AdvanceBooking loyaltyMemberAdvanceBooking = null;
            IList<Calrevel.Loyalty.Interpreter.AdvanceBooking> loyaltyAdvanceBookings = new List<Calrevel.Loyalty.Interpreter.AdvanceBooking>();

            if (string.IsNullOrEmpty(sessionId))
            {
                foreach (IList<Calrevel.Loyalty.Interpreter.AdvanceBooking> sessionLoyaltyAdvanceBookings in loyaltyAdvanceBookingsBySession.Values)
                {
                    ((List<Calrevel.Loyalty.Interpreter.AdvanceBooking>)loyaltyAdvanceBookings).AddRange(sessionLoyaltyAdvanceBookings);
                }
            }
            else if (!loyaltyAdvanceBookingsBySession.TryGetValue(sessionId, out loyaltyAdvanceBookings))
            {
                return null;
            }

            if (loyaltyAdvanceBookings.Any())
            {
                loyaltyMemberAdvanceBooking =
                    loyaltyAdvanceBookings.OrderByDescending(ab => ab.AdvanceBookingTimeInMinutes).First();
            }

            return loyaltyMemberAdvanceBooking;
        }

        /// <summary>
        /// Local-time counterpart of CalculateAdvanceBookingDateTimeUtc. Both subtract the same
        /// capped member minutes, so the results differ only in the base date they start from.
        /// </summary>
        private DateTime CalculateAdvanceBookingDateTime(AdvanceBooking advanceBooking,
                                                         Calrevel.Loyalty.Interpreter.AdvanceBooking
                                                             loyaltyMemberAdvanceBooking = null)
        {
            int minutes = GetLoyaltyAdditionalAdvanceBookingMinutes(loyaltyMemberAdvanceBooking);

            DateTime date = advanceBooking.AdvanceBookingDate.AddMinutes(-minutes);

            return date;
        }

        private DateTime CalculateAdvanceBookingDateTimeUtc(AdvanceBooking advanceBooking,
                                                            Calrevel.Loyalty.Interpreter.AdvanceBooking
                                                                loyaltyMemberAdvanceBooking = null)
        {
            int minutes = GetLoyaltyAdditionalAdvanceBookingMinutes(loyaltyMemberAdvanceBooking);

            DateTime date = advanceBooking.AdvanceBookingDateUtc.AddMinutes(-minutes);

            return date;
        }

        /// <summary>
        /// Prefers the booking for the exact sales channel and falls back to one with a null
        /// SalesChannel. Channel matching is case-sensitive, and the method throws when neither
        /// exists.
        /// </summary>
        private AdvanceBooking GetAdvanceBooking(IList<AdvanceBooking> advanceBookings,
                                                 string salesChannel)
        {
            AdvanceBooking advanceBooking = advanceBookings.FirstOrDefault(ab => ab.SalesChannel == salesChannel);

            if (advanceBooking == null)
            {
                advanceBooking = advanceBookings.FirstOrDefault(ab => ab.SalesChannel == null);
            }

            if (advanceBooking == null)
            {
                throw new Exception("Could not locate advance booking.");
            }

            return advanceBooking;
        }

        /// <summary>
        /// Zero without a member booking; otherwise the member's minutes, lowered to
        /// MaxAdvanceMinutesForLoyaltyMember. For example, 120 minutes with a cap of 45 gives 45,
        /// while a stored -1 cap lets the 120 through.
        /// </summary>
        private int GetLoyaltyAdditionalAdvanceBookingMinutes(
            Calrevel.Loyalty.Interpreter.AdvanceBooking loyaltyMemberAdvanceBooking)
        {
            int minutes = 0;

            if (loyaltyMemberAdvanceBooking != null)
            {
                minutes = loyaltyMemberAdvanceBooking.AdvanceBookingTimeInMinutes;
                if (minutes > MaxAdvanceMinutesForLoyaltyMember)
                {
                    minutes = MaxAdvanceMinutesForLoyaltyMember;
                }
            }

            return minutes;
        }
    }

    public class AdvanceBookingRuleException : IIdentifiable
    {
        /// <summary>
        /// Same composite key scheme as the rule's ID but using the exception id; assignments to ID
        /// are ignored.
        /// </summary>
        public string ID
        {
            get { return string.Format("{0}-{1}", CinemaId, AdvanceBookingRuleExceptionId); }
            set { }
        }
        public string CinemaId { get; set; }
        public int AdvanceBookingRuleExceptionId { get; set; }
        public string SalesChannel { get; set; }
        public int DaysInAdvance { get; set; }
        public DateTime? BookingStartTime { get; set; }
        public int AdvanceBookingRuleId { get; set; }
    }
}
