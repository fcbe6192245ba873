/*
 * Reads links between sessions and attribute short names from tblSessionAttribute, optionally
 * filtered by one cinema id and a list of cinema ids. QuerySessionAttributeLinks is the common
 * query path used by GetAll and GetSessionAttributesForCinema, and it returns full link rows.
 * QueryCinemaIdsForAttributes instead asks which cinemas use the given attributes and groups the
 * answer by short name. Each reader is read into a List before it is disposed, so the results stay
 * usable after the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Data;
using Calrevel.Web.Data.Sql;
using Calrevel.Web.Repository;
using Calrevel.Web.Utilities;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class SessionAttributeLinkRepository : ISessionAttributeLinkRepository, IGetAllRepository<SessionAttributeLink>
    {
        private readonly Calrevel.Data.DCEngine _data;

        public SessionAttributeLinkRepository(Calrevel.Data.DCEngine dbEngine)
        {
            _data = dbEngine;
        }

        public IQueryable<SessionAttributeLink> GetAll()
        {
            // The options object is passed with no filter values set by this code, so the where
            // clause builder receives no cinema filters from here.
            return QuerySessionAttributeLinks(new SessionAttributeLinkQueryOptions()).AsQueryable();
        }

        public IEnumerable<SessionAttributeLink> QuerySessionAttributeLinks(SessionAttributeLinkQueryOptions queryOptions)
        {
            // The SA prefix in these conditions is the alias given to tblSessionAttribute in the
            // query below, so the two must change together.
            var listFilterWhereClause = new SqlWhereClauseBuilder()
                .AppendIfParamNotNullOrEmpty("SA.Cinema_strID = {0}", queryOptions.CinemaId)
                .AppendListIfAny("SA.Cinema_strID IN ({0})", queryOptions.CinemaIds)
                .ToString();

            var sql = string.Format(@"
SELECT
    Cinema_strID,
    Session_strID,
    Attrib_strShortName
FROM tblSessionAttribute SA
{0}", listFilterWhereClause);

            using (var reader = _data.OpenReader(sql))
            {
                return GetSessionAttributeLinksFromReader(reader);
            }
        }

        public IEnumerable<SessionAttributeLink> GetSessionAttributesForCinema(string cinemaId)
        {
            return QuerySessionAttributeLinks(new SessionAttributeLinkQueryOptions { CinemaId = cinemaId });
        }

        /// <summary>
        /// Returns a lookup from attribute short name to the ids of cinemas that have at least one
        /// session with that attribute. Example: rows (C1, 3D), (C2, 3D), (C1, VIP) give 3D mapped
        /// to C1 and C2, and VIP mapped to C1.
        /// </summary>
        public ILookup<string, string> QueryCinemaIdsForAttributes(IEnumerable<Attribute> attributes, SessionAttributeLinkQueryOptions queryOptions)
        {
            // A null or empty attribute list returns an empty lookup without running any query.
            if (attributes == null || !attributes.Any())
            {
                return EmptyLookup<string, string>.Instance;
            }

            // Any short name that appears more than once among the attributes is included in the
            // filter only once.
            var nonDuplicateShortNames = GetNonDuplicateShortNames(attributes);

            var listFilterWhereClause = new SqlWhereClauseBuilder()
                .AppendIfParamNotNullOrEmpty("Cinema_strID = {0}", queryOptions.CinemaId)
                .AppendListIfAny("Cinema_strID IN ({0})", queryOptions.CinemaIds)
                .AppendListIfAny("Attrib_strShortName IN ({0})", nonDuplicateShortNames)
                .ToString();

            // DISTINCT returns each cinema and short name pair once, however many sessions carry
            // it, so no cinema id is repeated under one key.
            var sql = string.Format(@"
                            SELECT DISTINCT Cinema_strID, Attrib_strShortName
                            FROM   tblSessionAttribute
                            {0}", listFilterWhereClause);

            using (var reader = _data.OpenReader(sql))
            {
                var cinemaSessionAttributes = GetCinemaSessionAttributesFromDataReader(reader);
                return cinemaSessionAttributes.ToLookup(kvp => kvp.Key, kvp => kvp.Value);
            }
        }

        /// <summary>
        /// Example: the names A, B, B, C give A, B and C. B is kept once rather than dropped
        /// completely.
        /// </summary>
        private static IEnumerable<string> GetNonDuplicateShortNames(IEnumerable<Attribute> attributes)
        {
            return attributes.Select(a => a.ShortName).Distinct();
        }

        /// <summary>
        /// Pairs are stored as short name then cinema id, which is why the lookup built from them
        /// is keyed by short name. Rows where either value is null or empty are dropped.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> GetCinemaSessionAttributesFromDataReader(IDCDataReader reader)
        {
            var sessionAttributeLinks = new List<KeyValuePair<string, string>>();
            while (reader.Read())
            {
                var shortName = reader.GetString("Attrib_strShortName");
                var cinemaId = reader.GetString("Cinema_strID");
                if (!string.IsNullOrEmpty(shortName) && !string.IsNullOrEmpty(cinemaId))
                {
                    sessionAttributeLinks.Add(new KeyValuePair<string, string>(shortName, cinemaId));
                }
            }
            return sessionAttributeLinks;
        }

        private static IEnumerable<SessionAttributeLink> GetSessionAttributeLinksFromReader(IDCDataReader reader)
        {
            var sessionAttributeLinks = new List<SessionAttributeLink>();
            while (reader.Read())
            {
                var attributeLink = new SessionAttributeLink();
                attributeLink.CinemaID = reader.GetString("Cinema_strID");
                attributeLink.SessionID = reader.GetString("Session_strID");
                attributeLink.ShortName = reader.GetString("Attrib_strShortName");
                sessionAttributeLinks.Add(attributeLink);
            }
            return sessionAttributeLinks.AsQueryable();
        }
    }
}
