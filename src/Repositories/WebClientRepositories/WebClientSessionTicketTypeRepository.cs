/*
 * Looks up the ticket type sold for a given session at a cinema, first resolving the session and
 * then asking the domain ticket repository for the type within it.
 */
using System.IO;
using Calrevel.Connect.WebClient;
using Calrevel.Connect.WebClient.Interfaces;
using Calrevel.Web.Extensions;

namespace Calrevel.Connect.Repositories.WebClientRepositories
{
    public class WebClientSessionTicketTypeRepository : IWebClientSessionTicketTypeRepository
    {
        private readonly ITicketRepository _domainTicketRepository;
        private readonly ISessionRepository _sessionRepository;

        public WebClientSessionTicketTypeRepository(
            ITicketRepository domainTicketRepository, 
            ISessionRepository sessionRepository)
        {
            _domainTicketRepository = domainTicketRepository;
            _sessionRepository = sessionRepository;
        }

        public IWebClientSessionTicketType GetTicketType(string cinemaId, string sessionId, string ticketTypeCode)
        {
            var session = _sessionRepository.GetSessionForCinema(sessionId, cinemaId);
            // Either lookup failing throws InvalidDataException naming the identifiers involved,
            // so a null is never returned to the caller.
            if (session == null)
            {
                throw new InvalidDataException(
                    string.Format("Session {0} at cinema {1} is not found", sessionId, cinemaId));
            }

            // The ticket type is resolved against the session object found above, not the raw
            // session id.
            var sessionTicketType = _domainTicketRepository.GetSingleTicketTypeForSession(ticketTypeCode, session);
            if (sessionTicketType == null)
            {
                throw new InvalidDataException(
                    string.Format("TicketType {0} for session {1} at cinema {2} is not found", ticketTypeCode, sessionId, cinemaId));
            }

            return sessionTicketType;
        }
    }
}
