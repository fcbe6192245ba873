// Stand-in for the maker's seat-plan libraries (visSeatingData: the theatre layout;
// Calrevel.SalesServer.Client.Seating: the parser of the sales server's seat data).
//
// Seat data format read by SalesServerSeatLayoutParser:
//   area summary: areas separated by ';', each "<area number>,<area category code>,<description>"
//   seat data:    rows separated by ';', each "<area number>,<row name>,<seat>,<seat>,..."
//   seat:         "_" for a gap, otherwise a status letter (E empty, S sold, R reserved, B broken,
//                 H house special), then the seat number when seat numbers are included, then
//                 "/<priority>" when priority is included. Example row: "1,A,E1/0,E2/0,_,S3/0".
using System;
using System.Collections.Generic;
using System.Linq;
using visSeatingData;

namespace visSeatingData
{
    public enum SeatStatus
    {
        Empty,
        Sold,
        Reserved,
        Broken,
        House
    }

    public class Theatre
    {
        public List<Area> Areas { get; } = new List<Area>();

        /// <summary>
        /// True when the seat data held only the seats that changed.
        /// </summary>
        public bool IsDifferential { get; set; }
    }

    public class Area
    {
        public int Number { get; set; }
        public string AreaCategoryCode { get; set; }
        public string Description { get; set; }
        public List<Row> Rows { get; } = new List<Row>();
    }

    public class Row
    {
        public string Name { get; set; }
        public List<Seat> Seats { get; } = new List<Seat>();
    }

    public class Seat
    {
        /// <summary>
        /// Position in the row, gaps counted.
        /// </summary>
        public int Column { get; set; }
        public string Number { get; set; }
        public SeatStatus Status { get; set; }
        public int Priority { get; set; }
    }
}

namespace Calrevel.SalesServer.Client.Seating
{
    public class SalesServerSeatLayoutParserSettings
    {
        public SalesServerSeatLayoutParserSettings(string seatData, string areaSummary, bool includeSeatNumbers, bool includePriority, bool isDifferential)
        {
            SeatData = seatData;
            AreaSummary = areaSummary;
            IncludeSeatNumbers = includeSeatNumbers;
            IncludePriority = includePriority;
            IsDifferential = isDifferential;
        }

        public string SeatData { get; }
        public string AreaSummary { get; }
        public bool IncludeSeatNumbers { get; }
        public bool IncludePriority { get; }
        public bool IsDifferential { get; }
    }

    public class SalesServerSeatLayoutParser
    {
        internal const string StatusLetters = "ESRBH";

        private readonly SalesServerSeatLayoutParserSettings _settings;

        public SalesServerSeatLayoutParser(SalesServerSeatLayoutParserSettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException("settings");
        }

        /// <summary>
        /// Malformed data throws FormatException.
        /// </summary>
        public Theatre LoadSeatingLayout()
        {
            var theatre = new Theatre { IsDifferential = _settings.IsDifferential };
            foreach (var areaText in Parts(_settings.AreaSummary))
            {
                var fields = areaText.Split(new[] { ',' }, 3);
                theatre.Areas.Add(new Area { Number = ParseInt(fields[0]), AreaCategoryCode = fields.Length > 1 ? fields[1] : "", Description = fields.Length > 2 ? fields[2] : "" });
            }

            foreach (var rowText in Parts(_settings.SeatData))
            {
                var fields = rowText.Split(',');
                var areaNumber = ParseInt(fields[0]);
                var area = theatre.Areas.FirstOrDefault(a => a.Number == areaNumber);
                if (area == null || fields.Length < 2)
                {
                    throw new FormatException("Seat row '" + rowText + "' names no area of the area summary");
                }

                var row = new Row { Name = fields[1] };
                for (int i = 2; i < fields.Length; i++)
                {
                    if (fields[i] != "_")
                    {
                        row.Seats.Add(ParseSeat(fields[i], i - 2));
                    }
                }
                area.Rows.Add(row);
            }
            return theatre;
        }

        private Seat ParseSeat(string token, int column)
        {
            int status = token.Length > 0 ? StatusLetters.IndexOf(token[0]) : -1;
            if (status < 0)
            {
                throw new FormatException("Seat '" + token + "' has no status letter");
            }

            var seat = new Seat { Column = column, Status = (SeatStatus)status };
            int slash = token.IndexOf('/');
            int numberEnd = slash < 0 ? token.Length : slash;
            if (_settings.IncludeSeatNumbers)
            {
                seat.Number = token.Substring(1, numberEnd - 1);
            }
            if (_settings.IncludePriority)
            {
                seat.Priority = slash < 0 ? 0 : ParseInt(token.Substring(slash + 1));
            }
            return seat;
        }

        private static IEnumerable<string> Parts(string data)
        {
            return (data ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim());
        }

        private static int ParseInt(string text)
        {
            int value;
            if (!int.TryParse(text, out value))
            {
                throw new FormatException("'" + text + "' is not a number");
            }
            return value;
        }
    }
}
