/*
 * Loads the area categories of one session at one cinema from tblSessionAreaCategories and returns
 * one SessionAreaCategory per row, in the order GetList yields them. A failed GetList raises a
 * plain Exception, and a query with no rows gives an empty list.
 */
using System;
using System.Collections.Generic;
using Calrevel.Data;


namespace Calrevel.Connect.Repositories.DCEngine
{
    public class SessionAreaCategoryRepository : ISessionAreaCategoryRepository
    {
        readonly Calrevel.Data.DCEngine _data;

        public SessionAreaCategoryRepository(Calrevel.Data.DCEngine data)
        {
            _data = data;
        }

        public IEnumerable<SessionAreaCategory> GetSessionAreaCategoriesForSession(string cinemaId, int sessionId)
        {
            // We retain strings for code and session id

            var sql = string.Format(@"
                                    SELECT * FROM tblSessionAreaCategories
                                    WHERE
                                        Cinema_strID = {0}
                                        AND
                                        Session_strID = {1}", Calrevel.Data.DCEngine.SQLServerStr(cinemaId), Calrevel.Data.DCEngine.SQLServerStr(sessionId) );

            DCList sessionAreaCategoryDataList = null;
            if (!_data.GetList(sql, ref sessionAreaCategoryDataList))
            {
                throw new Exception("Could not load SessionAreaCategories. Consult DCEngine error logs for details");
            }
            var sessionAreaCategories = new List<SessionAreaCategory>();
            // The rows are copied into sessionAreaCategories inside the using block, so the
            // returned list stays valid after the DCList is disposed.
            using (sessionAreaCategoryDataList)
            {
                while (sessionAreaCategoryDataList.MoveNext())
                {
                    var sessionAreaCategory = new SessionAreaCategory();
                    GetEntryFromDataList(sessionAreaCategoryDataList, sessionAreaCategory);
                    sessionAreaCategories.Add(sessionAreaCategory);
                }
            }

            return sessionAreaCategories;
        }

        /// <summary>
        /// Fills the given entry in place from the row the cursor is on, so the caller must have
        /// called MoveNext first.
        /// </summary>
        private static void GetEntryFromDataList(DCList dataList, SessionAreaCategory entry)
        {
            entry.CinemaId = (string)dataList.FieldValue("Cinema_strID");
            entry.AreaCategoryCode = (string)dataList.FieldValue("AreaCat_strCode");
            entry.SessionId = (string)dataList.FieldValue("Session_strID");
            // Only "Y", in either case, counts as allocated seating, so "N", an empty value or any
            // other text gives false.
            entry.IsAllocatedSeating = string.Equals((string) dataList.FieldValueNoNull("AreaCat_strSeatAllocationOn"),
                                                     "Y", StringComparison.OrdinalIgnoreCase);
        }
    }
}
