/*
 * Reads every row of the play-through sessions table through DCEngine and maps each one into a
 * PlayThroughSession, which is then identified by its cinema and session IDs. Only the columns
 * named in SelectClause are fetched, and LoadSessionFromDataList reads each of them back by the
 * same names, so the two must stay in step whenever a column is added or renamed. A failed load
 * throws instead of returning an empty result.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Data;
using Calrevel.Web.Repository;


namespace Calrevel.Connect.Repositories.DCEngine
{
    public class PlayThroughSessionRepository : IGetAllRepository<PlayThroughSession>
    {
        private readonly Calrevel.Data.DCEngine _data;

        public PlayThroughSessionRepository(Calrevel.Data.DCEngine data)
        {
            _data = data;
        }

        /// <summary>
        /// Column list used by the query; every name here is read back by name in
        /// LoadSessionFromDataList.
        /// </summary>
        private const string SelectClause = @"Session_strID, Cinema_strID, Movie_strID, Session_strPlaythroughID, Session_dtmDate_Time, Session_strChild_Allowed, 
            Session_decSeats_Available, Session_strSeatAllocation_On, CinOperator_strCode, Screen_bytNum, Screen_strName, Screen_strNameAlt, Event_strCode, Format_strCode";

        public IQueryable<PlayThroughSession> GetAll()
        {
            string sql = string.Format("SELECT {0} FROM dbo.tblPlaythroughSessions", SelectClause);

            DCList playThroughSessions = null;
            var loaded = _data.GetList(sql, out playThroughSessions);

            if (!loaded)
            {
                throw new System.Exception("Could not load play through sessions. Consult DCEngine error logs for details");
            }

            // The sessions are fully copied into a list before the DCList is disposed at the end
            // of the using block.
            using (playThroughSessions)
            {
                return GetPlayThroughSessionsFromDataList(playThroughSessions);
            }
        }

        private static IQueryable<PlayThroughSession> GetPlayThroughSessionsFromDataList(DCList playThroughSessionDataList)
        {
            var sessions = new List<PlayThroughSession>();

            while (playThroughSessionDataList.MoveNext())
            {
                var session = new PlayThroughSession();
                LoadSessionFromDataList(session, playThroughSessionDataList);
                sessions.Add(session);
            }

            return sessions.AsQueryable();
        }

        private static void LoadSessionFromDataList(PlayThroughSession session, DCList playThroughSessionDataList)
        {
            // The four ID fields and Showtime are read with FieldValue, while the remaining fields
            // use FieldValueNoNull, some of them with an explicit default argument.
            session.SessionId = playThroughSessionDataList.FieldValue("Session_strID");
            session.CinemaId = playThroughSessionDataList.FieldValue("Cinema_strID");
            session.ScheduledFilmId = playThroughSessionDataList.FieldValue("Movie_strID");
            session.PlayThroughId = playThroughSessionDataList.FieldValue("Session_strPlaythroughID");
            session.Showtime = playThroughSessionDataList.FieldValue("Session_dtmDate_Time");
            // Child admits and allocated seating are true only when the column reads exactly "Y";
            // any other value gives false.
            session.AllowChildAdmits = (playThroughSessionDataList.FieldValueNoNull("Session_strChild_Allowed", "N")).ToString() == "Y";
            session.SeatsAvailable = playThroughSessionDataList.FieldValueNoNull("Session_decSeats_Available", 0);
            session.IsAllocatedSeating = (playThroughSessionDataList.FieldValueNoNull("Session_strSeatAllocation_On", "N")).ToString() == "Y";
            session.CinemaOperatorCode = playThroughSessionDataList.FieldValueNoNull("CinOperator_strCode");
            session.ScreenNumber = playThroughSessionDataList.FieldValueNoNull("Screen_bytNum");
            session.ScreenName = playThroughSessionDataList.FieldValueNoNull("Screen_strName");
            session.ScreenNameAlt = playThroughSessionDataList.FieldValueNoNull("Screen_strNameAlt");
            session.EventId = playThroughSessionDataList.FieldValueNoNull("Event_strCode");
            session.FormatCode = playThroughSessionDataList.FieldValueNoNull("Format_strCode");
        }
    }
}
