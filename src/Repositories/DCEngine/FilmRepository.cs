/*
 * Reads films from tblFilm and writes customer rating totals back to it, all through one injected
 * DCEngine connection. Every read joins the shared SelectFields column list with an
 * IsScheduledAtCinema expression into a SQL string, opens a reader and passes it to
 * GetFilmsFromDataList. That method turns rows into Film objects and keeps one per film code. A
 * film links to tblMovies rows by its code against HOPK or by its head-office code against
 * Movie_HOFilmCode; two queries also accept its code against Movie_strID. Rows are copied into a
 * list before the reader is disposed, so the returned IQueryable is evaluated in memory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using Calrevel.Connect.Loyalty.CustomerRatings;
using Calrevel.Data;
using Calrevel.Web.Data.Sql;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class FilmRepository : IFilmRepository, IGetAllRepository<Film>
    {
        /// <summary>
        /// Produces IsScheduledAtCinema: 1 when some tblMovies row has HOPK equal to the film code;
        /// otherwise 1 when a tblMovies row with empty or null HOPK shares the film's non-empty
        /// head-office code; otherwise 0. So a movie row that carries an HOPK only counts for the
        /// film with that code. The text refers to alias F, so every query that embeds it must
        /// alias tblFilm as F.
        /// </summary>
        private const string IsScheduledAtCinemaSql = @"
          IsScheduledAtCinema =
           (
            (CASE WHEN EXISTS (
              SELECT 1 FROM tblMovies M 
              WHERE F.Film_strCode = M.HOPK
        ) 
             THEN 1
             ELSE
        (CASE WHEN EXISTS (
        		SELECT 1 FROM tblMovies M 
        		WHERE
        			F.Film_strHOFilmCode IS NOT NULL
        			AND F.Film_strHOFilmCode <> ''
        			AND F.Film_strHOFilmCode = M.Movie_HOFilmCode
        			AND (M.HOPK IS NULL OR M.HOPK = '')
        		) 
        	THEN 1
        	ELSE 0
        	END)
             END)
           )
             ";
        private readonly Calrevel.Data.DCEngine _data;

        /// <summary>
        /// Columns read by every film query except the IsScheduledAtCinema column.
        /// GetFilmsFromDataList reads these names one by one, so a column added or removed here
        /// must change there too.
        /// </summary>
        private string SelectFields = @"
	        Film_strCode,
	        Film_strTitle,
	        Film_strTitleAlt,
	        Film_strCensor,
	        Film_strCensorAlt,
	        Film_strContent,
	        Film_strContentAlt,
	        Film_strDescriptionLong,
	        Film_strDescriptionAlt,
	        Film_strShortDesc,
	        Film_strShortDescAlt,
	        Film_strHOFilmCode,
	        Film_intDuration,
	        Film_dtmOpeningDate,
	        Film_strURLforTrailer,
	        Film_strUpcomingFeatureFlag,
	        Film_strURL1,
	        FilmCat_strCode, 
	        Film_strTwitterTag,
	        Film_strShortCode,
            Film_strCorporateId,
            Film_intCustomerRatingCount,
            Film_decCustomerRatingAverage,
            Film_intTrailerCustomerRatingCount,
            Film_intTrailerCustomerRatingCountLiked,
            Film_strFilmWebID";

        public FilmRepository(Calrevel.Data.DCEngine data)
        {
            _data = data;
        }

        /// <summary>
        /// Passes freshly built options; when they carry no opening date, the WHERE text is empty
        /// and every film in tblFilm is returned.
        /// </summary>
        public IQueryable<Film> GetAll()
        {
            return QueryFilms(new FilmQueryOptions());
        }

        public IQueryable<Film> QueryFilms(FilmQueryOptions queryOptions)
        {
            // The select list is the shared columns followed by the computed IsScheduledAtCinema
            // column, joined with a comma.
            var composedSelectFields = string.Format("{0}, {1}", SelectFields, IsScheduledAtCinemaSql);
            // Whatever this returns is appended directly after "FROM tblFilm F", so an empty
            // string selects all films.
            var queryWhere = BuildWhereClauseFromQueryOptions(queryOptions);
            
            var sql = string.Format("SELECT {0} FROM tblFilm F {1}", composedSelectFields, queryWhere);

            using (var rdr = _data.OpenReader(sql))
            {
                // The rows are copied into a list inside this block, so the result can still be
                // used after the reader is disposed.
                return GetFilmsFromDataList(rdr);
            }
        }

        /// <summary>
        /// Returns films that have at least one session at or after startDate and, when endDate is
        /// given, strictly before it. For a start and an end seven days later, a session exactly at
        /// the end instant is excluded. Matching tblMovies keys go into a temp table first, and
        /// that table is then joined to tblFilm. The temp table is dropped before SELECT INTO so
        /// one left on the connection by an earlier call doesn't make the insert fail, and it is
        /// dropped again afterwards. A film scheduled at several cinemas joins several movie rows,
        /// and the per-ID grouping in GetFilmsFromDataList collapses those duplicate rows.
        /// </summary>
        public IQueryable<Film> GetFilmsWithSessionsInDateRange(DateTime startDate, DateTime? endDate = null)
        {
            // endDate is exclusive (<)
            var endDateFilter = endDate.HasValue ? string.Format(@" AND S.Session_dtmDate_Time < {0}", Calrevel.Data.DCEngine.SQLServerStr(endDate.Value)) : ""; 

            // the subselect is required to be able to join with the films (we can't INNER JOIN on a EXISTS cluase)
            var sql = string.Format(@"
                IF OBJECT_ID('tempdb..#MoviesWithinDateRange') IS NOT NULL DROP TABLE #MoviesWithinDateRange

	            SELECT DISTINCT M.HOPK, M.Movie_HOFilmCode, M.Movie_strID
	                INTO #MoviesWithinDateRange
	                FROM tblMovies M
	                WHERE
		                (
			                SELECT TOP 1 1
			                FROM tblSessions S
			                WHERE 
				                M.Cinema_strID = S.Cinema_strID
				                    AND 
				                M.Movie_strID = S.Movie_strID
				                    AND
				                S.Session_dtmDate_Time >= {0}{1}
		                ) = 1

                SELECT {2}, {3}
	                FROM
	                    tblFilm F
	                    INNER JOIN 
	                    #MoviesWithinDateRange M
			                ON 
				                (M.HOPK <> '' AND M.HOPK IS NOT NULL AND F.Film_strCode = M.HOPK)
					                OR
				                (M.Movie_HOFilmCode <> '' AND M.Movie_HOFilmCode IS NOT NULL AND F.Film_strHOFilmCode = M.Movie_HOFilmCode)
					                OR
				                F.Film_strCode = M.Movie_strID
		
                IF OBJECT_ID('tempdb..#MoviesWithinDateRange') IS NOT NULL DROP TABLE #MoviesWithinDateRange
                ", Calrevel.Data.DCEngine.SQLServerStr(startDate), endDateFilter, SelectFields, IsScheduledAtCinemaSql);

            using (var rdr = _data.OpenReader(sql))
            {
                return GetFilmsFromDataList(rdr);
            }
        }
        
        /// <summary>
        /// Filters on the same code that GetFilmsFromDataList groups by, so at most one film
        /// remains and SingleOrDefault yields that film or null.
        /// </summary>
        public Film GetFilmByCode(string filmCode)
        {
            var filmCodeFilter = string.Format("Film_strCode = {0}", Calrevel.Data.DCEngine.SQLServerStr(filmCode));

            var query = string.Format("SELECT {0}, {1} FROM tblFilm F WHERE {2}", SelectFields, IsScheduledAtCinemaSql, filmCodeFilter);
            
            using (var rdr = _data.OpenReader(query))
            {
                return GetFilmsFromDataList(rdr).SingleOrDefault();
            }
        }

        /// <summary>
        /// The grouping is by film code, not head-office code, so if two films share this
        /// head-office code, SingleOrDefault throws InvalidOperationException instead of choosing
        /// one.
        /// </summary>
        public Film GetFilmByHoCode(string filmHoCode)
        {
            var filmCodeFilter = string.Format("Film_strHOFilmCode = {0}", Calrevel.Data.DCEngine.SQLServerStr(filmHoCode));

            var query = string.Format("SELECT {0}, {1} FROM tblFilm F WHERE {2}", SelectFields, IsScheduledAtCinemaSql, filmCodeFilter);

            using (var rdr = _data.OpenReader(query))
            {
                return GetFilmsFromDataList(rdr).SingleOrDefault();
            }
        }

        /// <summary>
        /// Writes the rating totals onto the matching tblFilm rows. A null FilmIdentifier returns
        /// without any database call. The WHERE clause matches Film_strCode to Hopk and
        /// Film_strHOFilmCode to HoCode, each only when that identifier is non-empty, so one call
        /// can update several rows. With Hopk empty and HoCode set, every film carrying that
        /// head-office code is updated. With both empty, nothing is updated.
        /// </summary>
        public void UpdateCustomerRating(FilmRatingSummary filmRatingSummary)
        {
            if (filmRatingSummary.FilmIdentifier == null)
            {
                // no integeration with host yet
                return;
            }

            // These defaults are written when a statistics block is missing, so the stored counts
            // reset to 0 and the stored average resets to null rather than keeping their old
            // values.
            int ratingCount = 0;
            decimal? ratingAverage = null;

            int trailerRatingCount = 0;
            int trailerRatingCountLiked = 0;
            if (filmRatingSummary.FilmRatingStatistics != null)
            {
                ratingCount = filmRatingSummary.FilmRatingStatistics.RatingCount;
                ratingAverage = filmRatingSummary.FilmRatingStatistics.AverageScore;
            }
    
            if (filmRatingSummary.FilmTrailerRatingStatistics != null)
            {
                trailerRatingCount = filmRatingSummary.FilmTrailerRatingStatistics.RatingCount;
                trailerRatingCountLiked = filmRatingSummary.FilmTrailerRatingStatistics.RatingCountLiked;
            }

            var sql = string.Format(@"update tblFilm set 
                                    Film_intCustomerRatingCount={0},
                                    Film_decCustomerRatingAverage={1},
                                    Film_intTrailerCustomerRatingCount={2},
                                    Film_intTrailerCustomerRatingCountLiked={3}
                                 where
                                    (
                                        (IsNull({4},'') <> '' and Film_strCode={4})
                                            or
                                        (IsNull({5},'') <> '' and Film_strHOFilmCode={5})
                                    )", 
                                    
            Calrevel.Data.DCEngine.SQLServerStr(ratingCount),
            Calrevel.Data.DCEngine.SQLServerStr(ratingAverage),
            Calrevel.Data.DCEngine.SQLServerStr(trailerRatingCount),
            Calrevel.Data.DCEngine.SQLServerStr(trailerRatingCountLiked),
            Calrevel.Data.DCEngine.SQLServerStr(filmRatingSummary.FilmIdentifier.Hopk),
            Calrevel.Data.DCEngine.SQLServerStr(filmRatingSummary.FilmIdentifier.HoCode));

            _data.Exec(sql);                                    
        }
    
        /// <summary>
        /// Finds the film linked to one tblMovies row, chosen by cinema and movie ID, using the
        /// same three-way join as the date-range query. That one movie row can match different
        /// films through HOPK, the head-office code or Movie_strID. With no ORDER BY,
        /// FirstOrDefault then takes whichever film the reader returns first, or null when the
        /// movie row doesn't exist.
        /// </summary>
        public Film GetFilmForScheduledFilm(string cinemaId, string scheduledFilmId)
        {
            // INNER JOIN ensures only films scheduled at the cinema will be retrived
            var scheduledFilmFilter = string.Format(@"
	            INNER JOIN
	            tblMovies M
	            ON 
		            (M.HOPK <> '' AND M.HOPK IS NOT NULL AND F.Film_strCode = M.HOPK)
			            OR
		            (M.Movie_HOFilmCode <> '' AND M.Movie_HOFilmCode IS NOT NULL AND F.Film_strHOFilmCode = M.Movie_HOFilmCode)
			            OR
		            M.Movie_strID = F.Film_strCode
                WHERE
	                M.Cinema_strID = {0}
	                    AND
	                M.Movie_strID = {1}
                ",
                Calrevel.Data.DCEngine.SQLServerStr(cinemaId),
                Calrevel.Data.DCEngine.SQLServerStr(scheduledFilmId));

            // The INNER JOIN only returns films tied to a scheduled movie row, so
            // IsScheduledAtCinema can be the constant 1 here instead of the EXISTS expression.
            var sql = string.Format(
                "SELECT {0}, {1} FROM tblFilm F {2}",
                SelectFields,

                // hard code the IsScheduledAtCinema as the Film is scheduled (otherwise the query conforms to the same (complex) EXISTS query as the other "GetFilm" queries))
                @"
	            IsScheduledAtCinema = 1
            ",
                scheduledFilmFilter);

            using (var rdr = _data.OpenReader(sql))
            {
                return GetFilmsFromDataList(rdr).FirstOrDefault();
            }
        }

        /// <summary>
        /// Without OnlyIncludeComingSoonFilmsOpeningAfterDate the result is "" and no filter
        /// applies. With it, the filter keeps films that open on or after that date and have the
        /// upcoming flag 'Y'. Both conditions are always added together.
        /// </summary>
        private static string BuildWhereClauseFromQueryOptions(FilmQueryOptions queryOptions)
        {
            if (queryOptions.OnlyIncludeComingSoonFilmsOpeningAfterDate.HasValue == false)
            {
                // there is no query options, return no where clause (select all)
                return "";
            }

            var queryWhere = new SqlWhereClauseBuilder()
                .AppendIfDateNotNull(
                    "F.Film_dtmOpeningDate >= {0}",
                    queryOptions.OnlyIncludeComingSoonFilmsOpeningAfterDate,
                    true)
                .Append("F.Film_strUpcomingFeatureFlag = 'Y'");

            return queryWhere.ToString();
        }

        /// <summary>
        /// Turns each reader row into a Film, using the second argument of each getter as the value
        /// for a missing or null column. RunTime and OpeningDate are unboxed directly, so those
        /// columns must come back as a short and a DateTime; any other boxed type throws
        /// InvalidCastException. IsComingSoon is true only when the flag is exactly "Y".
        /// </summary>
        private static IQueryable<Film> GetFilmsFromDataList(IDCDataReader reader)
        {
            var films = new List<Film>();

            while (reader.Read())
            {
                var film = new Film
                {
                    ID = reader.GetString("Film_strCode"),
                    Title = reader.GetString("Film_strTitle", null),
                    TitleAlt = reader.GetString("Film_strTitleAlt", null),
                    Rating = reader.GetString("Film_strCensor", null),
                    RatingAlt = reader.GetString("Film_strCensorAlt", null),
                    RatingDescription = reader.GetString("Film_strContent", null),
                    RatingDescriptionAlt = reader.GetString("Film_strContentAlt", null),
                    Synopsis = reader.GetString("Film_strDescriptionLong", null),
                    SynopsisAlt = reader.GetString("Film_strDescriptionAlt", null),
                    ShortSynopsis = reader.GetString("Film_strShortDesc", null),
                    ShortSynopsisAlt = reader.GetString("Film_strShortDescAlt", null),
                    HOFilmCode = reader.GetString("Film_strHOFilmCode", null),
                    RunTime = (short?) reader.GetValue("Film_intDuration", null),
                    OpeningDate = (DateTime?) reader.GetValue("Film_dtmOpeningDate", null),
                    TrailerUrl = reader.GetString("Film_strURLforTrailer", null),
                    IsComingSoon = object.Equals(reader.FieldValueNoNull("Film_strUpcomingFeatureFlag", null), "Y"),
                    WebsiteUrl = reader.GetString("Film_strURL1", null),
                    GenreId = reader.GetString("FilmCat_strCode", null),
                    TwitterTag = reader.GetString("Film_strTwitterTag", null),
                    IsScheduledAtCinema = reader.GetInt32("IsScheduledAtCinema", 0) == 1,
                    ShortCode = reader.GetString("Film_strShortCode", null),
                    CorporateFilmId = reader.GetString("Film_strCorporateId", null),
                    CustomerRatingStatistics = new FilmRatingStatistics()
                    {
                        RatingCount = reader.GetInt32("Film_intCustomerRatingCount", 0),
                        AverageScore = reader.GetDecimal("Film_decCustomerRatingAverage", -1),
                    },
                    CustomerRatingTrailerStatistics = new FilmTrailerRatingStatistics()
                    {
                        RatingCount = reader.GetInt32("Film_intTrailerCustomerRatingCount", 0),
                        RatingCountLiked = reader.GetInt32("Film_intTrailerCustomerRatingCountLiked", 0)
                    },
                    FilmWebId = reader.GetString("Film_strFilmWebID", null)
                };

                // An average of -1 is the getter's fallback for a null column, and here it becomes
                // null, so a film with no ratings reports no average. Any other negative stored
                // value is also turned into null.
                if(film.CustomerRatingStatistics.AverageScore < 0)
                {
                    film.CustomerRatingStatistics.AverageScore = null;
                }

                films.Add(film);
            }

            // distinct on Film.ID
            films = films
                .GroupBy(f => f.ID)
                .Select(g => g.First())
                .ToList();

            // AsQueryable over a List, so LINQ applied by callers runs in memory, not as SQL.
            return films.AsQueryable();
        }
    }
}
