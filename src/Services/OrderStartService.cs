/*
 * Gives a web client order a temporary transaction id from the sales server of its cinema. If the
 * order already has one, it is left alone. Otherwise a client is created for the cinema, Register
 * is called with the client class, then TransNew, and TransNew's temporary id is stored on the
 * order.
 */
using Calrevel.Connect.SalesServerClient;
using Calrevel.Connect.WebClient;
using Calrevel.Web;
using Calrevel.Web.Repository;
using visVSSProxy.Requests;

namespace Calrevel.Connect.Services
{
    public class OrderStartService : IOrderStartService
    {
        private readonly IVSSClientFactory _vssClientFactory;
        private readonly IReadOnlyRepository<Cinema> _cinemaRepository;
        private readonly ILogger _logger;
        private readonly IClientApplicationIdentifiers _clientApplicationIdentifiers;

        public OrderStartService(IVSSClientFactory vssClientFactory, IReadOnlyRepository<Cinema> cinemaRepository,
            ILogger logger, IClientApplicationIdentifiers clientApplicationIdentifiers)
        {
            _vssClientFactory = vssClientFactory;
            _cinemaRepository = cinemaRepository;
            _logger = logger;
            _clientApplicationIdentifiers = clientApplicationIdentifiers;
        }

        public void GenerateNewTransactionIdForOrder(Calrevel.Connect.WebClient.Order webClientOrder)
        {
            if (webClientOrder == null)
            {
                throw new System.ArgumentNullException("webClientOrder");
            }
            // An existing temporary id returns early, so once an id is set, later calls request no
            // other.
            if (!string.IsNullOrWhiteSpace(webClientOrder.TransIdTemp))
            {
                return;
            }

            var cinema = _cinemaRepository.GetById(webClientOrder.CinemaID);
            var vssClient = _vssClientFactory.Create(cinema);

            var registerResponse = vssClient.Register(new RegisterRequest {ClientType = _clientApplicationIdentifiers.ClientClass});

            // A call counts as failed when it did not succeed or its return code is anything other
            // than "0". A failure is logged and the method returns without an exception, leaving
            // the order's temporary id unset.
            if (!registerResponse.Succeeded || registerResponse.ReturnCode != "0")
            {
                _logger.LogMessage(string.Format("Register failed for cinema {0}. Check VSS logs for more detail.", cinema.ID));
                return;
            }

            var transNewResponse = vssClient.TransNew();

            if (!transNewResponse.Succeeded || transNewResponse.ReturnCode != "0")
            {
                _logger.LogMessage(string.Format("TransNew failed for cinema {0}. Check VSS logs for more detail.", cinema.ID));
                return;
            }

            webClientOrder.SetTempTransId(transNewResponse.TempTransactionId);
        }
    }
}
