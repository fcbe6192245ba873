/*
 * Loads cinema events from tblEvent through DCEngine, limited to events with no end date or with
 * an end date later than 13 hours before the database server's current time. GetAll and
 * GetActiveEvents each build SQL, run it with GetList, and pass the DCList to
 * GetEventsFromDataList. That method copies each row into a DbEvent and maps the whole set with
 * DbEventMapper. GetById filters the result of GetAll in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Calrevel.Connect.Repositories.DbDataTypes;
using Calrevel.Data;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class CinemaEventRepository : ICinemaEventRepository
    {
        private readonly Calrevel.Data.DCEngine _data;


        public CinemaEventRepository(Calrevel.Data.DCEngine data)
        {
            _data = data;
        }

        public IQueryable<CinemaEvent> GetAll()
        {
            DCList data = null;

            // DateAdd(HH, -13, GETDATE()) keeps an event until 13 hours after its end date; for
            // example, an event that ended at 10:00 is still returned at 22:59 but not at 23:01
            // server time.
            if (!_data.GetList("SELECT * FROM tblEvent WHERE Event_dtmEndDate > DateAdd(HH, -13, GETDATE()) or Event_dtmEndDate is NULL ORDER BY Event_strCode",  ref data))
            {
                throw new Exception(string.Format("Could not load list of Events. Consult DCEngine error logs for details"));
            }

            IQueryable<CinemaEvent> events;

            using (data)
            {
                events = GetEventsFromDataList(data);
            }

            return events;
        }

        /// <summary>
        /// A null, empty or whitespace siteGroupId drops only the group filter. The inner join with
        /// tblCinemaSiteGroupLink remains, so an event comes back only when its cinema has a row
        /// there, once per such row. A given siteGroupId passes through SQLServerStr and is
        /// compared with CinSiteGroup_strCode. Only status 'A' events are returned.
        /// </summary>
        public IEnumerable<CinemaEvent> GetActiveEvents(string siteGroupId)
        {
            // In this WHERE clause, the end-date conditions are grouped, so the status filter
            // applies to dated and undated events alike. When a site group is given, the group
            // filter applies to both as well.
            string sql = string.IsNullOrWhiteSpace(siteGroupId) ?
                "SELECT e.Cinema_strID, e.Event_strCode, e.Event_strName, e.Event_strDescription, e.Event_dtmStartDate, e.Event_strWebHeaderPageName,\r\n" +
                "e.Event_strStatus, e.Cinema_strID, e.Event_strComingSoon, e.Event_strNameAlt, e.Event_strDescriptionAlt,\r\n" +
                "e.Event_strWebHeaderPageNameAlt, e.Event_strWebGraphicName, e.Event_strShortName, e.Event_strShortNameAlt,\r\n" +
                "e.Event_strComingSoon, Event_strHasSeasonPasses\r\n\r\n" +
                " FROM tblEvent e\r\n\tINNER JOIN tblCinemaSiteGroupLink s\r\n" +
                "\ton s.Cinema_strID = e.Cinema_strID\r\n\r\n WHERE e.Event_strStatus = 'A' and (Event_dtmEndDate > DateAdd(HH, -13, GETDATE()) or Event_dtmEndDate is NULL)"
                :
                string.Format("SELECT e.Cinema_strID, e.Event_strCode, e.Event_strName, e.Event_strDescription, e.Event_dtmStartDate, e.Event_strWebHeaderPageName,\r\n" +
                "e.Event_strStatus, e.Cinema_strID, e.Event_strComingSoon, e.Event_strNameAlt, e.Event_strDescriptionAlt,\r\n" +
                "e.Event_strWebHeaderPageNameAlt, e.Event_strWebGraphicName, e.Event_strShortName, e.Event_strShortNameAlt,\r\n" +
                "e.Event_strComingSoon, Event_strHasSeasonPasses\r\n\r\n" +
                " FROM tblEvent e\r\n\tINNER JOIN tblCinemaSiteGroupLink s\r\n" +
                "\ton s.Cinema_strID = e.Cinema_strID\r\n\r\n" +
                " WHERE e.Event_strStatus = 'A' and (Event_dtmEndDate > DateAdd(HH, -13, GETDATE()) or Event_dtmEndDate is NULL)" +
                " AND s.CinSiteGroup_strCode = {0}"
                , Calrevel.Data.DCEngine.SQLServerStr(siteGroupId));

            DCList data = null;
            
            if (!_data.GetList(sql, ref data))
            {
                throw new Exception("Could not load list of Active Events. Consult DCEngine error logs for details");
            }
            
            // The rows have already been copied into DbEvent objects when this is assigned, so
            // enumerating the result later does not read the disposed DCList.
            IEnumerable<CinemaEvent> eventsQ;

            using (data)
            {
                eventsQ = GetEventsFromDataList(data);
            }

            return eventsQ;
        }

        private static IQueryable<CinemaEvent> GetEventsFromDataList(DCList eventList)
        {
            var dbEvents = new List<DbEvent>();

            while (eventList.MoveNext())
            {
                DbEvent dbEvent = new DbEvent();

                // Text columns get an empty string as the FieldValueNoNull second argument, Status
                // gets "D" and the season-pass flag "N"; Code and CinemaID use FieldValue with no
                // such argument.
                dbEvent.Code = (string)eventList.FieldValue("Event_strCode");
                dbEvent.Name = (string)eventList.FieldValueNoNull("Event_strName", "");
                dbEvent.NameAlt = (string)eventList.FieldValueNoNull("Event_strNameAlt", "");
                dbEvent.Description = (string)eventList.FieldValueNoNull("Event_strDescription", "");
                dbEvent.DescriptionAlt = (string)eventList.FieldValueNoNull("Event_strDescriptionAlt", "");
                dbEvent.StartDate = (DateTime?)eventList.FieldValueNoNull("Event_dtmStartDate");
                dbEvent.Status = (string)eventList.FieldValueNoNull("Event_strStatus", "D");
                dbEvent.CinemaID = (string)eventList.FieldValue("Cinema_strID");
                // The comparison follows ToUpper, so "y" and "Y" both give true; any other value,
                // including the "N" fallback, gives false.
                dbEvent.HasSeasonPassTicketsAvailable = ((string)eventList.FieldValueNoNull("Event_strHasSeasonPasses", "N")).ToUpper() == "Y";

                dbEvents.Add(dbEvent);
            }

            // Mapping runs once over the whole list rather than per row.
            return DbEventMapper.MapDbEventsToCinemaEvents(dbEvents).AsQueryable();
        }

        /// <summary>
        /// This loads all current events and gives null when none has the ID. An event whose end
        /// date lies outside the 13-hour window is therefore not found.
        /// </summary>
        public CinemaEvent GetById(string id)
        {
            // SingleOrDefault throws InvalidOperationException if more than one loaded event has
            // the same ID.
            return GetAll().SingleOrDefault(e => e.ID == id);
        }
    }
}
