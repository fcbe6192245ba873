/*
 * Sorts ticket categories for display by their position in a fixed list instead of by enum value.
 */
using System;
using System.Collections.Generic;

namespace Calrevel.Connect
{
    public class TicketCategoriesComparer : IComparer<TicketCategories>
    {
        /// <summary>
        /// Display order is this list's order; changing it reorders display without touching the
        /// enum.
        /// </summary>
        private static readonly IList<TicketCategories> DisplayOrder = new List<TicketCategories>
                                                                           {
                                                                               TicketCategories.Standard,
                                                                               TicketCategories.Loyalty,
                                                                               TicketCategories.ThirdPartyMemberTickets,
                                                                               TicketCategories.Voucher
                                                                           };

        /// <summary>
        /// Standard (0) against Voucher (3) gives -3, so Standard comes first; a value missing from
        /// the list has position -1 and sorts before Standard.
        /// </summary>
        public int Compare(TicketCategories first, TicketCategories second)
        {
            var firstPosition = DisplayOrder.IndexOf(first);
            var secondPosition = DisplayOrder.IndexOf(second);

            return firstPosition - secondPosition;
        }
    }
}
