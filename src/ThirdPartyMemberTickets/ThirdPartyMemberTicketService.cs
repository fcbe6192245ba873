/*
 * Turns an approved third-party member ticket into ticket lines for an order. The price comes from
 * the approval, while the type, seating, provider and fee details come from the requested session
 * ticket type.
 */
using System;
using System.Collections.Generic;
using Calrevel.Connect.WebClient;

namespace Calrevel.Connect.ThirdPartyMemberTickets
{
    public class ThirdPartyMemberTicketService : IThirdPartyMemberTicketService
    {
        /// <summary>
        /// Expands a member ticket into one TicketData per approved unit, each with quantity 1 and
        /// the approved price; an approved quantity of 3 gives three entries.
        /// </summary>
        public IEnumerable<TicketData> MapMemberTicketToTicketData(MemberTicket memberTicket, SessionTicketType requestedSessionTicketType, MemberTicketApproval approvedMemberTicket, string salesChannel = null)
        {
            var approvedMemberTicketPriceInCents = approvedMemberTicket.ApprovedPriceInCents;
            var tickets = new List<TicketData>();
            // An approved quantity of zero or less yields an empty list.
            for (var i = 0; i < approvedMemberTicket.ApprovedQty; i++)
            {
                var requestedTicket = new TicketData
                    {
                        TicketType = requestedSessionTicketType.TicketTypeCode,
                        TicketPriceCents = approvedMemberTicketPriceInCents,
                        Qty = 1,
                        IsSeatAllocationOn = requestedSessionTicketType.IsAllocatableSeating,
                        MMCProviderName = requestedSessionTicketType.ThirdPartyMembershipName,
                        MemberTicketBirthday = DateTime.MinValue,
                        TotalTicketFeeInCents = requestedSessionTicketType.GetTotalTicketFeeAmountInCents(salesChannel)
                    };

                // Only one card field is set: the hash field when the ticket type is limited to
                // card payment promotions, otherwise the plain card number field. Both receive the
                // same member card number.
                if (requestedSessionTicketType.LimitToCardPaymentPromotions)
                {
                    requestedTicket.MemberTicketCardNumberHash = memberTicket.MemberCardNumber;
                }
                else
                {
                    requestedTicket.MemberTicketCardNumber = memberTicket.MemberCardNumber;
                }

                tickets.Add(requestedTicket);
            }
            return tickets;
        }
    }
}
