/*
 * Builds a LoyaltyBooking from a group of loyalty member transactions that share one key, then
 * adds cinema, order and film details to it. MapLoyaltyTransactionToBooking picks one transaction
 * as the main one and classifies the group by its transaction count and refund flags. A refunded
 * or modified group has its main transaction's line items replaced with a merged set, and it then
 * becomes sessions, tickets and concessions. The Load methods then fill in more data on that
 * booking. LoadConnectOrderInfoForBooking and LoadFilmInfoForBooking both read CinemaId, which
 * LoadCinemaIdForBooking sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Repositories;
using Calrevel.Loyalty.Interpreter.DataTypes;
using MemberTransaction = Calrevel.Loyalty.Interpreter.DataTypes.MemberTransaction;

namespace Calrevel.Connect.Bookings.Services
{
	public class LoyaltyBookingMappingService : ILoyaltyBookingMappingService
	{
		/// <summary>
		/// Supplies the matching scheme, which decides whether a line item's MovieCode is read as a
		/// film HO code or as a scheduled film id.
		/// </summary>
		private readonly ILoyaltyItemSettings _loyaltyItemSettings;
		private readonly IOrderRepository _orderRepository;
		private readonly IOrderTicketRepository _orderTicketRepository;
		private readonly IFilmRepository _filmRepository;

		public LoyaltyBookingMappingService(ILoyaltyItemSettings loyaltyItemSettings, IOrderRepository orderRepository,
			IOrderTicketRepository orderTicketRepository, IFilmRepository filmRepository)
		{
			_loyaltyItemSettings = loyaltyItemSettings;
			_orderRepository = orderRepository;
			_orderTicketRepository = orderTicketRepository;
			_filmRepository = filmRepository;
		}

		public LoyaltyBooking MapLoyaltyTransactionToBooking(IGrouping<int, MemberTransaction> transactionGroup)
		{
			var booking = new LoyaltyBooking();
			var loyaltyMatchingScheme = _loyaltyItemSettings.GetLoyaltyItemCodeMatchingScheme();

			// The earliest transaction is the default source of ids, totals and line items. A
			// modified booking switches to the latest one below.
			var mainTransaction =
				transactionGroup.OrderBy(x => x.TransactionDate).First();

			booking.CreatedDate = mainTransaction.TransactionDate;

			if (IsRefundedBooking(transactionGroup))
			{
				booking.HasBeenRefunded = true;
				// This replaces LineItems on the caller's transaction object itself, and the same
				// happens for modified bookings.
				mainTransaction.LineItems = GetLineItemsForRefundedBooking(transactionGroup);
			}

			// IsRefundedBooking needs exactly two transactions and IsModifiedBooking needs more
			// than two, so at most one of these branches runs.
			if (IsModifiedBooking(transactionGroup))
			{
				booking.HasBeenModified = true;
				mainTransaction =
					transactionGroup.OrderByDescending(x => x.TransactionDate).First();
				mainTransaction.LineItems = GetLineItemsForModifiedBooking(transactionGroup);
			}

			booking.BookingId = mainTransaction.BookingId;
			booking.CalrevelTransactionId = mainTransaction.CalrevelTransactionId;
			booking.LoyaltyPointsBalance = mainTransaction.TotalPointsBalanceByBalanceType.Sum(pb => pb.Value);
			booking.LoyaltyPointsEarned = mainTransaction.TotalPointsEarnedByBalanceType.Sum(pb => pb.Value);
			booking.LoyaltyPointsRedeemed = mainTransaction.TotalPointsRedeemedByBalanceType.Sum(pb => pb.Value);
			// The total goes through ConvertToCents, so a fraction of a cent is truncated.
			booking.TotalPurchaseValueInCents = ConvertToCents(mainTransaction.TotalValue);
			booking.Sessions = new List<LoyaltyBooking.BookingSession>();
			booking.Concessions = new List<LoyaltyBooking.BookingConcession>();

			var boxOfficeLineItems = mainTransaction.LineItems.Where(i => i.IsBoxOfficeItem);

			// Create a booking session for each group of film/session
			foreach (var itemGroup in boxOfficeLineItems.Where(i => !string.IsNullOrWhiteSpace(i.MovieCode)).GroupBy(i => i.MovieCode))
			{
				var firstItemForFilm = itemGroup.First();

				var bookingFilm = new LoyaltyBooking.BookingFilm
				{
					Title = firstItemForFilm.MovieName
				};

				if (loyaltyMatchingScheme == LoyaltyItemCodeMatchingScheme.HOCodes)
				{
					bookingFilm.FilmHoCode = firstItemForFilm.MovieCode;
				}
				else
				{
					bookingFilm.ScheduledFilmId = firstItemForFilm.MovieCode;
				}

				// Each film gets one session per distinct SessionDate, and a null date forms its
				// own group.
				foreach (var sessionItems in itemGroup.GroupBy(i => i.SessionDate))
				{
					var sessionItemList = sessionItems.ToList();
					var firstItemforSession = sessionItemList.First();

					var session = new LoyaltyBooking.BookingSession
					{
						Showtime = firstItemforSession.SessionDate ?? mainTransaction.TransactionDate,
						Film = bookingFilm,
						Tickets = new List<LoyaltyBooking.BookingTicket>()
					};

					foreach (var sessionItem in sessionItemList)
					{
						var ticket = new LoyaltyBooking.BookingTicket
						{
							Description = sessionItem.Item.Name,
							PriceInCents = ConvertToCents(sessionItem.BoxOfficeValue),
							LoyaltyPointsCost = sessionItem.TotalPointsRedeemedByBalanceType.Sum(pr => pr.Value)
						};

						session.Tickets.Add(ticket);
					}

					// Tickets are merged per session, so identical tickets in different sessions
					// stay separate.
					MergeIdenticalTickets(session);

					booking.Sessions.Add(session);
				}
			}

			// Concessions
			var concessionLineItems = mainTransaction.LineItems.Where(i => i.IsConcessionItem);

			foreach (var lineItem in concessionLineItems)
			{
				var concession = new LoyaltyBooking.BookingConcession
				{
					Description = lineItem.Item.Name,
					PriceInCents = ConvertToCents(lineItem.ConcessionsValue),
					LoyaltyPointsCost = lineItem.TotalPointsRedeemedByBalanceType.Sum(pr => pr.Value)
				};

				booking.Concessions.Add(concession);
			}

			MergeIdenticalConcessions(booking);

			return booking;
		}

		public void LoadCinemaIdForBooking(LoyaltyBooking loyaltyBooking, IEnumerable<Cinema> cinemas, string cinemaLoyaltyCode)
		{
			// If no cinema has this loyalty code, CinemaId is set to null.
			var cinema = cinemas.FirstOrDefault(c => c.LoyaltyCode == cinemaLoyaltyCode);

			loyaltyBooking.CinemaId = cinema?.ID;
		}

		public void LoadConnectOrderInfoForBooking(LoyaltyBooking loyaltyBooking)
		{
			var loyaltyMatchingScheme = _loyaltyItemSettings.GetLoyaltyItemCodeMatchingScheme();

			// Without a transaction id no order can be looked up, so the booking is left
			// unchanged.
			if (loyaltyBooking.CalrevelTransactionId == null)
			{
				return;
			}

			var connectOrder = _orderRepository.GetOrderHistoryByCalrevelTransactionNumber(loyaltyBooking.CinemaId,
				loyaltyBooking.CalrevelTransactionId.Value);

			if (connectOrder == null)
			{
				return;
			}

			// Tickets are loaded onto the order before its sessions' tickets are read for seats
			// below.
			_orderTicketRepository.LoadTicketsForOrder(connectOrder);

			// A booking id from the loyalty data is kept, and the order's id only fills a null
			// one.
			if (loyaltyBooking.BookingId == null)
			{
				loyaltyBooking.BookingId = connectOrder.BookingId;
			}

			loyaltyBooking.BookingFeeInCents = connectOrder.BookingFeeInCents;

			foreach (var session in loyaltyBooking.Sessions)
			{
				var connectOrderSession =
					connectOrder.Sessions.FirstOrDefault(s => IsMatch(session, s, loyaltyMatchingScheme));

				if (connectOrderSession != null)
				{
					// Only tickets that carry SeatInfo produce a seat, so unseated tickets add
					// nothing here.
					session.Seats =
						connectOrderSession.Tickets.Where(t => t.SeatInfo != null)
							.Select(t => new LoyaltyBooking.BookingSeat {Row = t.SeatInfo.RowId, Number = t.SeatInfo.SeatNumber})
							.ToList();
					session.ScreenName = connectOrderSession.ScreenName;
				}
			}
		}

		public void LoadFilmInfoForBooking(LoyaltyBooking loyaltyBooking)
		{
			if (loyaltyBooking.Sessions == null || !loyaltyBooking.Sessions.Any())
			{
				return;
			}

			foreach (var session in loyaltyBooking.Sessions)
			{
				// The HO code lookup is tried first. When it returns null, the scheduled film
				// lookup for this cinema is used.
				var film = _filmRepository.GetFilmByHoCode(session.Film.FilmHoCode) ??
				           _filmRepository.GetFilmForScheduledFilm(loyaltyBooking.CinemaId, session.Film.ScheduledFilmId);

				if (film != null)
				{
					session.Film.FilmId = film.ID;
					session.Film.Rating = film.Rating;
					session.Film.RunTime = film.RunTime;
					// When a film is found, its title replaces the MovieName taken from the line
					// items.
					session.Film.Title = film.Title;
				}
			}
		}

		private static bool IsRefundedBooking(IEnumerable<MemberTransaction> transactionGroup)
		{
			var orderByTrans = transactionGroup.OrderByDescending(x => x.TransactionDate);
			// A group counts as refunded only when it has exactly two transactions and the later
			// one is a refund.
			return (orderByTrans.Count() == 2 && orderByTrans.First().IsRefund);
		}

		private static bool IsModifiedBooking(IEnumerable<MemberTransaction> transactionGroup)
		{
			var orderByTrans = transactionGroup.OrderByDescending(x => x.TransactionDate);
			if (orderByTrans.Count() > 2)
			{
				return orderByTrans.Any(x => x.IsRefund);
			}
			return false;
		}

		private static IEnumerable<MemberTransactionLineItem> GetLineItemsForRefundedBooking(IEnumerable<MemberTransaction> transactionGroup)
		{
			// The items of both transactions are concatenated, refund lines included, and ToList
			// copies the set before it is assigned back to a transaction.
			var lineItems = transactionGroup.SelectMany(x => x.LineItems)
				.ToList()
				.AsEnumerable();
			return lineItems;
		}

		private static IEnumerable<MemberTransactionLineItem> GetLineItemsForModifiedBooking(IEnumerable<MemberTransaction> transactionGroup)
		{
			// The earliest transaction is treated as the original purchase. Every later
			// transaction is either added to it or taken away from it.
			var originalTransaction = transactionGroup.OrderBy(x => x.TransactionDate).First();
			var originalLineItems = originalTransaction.LineItems.ToList();

			var mergedLineItems = transactionGroup.OrderBy(x => x.TransactionDate).Skip(1)
				.Where(x => !x.IsRefund)
				.SelectMany(x => x.LineItems)
				.ToList();

			var refundedLineItems = transactionGroup.OrderBy(x => x.TransactionDate).Skip(1)
				.Where(x => x.IsRefund)
				.SelectMany(x => x.LineItems)
				.ToList();

			// Later non-refund items come first, followed by the original items that no refund
			// line matches. Example: original A and B, a refund of −B and a purchase of C give C,
			// then A. An original is dropped if any refund line matches it, so two identical
			// originals both go when one refund line matches them.
			mergedLineItems.AddRange(originalLineItems.Where(originalLineItem => !IsLineItemRefunded(originalLineItem, refundedLineItems)));

			return mergedLineItems.AsEnumerable();
		}

		private static bool IsLineItemRefunded(MemberTransactionLineItem lineItem, List<MemberTransactionLineItem> refundedLineItems)
		{
			return refundedLineItems.Any(x => IsMatch(lineItem, x));
		}

		/// <summary>
		/// A refund line matches when both items are the same kind, the item names are equal and
		/// the values are exact negatives. Box office items must also share MovieCode. The
		/// concession branch compares BoxOfficeValue.
		/// </summary>
		private static bool IsMatch(MemberTransactionLineItem lineItem, MemberTransactionLineItem refundedLineItem)
		{
			if (lineItem.IsBoxOfficeItem && refundedLineItem.IsBoxOfficeItem)
			{
				return lineItem.BoxOfficeValue == - refundedLineItem.BoxOfficeValue
					&& lineItem.MovieCode == refundedLineItem.MovieCode && lineItem.Item.Name == refundedLineItem.Item.Name;
			}
			if (lineItem.IsConcessionItem && refundedLineItem.IsConcessionItem)
			{
				return lineItem.BoxOfficeValue == - refundedLineItem.BoxOfficeValue
					&& lineItem.Item.Name == refundedLineItem.Item.Name;
			}
			return false;
		}

		private static void MergeIdenticalConcessions(LoyaltyBooking booking)
		{
			// Concessions are grouped by description and price, and each group's count becomes
			// Quantity. Example: three "Popcorn" lines at 650 cents become one with Quantity 3.
			// LoyaltyPointsCost is taken from the first item, not summed.
			booking.Concessions =
				booking.Concessions.GroupBy(x => x.Description + "-" + x.PriceInCents)
					.Select(x =>
						new LoyaltyBooking.BookingConcession
						{
							Quantity = x.Count(),
							Description = x.First().Description,
							PriceInCents = x.First().PriceInCents,
							LoyaltyPointsCost = x.First().LoyaltyPointsCost
						})
					.ToList();
		}

		private static void MergeIdenticalTickets(LoyaltyBooking.BookingSession bookingSession)
		{
			// Tickets merge the same way as concessions, keyed on description plus price in cents.
			bookingSession.Tickets =
				bookingSession.Tickets.GroupBy(x => x.Description + "-" + x.PriceInCents)
					.Select(x =>
						new LoyaltyBooking.BookingTicket
						{
							Quantity = x.Count(),
							Description = x.First().Description,
							PriceInCents = x.First().PriceInCents,
							LoyaltyPointsCost = x.First().LoyaltyPointsCost
						})
					.ToList();
		}

		private static bool IsMatch(LoyaltyBooking.BookingSession bookingSession, SessionOrder orderSession,
			LoyaltyItemCodeMatchingScheme loyaltyMatchingScheme)
		{
			if (bookingSession.Showtime != orderSession.Showtime)
			{
				// Time has to match, irrespective of the settings
				return false;
			}

			// Only the field chosen by the scheme is compared, and both sides must be non-blank.
			// Any other scheme value never matches.
			switch (loyaltyMatchingScheme)
			{
				case LoyaltyItemCodeMatchingScheme.HOCodes:
					return !string.IsNullOrWhiteSpace(bookingSession.Film.FilmHoCode) &&
						   !string.IsNullOrWhiteSpace(orderSession.FilmHoCode) &&
						   bookingSession.Film.FilmHoCode == orderSession.FilmHoCode;
				case LoyaltyItemCodeMatchingScheme.CinemaCodes:
					return !string.IsNullOrWhiteSpace(bookingSession.Film.ScheduledFilmId) &&
						   !string.IsNullOrWhiteSpace(orderSession.ScheduledFilmId) &&
						   bookingSession.Film.ScheduledFilmId == orderSession.ScheduledFilmId;
				default:
					return false;
			}
		}

		private static int ConvertToCents(decimal value)
		{
			// The cast truncates toward zero, so 12.345 becomes 1234 and −0.005 becomes 0. A
			// result outside the int range throws OverflowException.
			return (int) (value*100);
		}
	}
}
