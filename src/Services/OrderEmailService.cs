/*
 * Sends an order's confirmation email by a route chosen from the order's purchase type, and builds
 * the print-at-home PDF for ticket bookings. Ticket bookings go through a ConfirmationEmail
 * object. That object is built for each call from many of the injected dependencies and disposed
 * when the call ends. Online shop orders first resolve a delivery method, then hand the order to
 * the online store email service and record in the order history whether the email went out.
 * Loyalty activation and renewal purchases are passed to the loyalty email service.
 */
using System;
using System.Linq;
using ceTe.DynamicPDF;
using Calrevel.Connect.Email;
using Calrevel.Connect.Configuration.Cinema;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.TranslationLoaders;
using Calrevel.Loyalty.Interpreter;
using Calrevel.PassManagement;
using Calrevel.Web;

namespace Calrevel.Connect.Services
{
	public class OrderEmailService : IOrderEmailService
	{
		private readonly ICinemaService _cinemaService;
		private readonly IOrderService _orderService;
		private readonly IOrderTicketService _orderTicketService;
		private readonly IOrderRepository _orderRepository;
		private readonly Service _passManagementService;
		private readonly PassGenerationService _passGenerationService;
		private readonly IFormattingService _formattingService;
		private readonly IConfigurationService _configurationService;
		private readonly IDatabaseConnectionIdentifiers _databaseConnectionIdentifiers;
		private readonly IDeliveryMethodRepository _deliveryMethodRepository;
		private readonly ILogger _logger;
		private readonly IOnlineStoreEmailService _giftStoreEmailService;
		private readonly IAttributeService _attributeService;
		private readonly ISessionRepository _sessionRepository;
		private readonly ILoyaltyEmailService _loyaltyEmailService;
		private readonly ILoyaltyActivationPurchaseEmailUrls _loyaltyActivationUrls;
		private readonly ILoyaltyMemberActivationService _loyaltyMemberActivationService;
		private readonly IClientApplicationIdentifiers _clientApplicationIdentifiers;
		private readonly ICinemaDisplaySettings _cinemaDisplaySettings;
        private readonly IEntityTranslationsLoader<Attribute> _attributeTranslationsLoader;
		private readonly IEntityTranslationsLoader<Cinema> _cinemaTranslationsLoader;
		private readonly IEntityTranslationsLoader<Order> _orderTranslationsLoader;
		private readonly IUserLanguageService _userLanguageService;
		private readonly IOrderPrintStreamRepository _orderPrintStreamRepository;
        private readonly ICinemaOperatorRepository _cinemaOperatorRepository;
		private readonly IClientApplicationConfigurationService _clientConfigurationService;
		private readonly IOrderTicketRepository _orderTicketRepository;
		private readonly Configuration.IPrintAtHomeSettings _printAtHomeSettings;

		public OrderEmailService(ICinemaService cinemaService, IOrderService orderService, IOrderTicketService orderTicketService, IOrderRepository orderRepository, Service passManagementService, PassGenerationService passGenerationService,
			IFormattingService formattingService, IConfigurationService configurationService, IDatabaseConnectionIdentifiers databaseConnectionIdentifiers, IDeliveryMethodRepository deliveryMethodRepository, ILogger logger,
			IOnlineStoreEmailService giftStoreEmailService, IAttributeService attributeService, ISessionRepository sessionRepository, ILoyaltyEmailService loyaltyEmailService, ILoyaltyActivationPurchaseEmailUrls loyaltyActivationUrls,
			ILoyaltyMemberActivationService loyaltyMemberActivationService, IClientApplicationIdentifiers clientApplicationIdentifiers, ICinemaDisplaySettings cinemaDisplaySettings,
			IEntityTranslationsLoader<Attribute> attributeTranslationsLoader, IEntityTranslationsLoader<Cinema> cinemaTranslationsLoader, IEntityTranslationsLoader<Order> orderTranslationsLoader,
			IUserLanguageService userLanguageService, IOrderPrintStreamRepository orderPrintStreamRepository, ICinemaOperatorRepository cinemaOperatorRepository, IClientApplicationConfigurationService clientConfigurationService,
			IOrderTicketRepository orderTicketRepository, Configuration.IPrintAtHomeSettings printAtHomeSettings)
		{
			_cinemaService = cinemaService;
			_orderService = orderService;
			_orderTicketService = orderTicketService;
			_orderRepository = orderRepository;
            _passManagementService = passManagementService;
            _passGenerationService = passGenerationService;
			_formattingService = formattingService;
			_configurationService = configurationService;
			_databaseConnectionIdentifiers = databaseConnectionIdentifiers;
			_deliveryMethodRepository = deliveryMethodRepository;
			_logger = logger;
			_giftStoreEmailService = giftStoreEmailService;
			_attributeService = attributeService;
			_sessionRepository = sessionRepository;
			_loyaltyEmailService = loyaltyEmailService;
			_loyaltyActivationUrls = loyaltyActivationUrls;
			_loyaltyMemberActivationService = loyaltyMemberActivationService;
			_clientApplicationIdentifiers = clientApplicationIdentifiers;
			_cinemaDisplaySettings = cinemaDisplaySettings;
			_attributeTranslationsLoader = attributeTranslationsLoader;
			_cinemaTranslationsLoader = cinemaTranslationsLoader;
			_orderTranslationsLoader = orderTranslationsLoader;
			_userLanguageService = userLanguageService;
			_orderPrintStreamRepository = orderPrintStreamRepository;
			_cinemaOperatorRepository = cinemaOperatorRepository;
			_clientConfigurationService = clientConfigurationService;
			_orderTicketRepository = orderTicketRepository;
			_printAtHomeSettings = printAtHomeSettings;
		}

        /// <summary>
        /// The cinema lookup runs before any email work and throws ApplicationException if no
        /// cinema matches the order's CinemaId. Only the ticket booking result reflects whether
        /// sending succeeded. The online shop path reports true because its helper returns nothing
        /// and catches its own failures. Both loyalty paths also report true. Any purchase type
        /// without a case leaves the result false.
        /// </summary>
        public bool SendConfirmationEmail(Order order, bool reprint = false)
		{
			bool emailSent = false;

			var cinema = _cinemaService.GetById(order.CinemaId);
			if (cinema == null) 
				throw new ApplicationException(String.Format("Could not find Cinema with ID \"{0}\"", order.CinemaId));

			//Determine Purchase Type
			var purchaseType = _orderService.GetOrderPurchaseType(order);
			switch (purchaseType)
			{
				case OrderPurchaseType.TicketBooking:
					// The reprint flag is passed through to the booking email as given.
					emailSent = SendBookingConfirmationEmail(order, reprint);
					break;
				case OrderPurchaseType.OnlineShopOrder:
					SendOnlineShopConfirmationEmail(order);
					emailSent = true;
					break;
				case OrderPurchaseType.LoyaltyActivationPurchase:
					var member = order.LoyaltyMember;

					string activationUrl = null;
					string homepageUrl = null;

					// When the client application does not support the feature, both URLs stay
					// null, and the create email below is still sent with null URLs.
					if (_loyaltyActivationUrls.ClientApplicationSupportsFeature)
					{
						var activationCode = _loyaltyMemberActivationService.GetActivationCode(member.MemberID, true);

						activationUrl = _loyaltyActivationUrls.GetLoyaltyActivationPageUrl(member.MemberID, activationCode);
						homepageUrl = _loyaltyActivationUrls.GetLoyaltyHomePageUrl();
					}

					// The loyalty emails go out only when the concession prices sum to something
					// other than zero. For example, an activation whose only concession costs 0
					// cents sends no email, yet the method still reports true.
					var hasIndividualProductPurchase = order.AllConcessions.Sum(c => c.PriceEachInCents) != 0;

					if (hasIndividualProductPurchase)
					{
						_loyaltyEmailService.SendCreateEmail(member, activationUrl, homepageUrl);
						_loyaltyEmailService.SendMembershipPurchaseConfirmation(order, member);
					}

					emailSent = true;

                	break;
				case OrderPurchaseType.LoyaltyRenewalPurchase:
					_loyaltyEmailService.SendMembershipRenewalConfirmation(order, order.LoyaltyMember);
					emailSent = true;
					break;
			}

			return emailSent;
		}


		/// <summary>
		/// Returns null for any order that is not a ticket booking. Otherwise it builds the PDF
		/// from a new ConfirmationEmail, which is disposed after the document is returned.
		/// </summary>
		public Document GetPrintAtHomeDocument(Order order, bool isPrimaryLang)
		{
			var cinema = _cinemaService.GetById(order.CinemaId);
			if (cinema == null)
				throw new ApplicationException(string.Format("Could not find Cinema with ID \"{0}\"", order.CinemaId));

			OrderPurchaseType purchaseType = _orderService.GetOrderPurchaseType(order);
			if (purchaseType != OrderPurchaseType.TicketBooking)
				return null;

		    using (var emailAttachmentBuilder = new ConfirmationEmail(order, _cinemaService, _configurationService,
		        _passManagementService, _passGenerationService, _formattingService, _logger, _attributeService,
		        _sessionRepository, _clientApplicationIdentifiers, _cinemaDisplaySettings, _orderTranslationsLoader,
		        _cinemaTranslationsLoader, _attributeTranslationsLoader,
                _orderTicketService, _userLanguageService, _orderPrintStreamRepository,
                _cinemaOperatorRepository, _printAtHomeSettings, _clientConfigurationService.AppId))
		    {
		        return emailAttachmentBuilder.GetPrintAtHomePdf(null, false);
		    }
		}

		/// <summary>
		/// Sends the booking email and returns whether it was sent.
		/// </summary>
		private bool SendBookingConfirmationEmail(Order order, bool reprint = false)
		{
			bool confirmationEmailSucceeded;
			using (var emailAttachmentBuilder = new ConfirmationEmail(order, _cinemaService, _configurationService, _passManagementService, _passGenerationService, _formattingService, 
                        _logger, _attributeService, _sessionRepository, _clientApplicationIdentifiers, _cinemaDisplaySettings, _orderTranslationsLoader, _cinemaTranslationsLoader, _attributeTranslationsLoader,
                        _orderTicketService, _userLanguageService, _orderPrintStreamRepository, _cinemaOperatorRepository, _printAtHomeSettings, _databaseConnectionIdentifiers.AppId))
		    {
			    // With the PerTicket print format, the email is built as a stream per ticket; any
			    // other format passes false.
			    var reprintPerTicket = (_printAtHomeSettings.BookingPrintFormat == PrintFormat.PerTicket);
			    confirmationEmailSucceeded = emailAttachmentBuilder.SendConfirmationEmail(reprint: reprint, isTicketStream: reprintPerTicket, ticketFeeDisplayMode: _configurationService.TicketFeeDisplayMode);
		    }

		    // A failed send is logged with the order's user session ID and returned as false
		    // rather than raised as an exception.
		    if (!confirmationEmailSucceeded)
			{
				_logger.LogMessage(string.Format("Warning: Booking confirmation email failed to send for order with user session id: {0}", order.UserSessionId));
			}

			return confirmationEmailSucceeded;
		}

		/// <summary>
		/// The cinema lookup sits outside the try block, so a missing cinema throws to the caller.
		/// Failures inside the try block, whether in the send or the history update, are logged and
		/// swallowed.
		/// </summary>
		private void SendOnlineShopConfirmationEmail(Order order)
		{
			var cinema = _cinemaService.GetById(order.CinemaId);
			if (cinema == null)
				throw new ApplicationException(String.Format("Could not find Cinema with ID \"{0}\"", order.CinemaId));
			try
			{
				DeliveryMethod deliveryMethod = null;

				// When the order has no delivery records, a pickup delivery method is used only if
				// no concession is shipped or delivered electronically. Otherwise the method stays
				// null, and the email is sent with no delivery method.
				if (order.OrderDelivery == null && order.Deliveries.Count == 0)
				{
					var noItemsNeedToBeShipped = order.AllConcessions.All(c => (c.IsShipped == false) && c.IsElectronicallyDelivered == false);

					if (noItemsNeedToBeShipped)
					{
						deliveryMethod = _deliveryMethodRepository.GetByCinemaId(cinema.ID).FirstOrDefault(d => d.IsPickup);
					}
				}
				else
				{
					// OrderDelivery takes precedence over the first entry in Deliveries. The
					// method is matched by code among the cinema's delivery methods and is null
					// when no code matches.
					var orderDelivery = (order.OrderDelivery ?? order.Deliveries.First());
					deliveryMethod = _deliveryMethodRepository.GetByCinemaId(cinema.ID).FirstOrDefault(d => d.Code == orderDelivery.DeliveryMethodCode);
				}

				//Send confirmation email
				var confirmationEmailSucceeded = _giftStoreEmailService.SendGiftStoreEmail(order, deliveryMethod, cinema);

				// update the histories database table with the information from this order. flag if it has been emailed to the customer's address or not
				_orderRepository.UpdateOrderHistoryEmailSent(order, confirmationEmailSucceeded);
			}
			catch (Exception ex)
			{
				// Any exception, including one from the history update after a successful send,
				// is logged as a failed email.
				_logger.LogMessage("Failed to send gift store confirmation email.");
				_logger.LogException(ex);
			}
		}
	}
}
