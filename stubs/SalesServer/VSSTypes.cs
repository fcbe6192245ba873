// Stand-in for the maker's sales-server client data types (visVSSDataContract, visVSSProxy.Requests,
// .Bookings, .Tabs, .Vouchers, .ThirdPartyMemberTickets, .DataTypes, Calrevel.SalesServer.Client):
// the requests and responses that src/ sends to and reads from the sales server.
using System.Collections.Generic;

namespace visVSSDataContract
{
    public class ResponseBase
    {
        public bool Succeeded { get; set; }

        /// <summary>
        /// "0" when the call succeeded.
        /// </summary>
        public string ReturnCode { get; set; }
    }

    public class BookingDataXmlResponse : ResponseBase
    {
        public string BookingXml { get; set; }
    }

    public class ReprintPrintStreamResponse : ResponseBase
    {
        public List<string> PrintSections { get; set; } = new List<string>();
    }
}

namespace Calrevel.SalesServer.Client
{
    public enum BookingStatus
    {
        NotSet,
        InProgress,
        Reserved,
        ReservationPendingDetails,
        Completed,
        Refunded
    }
}

namespace visVSSProxy
{
    public class ExecuteLoyaltyRequestResponse : visVSSDataContract.ResponseBase
    {
        public string LoyaltyResponseXml { get; set; }
        public int LoyaltyResponseCode { get; set; }
    }
}

namespace visVSSProxy.Requests
{
    public class RegisterRequest
    {
        public string ClientType { get; set; }
    }

    public class RegisterResponse : visVSSDataContract.ResponseBase
    {
    }

    public class TransNewResponse : visVSSDataContract.ResponseBase
    {
        public string TempTransactionId { get; set; }
    }

    public class GetLayoutDataRequest
    {
        public string SessionId { get; set; }
        public bool IncludeBrokenSeats { get; set; }
        public bool IncludeHouseSpecial { get; set; }
        public bool IncludePriority { get; set; }
        public bool SoldCategoriesOnly { get; set; }
        public bool IncludeSeatNumbers { get; set; }
        public bool IncludeCompanionSeats { get; set; }
        public int AdvanceSeatingExtraMinutes { get; set; }
    }

    public class GetLayoutDataResponse : visVSSDataContract.ResponseBase
    {
        public string SeatData { get; set; }
        public string AreaSummary { get; set; }
        public bool IsDataDiferential { get; set; }
    }
}

namespace visVSSProxy.Bookings
{
    public class GetBookingDataRequest
    {
        public int BookingNumber { get; set; }
    }

    public class GetBookingDataResponse : visVSSDataContract.ResponseBase
    {
        public bool BookingExists { get; set; }
        public Booking Booking { get; set; }
    }

    public class Booking
    {
        public Calrevel.SalesServer.Client.BookingStatus Status { get; set; }
        public bool IsUsable { get; set; }
    }
}

namespace visVSSProxy.Tabs
{
    public class CreateTabRequest
    {
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string CardPaymentToken { get; set; }
        public string CardNumber { get; set; }
        public string CardExpiry { get; set; }
    }

    public class CreateTabResponse : visVSSDataContract.ResponseBase
    {
        public bool ActiveTabUsingIdentifierAlreadyExists { get; set; }
        public string TabCode { get; set; }
    }

    public class GetTabRequest
    {
        public GetTabRequest(string tabCode)
        {
            TabCode = tabCode;
        }

        public string TabCode { get; }
    }

    public class GetTabResponse : visVSSDataContract.ResponseBase
    {
        /// <summary>
        /// "&lt;tabdetails&gt;&lt;tab&gt;...&lt;/tab&gt;&lt;/tabdetails&gt;", empty when the tab is unknown.
        /// </summary>
        public string TabDetailXml { get; set; }
    }

    public class UpdateTabRequest
    {
        public UpdateTabRequest(string tabCode)
        {
            TabCode = tabCode;
        }

        public string TabCode { get; }

        /// <summary>
        /// The "tab" element with the fields to change.
        /// </summary>
        public string TabDetailXml { get; set; }
    }

    public class UpdateTabResponse : visVSSDataContract.ResponseBase
    {
    }
}

namespace visVSSProxy.Vouchers
{
    public class ValidateOnlineVoucherRequest
    {
        public string VoucherBarcode { get; set; }
        public int SessionId { get; set; }
        public bool ValidateIndividually { get; set; }
        public string VoucherPin { get; set; }
        public string AreaCategoryCode { get; set; }
        public string TempTransactionId { get; set; }
        public bool ValidateAgainstSeatReservation { get; set; }
        public int VoucherTicketQuantity { get; set; }
        public string CustomerLanguageTag { get; set; }
    }

    public class ValidateOnlineVoucherResponse : visVSSDataContract.ResponseBase
    {
        public bool IsValidBarcode { get; set; }
        public string TicketTypeCode { get; set; }
        public bool VoucherRequiresPIN { get; set; }
        public string PIN { get; set; }
        public string SystemErrorMessage { get; set; }
        public string UserFriendlyErrorMessage { get; set; }
        public int NumberOfRedemptionsRemaining { get; set; }
        public bool IsRestrictedToOneUsePerOrder { get; set; }
        public bool IsNumberOfRedemptionsRemainingExceeded { get; set; }
    }
}

namespace visVSSProxy.ThirdPartyMemberTickets
{
    public class MemberTicketToValidate
    {
        public string DateOfBirth { get; set; }
        public string MemberCardNumber { get; set; }
        public string MemberProviderName { get; set; }
        public long TicketPriceInCents { get; set; }
        public int TicketQuantity { get; set; }
        public string TicketTypeCode { get; set; }
    }

    public class ValidateMemberTicketsRequest
    {
        public string SessionId { get; set; }
        public List<MemberTicketToValidate> MemberTickets { get; set; }
        public string CustomerLanguageTag { get; set; }
        public bool AllowPartialApprovals { get; set; }
    }

    public class ValidateMemberTicketsResponse : visVSSDataContract.ResponseBase
    {
        public bool IsApproved { get; set; }
        public bool IsPartialApproval { get; set; }
        public string MemberProviderMessage { get; set; }
        public ApprovedOrderDetails ApprovedOrderDetails { get; set; } = new ApprovedOrderDetails();
    }

    public class ApprovedOrderDetails
    {
        public List<OrderDetailLine> OrderDetailLines { get; set; } = new List<OrderDetailLine>();
    }

    /// <summary>
    /// Property names match MemberTicketApproval, which src maps each line to.
    /// </summary>
    public class OrderDetailLine
    {
        public string TicketTypeCode { get; set; }
        public string MemberProviderName { get; set; }
        public string CardNumber { get; set; }

        /// <summary>
        /// Price of one ticket.
        /// </summary>
        public long ApprovedPriceInCents { get; set; }
        public int ApprovedQty { get; set; }
    }
}

namespace visVSSProxy.DataTypes
{
    public class DynamicTicketPrice
    {
        public string SessionId { get; set; }
        public string TicketTypeCode { get; set; }
        public string AreaCategoryCode { get; set; }
        public bool IsAvailable { get; set; }
        public int TicketsRemaining { get; set; }
    }

    /// <summary>
    /// A booking as the sales server writes it in XML (XmlSerializer); status "C" marks a refunded
    /// line or voucher.
    /// </summary>
    public class BookingDataXml
    {
        public List<BookingDetail> Detail { get; set; } = new List<BookingDetail>();
        public List<BookingInventory> Inventory { get; set; } = new List<BookingInventory>();
        public List<BookingVoucher> Vouchers { get; set; } = new List<BookingVoucher>();
    }

    public class BookingDetail
    {
        public string Status { get; set; }
    }

    public class BookingInventory
    {
        public string Status { get; set; }
    }

    public class BookingVoucher
    {
        public string VoucherStatus { get; set; }
    }
}
