/*
 * Fetches the live seat allocation for a session from the cinema's sales server and parses it into
 * a theatre model. The request must carry a Cinema and a Session, and the cinema decides which
 * client the factory creates. The request is mapped with AutoMapper into a layout data request.
 * The response's seat data, area summary and differential flag then drive the parser.
 */
using System;
using AutoMapper;
using Calrevel.Connect.SalesServerClient;
using Calrevel.Connect.Services.Requests.SessionSeatLayout;
using Calrevel.Connect.Services.Responses.SessionSeatLayout;
using Calrevel.SalesServer.Client.Seating;
using visVSSProxy;
using visVSSProxy.Requests;

namespace Calrevel.Connect.Services
{
    public class SessionSeatService : ISessionSeatService
    {
        private readonly IVSSClientFactory _vssClientFactory;

        public SessionSeatService(IVSSClientFactory vssClientFactory)
        {
            _vssClientFactory = vssClientFactory;
        }

        public GetSessionSeatLayoutResponse GetSessionSeatLayout(GetSessionSeatLayoutRequest request)
        {
            ValidateRequest(request);

            IVSSClient client = _vssClientFactory.Create(request.Cinema);

            // SessionId is assigned after mapping, so it always comes from request.Session.
            var allocatedSeatsDataRequest = Mapper.Map<GetLayoutDataRequest>(request);
            allocatedSeatsDataRequest.SessionId = request.Session.SessionId;

            GetLayoutDataResponse response = client.GetAllocatedSeats(allocatedSeatsDataRequest);

            // The include flags come from the mapped request rather than the response, matching
            // what was asked of the server.
            var settings = new SalesServerSeatLayoutParserSettings(response.SeatData, response.AreaSummary, allocatedSeatsDataRequest.IncludeSeatNumbers, allocatedSeatsDataRequest.IncludePriority, response.IsDataDiferential);
            var parser = new SalesServerSeatLayoutParser(settings);
            var theatre = parser.LoadSeatingLayout();

            return GetSessionSeatLayoutResponse.Success(theatre);
        }

        private void ValidateRequest(GetSessionSeatLayoutRequest request)
        {
            if(request.Cinema == null)
            {
                throw new ArgumentException("Cinema");
            }

            if(request.Session == null)
            {
                throw new ArgumentException("Session");
            }
        }
    }
}
