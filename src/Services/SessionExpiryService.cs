using System;
using System.Collections.Generic;
using System.Linq;

using Calrevel.Web.Repository;
using Calrevel.Web.Utilities;
using Calrevel.Connect.Configuration;

namespace Calrevel.Connect.Services
{
    public class SessionExpiryService : ISessionExpiryService
    {
        private readonly ISessionDisplaySettings _sessionDisplaySettings;
        private readonly IGetAllRepository<Cinema> _cinemaRepository;
        private readonly IDateTimeProvider _dateTimeProvider;

        public SessionExpiryService(IGetAllRepository<Cinema> cinemaRepository, IDateTimeProvider dateTimeProvider, ISessionDisplaySettings sessionDisplaySettings)
        {
            _cinemaRepository = cinemaRepository;
            _dateTimeProvider = dateTimeProvider;
            _sessionDisplaySettings = sessionDisplaySettings;
        }

        public List<Session> FilterExpiredSessions(List<Session> sessions)
        {
            int cutOffTimeInMinutes = _sessionDisplaySettings.SessionStartTimeCutOff;
            DateTime utcNow = _dateTimeProvider.GetCurrentUTCDateTime();

            // A dictionary used to quickly lookup a cinema corresponding to the session.
            IDictionary<string, DateTime> cinemaTime = _cinemaRepository.GetAll().ToDictionary(c => c.ID, c => c.GetLocalTime(utcNow).AddMinutes(cutOffTimeInMinutes));

            // Filtering out those ones whose session start time has already passed with a specified cut off time in between
            sessions = sessions.OrderBy(s => s.Showtime).Where(s => cinemaTime.ContainsKey(s.CinemaId) && s.Showtime >= cinemaTime[s.CinemaId]).ToList(); 
            return sessions;
        }
    }
}
