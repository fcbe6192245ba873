/*
 * Holds one ticket type within an order, with its quantity, its seats, its voucher and loyalty
 * redemption data, third-party membership card details and its prices in cents.
 */
using System.Collections.Generic;
using Calrevel.Web.Domain;
using Calrevel.Web.Language;

namespace Calrevel.Connect
{
	public class GroupedTicket
	{
		public string TicketTypeCode { get; set; }
		public string Description { get; set; }

		public string DescriptionAlt { get; set; }
		
		public ICollection<Translation> DescriptionTranslations { get; set; }

		/// <summary>
		/// Builds a new Translatable on each call from Description, DescriptionAlt and
		/// DescriptionTranslations.
		/// </summary>
		public Translatable GetDisplayDescription()
		{
			return new Translatable(Description, DescriptionAlt, DescriptionTranslations);
		}

		public string VoucherBarcode { get; set; }
		public string VoucherPIN { get; set; }
		public int Quantity { get; set; }
	    public bool IsAllocatedSeat { get; set; }
		public bool HasSelectedSeats { get; set; }
		public IEnumerable<Seat> SeatInfoList { get; set; }

		public string LoyaltyRecognitionId { get; set; }
		public decimal LoyaltyPointsCost { get; set; }

		/// <summary>
		/// Totals are whole cents held as long values, so no rounding is done here.
		/// </summary>
		public long TotalPriceInCents { get; set; }
		public long DiscountAmountInCents { get; set; }

		public string ThirdPartyMembershipName { get; set; }
		public string ThirdPartyMemberCardNumber { get; set; }
		public string ThirdPartyMemberCardHash { get; set; }

		/// <summary>
		/// This fee is nullable, so a missing value stays distinct from a fee of zero.
		/// </summary>
		public int? TotalTicketFeeAmountInCentsPerTicket { get; set; }
	}
}
