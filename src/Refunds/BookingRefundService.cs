/*
 * Refunds a booking at the cinema and records the refund transaction only when that succeeds.
 * RefundBooking loads the order history with its tickets and concessions, prepares payment data,
 * calls the cinema refund service, and reports the outcome through flags on RefundBookingResponse.
 * Each failure path returns before anything is recorded.
 */
using System;
using Calrevel.Web;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.WebClient;

namespace Calrevel.Connect.Refunds
{
    public class BookingRefundService : IBookingRefundService
    {
        private readonly ICinemaBookingRefundService _cinemaBookingRefundService;
        private readonly IRecordTransactionRefundService _recordTransactionRefundService;
        private readonly IOrderRepository _orderRepository;
        private readonly IOrderTicketRepository _orderTicketRepository;
        private readonly IOrderConcessionRepository _orderConcessionRepository;
        private readonly IClientApplicationIdentifiers _clientApplicationIdentifiers;

        public BookingRefundService(ICinemaBookingRefundService cinemaBookingRefundService,
            IRecordTransactionRefundService recordTransactionRefundService,
            IOrderRepository orderRepository,
            IOrderTicketRepository orderTicketRepository,
            IOrderConcessionRepository orderConcessionRepository,
            IClientApplicationIdentifiers clientApplicationIdentifiers)
        {
            _cinemaBookingRefundService = cinemaBookingRefundService;
            _recordTransactionRefundService = recordTransactionRefundService;
            _orderRepository = orderRepository;
            _orderTicketRepository = orderTicketRepository;
            _orderConcessionRepository = orderConcessionRepository;
            _clientApplicationIdentifiers = clientApplicationIdentifiers;
        }

        public RefundBookingResponse RefundBooking(RefundBookingRequest request)
        {
            var response = new RefundBookingResponse();
            var booking = _orderRepository.GetOrderHistory(request.CinemaId, request.BookingNumber);
            if (booking == null)
            {
                response.BookingDoesNotExist = true;
                return response;
            }
            // Tickets and concessions are loaded onto the booking before the cinema refund call,
            // which receives that booking.
            _orderTicketRepository.LoadTicketsForOrder(booking);
            _orderConcessionRepository.LoadConcessionsForOrder(booking);

            var paymentDetailsNotProvided = request.PaymentInfo == null;

            // Without PaymentInfo, payment data is built holding only the refund amount. The
            // paymentDetailsNotProvided flag tells the cinema refund service which case applies.
            var paymentInfo = paymentDetailsNotProvided
                ? new PaymentData() { PaymentValueinCents = request.RefundAmount }
                : request.PaymentInfo;

            // The workstation name is stamped on the payment data in both cases, so it reaches
            // both the cinema refund and the recorded refund.
            paymentInfo.PaymentWSCode = _clientApplicationIdentifiers.WorkstationName;
            var refundResponse =_cinemaBookingRefundService.RefundBookingAtCinema(request, booking, paymentDetailsNotProvided, 
                paymentInfo);

            // RefundBookingFailed is tested before InvalidRequestData, so when both are set only
            // RefundBookingFailed is reported.
            if (refundResponse.RefundBookingFailed)
            {
                response.RefundBookingFailed = true;
                return response;
            }

            if (refundResponse.InvalidRequestData)
            {
                response.InvalidRequestData = true;
                return response;
            }

            // The recorded refund reuses the payment data sent to the cinema. UserId and Comment
            // are set to empty strings, and Tickets and Concessions are left unset.
            _recordTransactionRefundService.RecordRefund(new RecordRefundRequest()
            {
                Booking = booking,
                AmountRefunded = (int)request.RefundAmount,
                Paydata = paymentInfo,
                HasRefundedBookingFee = request.RefundBookingFee,
                HasRefundedInventory = request.RefundConcessions,
                UserId = String.Empty,
                PriorDayRefund = request.IsPriorDayRefund,
                Reason = request.RefundReason,
                Comment = String.Empty
            });

            // Succeeded is set only after the refund has been recorded.
            response.Succeeded = true;
            return response;
        }
    }
}
