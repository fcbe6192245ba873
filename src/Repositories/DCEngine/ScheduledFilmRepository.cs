/*
 * Queries scheduled films from the movies table of each cinema and returns them as ScheduledFilm
 * objects. QueryScheduledFilms builds a single SELECT from a set of query options, left-joins
 * play-through session data, and maps each row in LoadScheduledFilmFromDataList. The join can
 * yield several rows for one film. When marathon support is requested, child films are nested
 * under their play-through parent and then removed from the top level; otherwise only the first
 * row for each ID is kept. GetAll and GetSingleScheduledFilm both go through QueryScheduledFilms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Calrevel.Add.DCEngine;
using Calrevel.Data;
using Calrevel.Web.Data.Sql;
using Calrevel.Web.Repository;


namespace Calrevel.Connect.Repositories.DCEngine
{
    public class ScheduledFilmRepository : IScheduledFilmRepository
    {
        private readonly Data.DCEngine _data;

        public ScheduledFilmRepository(Data.DCEngine data)
        {
            _data = data;
        }

        /// <summary>
        /// Default query options add no filter conditions, so every film row is loaded and
        /// processed in memory.
        /// </summary>
        public IQueryable<ScheduledFilm> GetAll()
        {
            return QueryScheduledFilms(new ScheduledFilmQueryOptions()).AsQueryable();
        }

        /// <summary>
        /// Both ids are required. SingleOrDefault returns null when nothing matches and throws if
        /// more than one film is left after processing.
        /// </summary>
        public ScheduledFilm GetSingleScheduledFilm(string cinemaId, string scheduledFilmId)
        {
            if (string.IsNullOrEmpty(cinemaId))
                throw new ArgumentException("cinemaId cannot be null or empty");
            if (string.IsNullOrEmpty(scheduledFilmId))
                throw new ArgumentException("scheduledFilmId cannot be null or empty");

            var queryOptions = new ScheduledFilmQueryOptions
                                   {
                                       CinemaId = cinemaId,
                                       ScheduledFilmId = scheduledFilmId
                                   };

            var result = QueryScheduledFilms(queryOptions);
            return result.SingleOrDefault();
        }

        public IEnumerable<ScheduledFilm> QueryScheduledFilms(ScheduledFilmQueryOptions queryOptions)
        {
            // The CASE expression sets parentFilmId to null when the film is itself the
            // play-through parent. As a result, only child films carry a parent id, and the
            // marathon step uses that to tell children from parents.
            string selectFields = @"
                parentFilmId = (CASE WHEN ms.parentFilmId = m.Movie_strID THEN NULL ELSE ms.parentFilmId END),
                ms.playThroughId,
                m.Movie_strID,
                m.Cinema_strID,
                m.HOPK,
                m.Movie_HOFilmCode,
                m.Movie_strName,
                m.Movie_strName_2,
                m.Movie_strRating,
                m.Movie_strRating_2,
                m.Movie_strRating_Description,
                m.Movie_strRating_Description_2,
                m.Movie_intList_Pos,
                m.Movie_strPlaythroughMarketingFilm";

            var joinStatement = "";
            // The derived table pairs each session's film, the parent, with the films in
            // play-through sessions tied to it, the children. A film matches as either parent or
            // child in the same cinema. The LEFT JOINs keep films that have no play-through, with
            // null parentFilmId and playThroughId.
            joinStatement += @" 
                LEFT JOIN (
	                SELECT 
		                ss.Movie_strID parentFilmId, 
		                pts.Movie_strID childFilmId,
                        pts.Session_strPlaythroughID playThroughId,
                        ss.Cinema_strID
                    FROM tblSessions ss
	                LEFT JOIN tblPlaythroughSessions pts ON pts.Session_strPlaythroughID = ss.Session_strID AND pts.Cinema_strID = ss.Cinema_strID
                ) AS ms ON (m.Movie_strID = ms.parentFilmId OR m.Movie_strID = ms.childFilmId) AND m.Cinema_strID = ms.Cinema_strID";

            // Each condition is added only when its option has a value, so unset options do not
            // narrow the result.
            var sqlWhereClauseBuilder = new SqlWhereClauseBuilder()
                .AppendIfParamNotNullOrEmpty("m.Cinema_strID = {0}", queryOptions.CinemaId)
                .AppendListIfAny("m.Cinema_strID IN ({0})", queryOptions.CinemaIds)
                .AppendIfParamNotNullOrEmpty("m.Movie_strID = {0}", queryOptions.ScheduledFilmId)
                .AppendIfParamNotNullOrEmpty("m.HOPK = {0}", queryOptions.FilmHOPK)
                .AppendIfParamNotNullOrEmpty("m.Movie_HOFilmCode = {0}",queryOptions.FilmHOCode)
                .AppendIfParamNotNullOrEmpty("(SELECT TOP 1 1 FROM tblSessions s WHERE s.Movie_strID = m.Movie_strID AND s.Session_strSalesChannels LIKE '%{0}%') = 1", queryOptions.SalesChannel == null ? null : queryOptions.SalesChannel.Replace("'", "''"), false);

            // DISTINCT removes rows that are exactly identical. HasAdvanceSaleRule is 1 when a
            // sales profile row exists for the film in the same cinema and 0 otherwise.
            var sql = string.Format(@"
                SELECT DISTINCT {0}, {1}
                FROM tblMovies m
                {2}
                {3}", 
                selectFields, 
                @"
                HasAdvanceSaleRule = (
	                CASE 
                        WHEN EXISTS (SELECT 1 from tblMovieSalesProfile p WHERE p.Movie_strCode = m.Movie_strID AND p.Cinema_strID = m.Cinema_strID)
		                THEN 1
		                ELSE 0
		            END)", 
                joinStatement, 
                sqlWhereClauseBuilder);

            using (var reader = _data.OpenReader(sql))
            {
                // OpenReader signals failure by returning null, so the check must happen before
                // any row is read.
                if (reader == null)
                    throw new Exception("Could not load list of Scheduled Films. Consult DCEngine error logs for details");

                var scheduledFilmCollection = GetScheduledFilmsFromDataList(reader).ToList();
                if (queryOptions.IsSupportsMarathons)
                {
                    //Do ojoin when play through is marathons 
                    scheduledFilmCollection = scheduledFilmCollection
                                                .GroupJoin(scheduledFilmCollection,
                                                                p => p.ScheduledFilmId, 
                                                                c => c.PlayThroughParentFilmId,
                                                                (p, c) => 
                                                                { 
                                                                   // Children are matched by parent id and then
                                                                   // narrowed to the parent's own play-through and
                                                                   // cinema. For example, parent A in play-through P1,
                                                                   // with rows B and C that carry parent A and P1, ends
                                                                   // up with PlayThroughFilms [B, C].
                                                                   p.PlayThroughFilms = c.Where(
                                                                        f => f.PlayThroughId == p.PlayThroughId && 
                                                                             f.CinemaId == p.CinemaId).ToList(); 
                                                                        return p;
                                                                })
                                                .ToList();
                    // Child rows have now been copied into their parents, so removing them leaves
                    // only top-level films. In the example, only A remains.
                    scheduledFilmCollection.RemoveAll(s => !String.IsNullOrEmpty(s.PlayThroughParentFilmId));
                }
                else
                {
                    // Without marathon nesting, the extra rows from the join are collapsed by
                    // keeping the first film for each ID value.
                    scheduledFilmCollection = scheduledFilmCollection
                                                .GroupBy(f => f.ID)
                                                .Select(g => g.First())
                                                .ToList();
                }

                return scheduledFilmCollection;
            }
        }

        static IEnumerable<ScheduledFilm> GetScheduledFilmsFromDataList(IDCDataReader reader)
        {
            var films = new List<ScheduledFilm>();

            while (reader.MoveNext())
            {
                var scheduledFilm = new ScheduledFilm();
                LoadScheduledFilmFromDataList(reader, scheduledFilm);
                films.Add(scheduledFilm);
            }

            return films;
        }

        /// <summary>
        /// GetString calls without a default and FieldValueNoNull calls with a default differ only
        /// in how a null column is treated. HasSalesProfileRules is true only when the computed
        /// flag is 1.
        /// </summary>
        static void LoadScheduledFilmFromDataList(IDCDataReader reader, ScheduledFilm scheduledFilm)
        {
            scheduledFilm.ScheduledFilmId = reader.GetString("Movie_strID");
            scheduledFilm.CinemaId = reader.GetString("Cinema_strID", null);
            scheduledFilm.FilmHOPK = reader.GetString("HOPK", null);
            scheduledFilm.FilmHOCode = reader.GetString("Movie_HOFilmCode", null);
            scheduledFilm.Title = reader.GetString("Movie_strName", null);
            scheduledFilm.TitleAlt = reader.GetString("Movie_strName_2");
            scheduledFilm.Rating = reader.GetString("Movie_strRating", null);
            scheduledFilm.RatingAlt = reader.GetString("Movie_strRating_2");
            scheduledFilm.RatingDescription = reader.GetString("Movie_strRating_Description", null);
            scheduledFilm.RatingDescriptionAlt = reader.GetString("Movie_strRating_Description_2", null);
            scheduledFilm.DisplaySequence = (int?)reader.FieldValueNoNull("Movie_intList_Pos", null);
            scheduledFilm.HasSalesProfileRules = (int)reader.FieldValueNoNull("HasAdvanceSaleRule", 0) == 1;
            // The comparison is case-insensitive, so "y" and "Y" both mark a marketing film, and a
            // null value falls back to "N".
            scheduledFilm.IsPlayThroughMarketingFilm = reader.FieldValueNoNull("Movie_strPlaythroughMarketingFilm", "N").ToString().ToUpper() == "Y";
            scheduledFilm.PlayThroughParentFilmId = reader.GetString("parentFilmId", null);
            scheduledFilm.PlayThroughId = reader.GetString("playThroughId", null);
        }
    }
}
