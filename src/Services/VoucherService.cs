/*
 * Turns a voucher barcode into a ticket that can be added to an order for a session, and later
 * turns that ticket into booking data. TryGetTicketTypeForVoucher resolves the barcode in one of
 * two ways. If the cinema allows it, an online validation service checks the barcode. Otherwise a
 * local barcode lookup is used. Either way it then loads the session ticket type and copies its
 * fields into a VoucherTicket. Both paths then pass the same checks on sales channel,
 * complimentary tickets and loyalty login. A valid result carries the VoucherTicket, which
 * GetTicketDataFromVoucherTicket converts into a single-quantity TicketData.
 */
using System;
using System.Globalization;
using System.Linq;
using Calrevel.Connect.Repositories;
using Calrevel.Web.Language;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Services.Requests.OnlineVoucherValidation;
using Calrevel.Connect.WebClient;
using Calrevel.Web;
using Calrevel.Connect.Exceptions;

namespace Calrevel.Connect.Services
{
    /// <summary>
    /// Holds no state beyond the injected readonly services, so each call works only from its
    /// arguments and what those services return.
    /// </summary>
    public class VoucherService : IVoucherService
    {
        private readonly IOnlineVoucherValidationService _onlineVoucherValidationService;
        private readonly IConfigurationService _configurationService;
		/// <summary>
		/// Supplies ClientClass, which must appear among a ticket type's SalesChannels for the
		/// voucher to be accepted.
		/// </summary>
		private readonly IClientApplicationConfigurationService _clientApplicationConfigurationService;
        private readonly ITicketTypeBarcodeRepository _ticketTypeBarcodeRepository;
        private readonly ITicketDataService _ticketDataService;
        /// <summary>
        /// Used only on the online path, to load the order's tickets before its sessions and
        /// tickets are inspected.
        /// </summary>
        private readonly IOrderTicketRepository _orderTicketRepository;
        private readonly ILogger _logger;
        private readonly IUserLanguageService _userLanguageService;

        public VoucherService(
            IOnlineVoucherValidationService onlineVoucherValidationService,
            IConfigurationService configurationService,
			IClientApplicationConfigurationService clientApplicationConfigurationService,
            ITicketTypeBarcodeRepository ticketTypeBarcodeRepository,
            ITicketDataService ticketDataService,
            IOrderTicketRepository orderTicketRepository,
            ILogger logger, 
            IUserLanguageService userLanguageService)
        {
            _onlineVoucherValidationService = onlineVoucherValidationService;
            _configurationService = configurationService;
			_clientApplicationConfigurationService = clientApplicationConfigurationService;
            _ticketTypeBarcodeRepository = ticketTypeBarcodeRepository;
            _ticketDataService = ticketDataService;
            _orderTicketRepository = orderTicketRepository;
            _logger = logger;
            _userLanguageService = userLanguageService;
        }

        /// <summary>
        /// Returns a VoucherTicketTypeResult whose VoucherTicket is set only on success; each
        /// rejection returns early with IsVoucherValidForTicketType false and one flag in the
        /// validation error. Bad arguments throw. A members-only ticket with loyalty integration
        /// off also throws, instead of returning a result.
        /// </summary>
        public VoucherTicketTypeResult TryGetTicketTypeForVoucher(
            string voucherBarcode, 
            Cinema cinema, 
            Session session,
            Order order)
        {
            // A null or empty barcode, a null cinema or a null order throws before any service is
            // called; session is not checked here.
            if (voucherBarcode == null) throw new ArgumentNullException("voucherBarcode");
            if (voucherBarcode == "") throw new ArgumentException("Parameter 'voucherBarcode' cannot be empty.");
            if (cinema == null) throw new ArgumentNullException("cinema");
            if (order == null) throw new ArgumentNullException("order");

            // Shared by every exit: its ValidationError stays unset on success and holds exactly
            // one rejection flag otherwise.
            ValidationResult<VoucherBarcodeValidationResult> validationResult =
                new ValidationResult<VoucherBarcodeValidationResult>();
            VoucherTicket voucherTicket = new VoucherTicket();
            // Assigned by whichever branch runs, then read by the common checks after the if/else.
            SessionTicketType sessionTicketType;

            // Cinemas that allow it validate the barcode with the online service; others look it
            // up through the local barcode repository.
            if (cinema.AllowOnlineVoucherValidation)
            {
                var userLanguageContext = _userLanguageService.GetUserLanguageContext();

                // Asks for this barcode to be validated on its own, tied to the order's temporary
                // transaction id and tagged with the customer's language.
                ValidateOnlineVoucherRequest request = new ValidateOnlineVoucherRequest(voucherBarcode, session, cinema)
                {
                    ValidateIndividually = true,
                    TempTransactionId = order.TempTransactionId,
                    CustomerLanguageTag = userLanguageContext.UserLanguageTag
                };

                // Must run before order.Sessions and order.AllTickets are read below.
                _orderTicketRepository.LoadTicketsForOrder(order);

                // SessionId is a string while order sessions have integer ids, so it is parsed:
                // "1042" matches the order session with Id 1042, and a non-numeric id throws
                // FormatException.
                var sessionOrder = order.Sessions.FirstOrDefault(os => os.Id == Int32.Parse(session.SessionId));

                // The seat reservation check is requested only when every seat for this session is
                // selected but none is ordered yet; with no matching order session the flag stays
                // false.
                if (sessionOrder != null && sessionOrder.HasSelectedAllSeats && !sessionOrder.HasOrderedAnySeats)
                {
                    request.ValidateAgainstSeatReservation = true;
                }

                var validateOnlineVoucherResult = _onlineVoucherValidationService.ValidateVoucherForSession(request);

                // An unrecognised barcode and a failed validation are both reported as an invalid
                // barcode; the system message is only traced, while the user-friendly message is
                // passed on.
                if (validateOnlineVoucherResult.IsInvalidBarcode || validateOnlineVoucherResult.ValidationFailed)
                {
                    _logger.LogTrace(GetType().Name, "TryGetTicketTypeForVoucher",
                        String.Format("Voucher validation error: {0}", validateOnlineVoucherResult.SystemErrorMessage));

                    validationResult.ValidationError = new VoucherBarcodeValidationResult
                    {
                        IsInvalidBarcode = true,
                        UserFriendlyErrorMessage = validateOnlineVoucherResult.UserFriendlyErrorMessage
                    };
                    return new VoucherTicketTypeResult
                    {
                        IsVoucherValidForTicketType = false,
                        VoucherBarcodeValidationResult = validationResult
                    };
                }

                // A barcode already on a ticket in this order is rejected, but only after the
                // online check has run; the local path below makes no such check.
                if (BarcodeAlreadyExistsInOrder(order, voucherBarcode))
                {
                    validationResult.ValidationError = new VoucherBarcodeValidationResult
                    {
                        BarcodeAlreadyExistsInOrder = true,
                    };
                    return new VoucherTicketTypeResult
                    {
                        IsVoucherValidForTicketType = false,
                        VoucherBarcodeValidationResult = validationResult
                    };
                }

                // The code returned by the online service picks the ticket type for this session;
                // its fields are copied into the voucher ticket before the online details are
                // added.
                sessionTicketType = _ticketDataService.GetSingleTicketTypeForSession(
                    validateOnlineVoucherResult.TicketTypeCode, session, false, null);

                MapSessionTicketTypeToVoucherTicket(sessionTicketType, voucherTicket);
                voucherTicket.Barcode = voucherBarcode;
                // The PIN, the PIN requirement and the remaining redemptions come only from the
                // online result; the local path leaves them at their defaults.
                voucherTicket.RequiresPIN = validateOnlineVoucherResult.VoucherRequiresPIN;
                voucherTicket.PIN = validateOnlineVoucherResult.PIN;
                voucherTicket.NumberOfRemainingRedemptions = validateOnlineVoucherResult.NumberOfRedemptionsRemaining;
            }
            else
            {
                // Local path: the barcode must map to a ticket type for this cinema.
                TicketTypeBarcode ticketTypeBarcode;

                try
                {
                    ticketTypeBarcode = _ticketTypeBarcodeRepository.GetFromBarcode(voucherBarcode, cinema);
                }

                catch (NoRowFoundException)
                {
                    // A missing row means an unknown barcode; any other exception from the
                    // repository propagates.
                    validationResult.ValidationError = new VoucherBarcodeValidationResult { IsInvalidBarcode = true };
                    return new VoucherTicketTypeResult
                    {
                        IsVoucherValidForTicketType = false,
                        VoucherBarcodeValidationResult = validationResult
                    };
                }

                sessionTicketType = _ticketDataService.GetSingleTicketTypeForSession(
                    ticketTypeBarcode.TicketTypeCode, session, false, null);

                MapSessionTicketTypeToVoucherTicket(sessionTicketType, voucherTicket);
                voucherTicket.Barcode = voucherBarcode;
            }

            // From here both paths run the same checks. The calling client's class must be one of
            // the ticket type's sales channels.
            if (!(sessionTicketType.SalesChannels.Contains(_clientApplicationConfigurationService.ClientClass)))
            {
                validationResult.ValidationError = new VoucherBarcodeValidationResult
                {
                    IsNotAvailableForSalesChannel = true
                };
                return new VoucherTicketTypeResult
                {
                    IsVoucherValidForTicketType = false,
                    VoucherBarcodeValidationResult = validationResult
                };
            }

            // Complimentary ticket types are refused for sessions that do not allow complimentary
            // tickets.
            if (!session.AllowComplimentaryTickets && sessionTicketType.IsComplimentaryTicket)
            {
                validationResult.ValidationError = new VoucherBarcodeValidationResult
                {
                    ComplimentaryTicketIsInvalidForSession = true
                };

                return new VoucherTicketTypeResult
                {
                    IsVoucherValidForTicketType = false,
                    VoucherBarcodeValidationResult = validationResult
                };
            }

            // A members-only ticket type without a loyalty login is returned as a rejection when
            // loyalty integration is on, and throws when it is off.
            if (sessionTicketType.IsAvailableForLoyaltyMembersOnly && !order.HasLoggedInAsLoyaltyMember)
            {
                if (_configurationService.HasLoyaltyIntegration)
                {
                    validationResult.ValidationError = new VoucherBarcodeValidationResult
                    {
                        LoyaltyTicketRequiresMemberLogin = true
                    };
                    return new VoucherTicketTypeResult
                    {
                        IsVoucherValidForTicketType = false,
                        VoucherBarcodeValidationResult = validationResult
                    };
                }
                else
                {
                    // Shouldn't ever get here, normally the client application should ignore/throw out loyalty tickets if the loyalty integration is disabled!!
                    throw new Exception("Cannot add loyalty voucher ticket when loyalty integration is disabled.");
                }
            }

            // Reached only when every check passed, so the validation result carries no error.
            return new VoucherTicketTypeResult
                       {
                           IsVoucherValidForTicketType = true,
                           VoucherBarcodeValidationResult = validationResult,
                           VoucherTicket = voucherTicket
                       };
        }

        /// <summary>
        /// Copies the code, price, loyalty flag and area category sequence. The sequence is stored
        /// as an invariant-culture string so that GetTicketDataFromVoucherTicket can parse it back:
        /// 2 becomes "2" and then 2 again.
        /// </summary>
        private static void MapSessionTicketTypeToVoucherTicket(SessionTicketType sessionTicketType, VoucherTicket voucherTicket)
        {
            voucherTicket.TicketTypeCode = sessionTicketType.TicketTypeCode;
            voucherTicket.TicketAreaCategorySequenceNumber =
                sessionTicketType.AreaCategorySequence.ToString(CultureInfo.InvariantCulture);
            voucherTicket.IsLoyaltyTicket = sessionTicketType.IsAvailableForLoyaltyMembersOnly;
            voucherTicket.TicketPriceInCents = sessionTicketType.PriceInCents;
        }

        /// <summary>
        /// Builds booking data for one ticket from a voucher ticket, with quantity fixed at 1 and
        /// seat allocation taken from the session.
        /// </summary>
        public TicketData GetTicketDataFromVoucherTicket(VoucherTicket voucherTicket, Session session)
        {
            return new TicketData
                {
                    TicketType = voucherTicket.TicketTypeCode,
                    Qty = 1,
                    VoucherBarcode = voucherTicket.Barcode,
					VoucherPIN = voucherTicket.PIN,
                    IsLoyaltyTicket = voucherTicket.IsLoyaltyTicket,
                    TicketPriceCents = voucherTicket.TicketPriceInCents,
                    AreaCategorySequenceNumber = Int32.Parse(voucherTicket.TicketAreaCategorySequenceNumber),
                    IsSeatAllocationOn = session.IsAllocatedSeating,
					TotalTicketFeeInCents = voucherTicket.TotalTicketFeePerTicketAmountInCents
                };
        }

        /// <summary>
        /// An order whose AllTickets is null has no duplicates; otherwise a match needs exact,
        /// case-sensitive equality with a ticket's VoucherBarcode.
        /// </summary>
        private static bool BarcodeAlreadyExistsInOrder(Order order, string barcode)
        {
            if (order.AllTickets == null)
            {
                return false;
            }

            return order.AllTickets.Any(t => t.VoucherBarcode == barcode);
        }
    }

    /// <summary>
    /// IsVoucherValidForTicketType tells which member to read: the validation error when false, the
    /// voucher ticket when true.
    /// </summary>
    public class VoucherTicketTypeResult
    {
        public bool IsVoucherValidForTicketType { get; set; }
        public ValidationResult<VoucherBarcodeValidationResult> VoucherBarcodeValidationResult { get; set; }
        public VoucherTicket VoucherTicket { get; set; }
    }

    /// <summary>
    /// Reasons for rejecting a voucher; TryGetTicketTypeForVoucher sets one flag per rejection, and
    /// adds UserFriendlyErrorMessage only for online validation failures.
    /// </summary>
    public class VoucherBarcodeValidationResult
    {
        public bool BarcodeAlreadyExistsInOrder { get; set; }
        public bool IsInvalidBarcode { get; set; }
        public bool VoucherRequiresPIN { get; set; }
        public bool IsNotAvailableForSalesChannel { get; set; }
        public bool ComplimentaryTicketIsInvalidForSession { get; set; }
        public bool LoyaltyTicketRequiresMemberLogin { get; set; }
        public string PIN { get; set; }
        public string UserFriendlyErrorMessage { get; set; }
    }
}
