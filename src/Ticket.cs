/*
 * Models one ticket line in an order: a single ticket, or a package whose children are tickets
 * and/or concessions. Price, seat count and seat lists recurse through package children, while a
 * single ticket uses its own price less an internal discount and its own SeatInfo. Child lists may
 * be null; PackageChildTicketsOrNone turns that into an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Web.Language;

namespace Calrevel.Connect
{
    public class Ticket : IPriceable
    {
        /// <summary>
        /// Starts at 0, so a ticket whose fee was never set reports 0, not null; assigning null
        /// does make it null.
        /// </summary>
        private int? _individualTicketFeeInCents = 0;

        public string TicketTypeCode { get; set; }
        public string TicketTypeHOPK { get; set; }

        public string LoyaltyRecognitionId { get; set; }
        public int? LoyaltyRecognitionSequenceNumber { get; set; }

        public int Id { get; set; }
        public int SessionId { get; set; }
        public string Description { get; set; }
        public string DescriptionAlt { get; set; }
        public ICollection<Translation> DescriptionTranslations { get; set; }

        public Translatable GetDisplayDescription()
        {
            return new Translatable(Description, DescriptionAlt, DescriptionTranslations);
        }

        public int PriceEachInCents { get; set; }
        public decimal LoyaltyPointsCost { get; set; }

        public bool IsAllocatedSeat { get; set; }
        public bool HasSelectedSeat { get; set; }

        /// <summary>
        /// This property is used for when no seating selection has been performed and we are just using server-side seat allocation.
        /// </summary>
        internal Seat SeatInfo { get; set; }

        /// <summary>
        /// A package yields the non-null SeatInfo of its direct children, empty for a
        /// concession-only package; a single ticket yields a one-item array that holds null when no
        /// seat was allocated.
        /// </summary>
        public IEnumerable<Seat> GetSeatInfo()
        {
            return IsPackage 
                ? PackageChildTicketsOrNone.Where(t => t.SeatInfo != null).Select(t => t.SeatInfo) 
                : new[] {SeatInfo};
        }

        /// <summary>
        /// Empty unless this is a non-package, allocated-seat ticket with SeatInfo set;
        /// GetSeatNumber keeps the same rule.
        /// </summary>
        public string GetSeatRowId()
        {
            var seatRow = String.Empty;
            if (!IsPackage && IsAllocatedSeat && SeatInfo != null)
            {
                seatRow = SeatInfo.RowId;
            }

            return seatRow;
        }

        public string GetSeatNumber()
        {
            var seatNumber = String.Empty;
            if (!IsPackage && IsAllocatedSeat && SeatInfo != null)
            {
                seatNumber = SeatInfo.SeatNumber;
            }

            return seatNumber;
        }

        public int? PacakgeGroupNumber { get; set; }

        public string VoucherBarcode { get; set; }
        public string VoucherPIN { get; set; }

        public IEnumerable<Ticket> PackageChildTickets { get; set; }

        /// <summary>
        /// The child tickets, or none when a package holds only concessions and the list is null.
        /// </summary>
        private IEnumerable<Ticket> PackageChildTicketsOrNone
        {
            get { return PackageChildTickets ?? Enumerable.Empty<Ticket>(); }
        }

        public IEnumerable<Concession> PackageChildConcessions { get; set; }

        public bool IsSeasonPassTicketComponent { get { return PromotionTicketTypeId.HasValue; } }
        public int? PromotionTicketTypeId { get; set; }
        public int? PromotionInstanceGroupNumber { get; set; }

        public Seat GridSeatInfo { get; set; }

        public int? AreaCode { get; set; }

        public OrderedStatus Status { get; set; }

        /// <summary>
        /// Null and empty child collections both count as absent, so such a ticket is priced and
        /// counted as a single ticket.
        /// </summary>
        public bool IsPackage
        {
            get { return (PackageChildTickets != null && PackageChildTickets.Any()) || PackageContainsConcessions; }
        }

        public bool PackageContainsConcessions
        {
            get { return PackageChildConcessions != null && PackageChildConcessions.Any(); }
        }

        public bool IsVoucher
        {
            get { return !String.IsNullOrEmpty(VoucherBarcode); }
        }

        /// <summary>
        /// A package ignores its own PriceEachInCents and discount: children of 1000 and 800 plus a
        /// 500 concession give 2300. A single ticket at 1200 with a 200 discount gives 1000.
        /// </summary>
        public long TotalPriceInCents
        {
            get
            {
                if (IsPackage)
                {
                    long total = PackageChildTicketsOrNone.Sum(t => t.TotalPriceInCents);

                    if (PackageChildConcessions != null)
                    {
                        total += PackageChildConcessions.Sum(c => c.TotalPriceInCents);
                    }

                    return total;
                }
                else
                {
                    return PriceEachInCents - DiscountAmountInCents;
                }
            }
        }

        public decimal TotalLoyaltyPointsCost
        {
            get { return LoyaltyPointsCost + (DiscountLoyaltyPointsCost ?? 0m); }
        }

        /// <summary>
        /// Recursion counts the leaf tickets of nested packages; a concession-only package has no
        /// child tickets and counts 0 seats.
        /// </summary>
        public int SeatCount
        {
            get
            {
                if (!IsPackage)
                {
                    return 1;
                }

                return PackageChildTicketsOrNone.Sum(t => t.SeatCount);
            }
        }
        // CoP promotion deals
        internal int DiscountAmountInCents { get; set; }
        internal decimal? DiscountLoyaltyPointsCost { get; set; }

        // Cinema Seat Level Display Note - TicketSequenceNumber is Not The Same As Id Val Above
        public int? CinemaTicketSequenceNumber { get; set; }

        public string ThirdPartyMembershipName { get; set; }
        /// <summary>
        /// Any non-empty membership name marks the ticket; card number and hash are not consulted.
        /// </summary>
        public bool IsThirdPartyMemberTicket { get { return !String.IsNullOrEmpty(ThirdPartyMembershipName); } }
        public string ThirdPartyMemberCardNumber { get; set; }
        public string ThirdPartyMemberCardHash { get; set; }

        public int? BookingFeeOverrideInCents { get; set; }

        /// <summary>
        /// For a package with child tickets this is the children's average fee, integer-truncated,
        /// with null fees adding nothing but still counted in the divisor: 150, 150 and null give
        /// 300 / 3 = 100. Otherwise the stored fee is returned, so a value set on such a package is
        /// never read back.
        /// </summary>
        public int? TotalTicketFeeAmountInCents
        {
            get
            {
                if (IsPackage && PackageChildTickets != null && PackageChildTickets.Any())
                {
                    var total = PackageChildTickets.Sum(pct => pct.TotalTicketFeeAmountInCents) ?? 0;
                    return total / PackageChildTickets.Count();
                }
                return _individualTicketFeeInCents;
            }
            set
            {
                _individualTicketFeeInCents = value;
            }
        }
    }
}
