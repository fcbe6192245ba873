/*
 * Declares resolving a voucher barcode to a ticket type for an order, and turning a voucher ticket
 * into ticket data for a session.
 */
using Calrevel.Connect.WebClient;

namespace Calrevel.Connect.Services
{
    public interface IVoucherService
    {
        VoucherTicketTypeResult TryGetTicketTypeForVoucher(string voucherBarcode, Cinema cinema, Session session, Order order);

        TicketData GetTicketDataFromVoucherTicket(VoucherTicket voucherTicket, Session session);
    }
}
