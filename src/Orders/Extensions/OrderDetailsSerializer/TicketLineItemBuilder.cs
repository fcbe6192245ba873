/*
 * Builds one ticket OrderLine by copying the ticket's type, price and description, the ordered
 * count, and the session's film and timing details into the line's Properties map. It switches to
 * alternate-language text when asked.
 */
using System.Globalization;
using Calrevel.Payments.OrderList;
using Calrevel.Web.Extensions;

namespace Calrevel.Connect.Orders.Extensions.OrderDetailsSerializer
{
    using Calrevel.Connect.WebClient;

    public static class TicketLineItemBuilder
    {
        /// <summary>
        /// Creates new OrderLine  object as expected by Order details XML serialisation.
        /// </summary>
        public static OrderLine CreateNew(Session session, Ticket ticket, int numberOfTicketsOrdered, bool usePrimaryLanguage)
        {
            var orderLine = new OrderLine
                {
                    LineType = OrderList.LineType.Ticket
                };

            orderLine.Properties[OrderLine.OrderDetailsXmlSchemaNames.TicketType] = ticket.TicketType;
            // The price is held in cents and written as a culture-invariant decimal, so 1250
            // becomes "12.5" and 900 becomes "9".
            orderLine.Properties[ OrderLine.OrderDetailsXmlSchemaNames.TicketValue]= (ticket.TicketPriceinCents / 100.0).ToString(CultureInfo.InvariantCulture);
            orderLine.Properties[OrderLine.OrderDetailsXmlSchemaNames.NumberOfTickets]= numberOfTicketsOrdered.ToString();

            orderLine.Properties[OrderLine.OrderDetailsXmlSchemaNames.FilmHOCode] = session.HOFilmCode;
            orderLine.Properties[OrderLine.OrderDetailsXmlSchemaNames.FilmCode] = session.FilmCode;
            // With the primary language, the standard title and description are used. Otherwise
            // each alternate value is used when IsNotNullOrEmpty holds for it, and the standard
            // value is the fallback, field by field.
            if (usePrimaryLanguage)
            {
                orderLine.Properties[OrderLine.OrderDetailsXmlSchemaNames.FilmTitle]= session.FilmTitle;
                orderLine.Properties[OrderLine.OrderDetailsXmlSchemaNames.TicketDescription]= ticket.Description;
            }
            else
            {
                orderLine.Properties[OrderLine.OrderDetailsXmlSchemaNames.FilmTitle] = session.AltFilmTitle.IsNotNullOrEmpty() ? session.AltFilmTitle : session.FilmTitle;
                orderLine.Properties[OrderLine.OrderDetailsXmlSchemaNames.TicketDescription] = ticket.AltDescription.IsNotNullOrEmpty() ? ticket.AltDescription : ticket.Description;
            }

            orderLine.Properties[OrderLine.OrderDetailsXmlSchemaNames.SessionId] = session.SessionId.ToString();
            // The show time text follows the pattern held in
            // OrderLine.OrderDetailsXmlSchemaNames.ShowDateTimeFormat.
            orderLine.Properties[ OrderLine.OrderDetailsXmlSchemaNames.ShowDateTime]= session.SessionTime.ToString(OrderLine.OrderDetailsXmlSchemaNames.ShowDateTimeFormat);
            
            return orderLine;
        }
    }
}
