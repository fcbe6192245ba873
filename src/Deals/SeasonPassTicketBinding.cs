/*
 * Connects a season pass session ticket to the deals engine. Applying a deal stores the deal
 * price, converted to cents, on the ticket; revoking it copies the original price back; the other
 * hooks do nothing or return fixed values.
 */
using System;
using Calrevel.Deals.Client;
using Calrevel.Deals.Data;

namespace Calrevel.Connect.Deals
{
	class SeasonPassTicketBinding : IClientBinding, IEquatable<IClientBinding>, IComparable<IClientBinding>
	{
		private readonly SeasonPassSessionTicket _seasonPassSessionTicket;
		private readonly CentsToDecimalPriceConverter _priceConverter;
		public SeasonPassSessionTicket SeasonPassSessionTicket { get { return _seasonPassSessionTicket; } }

		public SeasonPassTicketBinding(SeasonPassSessionTicket seasonPassSessionTicket, CentsToDecimalPriceConverter priceConverter)
		{
			_seasonPassSessionTicket = seasonPassSessionTicket;
			_priceConverter = priceConverter;
		}
		public void ApplyDeal(Deal deal, OrderItem orderItem, decimal price, bool updateValue)
		{
			// The deal and order item are ignored; with scale 2, a price of 7.5 sets 750.
			_seasonPassSessionTicket.DealTicketPriceInCents = _priceConverter.ConvertDecimalPriceToCents(price);
		}

		void IClientBinding.RevokeDeal()
		{
			_seasonPassSessionTicket.DealTicketPriceInCents = _seasonPassSessionTicket.OriginalTicketPriceInCents;
		}

		void IClientBinding.AddToAvailableDeals(DealType dealType) { }
		void IClientBinding.ClearAvailableDeals() { }

		/// <summary>
		/// Bindings are equal when their session ID and season pass ticket type ID match; any other
		/// binding type, or null, is unequal.
		/// </summary>
		public bool Equals(IClientBinding other)
		{
			var otherSeasonPassTicketBinding = other as SeasonPassTicketBinding;
			if (otherSeasonPassTicketBinding == null)
			{
				return false;
			}

			return otherSeasonPassTicketBinding.SeasonPassSessionTicket.SessionId == SeasonPassSessionTicket.SessionId
				&& otherSeasonPassTicketBinding.SeasonPassSessionTicket.SeasonPassTicketTypeId == SeasonPassSessionTicket.SeasonPassTicketTypeId;
		}

		public int CompareTo(IClientBinding other)
		{
			// Returns 0 for any pair, so all bindings rank equal.
			return 0;
		}

		public bool PackageItem { get { return false; } }

		public bool ValidForDeals { get { return true; } }

		public bool ParentOrChild(IClientBinding other)
		{
			return false;
		}
	}
}
