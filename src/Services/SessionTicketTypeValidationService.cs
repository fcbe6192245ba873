/*
 * Decides whether a session ticket type may be offered for sale by requiring every rule to pass:
 * area category, complimentary and child-only limits, sales channel, loyalty, dynamic pricing,
 * third-party member rules and film promotions. Only the third-party rule reads configuration,
 * which is why the service holds the settings. The other checks are static and use only the
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Services.Requests.Tickets;

namespace Calrevel.Connect.Services
{
    public class SessionTicketTypeValidationService : ISessionTicketTypeValidationService
    {
        private readonly IThirdPartyMemberTicketsClientSettings _thirdPartyMemberTicketsClientSettings;

        public SessionTicketTypeValidationService(IThirdPartyMemberTicketsClientSettings thirdPartyMemberTicketsClientSettings)
        {
            _thirdPartyMemberTicketsClientSettings = thirdPartyMemberTicketsClientSettings;
        }

        public bool IsTicketAvailableForSaleAtSession(ValidateSessionTicketTypeRequest request)
        {
            // && stops at the first failing rule, so later checks, including the promotions
            // enumeration, are skipped for a ticket already rejected.
            var result = IsAvailableForSessionAreaCategory(request.TicketType, request.Session)
                   && IsComplimentaryTicketValid(request.TicketType, request.Session)
                   && IsChildOnlyTicketValid(request.TicketType, request.Session)
                   && IsSalesChannelValid(request.TicketType, request.SalesChannelFilter)
                   && IsLoyaltyTicketValid(request.TicketType, request.IncludeLoyaltyTickets)
                   && IsDynamicallyPricedTicketValid(request.TicketType, request.ExcludeDynamicallyPricedTickets)
                   && IsThirdPartyMemberTicketValid(request.TicketType, request.Cinema, request.IncludeLoyaltyTickets)
                   && IsFilmSpecificPromotionValid(request.TicketType, request.Film, request.Promotions)
                ;
            return result;
        }

        private static bool IsAvailableForSessionAreaCategory(SessionTicketType ticket, Session session)
        {
            return session.AreaCategoryCodes.Contains(ticket.AreaCategoryCode);
        }

        /// <summary>
        /// Non-complimentary tickets always pass. A complimentary ticket passes only when it is not
        /// an online validated voucher and the session allows complimentary tickets, so a
        /// complimentary online voucher is rejected even at such sessions.
        /// </summary>
        private static bool IsComplimentaryTicketValid(SessionTicketType ticket, Session session)
        {
            bool isOnlineValidatedVoucher = ticket.IsOnlineValidatedVoucher;
            bool sessionAllowsComplimentaryTickets = session.AllowComplimentaryTickets;
            bool ticketIsComplimentaryTicket = ticket.IsComplimentaryTicket;

            if ( !isOnlineValidatedVoucher && sessionAllowsComplimentaryTickets)
            {
                return true;
            }
            return ! ticketIsComplimentaryTicket;
        }

        private static bool IsChildOnlyTicketValid(SessionTicketType ticket, Session session)
        {
            // Child-only tickets are rejected only at sessions that disallow child admits.
            if (session.AllowChildAdmits)
            {
                return true;
            }

            return !ticket.IsChildOnlyTicket;
        }

        private static bool IsSalesChannelValid(SessionTicketType ticket, string salesChannel)
        {
            // A null or empty filter accepts every ticket; otherwise the ticket must list that
            // exact channel, compared case-sensitively.
            return string.IsNullOrEmpty(salesChannel) || ticket.SalesChannels.Any(ticketSalesChannel => ticketSalesChannel == salesChannel);
        }

        /// <summary>
        /// Non-loyalty tickets pass. A loyalty-category ticket passes only when loyalty tickets are
        /// included and it is not a recognition-only ticket the member has not qualified for.
        /// </summary>
        private static bool IsLoyaltyTicketValid(SessionTicketType ticket, bool includeLoyaltyTickets)
        {
            if (ticket.TicketCategory != TicketCategories.Loyalty)
            {
                return true;
            }

            // When availableForLoyaltyMembersOnly & loyalty is excluded, this ticket does not appear in the tickets list
            if (!includeLoyaltyTickets && ticket.IsAvailableForLoyaltyMembersOnly)
            {
                return false;
            }

            if (!includeLoyaltyTickets)
            {
                return false;
            }

            if (IsAnUnqualifiedLoyaltyRecognition(ticket))
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// True only for recognition-only tickets without qualification; a ticket not limited to
        /// recognition is never unqualified.
        /// </summary>
        private static bool IsAnUnqualifiedLoyaltyRecognition(SessionTicketType ticket)
        {
            if (!ticket.IsAvailableAsLoyaltyRecognitionOnly)
            {
                return false;
            }

            return !ticket.IsQualifiedLoyaltyRecognition;
        }

        private static bool IsDynamicallyPricedTicketValid(SessionTicketType ticket, bool excludeDynamicallyPricedTickets)
        {
            // Dynamically priced tickets fail only when the request excludes them.
            return !excludeDynamicallyPricedTickets || !ticket.IsDynamicallyPriced;
        }

        /// <summary>
        /// There are three rejections, checked in order. First, third-party member tickets at
        /// cinemas enforcing unpaid bookings. Second, loyalty-type third-party tickets when loyalty
        /// tickets are excluded and the setting forbids them without a loyalty login. Third,
        /// members-only tickets whose third-party type is not Loyalty when loyalty tickets are
        /// excluded, whatever the setting.
        /// </summary>
        private bool IsThirdPartyMemberTicketValid(SessionTicketType ticket, Cinema cinema, bool includeLoyaltyTickets)
        {
            if (cinema.EnforceAllBookingsUnpaid && ticket.IsThirdPartyMemberTicket)
            {
                return false;
            }

            var loyaltyTicketsAllowed = includeLoyaltyTickets;
            var thirdPartyMemberTicketsWithoutLoyaltyLoginAreNotAllowed =
                !_thirdPartyMemberTicketsClientSettings.EnableThirdPartyMemberTicketsWithoutLoyaltyLogin;
            if (thirdPartyMemberTicketsWithoutLoyaltyLoginAreNotAllowed && ticket.ThirdPartyMemberTicketType ==
                ThirdPartyMemberTicketTypes.Loyalty && !loyaltyTicketsAllowed)
            {
                return false;
            }

            if (ticket.IsAvailableForLoyaltyMembersOnly
                && ticket.ThirdPartyMemberTicketType != ThirdPartyMemberTicketTypes.Loyalty
                && !loyaltyTicketsAllowed)
            {
                return false;
            }

            return true;
        }

        private static bool IsFilmSpecificPromotionValid(SessionTicketType ticket, Film film,
                                                         IEnumerable<TicketPromotion> promotions)
        {
            // With a film, promotions not valid on today's UTC weekday are dropped; without one,
            // the full list is used. Example: a ticket limited to film promotions, with code X and
            // only a Monday-only promotion for X, passes on a UTC Monday or when Film is null, and
            // fails on other days.
            var activePromotions = promotions.ToList();
            if (film != null)
            {
                activePromotions =
                    activePromotions.Where(tp => tp.IsValidOn(DateTime.UtcNow.DayOfWeek))
                        .ToList();
            }

            var ticketPromotionsLookup = activePromotions.ToLookup(tp => tp.TicketTypeCode);
            // Tickets not limited to film promotions always pass.
            return !ticket.LimitToFilmPromotions || ticketPromotionsLookup.Contains(ticket.TicketTypeCode);
        }
    }
}
