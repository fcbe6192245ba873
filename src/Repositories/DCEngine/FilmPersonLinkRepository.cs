/*
 * Loads film-to-person links from tblFilmPerson through the injected DCEngine, either every row or
 * only the rows for one film code. Both public queries throw ApplicationException when GetList
 * reports failure. Otherwise they copy every row of the DCList into FilmPersonLink objects inside
 * a using block, so the list is disposed only after all rows are in memory. Each row's type code
 * is also mapped to a FilmPersonRole.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Data;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class FilmPersonLinkRepository : IFilmPersonLinkRepository
    {
        /// <summary>
        /// Shared base query. GetFilmPersonLinksForFilm appends its WHERE clause straight after
        /// this text, so it must stay a plain SELECT with no trailing clauses.
        /// </summary>
        private const string Sql = "SELECT * FROM tblFilmPerson";
        private readonly Data.DCEngine _data;

        public FilmPersonLinkRepository(Data.DCEngine data)
        {
            _data = data;
        }

        public IQueryable<FilmPersonLink> GetAll()
        {
            DCList dataList = null;

            if (_data.GetList(Sql, ref dataList) == false)
            {
                throw new ApplicationException(
                    "Could not load list of FilmPersons. Consult DCEngine error logs for details");
            }

            using (dataList)
            {
                return GetFilmPersonsFromDataList(dataList);
            }
        }

        public IEnumerable<FilmPersonLink> GetFilmPersonLinksForFilm(string filmId)
        {
            // The film code goes through SQLServerStr before it is spliced in, giving "SELECT *
            // FROM tblFilmPerson WHERE Film_strCode = " followed by that result.
            var sql = string.Format("{0} WHERE Film_strCode = {1}", Sql, Data.DCEngine.SQLServerStr(filmId));
            DCList dataList = null;

            if (_data.GetList(sql, ref dataList) == false)
            {
                throw new ApplicationException(
                    "Could not load list of FilmPersons for film. Consult DCEngine error logs for details");
            }

            using (dataList)
            {
                return GetFilmPersonsFromDataList(dataList);
            }
        }

        /// <summary>
        /// Moves the cursor forward with MoveNext until it returns false and fills a List. The
        /// returned IQueryable is therefore an in-memory copy that stays usable after the DCList is
        /// disposed, and zero rows give an empty query.
        /// </summary>
        private static IQueryable<FilmPersonLink> GetFilmPersonsFromDataList(DCList dataList)
        {
            List<FilmPersonLink> filmPersons = new List<FilmPersonLink>();
            while (dataList.MoveNext())
            {
                var filmPerson = new FilmPersonLink();
                GetFilmPersonFromDataList(dataList, filmPerson);
                filmPersons.Add(filmPerson);
            }
            return filmPersons.AsQueryable();
        }

        private static void GetFilmPersonFromDataList(DCList dataList, FilmPersonLink filmPersonLink)
        {
            filmPersonLink.FilmId = (String)dataList.FieldValue("Film_strCode");
            filmPersonLink.PersonId = (String)dataList.FieldValueNoNull("Person_strCode");
            filmPersonLink.PersonType = (String)dataList.FieldValueNoNull("FPerson_strType");
            filmPersonLink.Role = ParseFilmPersonRole(filmPersonLink.PersonType);
        }

        /// <summary>
        /// Matches the single-letter codes exactly and case-sensitively. "D" gives Director, while
        /// "d", an empty string or any other code falls through to Undefined.
        /// </summary>
        private static FilmPersonRole ParseFilmPersonRole(string type)
        {
            switch (type)
            {
                case "P":
                    return FilmPersonRole.Producer;
                case "D":
                    return FilmPersonRole.Director;
                case "A":
                    return FilmPersonRole.Actor;
                default:
                    return FilmPersonRole.Undefined;
            }
        }

    }
}
