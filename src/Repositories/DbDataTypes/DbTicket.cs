/*
 * Holds one ticket row read from the database as settable properties; IsPackage is its only
 * computed member.
 */
using System;

namespace Calrevel.Connect.Repositories.DbDataTypes
{
    // Internal class to help read Ticket Details from database - do not expose outside repositories
    internal class DbTicket
    {
        public int Id { get; set; }

        public string LoyaltyRecognitionId { get; set; }

        public int? LoyaltyRecognitionSequenceNumber { get; set; }
        
        public int SessionId { get; set; }

        public string TicketTypeCode { get; set; }

        public string TicketTypeHOPK { get; set; }
        
        public string ParentTicketTypeCode { get; set; }

        public string Description { get; set; }

        public string DescriptionAlt { get; set; }

        public string ParentTicketDescription { get; set; }

        public string ParentTicketDescriptionAlt { get; set; }

        /// <summary>
        /// Amounts are whole cents held in an int, as is DiscountAmountInCents.
        /// </summary>
        public int PriceInCents { get; set; }

        public int DiscountAmountInCents { get; set; }

        /// <summary>
        /// DiscountLoyaltyPointsCost below is nullable, unlike this one, so code that reads it must
        /// handle a missing value.
        /// </summary>
        public decimal LoyaltyPointsCost { get; set; }
        
        public decimal? DiscountLoyaltyPointsCost { get; set; }

        public string VoucherBarcode { get; set; }

        public string VoucherPIN { get; set; }

        public string Status { get; set; }

        public string RowId { get; set; }

        public string SeatNumber { get; set; }

        public bool IsAllocatedSeat { get; set; }

        public bool HasSelectedSeat { get; set; }

        /// <summary>
        /// Null means the ticket is not part of a package; IsPackage reads this value.
        /// </summary>
        public int? PackageGroupNumber { get; set; }

        public string MovieID { get; set; }

        public string MovieName { get; set; }

        public string MovieNameAlt { get; set; }

        /// <summary>
        /// Showtime is a non-nullable DateTime, so it holds default(DateTime) if it is never set.
        /// </summary>
        public DateTime Showtime { get; set; }

        /// <summary>
        /// This is nullable, so a row with no screen number stays distinct from screen zero.
        /// </summary>
        public int? ScreenNumber { get; set; }

        public string ScreenName { get; set; }
        
        public string GridRow { get; set; }

        public string GridSeat { get; set; }

        public int? AreaCode { get; set; }

        /// <summary>
        /// Any PackageGroupNumber, zero included, makes IsPackage true; a null one makes it false.
        /// </summary>
        public bool IsPackage { get { return PackageGroupNumber.HasValue; } }

        public int? CinemaTicketSequenceNumber { get; set; }

        public string ThirdPartyMembershipName { get; set; }

        public string ThirdPartyMemberCardNumber { get; set; }

        public string ThirdPartyMemberCardHash { get; set; }
        
        public int? PromotionTicketTypeId { get; set; }

        public int? PromotionInstanceGroupNumber { get; set; }
        
        public string FilmHopk { get; set; }
        
        public string FilmHoCode { get; set; }
        
        public string CinemaOperatorCode { get; set; }
        
        /// <summary>
        /// Nullable fee amounts let a row carry no override or total at all, which stays distinct
        /// from zero cents.
        /// </summary>
        public int? BookingFeeOverrideInCents { get; set; }
        
        public int? TotalTicketFeeAmountInCents { get; set; }
    }
}
