/*
 * Shapes for the JSON returned by the ticketing service's seat and ticket calls.
 * GetSessionSeatData reads only Result and SeatLayoutData from GetTicketsResponse. SeatLayoutData
 * groups area categories and areas with boundary and screen positions as doubles. A Ticket can
 * hold further Tickets as PackageTickets when it is a package. RemoveTicketsResponse carries the
 * result code and order after a removal.
 */
using System.Collections.Generic;
using Calrevel.Connect.DataContracts;
using Calrevel.Connect.WebClient.TicketService;
using Calrevel.Web;

namespace Calrevel.Connect.Services.WebClientService
{
    public class GetTicketsResponse
    {
        public string AreaSummaryData { get; set; }
        public Order Order { get; set; }
        /// <summary>
        /// A plain int rather than ResultCode; GetSessionSeatData treats 0 as success.
        /// </summary>
        public int Result { get; set; }
        public string SeatData { get; set; }
        public int SeatDataLength { get; set; }
        public SeatLayoutData SeatLayoutData { get; set; }
        public bool SeatsNotAllocated { get; set; }
    }

    public class Ticket
    {
        public string AltDescription { get; set; }
        public string Barcode { get; set; }
        public string Description { get; set; }
        public IList<object> DiscountsAvailable { get; set; }
        public string Id { get; set; }
        public bool IsTicketPackage { get; set; }
        public string LoyaltyRecognitionId { get; set; }
        public object PackageId { get; set; }
        public int PriceCents { get; set; }
        public string SeatData { get; set; }
        public string TicketTypeCode { get; set; }
        /// <summary>
        /// Tickets inside this one when IsTicketPackage is set; the type nests itself.
        /// </summary>
        public IList<Ticket> PackageTickets { get; set; }
    }

    public class SeatsInGroup
    {
        public int AreaNumber { get; set; }
        public int ColumnIndex { get; set; }
        public int RowIndex { get; set; }
    }

    public class Row
    {
        public string PhysicalName { get; set; }
        public IList<Seat> Seats { get; set; }
    }

    /// <summary>
    /// Boundary and screen values are doubles, and no unit is fixed in this file.
    /// </summary>
    public class SeatLayoutData
    {
        public IList<AreaCategory> AreaCategories { get; set; }
        public IList<Area> Areas { get; set; }
        public double BoundaryLeft { get; set; }
        public double BoundaryRight { get; set; }
        public double BoundaryTop { get; set; }
        public double ScreenStart { get; set; }
        public double ScreenWidth { get; set; }
    }

    public class RemoveTicketsResponse
    {
        public ResultCode Result { get; set; }
        public Order Order { get; set; }
    }
}
