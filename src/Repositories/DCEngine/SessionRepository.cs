/*
 * Loads film sessions from tblSessions, each with a flag for dynamically priced tickets, and fills
 * in their area category codes with one extra query per session. QuerySessions builds a filtered
 * query and maps rows through GetSessionsFromReader. The other readers either reuse it or write
 * their own SQL for sessions of the same cinema and film on one day. LoadSessionAreaCategories
 * throws when a session has no area categories, so any method that calls it fails as a whole for
 * such a session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Web.Data.Sql;
using Calrevel.Web.Repository;
using Calrevel.Connect.Exceptions;
using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class SessionRepository : ISessionRepository, IGetAllRepository<Session>
    {
        /// <summary>
        /// Selects all session columns plus HasDynamicallyPricedTicketsAvailable. That flag is 'Y'
        /// when at least one price adjustment for the session is marked available and its price,
        /// matched on cinema, ticket type code and area category, belongs to the session's price
        /// group. The subquery refers to the outer table as s, so every query that uses this clause
        /// must alias tblSessions as s.
        /// </summary>
        private const string SelectClause = @"
*,
CASE WHEN EXISTS (
	SELECT 1 FROM dbo.tblSessionTicketPriceAdjustment a
	INNER JOIN dbo.tblPricesAll p ON a.Cinema_strID = p.Cinema_strID AND a.Price_strCode = p.Price_strTicket_Type_Code AND a.AreaCat_strCode = p.AreaCat_strCode
	WHERE a.Cinema_strID = s.Cinema_strID AND a.Session_intSessionId = s.Session_strID 
		AND p.Price_strGroup_Code = s.Price_strGroup_Code AND a.STPA_strIsAvailable = 'Y')
THEN 'Y' ELSE 'N' END AS 'HasDynamicallyPricedTicketsAvailable'";

        private readonly Calrevel.Data.DCEngine _data;

        public SessionRepository(Calrevel.Data.DCEngine data)
        {
            _data = data;
        }

        public IQueryable<Session> GetAll()
        {
            return QuerySessions(new SessionQueryOptions()).AsQueryable();
        }

        public IEnumerable<Session> QuerySessions(SessionQueryOptions queryOptions)
        {
            var whereClauseBuilder = new SqlWhereClauseBuilder()
                .AppendIfParamNotNullOrEmpty("s.Cinema_strID = {0}", queryOptions.CinemaId)
                .AppendListIfAny("s.Cinema_strID IN ({0})", queryOptions.CinemaIds)
                .AppendIfParamNotNullOrEmpty("s.Movie_strID = {0}", queryOptions.ScheduledFilmId)
                .AppendIfParamNotNullOrEmpty("s.Session_strID = {0}", queryOptions.SessionId);

            // The show time range is half-open: Start is included and End is not, so a range from
            // 10:00 to 12:00 returns a 10:00 show but not a 12:00 one.
            if (queryOptions.ShowTimeRange != null)
            {
                whereClauseBuilder.Append(string.Format("s.Session_dtmDate_Time >= {0}", Calrevel.Data.DCEngine.SQLServerStr(queryOptions.ShowTimeRange.Start)));
                whereClauseBuilder.Append(string.Format("s.Session_dtmDate_Time < {0}", Calrevel.Data.DCEngine.SQLServerStr(queryOptions.ShowTimeRange.End)));
            }

            var listFilterWhereClause = whereClauseBuilder.ToString();

            var sql = string.Format(@"
            SELECT {0}
            FROM tblSessions s
            {1}",
                SelectClause, listFilterWhereClause);

            // A using statement accepts a null resource, so the null check inside it still runs
            // and turns a failed open into an exception.
            using (var reader = _data.OpenReader(sql))
            {
                if (reader == null)
                {
                    throw new Exception(@"Could not load sessions. Consult DCEngine error logs for details");
                }
                return GetSessionsFromReader(reader);
            }
        }

        /// <summary>
        /// Maps each row into a new Session and collects them into a List, so the reader is fully
        /// read before the caller disposes it. Flag columns are compared exactly with "Y", so "y"
        /// gives false; the fallback passed for them is "N".
        /// </summary>
        private static IEnumerable<Session> GetSessionsFromReader(IDCDataReader reader)
        {
            var sessions = new List<Session>();
            while (reader.Read())
            {
                var session = new Session();
                session.CinemaId = reader.GetString("Cinema_strID");
                session.SessionId = reader.GetString("Session_strID");
                session.ScheduledFilmId = reader.GetString("Movie_strID");
                session.Showtime = reader.GetDateTime("Session_dtmDate_Time");
                session.IsAllocatedSeating = reader.GetString("Session_strSeatAllocation_On", "N") == "Y";
                session.SeatsAvailable = reader.GetInt32("Session_decSeats_Available", 0);
                session.AllowChildAdmits = reader.GetString("Session_strChild_Allowed", "N") == "Y";
                // This flag is inverted: the column marks exclusion from the free list, so "N" or
                // the fallback "N" allows complimentary tickets, and "Y" blocks them.
                session.AllowComplimentaryTickets = reader.GetString("Session_strNoFreeList", "N") == "N";
                session.EventId = reader.GetString("Event_strCode", null);
                session.ScreenName = reader.GetString("Screen_strName", null);
                session.ScreenNameAlt = reader.GetString("Screen_strNameAlt", null);
                session.ScreenNumber = (int?)reader.GetValue("Screen_bytNum", null);
                session.SalesChannels = reader.GetString("Session_strSalesChannels", null);
                session.PriceGroupCode = reader.GetString("Price_strGroup_Code", null);
                session.CinemaOperatorCode = reader.GetString("CinOperator_strCode", null);
                session.FormatCode = reader.GetString("Format_strCode", null);
                session.HasDynamicallyPricedTicketsAvailable = reader.GetString("HasDynamicallyPricedTicketsAvailable") == "Y";
                session.PlayThroughId = reader.GetString("Session_strPlaythroughID", null);
                // A play-through id of "0" is stored as null, so callers see null both for a
                // missing value and for "0".
                if (session.PlayThroughId == "0")
                {
                    session.PlayThroughId = null;
                }
                session.RestrictToFilmPromotions = reader.GetString("Session_strRestrictToFilmPromotions", "N") == "Y";

                sessions.Add(session);
            }
            return sessions;
        }

        /// <summary>
        /// SingleOrDefault throws if the cinema and session ids match more than one row, and no
        /// match throws NoRowFoundException. Area categories are loaded only after a session is
        /// found.
        /// </summary>
        public Session GetSessionForCinema(string sessionId, string cinemaId)
        {
            var session = QuerySessions(new SessionQueryOptions { CinemaId = cinemaId, SessionId = sessionId }).SingleOrDefault();
            if (session == null)
            {
                throw new NoRowFoundException(string.Format("Failed to find any rows for session with Cinema Id '{0}' and Session Id '{1}'", cinemaId, sessionId));
            }
            LoadSessionAreaCategories(session);
            return session;
        }

        /// <summary>
        /// The day compared is the day of session.Showtime, not the current date. Sessions match on
        /// cinema, film, optionally price group, and the same day of year and year, so the given
        /// session itself is in the result when its row exists.
        /// </summary>
        public IQueryable<Session> GetTodaysSimilarSessions(Session session, bool matchOnPriceGroup = true)
        {
            // The price group slot carries its own trailing AND, so the empty string used when
            // matchOnPriceGroup is false still leaves valid SQL.
            var sql = string.Format(@"
                        SELECT {0}
                        FROM tblSessions s
                        WHERE
                               Cinema_strID = {1} AND
                               Movie_strID = {2} AND 
                               {3}
                               DATEPART(DAYOFYEAR, Session_dtmDate_Time) = DATEPART(DAYOFYEAR, {4}) AND
                               DATEPART(YEAR, Session_dtmDate_Time) = DATEPART(YEAR, {4})",
                                    SelectClause, Calrevel.Data.DCEngine.SQLServerStr(session.CinemaId), Calrevel.Data.DCEngine.SQLServerStr(session.ScheduledFilmId),
                                    matchOnPriceGroup ? string.Format("Price_strGroup_Code = {0} AND", Calrevel.Data.DCEngine.SQLServerStr(session.PriceGroupCode)) : "",
                                    Calrevel.Data.DCEngine.SQLServerStr(session.Showtime));
            using (var reader = _data.OpenReader(sql))
            {
                if (reader == null)
                {
                    throw new Exception(@"Could not load sessions. Consult DCEngine error logs for details");
                }
                var sessions = GetSessionsFromReader(reader).AsQueryable();
                // Each session triggers its own area category query, and one session without
                // categories makes the whole call throw. The objects are changed inside the list
                // the query returned, so the changes show in the returned sessions.
                foreach (var sess in sessions)
                {
                    LoadSessionAreaCategories(sess);
                }
                return sessions;
            }
        }

        /// <summary>
        /// Same query as GetTodaysSimilarSessions, but the day is given explicitly. Only the day of
        /// year and the year of day are compared, so its time of day has no effect: day at 23:59
        /// still matches a session at 00:10 on that date.
        /// </summary>
        public IEnumerable<Session> GetSimilarSessionsForDay(Session session, DateTime day, bool matchOnPriceGroup = true)
        {
            var sql = string.Format(@"
                        SELECT {0}
                        FROM tblSessions s
                        WHERE
                               Cinema_strID = {1} AND
                               Movie_strID = {2} AND 
                               {3}
                               DATEPART(DAYOFYEAR, Session_dtmDate_Time) = DATEPART(DAYOFYEAR, {4}) AND
                               DATEPART(YEAR, Session_dtmDate_Time) = DATEPART(YEAR, {4})",
                                    SelectClause, Calrevel.Data.DCEngine.SQLServerStr(session.CinemaId), Calrevel.Data.DCEngine.SQLServerStr(session.ScheduledFilmId),
                                    matchOnPriceGroup ? string.Format("Price_strGroup_Code = {0} AND", Calrevel.Data.DCEngine.SQLServerStr(session.PriceGroupCode)) : "",
                                    Calrevel.Data.DCEngine.SQLServerStr(day));
            using (var reader = _data.OpenReader(sql))
            {
                if (reader == null)
                {
                    throw new Exception(@"Could not load sessions. Consult DCEngine error logs for details");
                }
                var sessions = GetSessionsFromReader(reader).AsQueryable();
                foreach (var sess in sessions)
                {
                    LoadSessionAreaCategories(sess);
                }
                return sessions;
            }
        }

        /// <summary>
        /// Returns the distinct showtimes of every session with the same cinema and film,
        /// optionally the same price group, sold on the given channel, with no date limit.
        /// </summary>
        public IEnumerable<DateTime> GetSimilarSessionShowtimes(Session session, string salesChannel, bool excludeNonAllocatedSessions = false, bool matchOnPriceGroup = true)
        {
            // The channel is upper-cased and wrapped as a LIKE pattern, so "web" becomes %;WEB;%
            // and matches a channel list such as ;KIOSK;WEB; where the name sits between
            // semicolons. A null salesChannel throws a NullReferenceException from
            // ToUpperInvariant.
            var sql =
                string.Format(@"
                        SELECT Session_dtmDate_Time
                        FROM tblSessions
                        WHERE
                               Cinema_strID = {0} AND
                               Movie_strID = {1} AND 
                               {2}
                               Session_strSalesChannels LIKE {3}",
                               Calrevel.Data.DCEngine.SQLServerStr(session.CinemaId), Calrevel.Data.DCEngine.SQLServerStr(session.ScheduledFilmId),
                               matchOnPriceGroup ? string.Format("Price_strGroup_Code = {0} AND", Calrevel.Data.DCEngine.SQLServerStr(session.PriceGroupCode)) : "",
                             Calrevel.Data.DCEngine.SQLServerStr(string.Format("%;{0};%", salesChannel.ToUpperInvariant())));

            if (excludeNonAllocatedSessions)
            {
                // The WHERE conditions end with the LIKE test, so this leading AND joins onto
                // them.
                sql += " AND Session_strSeatAllocation_On = 'Y'";
            }

            DCList dataList = null;
            if (!(_data.GetList(sql, ref dataList)))
            {
                throw new Exception(@"Could not load similar session days. Consult DCEngine error logs for details");
            }
            using (dataList)
            {
                var showtimes = new List<DateTime>();
                while (dataList.MoveNext())
                {
                    var showtime = (DateTime?)dataList.FieldValueNoNull("Session_dtmDate_Time", null);
                    if (showtime == null)
                    {
                        // The message names the session passed in, not the row whose showtime was
                        // null.
                        throw new Exception(string.Format("Failed to load session datetime for session with Cinema Id '{0}' and Session Id '{1}'. DateTime is null.", session.CinemaId, session.SessionId));
                    }
                    showtimes.Add(showtime.Value);
                }
                // Distinct drops repeated times; for example, two sessions on different screens at
                // the same time give one entry.
                return showtimes.Distinct().ToList();
            }
        }

        /// <summary>
        /// Replaces session.AreaCategoryCodes with the codes stored for its cinema and session ids.
        /// Throws when the query fails or returns no rows, so every session passed here must have
        /// at least one area category.
        /// </summary>
        public void LoadSessionAreaCategories(Session session)
        {
            const string areaCategoriesSql = @"
                                    SELECT AreaCat_strCode
                                    FROM   tblSessionAreaCategories
                                    WHERE  Cinema_strID = {0} AND
                                           Session_strID = {1}";
            var sql = string.Format(areaCategoriesSql, Calrevel.Data.DCEngine.SQLServerStr(session.CinemaId), Calrevel.Data.DCEngine.SQLServerStr(session.SessionId));
            DCList dataList = null;
            if (!(_data.GetList(sql, ref dataList)))
            {
                throw new Exception(string.Format("Could not load session area categories with Cinema Id '{0}' and Session Id '{1}'. Consult DCEngine error logs for details", session.CinemaId, session.SessionId));
            }
            if (dataList.RowCount == 0)
            {
                throw new Exception(string.Format("Failed to find any rows for session area categories with Cinema Id '{0}' and Session Id '{1}'", session.CinemaId, session.SessionId));
            }

            using (dataList)
            {
                LoadSessionAreaCategoriesFromDataList(session, dataList);
            }
        }

        public IEnumerable<Session> GetSessionsForCinema(string cinemaId)
        {
            var sessions = QuerySessions(new SessionQueryOptions{ CinemaId = cinemaId });
            // QuerySessions returns a List of Session objects, so the area categories loaded here
            // stay on the sessions that are returned.
            foreach (var session in sessions)
            {
                LoadSessionAreaCategories(session);
            }
            return sessions;
        }


        private static void LoadSessionAreaCategoriesFromDataList(Session session, Calrevel.Data.DCList sessionAreaCategoryList)
        {
            var areaCategoryCodes = new List<string>();
            while (sessionAreaCategoryList.MoveNext())
            {
                var areaCategoryCode = (string)sessionAreaCategoryList.FieldValue("AreaCat_strCode");
                areaCategoryCodes.Add(areaCategoryCode);
            }
            session.AreaCategoryCodes = areaCategoryCodes;
        }
    }
}
