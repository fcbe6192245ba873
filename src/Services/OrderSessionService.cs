/*
 * Works out whether a customer must still choose seats for one session of an order. Session flags
 * are checked first, and the cinema's auto-allocation setting is consulted only when seats remain
 * unpicked.
 */
using System;

namespace Calrevel.Connect.Services
{
    public class OrderSessionService : IOrderSessionService
    {
        private readonly ICinemaService _cinemaService;

        public OrderSessionService(ICinemaService cinemaService)
        {
            _cinemaService = cinemaService;
        }

        public bool IsSeatSelectionRequriedForOrderSession(SessionOrder orderSession, Cinema cinema)
        {
            if (orderSession == null)
                throw new ArgumentNullException("orderSession");
            if (cinema == null)
                throw new ArgumentNullException("cinema");

            if (!orderSession.IsSeatSelectionAvailable)
                return false;

            if (orderSession.HasSelectedAllSeats)
                return false;

            // Reached only when the session offers selection and seats are outstanding; if the
            // cinema auto-allocates, selection is not required.
            bool autoAllocationAllowed = _cinemaService.CinemaAllowsAutomaticSeatAllocation(cinema);
            return !autoAllocationAllowed;
        }
    }
}
