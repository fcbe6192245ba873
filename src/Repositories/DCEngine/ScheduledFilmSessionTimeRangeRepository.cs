/*
 * Returns the earliest and latest session times in tblSessions for each cinema and film, counting
 * only sessions that match the optional filters. It builds a WHERE clause from the query options,
 * adding a cinema id list, a minimum session time, an event code and a session attribute only when
 * each one is supplied. It then groups the matching sessions by cinema and film and reads the MIN
 * and MAX of each group. The rows are copied into a list before the reader closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calrevel.Connect.Repositories;
using Calrevel.Data;
using Calrevel.Web.Data.Sql;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class ScheduledFilmSessionTimeRangeRepository : IScheduledFilmSessionTimeRangeRepository
    {
        private readonly Data.DCEngine _data;

        public ScheduledFilmSessionTimeRangeRepository(Data.DCEngine data)
        {
            _data = data;
        }

        public IEnumerable<ScheduledFilmSessionTimeRange> QuerySessionTimeRanges(SessionTimeRangesQueryOptions queryOptions)
        {
            var whereClauseBuilder = new SqlWhereClauseBuilder();

            const string inClauseFormat = "Cinema_strID IN ({0})";
            // The IN clause is added only when CinemaIds has entries. Each id goes through
            // SqlKeyStr and the results are joined with commas. CinemaIds must not be null,
            // because Any is called on it directly and the join is built even when the condition
            // is false.
            whereClauseBuilder = whereClauseBuilder.AppendIf(inClauseFormat, 
                queryOptions.CinemaIds.Any(), 
                string.Join(",",queryOptions.CinemaIds.Select(Data.DCEngine.SqlKeyStr)),
                false
            );

            // Single quotes are doubled, so O'Neil becomes O''Neil inside the LIKE literal. The
            // pattern matches attribute text that contains ;name; with a semicolon on each side.
            string attributeShortName = queryOptions.AttributeShortName == null
                                            ? null
                                            : queryOptions.AttributeShortName.Replace("'", "''");

            // The final argument is true for the raw date and event values. It is false for the
            // attribute text, which was escaped above, just as false is passed for the cinema
            // list, which was already run through SqlKeyStr.
            whereClauseBuilder = whereClauseBuilder
                                .AppendIfParamNotNullOrEmpty("Session_dtmDate_Time >= {0}", queryOptions.IncludeSessionAfterDateTime, true)
                                .AppendIfParamNotNullOrEmpty("Event_strCode = {0}", queryOptions.EventId, true)
                                .AppendIfParamNotNullOrEmpty("Session_strAttributes LIKE '%;{0};%'", attributeShortName, false);
               
            string whereClause = whereClauseBuilder.ToString();

            var sqlFormat = @"
SELECT
	Cinema_strID,
	Movie_strID,
	MIN(Session_dtmDate_Time) As MinSessionDateTime,
	MAX(Session_dtmDate_Time) As MaxSessionDateTime
FROM
	tblSessions
{0}
GROUP BY
	Cinema_strID, Movie_strID";

            var sql = string.Format(sqlFormat, whereClause);

            List<ScheduledFilmSessionTimeRange> sessionTimeRanges;

            // All rows are read into a list inside the using, so the returned list stays usable
            // after the reader is disposed.
            using(var reader = _data.OpenReader(sql))
            {
                sessionTimeRanges = GetSessionTimeRangesFromReader(reader);
            }
            
            return sessionTimeRanges;
        }

        private static List<ScheduledFilmSessionTimeRange> GetSessionTimeRangesFromReader(IDCDataReader reader)
        {
            List<ScheduledFilmSessionTimeRange> sessionTimeRanges = new List<ScheduledFilmSessionTimeRange>();
            while (reader.Read())
            {
                ScheduledFilmSessionTimeRange sessionTimeRange = new ScheduledFilmSessionTimeRange
                {
                    CinemaId = reader.GetString("Cinema_strID"),
                    ScheduledFilmId = reader.GetString("Movie_strID"),
                    MinSessionDateTime = reader.GetDateTime("MinSessionDateTime"),
                    MaxSessionDateTime = reader.GetDateTime("MaxSessionDateTime")
                };
                sessionTimeRanges.Add(sessionTimeRange);
            }
            return sessionTimeRanges;
        }
    }
}
