/*
 * Holds one Season Pass sale and rejects missing values at construction; its properties have
 * private setters, so an instance keeps the values it was built with.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrevel.Connect.Deals
{
    public class SeasonPassSale
    {
        public SeasonPassSale(
            string cinemaId,
            string promotionHeaderCode,
            string cinemaEventCode,
            string ticketTypeCode,
            DateTime timeOfSale,
            IEnumerable<SeasonPassSessionTicket> seasonPassSessionTickets)
        {
            // Empty strings are rejected with ArgumentNullException just like null, for each of
            // the four code arguments.
            if (string.IsNullOrEmpty(cinemaId))
            {
                throw new ArgumentNullException("cinemaId");
            }
            if (string.IsNullOrEmpty(promotionHeaderCode))
            {
                throw new ArgumentNullException("promotionHeaderCode");
            }
            if (string.IsNullOrEmpty(cinemaEventCode))
            {
                throw new ArgumentNullException("cinemaEventCode");
            }
            if (string.IsNullOrEmpty(ticketTypeCode))
            {
                throw new ArgumentNullException("ticketTypeCode");
            }
            if (seasonPassSessionTickets == null)
            {
                throw new ArgumentNullException("seasonPassSessionTickets");
            }
            // A sale needs at least one session ticket; Any stops after reading the first element.
            if (!seasonPassSessionTickets.Any())
            {
                throw new ArgumentException("SeasonPassSessionTickets cannot be empty");
            }

            CinemaId = cinemaId;
            PromotionHeaderCode = promotionHeaderCode;
            CinemaEventCode = cinemaEventCode;
            TicketTypeCode = ticketTypeCode;
            TimeOfSale = timeOfSale;
            // The sequence is stored as passed, not copied, so a lazily evaluated sequence is
            // evaluated again each time SeasonPassSessionTickets is enumerated, including in the
            // pricing service.
            SeasonPassSessionTickets = seasonPassSessionTickets;
        }

        public string CinemaId { get; private set; }
        public string PromotionHeaderCode { get; private set; }
        public string CinemaEventCode { get; private set; }
        public string TicketTypeCode { get; private set; }
        public DateTime TimeOfSale { get; private set; }
        public IEnumerable<SeasonPassSessionTicket> SeasonPassSessionTickets { get; private set; }
    }
}
