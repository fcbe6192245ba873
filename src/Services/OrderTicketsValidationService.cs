/*
 * Checks the steps of ordering cinema tickets. It turns the numeric result codes from ordering
 * tickets and reserving seats into either a ValidationResult carrying a flagged error object or a
 * thrown exception. It also vets a list of selected tickets before they are added to an order,
 * through a fixed chain of checks: gift-store purchase type, loyalty login and point limits,
 * promotion validity, quantity caps, payment-based limits, seating areas, separate-order rule,
 * then four per-ticket-type helpers. The chain stops at the first failure, so a caller gets at
 * most one flagged error per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Configuration.Ticketing;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.SecurityBehaviours;
using Calrevel.Connect.WebClient;
using Calrevel.Web;

namespace Calrevel.Connect.Services
{
    /// <summary>
    /// Keeps no mutable state of its own. Every field is assigned once in the constructor and only
    /// read afterwards.
    /// </summary>
    public class OrderTicketsValidationService : IOrderTicketsValidationService
    {
        private readonly IThirdPartyMemberTicketsSettings _thirdPartyMemberTicketsSettings;
        private readonly IThirdPartyMemberTicketsClientSettings _thirdPartyMemberTicketsClientSettings;
        private readonly ITicketDataService _ticketDataService;
        private readonly IConnectSeatingSettings _seatingSettings;
        private readonly ITicketOrderLimitClientSettings _ticketOrderLimitClientSettings;
        private readonly ITicketValidationClientSettings _ticketValidationClientSettings;
        private readonly IOrderRepository _orderRepository;
        private readonly IOrderService _orderService;
        private readonly IOrderConcessionRepository _orderConcessionRepository;
        private readonly IOrderTicketRepository _orderTicketRepository;
        private readonly IOrderDeliveryRepository _orderDeliveryRepository;
        /// <summary>
        /// Decides whether a selected ticket may carry a price different from the session's listed
        /// price; a grant skips the price-override check entirely.
        /// </summary>
        private readonly IAllowTicketPriceOverrideBehaviour _allowTicketPriceOverrideBehaviour;

        /// <summary>
        /// Stores each dependency without null checks, so a null one only surfaces when a method
        /// that uses it runs.
        /// </summary>
        public OrderTicketsValidationService(IThirdPartyMemberTicketsSettings thirdPartyMemberTicketsSettings,
            IThirdPartyMemberTicketsClientSettings thirdPartyMemberTicketsClientSettings,
            ITicketDataService ticketDataService,
            IConnectSeatingSettings seatingSettings,
            ITicketValidationClientSettings ticketValidationClientSettings,
            ITicketOrderLimitClientSettings ticketOrderLimitClientSettings,
            IOrderService orderService,
            IOrderRepository orderRepository,
            IOrderConcessionRepository orderConcessionRepository,
            IOrderTicketRepository orderTicketRepository,
            IOrderDeliveryRepository orderDeliveryRepository,
            IAllowTicketPriceOverrideBehaviour allowTicketPriceOverrideBehaviour)
        {
            _thirdPartyMemberTicketsSettings = thirdPartyMemberTicketsSettings;
            _thirdPartyMemberTicketsClientSettings = thirdPartyMemberTicketsClientSettings;
            _ticketDataService = ticketDataService;
            _seatingSettings = seatingSettings;
            _ticketValidationClientSettings = ticketValidationClientSettings;
            _ticketOrderLimitClientSettings = ticketOrderLimitClientSettings;
            _orderService = orderService;
            _orderRepository = orderRepository;
            _orderConcessionRepository = orderConcessionRepository;
            _orderTicketRepository = orderTicketRepository;
            _orderDeliveryRepository = orderDeliveryRepository;
            _allowTicketPriceOverrideBehaviour = allowTicketPriceOverrideBehaviour;
        }

        /// <summary>
        /// Maps the outcome code of an order-tickets call. Codes 0 and 3 pass unless the seating
        /// condition applies. Codes 2, -31 and 130 return a flagged error. Every other code throws,
        /// and unknown codes include strOutcome in the message.
        /// </summary>
        public ValidationResult<OrderTicketsAtCinemaResult> ValidateOrderTicketsAtCinemaResult(int intOrderResult, Calrevel.Connect.WebClient.Session objSession, string strOutcome)
        {
            ValidationResult<OrderTicketsAtCinemaResult> validationResult = new ValidationResult<OrderTicketsAtCinemaResult>();

            switch (intOrderResult)
            {
                // Both codes share handling. If no seats were chosen and manual selection is off,
                // the single-row flag is set. Example: SeatsSelected false with
                // EnableManualSeatSelection true still returns a valid result.
                case 0:
                case 3:
                    if (objSession.SeatsSelected == false && !_seatingSettings.EnableManualSeatSelection) //Seats are not selected (auto mode) and manual seat selection is not enabled
                        validationResult.ValidationError = new OrderTicketsAtCinemaResult { UnableToAllocateAllSeatsInASingleRow = true };
                    break;

                // These codes throw dedicated exception types, so callers can catch communication
                // failures apart from plain Exception.
                case -1:
                    throw new CinemaCommsException();

                case -2:
                    throw new DBCommsException();

                case 2:
                    validationResult.ValidationError = new OrderTicketsAtCinemaResult { InsufficientTicketsRemainingForSession = true };
                    break;

                case 5:
                    throw new VssUnexpectedException();

                case -16:
                    throw new Exception("Tickets Ordered OK.  However an Error was Encountered Resolving Ticket Records returned from the Selected Cinema");
                // These codes return a flagged result object instead of throwing, leaving the
                // caller to decide how to react.
                case -31:
                    validationResult.ValidationError = new OrderTicketsAtCinemaResult { LoyaltyTicketRequiresMemberLogin = true };
                    break;
                case 130:
                    validationResult.ValidationError = new OrderTicketsAtCinemaResult { DynamicTicketUnavailableForSale = true };
                    break;
                case 41:
                    throw new Exception("Cannot order Tickets for a Session that is not available on this Sales Channel.");
                case 45:
                    throw new Exception("Cannot order Voucher Ticket with an invalid Barcode.");
                case 121:
                    throw new Exception("Tickets are not currently on sale for the selected Session.");
                // Any code not listed above, for example 1 or 4, ends here and throws with the raw
                // outcome text.
                default:
                    throw new Exception(string.Format("An unexpected exception occured while ordering tickets at Cinema. Outcome: {0}", strOutcome));
            }

            return validationResult;
        }

        /// <summary>
        /// Throws on a null or empty selection. Loyalty login and recognition problems also throw,
        /// while every other rule sets one flag and returns at once. Later checks run only when all
        /// earlier ones pass.
        /// </summary>
        public ValidationResult<AddTicketsToOrderValidationResult> ValidateAddTicketsToOrder(List<TicketData> selectedTickets, Session session, Calrevel.Connect.WebClient.Order webClientOrder, Cinema cinema, ILoyaltyMemberContext loyaltyMemberContext)
        {
            if (selectedTickets == null) throw new ArgumentNullException("selectedTickets");
            if (!selectedTickets.Any()) throw new ArgumentException("'selectedTickets' contains no elements");

            var validationResult = new ValidationResult<AddTicketsToOrderValidationResult>();

            // With no in-progress order for the user, the gift-store purchase-type check is
            // skipped entirely.
            var dbOrder = _orderRepository.GetInProgressOrder(webClientOrder.UserId);

            if (dbOrder != null)
            {
                // The tickets, concessions and deliveries are loaded first, so the purchase type
                // is computed from the order's full contents.
                _orderTicketRepository.LoadTicketsForOrder(dbOrder);
                _orderConcessionRepository.LoadConcessionsForOrder(dbOrder);
                _orderDeliveryRepository.LoadDeliveriesForOrder(dbOrder);

                var purchaseType = _orderService.GetOrderPurchaseType(dbOrder);

                // The add is rejected only when both hold: the purchase type is not All, and the
                // order already holds gift-store concessions.
                if (purchaseType != OrderPurchaseType.All && dbOrder.GiftStoreConcessions.Any())
                {
                    validationResult.ValidationError = new AddTicketsToOrderValidationResult { InvalidOrderPurchaseType = true };
                    return validationResult;
                }
            }

            var member = webClientOrder.LoyaltyMemberData;
            // Third-party member tickets here are loyalty tickets with a provider name; reward
            // tickets are picked by a separate flag, so one ticket can fall in both lists.
            var selectedThirdPartyMemberTickets = selectedTickets.Where(t => t.IsLoyaltyTicket && !string.IsNullOrEmpty(t.MMCProviderName)).ToList();
            var selectedLoyaltyRewardTickets = selectedTickets.Where(t => t.IsLoyaltyReward).ToList();
            
            // Third-party member tickets need a signed-in member unless the client setting allows
            // them without a loyalty login.
            if (!_thirdPartyMemberTicketsClientSettings.EnableThirdPartyMemberTicketsWithoutLoyaltyLogin && member == null &&
                selectedThirdPartyMemberTickets.Any())
            {
                throw new Exception("Cannot add 3rd party loyalty membership tickets to the order when loyalty member has not signed in.");
            }

            // Reward tickets always need a member, whatever the third-party setting says.
            if (selectedLoyaltyRewardTickets.Any() && member == null)
            {
                throw new Exception("Cannot order loyalty tickets without logging in with a loyalty member account.");
            }

            if (member != null)
            {
                // Fetches the member's recognitions valid for this showtime, film, format and
                // cinema as of now, sorted by category priority. The Cast throws at enumeration if
                // an element is not that TicketType.
                var loyaltyMemberRecognitions = member.GetTicketTypeListForMember(session.Showtime, DateTime.Now, cinema.LoyaltyCode, session.CinemaOperatorCode, session.ScheduledFilmId, session.FormatCode, Calrevel.Loyalty.Interpreter.LoyaltyMember.SortType.ByCategoryPriority).Cast<Calrevel.Loyalty.Interpreter.TicketType>();

                // This check must run before the quantity check below: that check reads
                // QtyAvailable on the match and relies on this one having thrown for any missing
                // match.
                if (selectedLoyaltyRewardTickets.Any(t => GetMatchingRecognitionFromTicketData(t, loyaltyMemberRecognitions) == null))
                {
                    throw new Exception("Cannot order loyalty ticket recognitions that the member has not earnt or isn't valid for this session.");
                }
                
                // Example: a recognition with QtyAvailable 2 and a selected ticket with Qty 3
                // throws.
                if (selectedLoyaltyRewardTickets.Any(t => GetMatchingRecognitionFromTicketData(t, loyaltyMemberRecognitions).QtyAvailable < t.Qty))
                {
                    throw new Exception("Cannot order more loyalty ticket recognitions tickets than the member has available.");
                }

                var balanceTypesForMember = member.BalanceList.Cast<Calrevel.Loyalty.Interpreter.BalanceType>();
                // Only reward tickets with a positive point cost count toward balances. They are
                // grouped by balance type so each balance is checked once.
                var loyaltyTicketsSelectedByBalanceType = selectedLoyaltyRewardTickets.Where(t => t.LoyaltyPointsCost > 0).GroupBy(t => t.LoyaltyBalanceTypeId);
                // int.Parse throws a FormatException if the session id is not numeric.
                var currentSessionId = int.Parse(session.SessionId);
                // Keeps order tickets from other sessions only, so tickets already in the order
                // for this session are not added to the point total.
                var currentOrderTicketsUsingLoyalty = webClientOrder.AllTickets.Where(t => t.SessionId != currentSessionId);

                // Materialised once so the lookup inside the loop does not regroup the tickets on
                // every pass.
                var ticketsBalanceTypeGroups = currentOrderTicketsUsingLoyalty.Where(t => t.IsLoyaltyRewardTicket && t.LoyaltyPointsCost > 0).GroupBy(t => t.LoyaltyBalanceTypeId).ToList();

                //For each set of loyalty tickets selected, check that the points cost doesn't exceed the balance remaining.
                foreach (var loyaltyTicketsInSelectionBalanceTypeGroup in loyaltyTicketsSelectedByBalanceType)
                {
                    var balanceTypeId = loyaltyTicketsInSelectionBalanceTypeGroup.Key;
                    // Single throws if the member has no balance of this type, or more than one.
                    var selectedBalanceType = balanceTypesForMember.Single(b => b.BalanceTypeID.Equals(balanceTypeId));
                    
                    var alreadySelectedGroup = ticketsBalanceTypeGroups.SingleOrDefault(b => b.Key.Equals(balanceTypeId));
                    // When no ticket from another session uses this balance, nothing is added.
                    // This side sums LoyaltyPointsCost per ticket without multiplying by Qty.
                    var alreadySelectedPoints = alreadySelectedGroup == null ? 0 : alreadySelectedGroup.Sum(t => t.LoyaltyPointsCost);

                    // Example: a selection with Qty 2 at 150 points gives 300, plus 100 already
                    // used, makes 400. Against PointsRemaining 350 the add fails, while a total of
                    // exactly 350 passes.
                    if ((loyaltyTicketsInSelectionBalanceTypeGroup.Sum(t => t.LoyaltyPointsCost * t.Qty) + alreadySelectedPoints) > selectedBalanceType.PointsRemaining)
                    {
                        validationResult.ValidationError = new AddTicketsToOrderValidationResult
                        {
                            InsufficientLoyaltyPoints = true
                        };
                        return validationResult;
                    }
                }
            }
            
            // Looks up one session ticket type per selected ticket, in selection order. The same
            // list feeds every helper check at the end.
            var sessionTicketTypes = selectedTickets.Select(td => _ticketDataService.GetSingleTicketTypeForSession(td.TicketType, session)).ToList();
            // Drops film-specific promotions not valid for this session; the codes left are the
            // only ones accepted.
            var validTicketTypes = _ticketDataService.ExcludeFilmSpecificPromotions(sessionTicketTypes, session).Select(tt => tt.TicketTypeCode).ToList();

            // A single ticket whose type was dropped fails the whole selection.
            if (!selectedTickets.All(td => validTicketTypes.Contains(td.TicketType)))
            {
                validationResult.ValidationError = new AddTicketsToOrderValidationResult { TicketPromotionsNotValid = true };
                return validationResult;
            }

            // Caps count only this selection's quantities, not tickets already in the order.
            // Example: with a maximum of 10, quantities 4 and 7 fail, while 4 and 6 pass.
            if (selectedTickets.Sum(t => t.Qty) > _ticketOrderLimitClientSettings.MaxTicketsPerOrder)
            {
                validationResult.ValidationError = new AddTicketsToOrderValidationResult { MaxTicketQtyPerOrderExceeded = true, MaximumNumberOfTicketsAllowed = _ticketOrderLimitClientSettings.MaxTicketsPerOrder };
                return validationResult;
            }

            // Dynamically priced tickets have their own cap, checked after the overall one.
            if (selectedTickets.Where(t => t.IsDynamicallyPriced).Sum(t => t.Qty) > _ticketOrderLimitClientSettings.MaxDynamicallyPricedTicketsPerOrder)
            {
                validationResult.ValidationError = new AddTicketsToOrderValidationResult { MaxDynamicallyPricedTicketQtyPerOrderExceeded = true, MaximumNumberOfDynamicallyPricedTicketsAllowed = _ticketOrderLimitClientSettings.MaxDynamicallyPricedTicketsPerOrder };
                return validationResult;
            }

            if (_ticketValidationClientSettings.EnabledPaymentBasedTicketValidation)
            {
                // This is a deferred query, so it is filtered once for the entry count and again
                // for the quantity sum.
                var memberCardTickets = selectedTickets.Where(t => t.IsAvailableToMemberCard);
                // Counts selected entries, not distinct ticket codes: two entries with the same
                // code count as 2.
                var ticketTypesSelected = memberCardTickets.Count();
                var qtySelected = memberCardTickets.Sum(t => t.Qty);

                if (_ticketOrderLimitClientSettings.MaxPaymentBasedTicketsPerOrder < qtySelected)
                {
                    validationResult.ValidationError = new AddTicketsToOrderValidationResult { MaxMemberCardTicketQtyExceeded = true, MaximumNumberOfMemberTicketsAllowed = _ticketOrderLimitClientSettings.MaxPaymentBasedTicketsPerOrder };
                    return validationResult;
                }

                // When the restriction is on, at most one member-card entry may be selected; the
                // reported maximum is fixed at 1.
                if (_ticketValidationClientSettings.RestrictPaymentBasedTicketTypesSelected && ticketTypesSelected > 1)
                {
                    validationResult.ValidationError = new AddTicketsToOrderValidationResult { MaxMemberCardTicketTypesExceeded = true, MaximumNumberOfMemberTicketTypesAllowed = 1 };
                    return validationResult;
                }
            }

            // The area lookup only runs when tickets for multiple areas are not allowed.
            if (!_ticketValidationClientSettings.AllowTicketsForMultipleAreas && IfTicketsSpanMultipleAreas(selectedTickets, session))
            {
                validationResult.ValidationError = new AddTicketsToOrderValidationResult { TicketsSpanMultipleAreas = true };
                return validationResult;
            }

            // This filter uses the provider name alone, without the loyalty flag that the earlier
            // third-party filter also required.
            var thirdPartyMemberTickets = selectedTickets.Where(t => !string.IsNullOrEmpty(t.MMCProviderName));
            if (thirdPartyMemberTickets.Any() && _thirdPartyMemberTicketsSettings.EnforceMemberTicketsOnSeperateOrder)
            {
                // Except compares by TicketData equality. Any selected ticket without a provider
                // name makes the mixed selection fail.
                var allOtherTickets = selectedTickets.Except(thirdPartyMemberTickets);

                if (allOtherTickets.Any())
                {
                    validationResult.ValidationError = new AddTicketsToOrderValidationResult { MemberTicketsMustBeOrderedSeperately = true };
                    return validationResult;
                }
            }

            // Each helper builds a fresh result from the session ticket types. They run in order:
            // member card, barcode, price override, then service fee, and the first invalid one is
            // returned.
            validationResult = EnforceMemberCardForThirdPartyTickets(selectedTickets, sessionTicketTypes);

            if (!validationResult.IsValid)
            {
                return validationResult;
            }

            validationResult = EnforceBarcodeForOnlineValidationVouchers(selectedTickets, sessionTicketTypes);

            if (!validationResult.IsValid)
            {
                return validationResult;
            }

            validationResult = ValidateTicketPriceOverrides(selectedTickets, sessionTicketTypes);

            if (!validationResult.IsValid)
            {
                return validationResult;
            }

            // The last helper's result is returned as is, valid or not.
            validationResult = ValidateMaxServiceFee(selectedTickets, sessionTicketTypes);
            return validationResult;
        }

        /// <summary>
        /// Reports the first selected ticket whose session type is an online-validated voucher and
        /// whose barcode is null or empty. Its ticket code goes into the error.
        /// </summary>
        private static ValidationResult<AddTicketsToOrderValidationResult> EnforceBarcodeForOnlineValidationVouchers(IEnumerable<TicketData> selectedTickets, List<SessionTicketType> sessionTicketTypes)
        {
            var validationResult = new ValidationResult<AddTicketsToOrderValidationResult>();

            var selectedTicketData = selectedTickets.FirstOrDefault(selectedTicket => sessionTicketTypes.Any(sessionTicket => selectedTicket.TicketType == sessionTicket.TicketTypeCode && (sessionTicket.IsOnlineValidatedVoucher && (string.IsNullOrEmpty(selectedTicket.VoucherBarcode)))));

            if (selectedTicketData != null)
            {
                validationResult.ValidationError = new AddTicketsToOrderValidationResult()
                {
                    BarcodeRequiredForOnlineValidationVouchers = true,
                    InvalidTicketsTypeCode = selectedTicketData.TicketType
                };
            }

            return validationResult;
        }

        /// <summary>
        /// A selected third-party member ticket needs either a card number or a card number hash.
        /// Values that are null, empty or whitespace-only count as missing.
        /// </summary>
        private static ValidationResult<AddTicketsToOrderValidationResult> EnforceMemberCardForThirdPartyTickets(
            IEnumerable<TicketData> selectedTickets, List<SessionTicketType> sessionTicketTypes)
        {
            var validationResult = new ValidationResult<AddTicketsToOrderValidationResult>();

            var selectedTicketData =
                selectedTickets.FirstOrDefault(
                    selectedTicket =>
                    sessionTicketTypes.Any(
                        sessionTicket => selectedTicket.TicketType == sessionTicket.TicketTypeCode
                                         && sessionTicket.IsThirdPartyMemberTicket
                                         && string.IsNullOrWhiteSpace(selectedTicket.MemberTicketCardNumber)
                                         && string.IsNullOrWhiteSpace(selectedTicket.MemberTicketCardNumberHash)));
            if (selectedTicketData != null)
            {
                validationResult.ValidationError = new AddTicketsToOrderValidationResult
                {
                    MemberCardRequiredForThirdPartyTickets = true,
                    InvalidTicketsTypeCode = selectedTicketData.TicketType
                };
            }

            return validationResult;
        }

        private ValidationResult<AddTicketsToOrderValidationResult> ValidateTicketPriceOverrides(
            IEnumerable<TicketData> selectedTickets, List<SessionTicketType> sessionTicketTypes)
        {
            var validationResult = new ValidationResult<AddTicketsToOrderValidationResult>();
            // With override access granted, prices are not compared at all.
            if (_allowTicketPriceOverrideBehaviour.HasAccess())
            {
                return validationResult;
            }

            // Walks session types in list order and stops at the first one matched by a selected
            // ticket with a different price. Example: session price 1200 with a ticket at 1000
            // fails, reporting ExpectedPriceInCents 1200.
            foreach (var sessionTicket in sessionTicketTypes.Where(ticket => selectedTickets.Any(t => t.TicketType == ticket.TicketTypeCode && t.TicketPriceCents != ticket.PriceInCents)))
            {
                validationResult.ValidationError = new AddTicketsToOrderValidationResult()
                {
                    TicketPriceOverrideDisallowed = true,
                    ExpectedPriceInCents = sessionTicket.PriceInCents,
                    InvalidTicketsTypeCode = sessionTicket.TicketTypeCode
                };

                return validationResult;
            }
            return validationResult;
        }

        /// <summary>
        /// Fails when a session type has a service-fee cap and a matching selected ticket's
        /// BookingFeeOverride exceeds it. A type with no cap never fails. Example: with a cap of
        /// 150, an override of 200 fails and 150 passes.
        /// </summary>
        private ValidationResult<AddTicketsToOrderValidationResult> ValidateMaxServiceFee(
            IEnumerable<TicketData> selectedTickets, List<SessionTicketType> sessionTicketTypes)
        {
            var validationResult = new ValidationResult<AddTicketsToOrderValidationResult>();

            foreach (
                var sessionTicket in
                    sessionTicketTypes.Where(
                        ticket =>
                        selectedTickets.Any(
                            t =>
                            t.TicketType == ticket.TicketTypeCode &&
                            ticket.MaxServiceFeeInCents.HasValue
                            && ticket.MaxServiceFeeInCents < t.BookingFeeOverride)))
            {
                validationResult.ValidationError = new AddTicketsToOrderValidationResult()
                {
                    MaxServiceFeeExceeded = true,
                    InvalidTicketsTypeCode = sessionTicket.TicketTypeCode
                };

                return validationResult;
            }
            return validationResult;
        }

        /// <summary>
        /// A successful code returns a valid result, and a seat-allocation error returns the
        /// UnableToAllocateSeats flag. The other listed codes throw typed exceptions.
        /// </summary>
        public ValidationResult<ReserveSeatsAtCinemaResult> ValidateReserveSeatsAtCinemaResult(int intReserveSeatsResult )
        {
            ValidationResult<ReserveSeatsAtCinemaResult> validationResult = new ValidationResult<ReserveSeatsAtCinemaResult>();

            if(intReserveSeatsResult != (int)ReserveSeatsResult.Successful)
            {
                switch(intReserveSeatsResult)
                {
                    case (int)ReserveSeatsResult.InitiationError:
                        throw new VssUnexpectedException();
                    case (int)ReserveSeatsResult.CommunicationError:
                        throw new VssInvalidParameterDataException();
                    case (int)ReserveSeatsResult.SeatAllocationError:
                        validationResult.ValidationError = new ReserveSeatsAtCinemaResult{UnableToAllocateSeats = true};
                        break;
                    // Any value not matching the handled enum members, including values outside
                    // the enum, throws a plain Exception.
                    default :
                        throw new Exception(string.Format("An unexpected exception occured while reserving seats at cinema."));
                }
            }
            return validationResult;
        }

        /// <summary>
        /// Matches on recognition ID and returns null when the member has no such recognition.
        /// </summary>
        private Calrevel.Loyalty.Interpreter.TicketType GetMatchingRecognitionFromTicketData(TicketData ticketData, IEnumerable<Calrevel.Loyalty.Interpreter.TicketType> recognitions)
        {
            return recognitions.FirstOrDefault(r => r.RecognitionID.Equals(ticketData.LoyaltyRecognitionId));
        }

        /// <summary>
        /// Gathers the area category codes of session tickets whose code appears in the selection,
        /// and returns true if more than one distinct code remains. Example: types mapping to areas
        /// X and Y give true. A single code listed under two areas also gives true.
        /// </summary>
        private bool IfTicketsSpanMultipleAreas(IEnumerable<TicketData> selectedTickets, Session session)
        {
            var selectedTicketTypes = new HashSet<string>(selectedTickets.Select(t => t.TicketType));
            var allSelectedTicketAreaCategories = _ticketDataService.GetTicketsForSession(session).Where(t => selectedTicketTypes.Contains(t.TicketTypeCode));
            return allSelectedTicketAreaCategories.Select(t => t.AreaCategoryCode).Distinct().Count() > 1;
        }
    }
}
