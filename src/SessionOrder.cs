/*
 * Represents the part of an order placed for one session, holding its tickets and concessions.
 * Money and points totals add up ticket and concession amounts, and they throw if either
 * collection has not been loaded. Seat-selection checks treat a missing or empty ticket list as
 * false instead of throwing. Order-status checks consult ticket statuses, including the child
 * tickets of packages.
 */
namespace Calrevel.Connect
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Calrevel.Connect.Localisation;
    using Calrevel.Web.Language;

    public class SessionOrder
    {
        public int Id { get; set; }

        public string ScheduledFilmId { get; set; }

        public string FilmName { get; set; }

        public string FilmNameAlt { get; set; }

        public string FilmHoCode { get; set; }

        public string FilmHopk { get; set; }

        public string CinemaOperatorCode { get; set; }

        public Translatable GetDisplayFilmName()
        {
            // Pairs the film name with its alternate-language name for display.
            return new Translatable(FilmName, FilmNameAlt);
        }

        public DateTime Showtime { get; set; }

        public int? ScreenNumber { get; set; }

        public string ScreenName { get; set; }

        public Translatable GetDisplayScreenName()
        {
            return new ScreenNameTranslatable(ScreenName, ScreenName, ScreenNumber);
        }

        public ICollection<Ticket> Tickets { get; set; }

        public ICollection<Concession> Concessions { get; set; }

        /// <summary>
        /// Null means not loaded, not empty; throwing here gives the totals a clear
        /// InvalidOperationException instead of Sum failing on a null source.
        /// </summary>
        internal void EnsureTicketsLoaded()
        {
            if (Tickets == null) throw new InvalidOperationException("Tickets have not been loaded for the session.");
        }

        internal void EnsureConcessionsLoaded()
        {
            if (Concessions == null) throw new InvalidOperationException("Concessions have not been loaded for the session.");
        }

        /// <summary>
        /// Ticket totals plus concession totals: tickets of 1200 and 1500 with a 450 concession
        /// give 3150 cents.
        /// </summary>
        public long SubtotalInCents
        {
            get
            {
                EnsureTicketsLoaded();
                EnsureConcessionsLoaded();
                return Tickets.Sum(t => t.TotalPriceInCents) +
                                Concessions.Sum(c => c.TotalPriceInCents);
            }
        }

        /// <summary>
        /// Concession discounts are stored per unit, so each is multiplied by its discount
        /// quantity: a 100-cent discount on quantity 2 contributes 200, added to the tickets'
        /// discount amounts.
        /// </summary>
        public long DiscountInCents
        {
            get
            {
                EnsureTicketsLoaded();
                EnsureConcessionsLoaded();
                return Tickets.Sum(t => t.DiscountAmountInCents) +
                                Concessions.Sum(c => c.DiscountInCents * c.DiscountQuantity);
            }
        }

        /// <summary>
        /// Loyalty points are summed as decimals across tickets and concessions, so both
        /// collections must be loaded.
        /// </summary>
        public decimal TotalPointsCost
        {
            get
            {
                EnsureTicketsLoaded();
                EnsureConcessionsLoaded();
                return Tickets.Sum(t => t.TotalLoyaltyPointsCost) +
                                Concessions.Sum(c => c.TotalPointsCost);
            }
        }

        /// <summary>
        /// Unlike the totals, this tolerates unloaded tickets and reports false; otherwise any
        /// ticket with an allocated seat makes seat selection available.
        /// </summary>
        public bool IsSeatSelectionAvailable
        {
            get
            {
                if (Tickets == null || !Tickets.Any())
                {
                    return false;
                }
                return Tickets.Any(t => t.IsAllocatedSeat);
            }
        }

        /// <summary>
        /// The empty check matters because All is true on an empty sequence; without it an order
        /// with no tickets would claim every seat was selected.
        /// </summary>
        public bool HasSelectedAllSeats
        {
            get
            {
                if (Tickets == null || !Tickets.Any())
                {
                    return false;
                }
                return Tickets.All(t => t.HasSelectedSeat);
            }
        }

        /// <summary>
        /// Throws when tickets are unloaded; a loaded but empty list returns true, since All holds
        /// vacuously.
        /// </summary>
        public bool HasOrderedAllTickets
        {
            get
            {
                EnsureTicketsLoaded();
                return Tickets.All(t => t.Status == OrderedStatus.Ordered);
            }
        }

        /// <summary>
        /// A package counts as ordered if either the package ticket or any of its child tickets is
        /// ordered; packages with null child lists are judged on their own status.
        /// </summary>
        public bool HasOrderedAnySeats
        {
            get
            {
                EnsureTicketsLoaded();
                return
                    Tickets.Any(
                        t =>
                        t.Status == OrderedStatus.Ordered ||
                        (t.PackageChildTickets != null && t.PackageChildTickets.Any(cT => cT.Status == OrderedStatus.Ordered)));
            }
        }
    }
}
