/*
 * Creates and updates tabs on the sales server for a cinema by turning the service's own request
 * types into proxy requests. Both paths first validate the request, then look up the cinema by ID
 * and get a per-cinema client from the factory before calling the server. Creating a tab may
 * attach a wallet card, found through the current loyalty member, who is located via the user
 * session. Updating reads the tab's current detail XML, rewrites its card elements in
 * GetCardUpdateXml and sends that XML back, so the read must succeed before any write is
 * attempted.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Services.Requests.Tabs;
using Calrevel.Connect.Services.Responses.TabService;
using Calrevel.Connect.SalesServerClient;

namespace Calrevel.Connect.Services
{
    public class TabService : ITabService
    {
        readonly IUserSessionService _userSessionService;
        readonly ILoyaltyMemberSessionRepository _loyaltyMemberSessionRepository;
        readonly ICardWalletService _cardWalletService;
        readonly IVSSClientFactory _vssClientFactory;
        readonly Calrevel.Web.Repository.IReadOnlyRepository<Calrevel.Connect.Cinema> _cinemaRepository;
 
        public TabService(IUserSessionService userSessionService, ILoyaltyMemberSessionRepository loyaltyMemberSessionRepository, ICardWalletService cardWalletService, Calrevel.Web.Repository.IReadOnlyRepository<Cinema> cinemaRepository, IVSSClientFactory vssClientFactory)
        {
            _userSessionService = userSessionService;
            _loyaltyMemberSessionRepository = loyaltyMemberSessionRepository;
            _cardWalletService = cardWalletService;
            _cinemaRepository = cinemaRepository;
            _vssClientFactory = vssClientFactory;
        }

        public CreateTabResponse CreateTab(CreateTabRequest request)
        {
            // Throws before any lookup or server call, so an invalid request never reaches the
            // sales server.
            EnsureCreateTabRequestIsValid(request);

            var createTabRequest = new visVSSProxy.Tabs.CreateTabRequest
            {
                Name = request.Name,
                Identifier = request.Identifier
            };

            // The card is looked up in the wallet of the current loyalty member, which is null
            // when there is no user session. Its payment token, masked number and expiry are then
            // copied onto the proxy request.
            if (request.HasCardAccessToken)
            {
                var card = _cardWalletService.GetLoyaltyMembersCardWalletByToken(TryGetLoyaltyMember(),request.CardAccessToken);
                createTabRequest.CardPaymentToken = _cardWalletService.GetCardPaymentToken(card.AccessToken);
                createTabRequest.CardNumber = card.MaskedCardNumber;
                createTabRequest.CardExpiry = card.CardExpiry;
            }
            var cinema = _cinemaRepository.GetById(request.CinemaId);
            var vssClient = _vssClientFactory.Create(cinema);
            var createTabResponse=vssClient.CreateTab(createTabRequest);
            // Only the duplicate-identifier flag and the tab code are passed back to the caller.
            var response = new CreateTabResponse
                {
                    ActiveTabUsingIdentifierAlreadyExists = createTabResponse.ActiveTabUsingIdentifierAlreadyExists,
                    TabCode = createTabResponse.TabCode
                };
            return response;
        }

        public UpdateTabResponse UpdateTab(UpdateTabRequest req)
        {
            EnsureUpdateTabRequestIsValid(req);

            // With nothing to change, returns an empty response without touching the cinema
            // repository or the server.
            if (!req.HasAnyFieldsToUpdate)
            {
                return new UpdateTabResponse();
            }

            var cinema = _cinemaRepository.GetById(req.CinemaId);
            var vssClient = _vssClientFactory.Create(cinema);

            var tabDetailsRequest = new visVSSProxy.Tabs.GetTabRequest(req.TabCode);
            var tabDetailsResponse = vssClient.GetTabDetail(tabDetailsRequest);
            // An empty detail XML is treated as a missing tab and throws, so no update is sent.
            if (string.IsNullOrEmpty(tabDetailsResponse.TabDetailXml))
            {
                throw new Exception(string.Format("Unable to retrieve tab details for tab '{0}' at cinema '{1}'",
                                                  req.TabCode, req.CinemaId));
            }

            Calrevel.Connect.WebClient.WalletCard card = null;
            string cardPaymentToken = null;

            // The card and its payment token are fetched only when the card is being replaced, and
            // both lookups use the new access token value.
            if (req.IsUpdatingCardOnTab)
            {
                card = _cardWalletService.GetCardByToken(req.CardAccessToken.NewValue);
                cardPaymentToken = _cardWalletService.GetCardPaymentToken(req.CardAccessToken.NewValue);
            }

            var updateTabRequest = new visVSSProxy.Tabs.UpdateTabRequest(req.TabCode)
            {
                TabDetailXml = GetCardUpdateXml(tabDetailsResponse.TabDetailXml, req.IsRemovingCardOnTab, card, cardPaymentToken)
            };

            vssClient.UpdateTabDetail(updateTabRequest);
            
            return new UpdateTabResponse();
        }

        static void EnsureCreateTabRequestIsValid(CreateTabRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            if (string.IsNullOrEmpty(request.Identifier) && string.IsNullOrEmpty(request.Name))
                throw new ArgumentException("An Identifier and/or Name must be specified to create a tab");
        }

        static void EnsureUpdateTabRequestIsValid(UpdateTabRequest req)
        {
            if (req == null)
                throw new ArgumentNullException("req");
            
            if (string.IsNullOrEmpty(req.TabCode))
                throw new ArgumentException("A Tab Code must be provided in order to update a tab");
            
            if (string.IsNullOrEmpty(req.CinemaId))
                throw new ArgumentException("A Cinema Id must be provided in order to update a tab");
        }

        /// <summary>
        /// Parses the tab detail XML, expected as a tabdetails root with a tab child, and returns
        /// the rewritten tab element. If no tab element is found, the input comes back unchanged.
        /// If there is more than one, SingleOrDefault throws. The userno element is removed, then
        /// either a deletesecurecard flag of Y or the card number, expiry and token elements are
        /// appended. Only the tab element is serialised, so the tabdetails wrapper is dropped. For
        /// example, tabdetails/tab/userno 5 with removal gives a tab holding just deletesecurecard
        /// Y.
        /// </summary>
        static string GetCardUpdateXml(string tabXml, bool deleteSecureCard, Calrevel.Connect.WebClient.WalletCard cardDetails, string cardPaymentToken)
        {
            var stringReader = new StringReader(tabXml);
            var tabXDoc = XDocument.Load(stringReader);
            var tabElement = tabXDoc.Elements("tabdetails").Elements("tab").SingleOrDefault();

            if (tabElement == null)
            {
                return tabXml;
            }

            var userNumberElement = tabElement.Elements("userno").SingleOrDefault();
            if (userNumberElement != null)
            {
                userNumberElement.Remove();
            }

            if (deleteSecureCard)
            {
                tabElement.Add(new XElement("deletesecurecard", "Y"));
            }
            else
            {
                tabElement.Add(new XElement("cardnumber", cardDetails.MaskedCardNumber));
                tabElement.Add(new XElement("cardexpiry", cardDetails.CardExpiry));
                tabElement.Add(new XElement("cardtoken", cardPaymentToken));
            }
            return tabElement.ToString();
        }

        /// <summary>
        /// Returns null when there is no user session ID, so no member lookup is made with an empty
        /// ID.
        /// </summary>
        Calrevel.Loyalty.Interpreter.LoyaltyMember TryGetLoyaltyMember()
        {
            var userSessionId = _userSessionService.GetUserSessionId();
            return string.IsNullOrEmpty(userSessionId) ? null : _loyaltyMemberSessionRepository.GetLoyaltyMemberFromUserSessionId(userSessionId, null);
        }


    }
}
