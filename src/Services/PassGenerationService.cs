/*
 * Turns a booking order into passes: the order is mapped to the pass library's own order model,
 * with one pass session per order session holding only seated tickets, and the pass manager then
 * produces the passes. Cinema and film details are read through repositories built over the shared
 * data connection, and useAltLang switches ticket, film and cinema names to their alternate
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calrevel.Connect.Repositories.DCEngine;
using Calrevel.Data;
using Calrevel.PassManagement;
using Calrevel.PassManagement.Contracts;
using Calrevel.PassManagement.OrderContent;


namespace Calrevel.Connect.Services
{
    public class PassGenerationService
    {
        private readonly DCEngine _dataServices;
        private readonly PassManagement.Service _passManager;

        public PassGenerationService(PassManagement.Service passManager, DCEngine dataConnection)
        {
            _passManager = passManager;
            _dataServices = dataConnection;
        }

        /// <summary>
        /// useAltLang is applied twice, once when mapping names and again by the pass manager;
        /// ToList materialises the passes before returning.
        /// </summary>
        public List<Pass> GetPassesForOrder(string passType, Order order, bool useAltLang)
        {
            return _passManager.GetEventPassesForSelectedModel(passType, MapToPassOrder(order,useAltLang),useAltLang).ToList();
        }

        /// <summary>
        /// Walks tickets depth first, so a package's children are added before the package itself,
        /// and a package is added too only if it has its own SeatInfo. Example: package P without a
        /// seat holding A (seated) and B (unseated) yields just [A].
        /// </summary>
        private void GetTicketsWithSeats(List<Ticket> ticketsWithSeats, IEnumerable<Ticket> tickets)
        {
            foreach (var ticket in tickets)
            {
                if (ticket.IsPackage)
                {
                    GetTicketsWithSeats(ticketsWithSeats, ticket.PackageChildTickets);
                }

                if (ticket.SeatInfo != null)
                    ticketsWithSeats.Add(ticket);
            }
        }

        /// <summary>
        /// The cinema is loaded once per order, before the session loop, so every pass session
        /// shares the same cinema for its location.
        /// </summary>
        private PassManagement.OrderContent.Order MapToPassOrder(Connect.Order order, bool useAltLang)
        {
            var passOrder = new PassManagement.OrderContent.Order();

            var cinemaRepo = new Repositories.DCEngine.CinemaRepository(_dataServices);
            var cinema = cinemaRepo.GetById(order.CinemaId);
            
            passOrder.BookingID = order.BookingId;

            passOrder.CustomerEmail = order.CustomerEmail;
            // Concatenation treats a null part as empty, so a missing first name leaves a leading
            // space in the name.
            passOrder.CustomerName = order.CustomerFirstName + " " + order.CustomerLastName;
            passOrder.CustomerPhone = order.CustomerPhone;
            

            foreach (var session in order.Sessions)
            {
                var tickets = new List<SessionTicket>();
                var ticketsWithSeats = new List<Ticket>();
                GetTicketsWithSeats(ticketsWithSeats, session.Tickets);

                foreach (var sessionTicket in ticketsWithSeats)
                {
                    int seatNumber;
                    // A seat number that is not an integer, such as "A12", drops that ticket from
                    // the pass, but the session is still added.
                    if (int.TryParse(sessionTicket.SeatInfo.SeatNumber, out seatNumber))
                    {
                        if (useAltLang)
                        {
                            tickets.Add(new SessionTicket(sessionTicket.DescriptionAlt, "", sessionTicket.SeatInfo.RowId, seatNumber));
                        }
                        else
                        {
                            tickets.Add(new SessionTicket(sessionTicket.Description, "", sessionTicket.SeatInfo.RowId, seatNumber));
                        }
                    }
                }

                // A new film repository is created and queried for each session.
                var film = LoadFilmDetailsForMovie(order, session);

    
                // FilmDuration falls back to 120 when no film is found or it has no RunTime; the
                // booking id also serves as the barcode.
                var passSession = new PassManagement.OrderContent.Session
                {
                    Barcode = order.BookingId,
                    SessionRealShow = session.Showtime,
                    SessionId = session.Id.ToString(),
                    SessionScreenName = session.ScreenName,
                    FilmName = useAltLang ? session.FilmNameAlt : session.FilmName,
                    FilmDuration = film == null || !film.RunTime.HasValue ? 120 : film.RunTime.Value,
                    Tickets = tickets.ToList(),
                    AllocatedSeating = session.IsSeatSelectionAvailable,
                    CinemaLocation = LoadCinemaDetailsForCinema(cinema,useAltLang)
                };

                passOrder.AddSession(passSession);
            }

            return passOrder;
        }

        private Film LoadFilmDetailsForMovie(Connect.Order order, Connect.SessionOrder session)
        {
            Repositories.IFilmRepository filmRepo = new Repositories.DCEngine.FilmRepository(_dataServices);
            var film = filmRepo.GetFilmForScheduledFilm(order.CinemaId, session.ScheduledFilmId);
            return film;
        }

        private PassManagement.OrderContent.Cinema LoadCinemaDetailsForCinema(Connect.Cinema cinema,bool useAltLang)
        {
            var cinemaDetails = new PassManagement.OrderContent.Cinema();
            if (!useAltLang)
            {
                cinemaDetails.Name = cinema.Name;
            }
            else
            {
                cinemaDetails.Name = cinema.NameAlt;
            }

            var cinemaAddress = new StringBuilder();
            // The address is set only when Address1 has text; Address2 and City are then appended
            // even if empty, each ending in a newline, so a null Address2 leaves a blank line.
            if (!string.IsNullOrEmpty(cinema.Address1))
            {
                cinemaAddress.AppendLine(cinema.Address1);
                cinemaAddress.AppendLine(cinema.Address2);
                cinemaAddress.AppendLine(cinema.City);
                cinemaDetails.Address = cinemaAddress.ToString();
            }

            // Coordinates are copied only when present; otherwise the defaults of the pass cinema
            // remain.
            if (cinema.Latitude != null)
            {
                cinemaDetails.Latitude = cinema.Latitude.Value;
            }

            if (cinema.Longitude != null)
            {
                cinemaDetails.Longitude = cinema.Longitude.Value;
            }

            
            cinemaDetails.ParkingInstructions = cinema.ParkingInfo;
            cinemaDetails.TimeZone = cinema.GetTimeZoneInfo();

            return cinemaDetails;
        }
    }
}
