/*
 * Starts the service layer from the loaded settings, runs the one job named by the first argument,
 * and writes tab-separated results to standard output and problems to standard error. Exit code 0
 * is success; 1 means a cinema, session or ticket type was not found or the sales server refused
 * the tickets; 2 is a usage error. The order job takes the steps a basket needs in their required
 * order: a user session id, then the order, then a sales-server transaction id, then the tickets.
 */
namespace Calrevel.Connect.Example
{
    using System;
    using System.Linq;
    using Calrevel.Connect.Services.Requests.Movie;
    using Calrevel.Connect.Startup;

    /// <summary>
    /// Runs one job of the program on the arguments it is given and prints what came back:
    ///   cinemas
    ///   films CINEMA_ID
    ///   order CINEMA_ID SESSION_ID TICKET_TYPE_CODE QUANTITY
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With no arguments the usage is printed before the application starts, so nothing is
            // created and nothing needs stopping.
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: cinemas | films CINEMA_ID | order CINEMA_ID SESSION_ID TICKET_TYPE_CODE QUANTITY");
                return 2;
            }

            // Every return inside the switch leaves through this using block. Dispose therefore
            // stops the servers that Start began and puts back the mail pickup folder on each exit
            // path.
            using (var app = ConnectApplication.Start(ConnectSettings.Load()))
            {
                switch (args[0])
                {
                    case "cinemas":
                        foreach (var cinema in app.CinemaService.GetAll())
                        {
                            Console.WriteLine("{0}\t{1}", cinema.ID, cinema.Name);
                        }

                        return 0;
                    case "films":
                        return ListFilms(app, args[1]);
                    case "order":
                        return Order(app, args[1], args[2], args[3], int.Parse(args[4]));
                    default:
                        Console.Error.WriteLine("unknown job: " + args[0]);
                        return 2;
                }
            }
        }

        private static int ListFilms(ConnectApplication app, string cinemaId)
        {
            var cinema = app.CinemaService.GetById(cinemaId);
            if (cinema == null)
            {
                Console.Error.WriteLine("no cinema " + cinemaId);
                return 1;
            }

            // The filter is the cinema object that was found, not the raw id. ToList runs the
            // search once, before anything is printed.
            var films = app.MovieService.SearchScheduledFilms(new SearchScheduledFilmsRequest { CinemaFilter = cinema }).ToList();
            foreach (var film in films)
            {
                // Sessions print space-separated as SESSIONID@yyyy-MM-dd HH:mm on a 24-hour clock.
                // A film with two sessions therefore prints two such pairs after its id and title.
                Console.WriteLine("{0}\t{1}\t{2}", film.ScheduledFilmId, film.Title,
                    string.Join(" ", film.Sessions.Select(s => s.SessionId + "@" + s.Showtime.ToString("yyyy-MM-dd HH:mm"))));
            }

            return 0;
        }

        /// <summary>
        /// Starts an order for a new user session, as the web does for a new basket, and adds the
        /// tickets to it at the cinema's sales server.
        /// </summary>
        private static int Order(ConnectApplication app, string cinemaId, string sessionId, string ticketTypeCode, int quantity)
        {
            var cinema = app.CinemaService.GetById(cinemaId);
            var session = app.SessionService.GetSessionForCinema(sessionId, cinemaId);
            // Both lookups run before this check. The session is found by session id and cinema id
            // together, and either lookup returning null ends the job with 1.
            if (cinema == null || session == null)
            {
                Console.Error.WriteLine("no session {0} at cinema {1}", sessionId, cinemaId);
                return 1;
            }

            // OrderService is built over this same UserSessionService, and the order printed below
            // carries the user session id. The new id is therefore set before the order is fetched
            // or created.
            app.UserSessionService.CreateUserSessionId();
            var order = app.OrderService.GetOrderOrCreateIfNotExists(cinema);
            var outcome = string.Empty;
            var webClientOrder = new WebClient.Order(order.UserSessionId, app.Settings.AppId, ref outcome) { CinemaID = cinemaId };
            // TransIdTemp is read off webClientOrder when the tickets are added, so the
            // transaction id must be generated before that call.
            app.OrderStartService.GenerateNewTransactionIdForOrder(webClientOrder);

            // String == is an exact, case-sensitive match. If a code occurs more than once,
            // FirstOrDefault takes the first ticket type with it.
            var ticketType = app.TicketDataService.GetTicketsForSession(session).FirstOrDefault(t => t.TicketTypeCode == ticketTypeCode);
            if (ticketType == null)
            {
                Console.Error.WriteLine("no ticket type {0} for session {1}", ticketTypeCode, sessionId);
                return 1;
            }

            // One line carries the whole quantity at the ticket type's unit price in cents. For
            // example, quantity 2 gives one TicketData with Qty 2, not two lines.
            var tickets = new[] { new WebClient.TicketData { TicketType = ticketTypeCode, Qty = quantity, TicketPriceCents = ticketType.PriceInCents } };
            var response = app.OrderTicketService.AddTicketsToOrder(order, webClientOrder.TransIdTemp, session, tickets);
            if (response.CancelCinemaOrder)
            {
                Console.Error.WriteLine("the tickets could not be added to the order");
                return 1;
            }

            // The order is read again after the sales server has answered, so the printed tickets
            // and total show what the order now holds.
            order = app.OrderService.GetEntireOrder();
            Console.WriteLine("order {0}, sales-server transaction {1}", order.UserSessionId, webClientOrder.TransIdTemp);
            foreach (var ticket in order.AllTickets)
            {
                Console.WriteLine("{0}\t{1}\t{2}", ticket.TicketTypeCode, ticket.Description, ticket.PriceEachInCents);
            }

            Console.WriteLine("total {0}", order.TotalPrice);
            return 0;
        }
    }
}
