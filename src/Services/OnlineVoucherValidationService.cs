/*
 * Checks a voucher against a session by calling the sales server for the session's cinema and
 * translating its answer into a local result. The request must name a cinema that owns the session
 * and allows online validation; otherwise an ArgumentException is thrown before any client is
 * created. Any failure while building or sending the remote request, including parsing the session
 * ID, is reported as ValidationFailed rather than thrown.
 */
namespace Calrevel.Connect.Services
{
    using System;
    using Calrevel.Connect.SalesServerClient;
    using Calrevel.Connect.Services.Requests.OnlineVoucherValidation;
    using Calrevel.Connect.Services.Responses.OnlineVoucherValidation;

    public class OnlineVoucherValidationService : IOnlineVoucherValidationService
    {
        private readonly IVSSClientFactory _vssClientFactory;

        public OnlineVoucherValidationService(IVSSClientFactory vssClientFactory)
        {
            _vssClientFactory = vssClientFactory;
        }

        public ValidateOnlineVoucherResult ValidateVoucherForSession(ValidateOnlineVoucherRequest request)
        {
            Cinema cinema = request.Cinema;
            Session session = request.Session;

            // The client is chosen by cinema, so a mismatch would send this session's ID to a
            // different cinema's server.
            if (cinema.ID != session.CinemaId)
            {
                throw new ArgumentException("Cinema Id must match the Session's CinemaId.");
            }

            if (!cinema.AllowOnlineVoucherValidation)
            {
                throw new ArgumentException(string.Format("Online Voucher Validation is disabled for this cinema (CinemaId: {0}).", cinema.ID));
            }

            var client = _vssClientFactory.Create(cinema);

            var response = new visVSSProxy.Vouchers.ValidateOnlineVoucherResponse();
            try
            {
                // int.Parse sits inside the try, so a non-numeric session ID ends up as
                // ValidationFailed instead of escaping as a FormatException.
                var visVVSRequest = new visVSSProxy.Vouchers.ValidateOnlineVoucherRequest
                                        {
                                            VoucherBarcode = request.VoucherBarcode,
                                            SessionId = int.Parse(session.SessionId),
                                            ValidateIndividually = request.ValidateIndividually,
                                            VoucherPin = request.VoucherPin,
                                            AreaCategoryCode = request.AreaCategoryCode,
                                            TempTransactionId = request.TempTransactionId,
                                            ValidateAgainstSeatReservation = request.ValidateAgainstSeatReservation,
                                            VoucherTicketQuantity = request.VoucherTicketQuantity,
                                            CustomerLanguageTag = request.CustomerLanguageTag
                                        };

                response = client.ValidateOnlineVoucher(visVVSRequest);
            }
            catch (Exception)
            {
                // Only ValidationFailed is set; every other field keeps its default, so callers
                // must check it before reading the rest.
                return new ValidateOnlineVoucherResult { ValidationFailed = true };
            }

            // IsInvalidBarcode inverts the server's IsValidBarcode; the remaining fields are
            // copied across unchanged.
            return new ValidateOnlineVoucherResult
                       {
                           IsInvalidBarcode = !response.IsValidBarcode,
                           TicketTypeCode = response.TicketTypeCode,
                           VoucherRequiresPIN = response.VoucherRequiresPIN,
                           PIN = response.PIN,
                           SystemErrorMessage = response.SystemErrorMessage,
                           UserFriendlyErrorMessage = response.UserFriendlyErrorMessage,
                           NumberOfRedemptionsRemaining = response.NumberOfRedemptionsRemaining,
                           IsRestrictedToOneUsePerOrder = response.IsRestrictedToOneUsePerOrder,
                           IsNumberOfRedemptionsRemainingExceeded = response.IsNumberOfRedemptionsRemainingExceeded
                       };
        }
    }
}
