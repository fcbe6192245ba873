/*
 * Loads a screen's stored seat plan and turns its serialized layout into a theatre model.
 * GetScreenSeatLayout validates the request and takes the cinema's plans for the requested screen
 * number. It picks the first plan after ordering by IsDefaultLayout and returns NotFound when none
 * match. Otherwise the plan's SeatLayoutData is split into row and seat descriptions and parsed by
 * the sales-server seat layout parser.
 */
using System;
using System.Linq;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Services.Requests.ScreenSeatLayout;
using Calrevel.Connect.Services.Responses.ScreenSeatLayout;
using Calrevel.SalesServer.Client.Seating;

namespace Calrevel.Connect.Services
{
    public class ScreenSeatLayoutService : IScreenSeatLayoutService
    {
        private readonly ISeatPlanRepository _seatPlanRepository;

        public ScreenSeatLayoutService(ISeatPlanRepository seatPlanRepository)
        {
            _seatPlanRepository = seatPlanRepository;
        }

        public GetScreenSeatLayoutResponse GetScreenSeatLayout(GetScreenSeatLayoutRequest request)
        {
            ValidateRequest(request);

            var seatPlan = _seatPlanRepository.GetSeatPlansForCinema(request.CinemaId)
                                              .Where(p => p.ScreenNumber == request.ScreenId)
                                              .OrderBy(p => p.IsDefaultLayout)
                                              .FirstOrDefault();

            if (seatPlan == null)
            {
                return GetScreenSeatLayoutResponse.NotFound();
            }

            var theatre = ParseSeatLayoutData(seatPlan.SeatLayoutData);

            return GetScreenSeatLayoutResponse.Success(theatre);
        }

        private void ValidateRequest(GetScreenSeatLayoutRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // Only 0 is rejected for ScreenId; negative numbers pass this check.
            if (request.ScreenId == 0)
            {
                throw new ArgumentException("ScreenId");
            }

            if (string.IsNullOrWhiteSpace(request.CinemaId))
            {
                throw new ArgumentException("CinemaId");
            }
        }

        private visSeatingData.Theatre ParseSeatLayoutData(string data)
        {
            // Expects a decimal row-data length, a separator, that many characters of row
            // descriptions, one more separator, then the seat descriptions; '^~^' separators are
            // first turned into '|'. For example, '5|ABCDE|XYZ' gives length 5, rows 'ABCDE' and
            // seats 'XYZ'. A non-numeric length makes int.Parse throw, and data with no separator
            // leaves parts[1] out of range.
            data = data.Replace("^~^", "|");
            string[] parts = data.Split(new[] { '|' }, 2);
            int rowDataLength = int.Parse(parts[0]);
            string allData = parts[1];
            string rowDescriptions = allData.Substring(0, rowDataLength);
            string seatDescriptions = allData.Substring(rowDataLength + 1);


            // The three flags sit in the positions where SessionSeatService passes
            // IncludeSeatNumbers, IncludePriority and IsDataDiferential.
            var settings = new SalesServerSeatLayoutParserSettings(rowDescriptions, seatDescriptions, true, true, false);
            var parser = new SalesServerSeatLayoutParser(settings);
            return parser.LoadSeatingLayout();
        }
    }
}
