/*
 * Rebuilds an order's sessions and tickets from flat database ticket rows. Non-package rows become
 * tickets one for one. Package rows are grouped by package group number and session into a parent
 * ticket that holds mapped child tickets. All rows are then grouped again by session details to
 * create or update SessionOrder entries, and each entry receives the regular tickets and package
 * parents whose SessionId matches. MapDbTicketToTicket and GetOrderedStatusFromDbTicket perform
 * the per-row field copy that both ticket kinds share.
 */
namespace Calrevel.Connect.Repositories.DbDataTypes
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;


    internal class DbTicketMapper
    {
        #region Internal Methods

        internal static void LoadOrderDetailsFromDbTickets(Order order, IEnumerable<DbTicket> dbTickets)
        {
            // Existing sessions are copied into a new list so that new ones can be appended; the
            // SessionOrder objects themselves are reused and updated in place.
            var sessions = order.Sessions == null ? new List<SessionOrder>() : order.Sessions.ToList();
            var orderTickets = new List<Ticket>();

            // regular tickets
            foreach (var t in dbTickets.Where(t => !t.IsPackage))
            {
                var ticket = new Ticket();
                MapDbTicketToTicket(t, ticket);
                orderTickets.Add(ticket);
            }

            // tickets in packages
            var listOfPackageTickets = new List<Ticket>();
            // Grouping on both keys keeps the same package group number in different sessions as
            // separate packages.
            foreach (var g in dbTickets.Where(ticket => ticket.IsPackage).GroupBy(ticket => new { ticket.PackageGroupNumber, ticket.SessionId }))
            {
                var ticket = new Ticket();
                // Parent-level fields are taken from the first row of the group, and differing
                // values in later rows are ignored.
                var firstPackageTicket = g.First();
                ticket.TicketTypeCode = firstPackageTicket.ParentTicketTypeCode;
                ticket.LoyaltyRecognitionId = firstPackageTicket.LoyaltyRecognitionId;
                ticket.Description = firstPackageTicket.ParentTicketDescription;
                ticket.DescriptionAlt = firstPackageTicket.ParentTicketDescriptionAlt;
                // The parent price is the sum of its children: rows at 1200 and 800 cents give a
                // package priced at 2000 cents, while each child keeps its own price.
                ticket.PriceEachInCents = g.Sum(t => t.PriceInCents);
                ticket.SessionId = firstPackageTicket.SessionId;
                ticket.PacakgeGroupNumber = firstPackageTicket.PackageGroupNumber;
                // The package counts as allocated if any child seat is allocated, but as having a
                // selected seat only when every child has one.
                ticket.IsAllocatedSeat = g.Any(t => t.IsAllocatedSeat);
                ticket.HasSelectedSeat = g.All(t => t.HasSelectedSeat);
                ticket.ThirdPartyMembershipName = firstPackageTicket.ThirdPartyMembershipName;
                ticket.ThirdPartyMemberCardNumber = firstPackageTicket.ThirdPartyMemberCardNumber;
                ticket.ThirdPartyMemberCardHash = firstPackageTicket.ThirdPartyMemberCardHash;
                ticket.VoucherBarcode = firstPackageTicket.VoucherBarcode;
                ticket.VoucherPIN = firstPackageTicket.VoucherPIN;
                ticket.PromotionTicketTypeId = firstPackageTicket.PromotionTicketTypeId;
                ticket.PromotionInstanceGroupNumber = firstPackageTicket.PromotionInstanceGroupNumber;

                var packageChildTickets = new List<Ticket>();
                foreach (var t in g)
                {
                    var childTicket = new Ticket();
                    MapDbTicketToTicket(t, childTicket);
                    packageChildTickets.Add(childTicket);
                }

                ticket.PackageChildTickets = packageChildTickets;

                listOfPackageTickets.Add(ticket);
            }

            // Package parents come after regular tickets in the combined list, which fixes their
            // order within each session's Tickets.
            var allOrderTickets = orderTickets.ToList();
            allOrderTickets.AddRange(listOfPackageTickets);

            // Package rows are included in this grouping too, so a session that holds only
            // packages still gets an entry. Rows with the same SessionId but different film or
            // screen values form separate groups that update the same session, and the last group
            // seen sets its fields.
            foreach (var g in dbTickets.GroupBy(ticket => new { ticket.SessionId, ticket.MovieID, ticket.MovieName, ticket.MovieNameAlt, ticket.ScreenName, ticket.ScreenNumber, ticket.Showtime, ticket.FilmHoCode, ticket.FilmHopk, ticket.CinemaOperatorCode}))
            {
                var sessionKey = g.Key;

                SessionOrder session;
                // Single throws if the existing sessions already hold two entries with this Id.
                if (sessions.Any(s => s.Id == sessionKey.SessionId))
                {
                    session = sessions.Single(s => s.Id == sessionKey.SessionId);
                }
                else
                {
                    session = new SessionOrder();
                    sessions.Add(session);
                }

                session.Id = sessionKey.SessionId;
                session.ScheduledFilmId = sessionKey.MovieID;
                session.FilmName = sessionKey.MovieName;
                session.FilmNameAlt = sessionKey.MovieNameAlt;
                session.ScreenName = sessionKey.ScreenName;
                session.ScreenNumber = sessionKey.ScreenNumber;
                session.Showtime = sessionKey.Showtime;
                session.FilmHoCode = sessionKey.FilmHoCode;
                session.FilmHopk = sessionKey.FilmHopk;
                // Filtering the combined list by SessionId attaches each package parent to the
                // session, not its child rows.
                session.Tickets = allOrderTickets.Where(t => t.SessionId == session.Id).ToList();
                session.CinemaOperatorCode = sessionKey.CinemaOperatorCode;
            }

            order.Sessions = sessions;
        }

        #endregion

        #region Methods

        private static void MapDbTicketToTicket(DbTicket dbTicket, Ticket ticket)
        {
            ticket.Id = dbTicket.Id;
            ticket.CinemaTicketSequenceNumber = dbTicket.CinemaTicketSequenceNumber;
            ticket.SessionId = dbTicket.SessionId;
            ticket.TicketTypeCode = dbTicket.TicketTypeCode;
            ticket.TicketTypeHOPK = dbTicket.TicketTypeHOPK;
            ticket.LoyaltyRecognitionId = dbTicket.LoyaltyRecognitionId;
            ticket.LoyaltyRecognitionSequenceNumber = dbTicket.LoyaltyRecognitionSequenceNumber;
            ticket.Description = dbTicket.Description;
            ticket.DescriptionAlt = dbTicket.DescriptionAlt;
            ticket.PriceEachInCents = dbTicket.PriceInCents;
            ticket.DiscountAmountInCents = dbTicket.DiscountAmountInCents;
            ticket.LoyaltyPointsCost = dbTicket.LoyaltyPointsCost;
            ticket.DiscountLoyaltyPointsCost = dbTicket.DiscountLoyaltyPointsCost;
            ticket.VoucherBarcode = dbTicket.VoucherBarcode;
            ticket.VoucherPIN = dbTicket.VoucherPIN;
            ticket.IsAllocatedSeat = dbTicket.IsAllocatedSeat;
            ticket.HasSelectedSeat = dbTicket.HasSelectedSeat;
            ticket.Status = GetOrderedStatusFromDbTicket(dbTicket);

            // A seat is set only when a row ID is present; SeatNumber is copied as is.
            if (!string.IsNullOrEmpty(dbTicket.RowId))
            {
                ticket.SeatInfo = new Seat(dbTicket.RowId, dbTicket.SeatNumber);
            }

            int gridRowNumber, gridSeatNumber;
            // A grid seat needs both values to parse as non-zero integers. For example, "3" and
            // "7" set it, while "0" and "7" or "A" and "7" leave GridSeatInfo unset. The raw
            // strings are stored, not the parsed numbers.
            if (!string.IsNullOrEmpty(dbTicket.GridRow) && !string.IsNullOrEmpty(dbTicket.GridSeat)
                && int.TryParse(dbTicket.GridRow, out gridRowNumber) && int.TryParse(dbTicket.GridSeat, out gridSeatNumber)
                && gridRowNumber != 0 && gridSeatNumber != 0)
            {
                ticket.GridSeatInfo = new Seat(dbTicket.GridRow, dbTicket.GridSeat);
            }

            ticket.AreaCode = dbTicket.AreaCode;
            ticket.ThirdPartyMembershipName = dbTicket.ThirdPartyMembershipName;
            ticket.ThirdPartyMemberCardNumber = dbTicket.ThirdPartyMemberCardNumber;
            ticket.ThirdPartyMemberCardHash = dbTicket.ThirdPartyMemberCardHash;
            ticket.PromotionTicketTypeId = dbTicket.PromotionTicketTypeId;
            ticket.PromotionInstanceGroupNumber = dbTicket.PromotionInstanceGroupNumber;
            ticket.PacakgeGroupNumber = dbTicket.PackageGroupNumber;
            ticket.BookingFeeOverrideInCents = dbTicket.BookingFeeOverrideInCents;
            ticket.TotalTicketFeeAmountInCents = dbTicket.TotalTicketFeeAmountInCents;
        }

        private static OrderedStatus GetOrderedStatusFromDbTicket(DbTicket dbTicket)
        {
            // Only "S" maps to Ordered; an empty status, a null status and any other code all map
            // to Added.
            switch (dbTicket.Status)
            {
                case "":
                    return OrderedStatus.Added;
                case "S":
                    return OrderedStatus.Ordered;
                default:
                    return OrderedStatus.Added;
            }
        }

        #endregion
    }
}
