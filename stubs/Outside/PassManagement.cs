// Stand-in for the maker's mobile pass service (Calrevel.PassManagement, .Contracts, .OrderContent):
// the order model the project maps an order into, and a plain pass service that makes one pass
// per session of that order, whose package is a UTF-8 text rendering of the session.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Calrevel.PassManagement.Contracts;
using Calrevel.PassManagement.OrderContent;

namespace Calrevel.PassManagement.OrderContent
{
    public class Order
    {
        private readonly List<Session> _sessions = new List<Session>();

        public string BookingID { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerName { get; set; }
        public string CustomerPhone { get; set; }

        public IEnumerable<Session> Sessions
        {
            get { return _sessions; }
        }

        public void AddSession(Session session)
        {
            _sessions.Add(session);
        }
    }

    public class Session
    {
        public string Barcode { get; set; }
        public DateTime SessionRealShow { get; set; }
        public string SessionId { get; set; }
        public string SessionScreenName { get; set; }
        public string FilmName { get; set; }
        public int FilmDuration { get; set; }
        public List<SessionTicket> Tickets { get; set; }
        public bool AllocatedSeating { get; set; }
        public Cinema CinemaLocation { get; set; }
    }

    public class SessionTicket
    {
        public SessionTicket(string description, string areaName, string rowId, int seatNumber)
        {
            Description = description;
            AreaName = areaName;
            RowId = rowId;
            SeatNumber = seatNumber;
        }

        public string Description { get; private set; }
        public string AreaName { get; private set; }
        public string RowId { get; private set; }
        public int SeatNumber { get; private set; }
    }

    public class Cinema
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }
        public string ParkingInstructions { get; set; }
        public TimeZoneInfo TimeZone { get; set; }
    }
}

namespace Calrevel.PassManagement.Contracts
{
    public class Pass
    {
        private readonly byte[] _package;

        public Pass(string fileName, string fileExtention, byte[] package)
        {
            FileName = fileName;
            FileExtention = fileExtention;
            _package = package;
        }

        public string FileName { get; private set; }
        public string FileExtention { get; private set; }

        public byte[] GetPackage()
        {
            return _package;
        }
    }
}

namespace Calrevel.PassManagement
{
    /// <summary>
    /// Knows the pass types it is given; those marked always-emailed are the ones sent with the
    /// confirmation email.
    /// </summary>
    public class Service
    {
        private readonly string[] _passTypes;
        private readonly string[] _alwaysEmailedPassTypes;

        public Service(IEnumerable<string> passTypes, IEnumerable<string> alwaysEmailedPassTypes)
        {
            _passTypes = (passTypes ?? Enumerable.Empty<string>()).ToArray();
            _alwaysEmailedPassTypes = (alwaysEmailedPassTypes ?? Enumerable.Empty<string>()).Where(t => _passTypes.Contains(t)).ToArray();
        }

        public IEnumerable<string> GetAlwaysEmailedPassTypes()
        {
            return _alwaysEmailedPassTypes;
        }

        /// <summary>
        /// One pass for each session of the order, named TYPE_BOOKING_SESSION.pass.
        /// </summary>
        public IEnumerable<Pass> GetEventPassesForSelectedModel(string passType, Order order, bool useAltLang)
        {
            if (!_passTypes.Contains(passType))
            {
                throw new ArgumentException(string.Format("Unknown pass type '{0}'.", passType), "passType");
            }

            if (order == null)
            {
                throw new ArgumentNullException("order");
            }

            return order.Sessions.Select(session => new Pass(
                string.Format("{0}_{1}_{2}", passType, order.BookingID, session.SessionId),
                ".pass",
                Encoding.UTF8.GetBytes(Render(passType, order, session)))).ToList();
        }

        private static string Render(string passType, Order order, Session session)
        {
            var text = new StringBuilder();
            text.AppendLine("Pass: " + passType);
            text.AppendLine("Booking: " + order.BookingID);
            text.AppendLine("Customer: " + order.CustomerName);
            text.AppendLine("Barcode: " + session.Barcode);
            text.AppendLine("Film: " + session.FilmName + " (" + session.FilmDuration + " min)");
            text.AppendLine("Show: " + session.SessionRealShow.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            text.AppendLine("Screen: " + session.SessionScreenName);
            if (session.CinemaLocation != null)
            {
                text.AppendLine("Cinema: " + session.CinemaLocation.Name);
            }

            foreach (var ticket in session.Tickets ?? new List<SessionTicket>())
            {
                text.AppendLine(string.Format("Seat: {0} {1} ({2})", ticket.RowId, ticket.SeatNumber, ticket.Description));
            }

            return text.ToString();
        }
    }
}
