/*
 * Ticket categories; display order comes from TicketCategoriesComparer, not from these values.
 */
namespace Calrevel.Connect
{
    public enum TicketCategories
    {
        Standard,
        Loyalty,
        ThirdPartyMemberTickets,
        Voucher
    }
}
