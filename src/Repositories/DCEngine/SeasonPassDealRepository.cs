/*
 * Loads season pass deals from the DCEngine database in one SQL batch and attaches each deal's
 * ticket type group and film groups. GetSql builds five SELECTs that share a temp table of
 * matching deals. GetSeasonPassDeals reads the five result sets in that same order. Each child
 * result set becomes a lookup keyed by a comma-joined cinema id and parent id. The public methods
 * differ only in the filter passed to GetSql: none, cinema plus promotion code, or cinema plus a
 * promotion ticket type id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Connect.QueryContracts.Queries.SeasonPasses;
using Calrevel.Data;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class SeasonPassDealRepository : ISeasonPassDealRepository
    {
        private readonly Data.DCEngine _data;

        public SeasonPassDealRepository(Data.DCEngine data)
        {
            _data = data;
        }

        /// <summary>
        /// Returns every deal that meets the fixed season pass criteria in the SQL, because GetSql
        /// called with no arguments adds no cinema or promotion filter; the result is already
        /// loaded into memory.
        /// </summary>
        public IQueryable<SeasonPassDeal> GetAll()
        {
            return GetSeasonPassDeals(GetSql());
        }

        public SeasonPassDeal GetSingleSeasonPassDeal(string cinemaId, string promotionId)
        {
            // Both ids must be non-empty: with an empty cinema id GetSql adds no filter, and
            // FirstOrDefault would return an arbitrary deal from the full set.
            if (string.IsNullOrEmpty(cinemaId))
            {
               throw new ArgumentNullException("cinemaId");
            }
            if (string.IsNullOrEmpty(promotionId))
            {
                throw new ArgumentNullException("promotionId");
            }

            // Returns null when no deal matches the cinema and promotion code.
            return GetSeasonPassDeals(GetSql(cinemaId, promotionId)).FirstOrDefault();
        }

        /// <summary>
        /// The SQL first resolves which promotion code owns the given ticket type at this cinema,
        /// then filters deals by that code; returns null when nothing matches.
        /// </summary>
        public SeasonPassDeal GetSingleSeaonPassDealForPromotionTicketType(string cinemaId, int promotionTicketTypeId)
        {
            if (string.IsNullOrEmpty(cinemaId))
            {
                throw new ArgumentNullException("cinemaId");
            }

            //Find the season pass deal where ticket type group contains ticket type with given id
            return GetSeasonPassDeals(GetSql(cinemaId, promotionTicketTypeId: promotionTicketTypeId)).FirstOrDefault();
        }


        /// <summary>
        /// Runs the batch and reads its result sets strictly in GetSql's order: deals, ticket type
        /// groups, ticket types, film groups, films. Changing one order without the other makes the
        /// column reads hit the wrong set. The deals list is fully built before the reader is
        /// disposed, so the returned queryable runs over memory only.
        /// </summary>
        private IQueryable<SeasonPassDeal> GetSeasonPassDeals(string sql)
        {
            using (var dataReader = _data.OpenReader(sql))
            {
                // A null reader is treated as a failed query, not as an empty result.
                if (dataReader == null) 
                    throw new Exception("Could not load list of season pass deals. Consult DCEngine error logs for details");

                IEnumerable<SeasonPassDeal> deals = GetSeasonPassDealsFromDataReader(dataReader);

                // NextResult moves to the next SELECT of the batch, and each reader helper
                // consumes its set with MoveNext until the set is exhausted.
                dataReader.NextResult();
                var ticketTypeGroups = GetSeasonPassDealTicketTypeGroupsFromDataReader(dataReader);

                dataReader.NextResult();
                var ticketTypes = GetSeasonPassTicketTypesFromDataReader(dataReader);

                dataReader.NextResult();
                var filmGroups = GetSeasonPassDealFilmGroupsFromDataReader(dataReader);

                dataReader.NextResult();
                var films = GetSeasonPassDealFilmsFromDataReader(dataReader);

                foreach (SeasonPassDeal deal in deals)
                {
                    // Deals and their child groups are joined on cinema id plus promotion code:
                    // cinema "001" and promotion "SP1" give "001,SP1", the same key the group
                    // readers build from the same columns.
                    string compositeKey = deal.CinemaId + "," + deal.PromotionId;

                    //Get ticket type group
                    var ticketTypeGroup = ticketTypeGroups[compositeKey].FirstOrDefault();
                    // An ILookup indexer yields an empty sequence for an absent key, so a deal
                    // without a ticket type group gets null here; if several groups share the key,
                    // only the first is kept.
                    if (ticketTypeGroup != null)
                    {
                        // Ticket types are keyed by the group's cinema id and integer group id,
                        // e.g. "001,7", which is the form their reader helper builds.
                        string ticketTypeGroupCompositeKey = ticketTypeGroup.CinemaId + "," + ticketTypeGroup.SeasonPassDealTicketTypeGroupId;
                        ticketTypeGroup.TicketTypes = ticketTypes[ticketTypeGroupCompositeKey].ToArray();
                    }
                    deal.SeasonPassDealTicketTypeGroup = ticketTypeGroup;

                    //Get film groups
                    var dealFilmGroups = filmGroups[compositeKey].ToArray();
                    // Missing lookup keys yield empty sequences, so a deal with no film groups
                    // gets an empty array and a group with no films gets an empty Films array.
                    foreach (var filmGroup in dealFilmGroups)
                    {
                        string filmGroupCompositeKey = filmGroup.CinemaId + "," + filmGroup.SeasonPassDealFilmGroupId;
                        filmGroup.Films = films[filmGroupCompositeKey].ToArray();
                    }
                    deal.SeasonPassDealFilmGroups = dealFilmGroups;
                }

                return deals.AsQueryable();
            }
        }

        /// <summary>
        /// Reads the first result set into a list, so the deals can still be enumerated after the
        /// reader is disposed.
        /// </summary>
        private static IEnumerable<SeasonPassDeal> GetSeasonPassDealsFromDataReader(IDCDataReader dataReader)
        {
            var seasonPassDeals = new List<SeasonPassDeal>();
            while (dataReader.MoveNext())
            {
                var seasonPassDeal = new SeasonPassDeal
                {
                    CinemaId = dataReader.GetString("Cinema_strID"),
                    PromotionId = dataReader.GetString("PromotionH_strCode"),
                    CinemaEventCode = dataReader.GetString("Event_strCode")
                };

                seasonPassDeals.Add(seasonPassDeal);
            }

            return seasonPassDeals;
        }

        /// <summary>
        /// Collects ticket type groups paired with their deal key, then inverts the pairs with
        /// ToLookup so several groups can share one key. The key joins the group's own cinema id
        /// with the promotion code, matching the deal key built in GetSeasonPassDeals.
        /// </summary>
        private static ILookup<string, SeasonPassDealTicketTypeGroup> GetSeasonPassDealTicketTypeGroupsFromDataReader(IDCDataReader dataReader)
        {
            var ticketTypeGroups = new Dictionary<SeasonPassDealTicketTypeGroup, string>();

            while (dataReader.MoveNext())
            {
                var ticketTypeGroupCinemaId = dataReader.GetString("TicketTypeGroupCinemaId");
                var ticketTypeGroup = new SeasonPassDealTicketTypeGroup
                {
                    CinemaId = ticketTypeGroupCinemaId,
                    HOPK = dataReader.GetString("HOPK", null),
                    SeasonPassDealTicketTypeGroupId = dataReader.GetInt32("TicketTypeGroupId"),
                    ListComment = dataReader.GetString("TicketTypeGroupListComment", null),
                    ListCommentAlt = dataReader.GetString("TicketTypeGroupListCommentAlt", null)
                };

                var promotionId = dataReader.GetString("PromotionH_strCode");
                ticketTypeGroups.Add(ticketTypeGroup, ticketTypeGroupCinemaId + "," + promotionId);
            }

            return ticketTypeGroups.ToLookup(x => x.Value, x => x.Key);
        }

        /// <summary>
        /// Keys each ticket type by its cinema id and parent group id, so cinema "001" and group 7
        /// give "001,7". Money columns fall back to 0, and both cent limits go through
        /// ConvertZeroToNull.
        /// </summary>
        private static ILookup<string, SeasonPassTicketType> GetSeasonPassTicketTypesFromDataReader(IDCDataReader dataReader)
        {
            var ticketTypes = new Dictionary<SeasonPassTicketType, string>();

            while (dataReader.MoveNext())
            {
                var ticketTypeCinemaId = dataReader.GetString("TicketTypeCinemaId");
                var ticketType = new SeasonPassTicketType
                {
                    CinemaId = ticketTypeCinemaId,
                    SeasonPassTicketTypeId = dataReader.GetInt32("TicketTypeId"),
                    TicketTypeCode = dataReader.GetString("TicketTypeCode", null),
                    Description = dataReader.GetString("PromotionTT_strDescription", null),
                    DescriptionAlt = dataReader.GetString("PromotionTT_strDescriptionAltLang", null),
                    DiscountType = dataReader.GetString("PromotionTT_strPromoType", null),
                    Price = dataReader.GetDecimal("PromotionTT_curPrice", 0),
                    Discount = dataReader.GetDecimal("PromotionTT_curDiscount", 0),
                    PriceOff = dataReader.GetDecimal("PromotionTT_curPriceOff", 0),
                    MinimumPriceInCents = ConvertZeroToNull(dataReader.GetInt32("PromotionTT_intMinimumPriceInCents", 0)),
                    MaximumPriceInCents = ConvertZeroToNull(dataReader.GetInt32("PromotionTT_intMaximumPriceInCents", 0))
                };

                var ticketTypeGroupId = dataReader.GetInt32("TicketTypeGroupId");
                ticketTypes.Add(ticketType, string.Concat(ticketTypeCinemaId, ",", ticketTypeGroupId));
            }

            return ticketTypes.ToLookup(t => t.Value, t => t.Key);
        }

        /// <summary>
        /// Maps 0 to null, so a stored 0 or the 0 fallback for a missing value becomes "no limit";
        /// 250 stays 250.
        /// </summary>
        private static int? ConvertZeroToNull(int value)
        {
            return value == 0
                       ? (int?) null
                       : value;
        }

        /// <summary>
        /// Film groups use the same key as ticket type groups, cinema id plus promotion code; their
        /// minimum and maximum counts fall back to 0.
        /// </summary>
        private static ILookup<string, SeasonPassDealFilmGroup> GetSeasonPassDealFilmGroupsFromDataReader(IDCDataReader dataReader)
        {
            var filmGroups = new Dictionary<SeasonPassDealFilmGroup, string>();

            while (dataReader.MoveNext())
            {
                var cinemaId = dataReader.GetString("FilmGroupCinemaId");
                var filmGroup = new SeasonPassDealFilmGroup
                {
                    CinemaId = cinemaId,
                    HOPK = dataReader.GetString("HOPK", null),
                    SeasonPassDealFilmGroupId = dataReader.GetInt32("FilmGroupId"),
                    ListComment = dataReader.GetString("FilmGroupListComment", null),
                    ListCommentAlt = dataReader.GetString("FilmGroupListCommentAlt", null),
                    MinimumNumberRequired = dataReader.GetInt32("FilmGroupListMinRequired", 0),
                    MaximumNumberAvailable = dataReader.GetInt32("FilmGroupListMaxAvailable", 0)
                };

                var promotionId = dataReader.GetString("PromotionH_strCode");
                filmGroups.Add(filmGroup, cinemaId + "," + promotionId);
            }

            return filmGroups.ToLookup(t => t.Value, t => t.Key);
        }

        /// <summary>
        /// Keys each film by its cinema id and parent film group id, matching the key built for
        /// each film group in GetSeasonPassDeals.
        /// </summary>
        private static ILookup<string, SeasonPassFilm> GetSeasonPassDealFilmsFromDataReader(IDCDataReader dataReader)
        {
            var films = new Dictionary<SeasonPassFilm, string>();

            while (dataReader.MoveNext())
            {
                var filmCinemaId = dataReader.GetString("FilmCinemaId");
                var film = new SeasonPassFilm
                {
                    CinemaId = filmCinemaId,
                    SeasonPassFilmId = dataReader.GetInt32("FilmId"),
                    FilmCode = dataReader.GetString("FilmCode"),
                    Title = dataReader.GetString("Film_strTitle", null),
                    TitleAlt = dataReader.GetString("Film_strTitleAlt", null)
                };

                var filmGroupId = dataReader.GetInt32("FilmGroupId");
                films.Add(film, string.Concat(filmCinemaId, ",", filmGroupId));
            }

            return films.ToLookup(t=>t.Value, t=>t.Key);
        }

        /// <summary>
        /// The statement order here fixes the result set order that GetSeasonPassDeals reads. The
        /// clean-up statement comes last so the temp table still exists for the four child queries.
        /// </summary>
        private static string GetSql(string cinemaId = null, string promotionId = null, int? promotionTicketTypeId = null)
        {
            var sb = new StringBuilder();

            sb.AppendLine(GetSqlToSelectSeasonPassDeals(cinemaId, promotionId, promotionTicketTypeId));
            sb.AppendLine(GetSqlToSelectTicketTypeGroups());
            sb.AppendLine(GetSqlToSelectSeasonPassTicketTypes());
            sb.AppendLine(GetSqlToSelectFilmGroups());
            sb.AppendLine(GetSqlToSelectSeasonPassFilms());
            sb.AppendLine(GetSqlToCleanUp());

            return sb.ToString();
        }

        /// <summary>
        /// With a cinema id and a promotion code, both are compared directly. With a cinema id and
        /// a ticket type id instead, a DECLARE placed before the SELECT INTO resolves the promotion
        /// code into a variable, and the filter compares against it. Without a cinema id no filter
        /// is added, and a promotion code takes precedence over a ticket type id.
        /// </summary>
        private static string GetSqlToSelectSeasonPassDeals(string cinemaId, string promotionId, int? promotionTicketTypeId = null)
        {
            string pkSql = "";
            string decSql = "";
            if (!string.IsNullOrEmpty(cinemaId))
            {
                if (!string.IsNullOrEmpty(promotionId))
                {
                    pkSql = string.Format("AND ph.Cinema_strID = {0} AND ph.PromotionH_strCode = {1}",
                                  Data.DCEngine.SQLServerStr(cinemaId),
                                  Data.DCEngine.SQLServerStr(promotionId));
                }
                else if (promotionTicketTypeId.HasValue)
                {
                    pkSql = string.Format("AND ph.Cinema_strID = {0} AND ph.PromotionH_strCode = {1}",
                                  Data.DCEngine.SQLServerStr(cinemaId),
                                  "@PromotionH_strCode");

                    // If several distinct codes exist for the ticket type, SQL Server raises an
                    // error on the scalar subquery. If none exists, the variable stays NULL and
                    // the equality filter matches no deals.
                    decSql = string.Format(@"
            DECLARE @PromotionH_strCode varchar(10) = (
	        SELECT DISTINCT PromotionH_strCode 
	        FROM tblPromotionTicketType
	        WHERE
		        Cinema_strID = {0}
		        AND PromotionTT_intID = {1}
		        )", Data.DCEngine.SQLServerStr(cinemaId), promotionTicketTypeId.Value);
                }
            }

            // The leading DROP clears a temp table left on the same connection. The trailing
            // SELECT returns the deal rows as the first result set, while #SeasonPassDeals limits
            // the four child queries to these deals.
            return string.Format(
            @"IF OBJECT_ID('tempdb..#SeasonPassDeals') IS NOT NULL DROP TABLE #SeasonPassDeals

            {1}

            SELECT DISTINCT ph.Cinema_strID, ph.PromotionH_strCode, e.Event_strCode
            INTO #SeasonPassDeals
            FROM dbo.tblPromotionHeader ph
            INNER JOIN dbo.tblEvent e ON ph.Cinema_strID = e.Cinema_strID AND ph.Event_strCode = e.Event_strCode
            WHERE ph.PromotionH_strPromoType = 'L' AND ph.PromotionH_strDealType = 'S'
                AND e.Event_strHasSeasonPasses = 'Y' {0}

            SELECT Cinema_strID, PromotionH_strCode, Event_strCode FROM #SeasonPassDeals", pkSql, decSql); 
        }

        /// <summary>
        /// Selects type 'Y' deal groups of the deals in the temp table; PromotionH_strCode is
        /// returned so the reader can build each group's deal key.
        /// </summary>
        private static string GetSqlToSelectTicketTypeGroups()
        {
            return
            @"
            SELECT 
	            pdg.Cinema_strID AS 'TicketTypeGroupCinemaId',
                pdg.HOPK,
                pdg.PromotionDG_intID AS 'TicketTypeGroupId',
	            pdg.PromotionH_strCode,
	            pdg.PromotionDG_strType,
	            pdg.PromotionDG_strListComment AS 'TicketTypeGroupListComment',
	            pdg.PromotionDG_strListCommentAltLang AS 'TicketTypeGroupListCommentAlt'
            FROM dbo.tblPromotionDealGroup pdg
            WHERE pdg.PromotionDG_strType = 'Y'
	            AND EXISTS (SELECT 1 FROM #SeasonPassDeals spd 
				            WHERE pdg.Cinema_strID = spd.Cinema_strID AND pdg.PromotionH_strCode = spd.PromotionH_strCode)";
        }

        /// <summary>
        /// Selects only ticket types with status 'A' in type 'Y' groups of listed deals, returning
        /// the group id that forms their lookup key.
        /// </summary>
        private static string GetSqlToSelectSeasonPassTicketTypes()
        {
            return
            @"
            SELECT DISTINCT
                ptt.Cinema_strID AS 'TicketTypeCinemaId',
                ptt.PromotionTT_intID AS 'TicketTypeId',
	            ptt.PromotionDG_intID AS 'TicketTypeGroupId',
	            ptt.TType_strCode AS 'TicketTypeCode',
                ptt.PromotionTT_strDescription,
                ptt.PromotionTT_strDescriptionAltLang,
	            ptt.PromotionTT_strPromoType,
	            ptt.PromotionTT_curPrice,
	            ptt.PromotionTT_curDiscount,
	            ptt.PromotionTT_curPriceOff,
	            ptt.PromotionTT_intMinimumPriceInCents,
	            ptt.PromotionTT_intMaximumPriceInCents
            FROM dbo.tblPromotionDealGroup pdg
            INNER JOIN dbo.tblPromotionTicketType ptt ON pdg.Cinema_strID = ptt.Cinema_strID AND pdg.PromotionDG_intID = ptt.PromotionDG_intID
            WHERE pdg.PromotionDG_strType = 'Y' AND ptt.PromotionTT_strStatus = 'A'
	            AND EXISTS (SELECT 1 FROM #SeasonPassDeals spd 
				            WHERE pdg.Cinema_strID = spd.Cinema_strID AND pdg.PromotionH_strCode = spd.PromotionH_strCode)";
        }

        private static string GetSqlToSelectFilmGroups()
        {
            return
            @"
            SELECT 
	            pdg.Cinema_strID AS 'FilmGroupCinemaId',
                pdg.PromotionDG_intID AS 'FilmGroupId',
                pdg.HOPK,
	            pdg.PromotionH_strCode,
	            pdg.PromotionDG_strType,
	            pdg.PromotionDG_strListComment AS 'FilmGroupListComment',
                pdg.PromotionDG_strListCommentAltLang AS 'FilmGroupListCommentAlt',
                pdg.PromotionDG_intMinimumRequired AS 'FilmGroupListMinRequired',
	            pdg.PromotionDG_intMaximumAvailable AS 'FilmGroupListMaxAvailable'
            FROM dbo.tblPromotionDealGroup pdg
            WHERE pdg.PromotionDG_strType = 'T'
	            AND EXISTS (SELECT 1 FROM #SeasonPassDeals spd 
				            WHERE pdg.Cinema_strID = spd.Cinema_strID AND pdg.PromotionH_strCode = spd.PromotionH_strCode)";
        }

        /// <summary>
        /// Selects film entries with status 'A' in type 'T' groups and joins the film table for
        /// titles; the inner join drops any entry without a matching film row.
        /// </summary>
        private static string GetSqlToSelectSeasonPassFilms()
        {
            return
            @"
            SELECT 
                pt.Cinema_strID AS 'FilmCinemaId',
                pt.PromotionT_intID AS 'FilmId',
	            pt.PromotionDG_intID AS 'FilmGroupId',
	            pt.Film_strCode AS 'FilmCode',
                fl.Film_strTitle,
                fl.Film_strTitleAlt
            FROM dbo.tblPromotionDealGroup pdg
            INNER JOIN dbo.tblPromotionTicket pt ON pdg.Cinema_strID = pt.Cinema_strID AND pdg.PromotionDG_intID = pt.PromotionDG_intID
            INNER JOIN dbo.tblFilm fl ON pt.Film_strCode = fl.Film_strCode
            WHERE pdg.PromotionDG_strType = 'T' AND pt.PromotionT_strStatus = 'A'
	            AND EXISTS (SELECT 1 FROM #SeasonPassDeals spd 
				            WHERE pdg.Cinema_strID = spd.Cinema_strID AND pdg.PromotionH_strCode = spd.PromotionH_strCode)";
        }

        /// <summary>
        /// Last statement of the batch, removing the temp table after every child query has used
        /// it.
        /// </summary>
        private static string GetSqlToCleanUp()
        {
            return @" IF OBJECT_ID('tempdb..#SeasonPassDeals') IS NOT NULL DROP TABLE #SeasonPassDeals";
        }
    }
}
