/*
 * Reads rows of dbo.tblMovieSalesProfile through a DCEngine connection and turns each one into a
 * ScheduledFilmSalesProfileLink, which links a film code at a cinema to a sales profile id. Each
 * public query builds its SQL text on the shared Sql prefix and calls GetList. It throws
 * ApplicationException when GetList reports failure. Otherwise it passes the DCList to
 * GetMovieSalesProfilesFromDataList, which copies every row into an in-memory list before the
 * using block disposes the DCList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Data;
using Calrevel.Web.Repository;


namespace Calrevel.Connect.Repositories.DCEngine
{
    public class ScheduledFilmSalesProfileLinkRepository : IScheduledFilmSalesProfileLinkRepository, IGetAllRepository<ScheduledFilmSalesProfileLink>
    {
        /// <summary>
        /// Filtered queries append their WHERE clause to this prefix, so it must stay a bare SELECT
        /// with no clause of its own.
        /// </summary>
        const string Sql = "SELECT * FROM dbo.tblMovieSalesProfile ";

        readonly Calrevel.Data.DCEngine _data;

        public ScheduledFilmSalesProfileLinkRepository(Calrevel.Data.DCEngine data)
        {
            _data = data;
        }

        public IQueryable<ScheduledFilmSalesProfileLink> GetAll()
        {
            DCList movieSalesProfileList = null;
            if (!_data.GetList( Sql, ref movieSalesProfileList))
            {
                throw new ApplicationException("Could not load list of movie sales profiles. Consult DCEngine error logs for details");
            }
            using( movieSalesProfileList)
            {
                return GetMovieSalesProfilesFromDataList( movieSalesProfileList);
            }
        }


        public IEnumerable<ScheduledFilmSalesProfileLink> GetByCinemaId(string cinemaId)
        {
            DCList movieSalesProfileList = null;
            // The cinema id goes through DCEngine.SQLServerStr before it is placed into the SQL
            // text, as do the ids in GetByScheduledFilm.
            var getListCommand = string.Format("{0} WHERE Cinema_strID = {1}", Sql, Calrevel.Data.DCEngine.SQLServerStr(cinemaId));

            if (!_data.GetList(getListCommand, ref movieSalesProfileList))
            {
                throw new ApplicationException("Could not load list of movie sales profiles. Consult DCEngine error logs for details");
            }
            using (movieSalesProfileList)
            {
                return GetMovieSalesProfilesFromDataList(movieSalesProfileList);
            }
        }

        public ScheduledFilmSalesProfileLink GetByScheduledFilm(string scheduledFilmId, string cinemaId)
        {
            var sql = string.Format("{0} WHERE Movie_strCode = {1} AND Cinema_strID = {2}", Sql, Calrevel.Data.DCEngine.SQLServerStr(scheduledFilmId), Calrevel.Data.DCEngine.SQLServerStr(cinemaId));
            DCList movieSalesProfileList = null;
            if (!_data.GetList(sql, ref movieSalesProfileList))
            {
                throw new ApplicationException("Could not load list of movie sales profiles. Consult DCEngine error logs for details");
            }
            using (movieSalesProfileList)
            {
                // Returns null when no row matches, and the first row read when several do.
                return GetMovieSalesProfilesFromDataList(movieSalesProfileList).FirstOrDefault();
            }
        }

        /// <summary>
        /// Consumes the DCList cursor from its current position to the end, so it needs a freshly
        /// loaded list. The returned IQueryable wraps a List, so any further LINQ runs in memory,
        /// not against the database.
        /// </summary>
        static IQueryable<ScheduledFilmSalesProfileLink> GetMovieSalesProfilesFromDataList(DCList movieSalesProfileList)
        {
            var movieSalesProfiles = new List<ScheduledFilmSalesProfileLink>();

            while (movieSalesProfileList.MoveNext())
            {
                var currentMovieSalesProfile = GetMovieSalesProfileFromDataList(movieSalesProfileList);
                movieSalesProfiles.Add(currentMovieSalesProfile);
            }

            return movieSalesProfiles.AsQueryable();
        }

        static ScheduledFilmSalesProfileLink GetMovieSalesProfileFromDataList(DCList movieSalesProfileList)
        {
            // String columns are read with FieldValueNoNull, and the two int id columns with
            // FieldValue, unboxed straight to int.
            var movieSalesProfile = new ScheduledFilmSalesProfileLink
            {
                CinemaId = (string) movieSalesProfileList.FieldValueNoNull("Cinema_strID"),
                ScheduledFilmSalesProfileLinkId = (int) movieSalesProfileList.FieldValue("MovieSalesProfile_intID"),
                ScheduledFilmId = (string) movieSalesProfileList.FieldValueNoNull("Movie_strCode"),
                SalesProfileId = (int) movieSalesProfileList.FieldValue("SalesProfile_intID")
            };

            return movieSalesProfile;
        }
    }
}
