/*
 * Reads active attributes from tblAttribute, optionally narrowed to one attribute code, and adds
 * usage flags and linked cinema IDs to each. QueryAttributes drives the flow. It builds the SQL
 * and maps each row, while a second query over tblAttributeUsage supplies the usage data. It then
 * asks the session attribute link repository for the cinema IDs of every attribute and finally
 * filters by the requested cinema or cinemas. GetAll and GetById both call QueryAttributes, so
 * every read goes through the same steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using Calrevel.Connect.Repositories.DbDataTypes;
using Calrevel.Web.Data.Sql;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class AttributeRepository : IAttributeRepository
    {
        private readonly Calrevel.Data.DCEngine _data;
        private readonly ISessionAttributeLinkRepository _sessionAttributeLinkRepository;

        public AttributeRepository(Calrevel.Data.DCEngine dbEngine, ISessionAttributeLinkRepository sessionAttributeLinkRepository)
        {
            this._data = dbEngine;
            this._sessionAttributeLinkRepository = sessionAttributeLinkRepository;
        }

        public IEnumerable<Attribute> QueryAttributes(AttributeQueryOptions queryOptions)
        {
            // The active-status condition is always in the clause; the attribute code condition is
            // added through AppendIfParamNotNullOrEmpty with the query's AttributeId.
            var whereClause = new SqlWhereClauseBuilder()
                .Append("Attrib_strStatus = 'A'")
                .AppendIfParamNotNullOrEmpty("Attrib_strCode = {0}", queryOptions.AttributeId, true)
                .ToString();

            var sql = string.Format(
@"
SELECT *
FROM tblAttribute
{0}",
            whereClause);

            List<Attribute> attributes;
            // The reader is disposed before the link repository is called, so the only reader open
            // at the same time is the usage reader opened inside GetAttributesFromDataReader.
            using (var reader = _data.OpenReader(sql))
            {
                attributes = GetAttributesFromDataReader(reader);
            }

            // This must run before the cinema filter below, because that filter reads
            // SessionAttributeCinemaIDs, which are set only here.
            LoadSessionAttributeCinemaIDs(attributes, queryOptions);

            return GetAttributesForFilteredCinemas(queryOptions, attributes);
        }

        public IQueryable<Attribute> GetAll()
        {
            return QueryAttributes(new AttributeQueryOptions()).AsQueryable();
        }

        public Attribute GetById(string id)
        {
            // Single throws when no active attribute has this code and also when more than one
            // does.
            return QueryAttributes(new AttributeQueryOptions() { AttributeId = id }).Single();
        }

        private static void LoadAttributeFromDataReader(Calrevel.Data.IDCDataReader reader, Attribute attribute)
        {
            attribute.ID = reader.GetString("Attrib_strCode");
            attribute.Description = reader.GetString("Attrib_strDescription");
            attribute.AltDescription = reader.GetString("Attrib_strAltDescription", null);
            attribute.ShortName = reader.GetString("Attrib_strShortName", null);
            attribute.AltShortName = reader.GetString("Attrib_strAltShortName", null);
            attribute.Message = reader.GetString("Attrib_strMessage", null);
            attribute.MessageAlt = reader.GetString("Attrib_strMessageAltLang", null);
            attribute.SalesChannels = reader.GetString("Attrib_strSalesChannels", string.Empty);
            // Missing values fall back to the second argument: null for optional text, an empty
            // string for sales channels and 100 for display priority.
            attribute.DisplayPriority = reader.GetInt32("Attrib_intDisplayPriority", 100);
            attribute.HOPK = reader.GetString("HOPK", null);
        }

        private static IEnumerable<Attribute> GetAttributesForFilteredCinemas(AttributeQueryOptions dataFilterContext, List<Attribute> attributes)
        {
            var cinemasToGetAttributesFor = new List<string>();
            // A single CinemaId takes precedence over CinemaIds. With neither set, the attributes
            // come back unfiltered. An empty CinemaIds list yields no attributes, because Any over
            // no cinemas is false.
            if (!string.IsNullOrEmpty(dataFilterContext.CinemaId))
            {
                cinemasToGetAttributesFor.Add(dataFilterContext.CinemaId);
            }
            else if (dataFilterContext.CinemaIds != null)
            {
                cinemasToGetAttributesFor.AddRange(dataFilterContext.CinemaIds);
            }
            else
            {
                return attributes;
            }

            // An attribute is kept if it is linked to at least one requested cinema; for example,
            // requesting cinemas 1 and 2 keeps an attribute linked only to cinema 2.
            var cinemaAttributes =
                attributes.Where(
                    a =>
                    cinemasToGetAttributesFor.Any(cinemaId => a.SessionAttributeCinemaIDs.Contains(cinemaId)))
                    .ToList();

            return cinemaAttributes;
        }

        private List<Attribute> GetAttributesFromDataReader(Calrevel.Data.IDCDataReader reader)
        {
            // Usage rows are read once per call and then matched in memory against each attribute
            // row, instead of being queried once per attribute.
            var attributeUsages = GetAllAttributeUsages();
            var attributes = new List<Attribute>();

            while (reader.Read())
            {
                var attribute = new Attribute();
                LoadAttributeFromDataReader(reader, attribute);

                // Only usages whose AttributeShortName equals the attribute's ShortName and that
                // report IsUsed count; each flag below is true if any of those usages carries it.
                var supportedContexts =
                    attributeUsages.Where(usage => usage.AttributeShortName == attribute.ShortName && usage.IsUsed)
                    .ToList();

                attribute.IsUsedForConcepts = supportedContexts.Any(usage => usage.IsConcept);
                attribute.IsUsedForSessionAdvertising = supportedContexts.Any(usage => usage.IsSessionAdvertising);

                attributes.Add(attribute);
            }

            return attributes;
        }

        private List<AttributeUsage> GetAllAttributeUsages()
        {
            using (var reader = _data.OpenReader("SELECT Attrib_strCode, AttribUsage_strContext, AttribUsage_strValue FROM tblAttributeUsage"))
            {
                return GetAttributesUsagesFromDataReader(reader);
            }
        }

        private static List<AttributeUsage> GetAttributesUsagesFromDataReader(Calrevel.Data.IDCDataReader reader)
        {
            var attributeUsages = new List<AttributeUsage>();

            while (reader.Read())
            {
                var attributeUsage = new AttributeUsage();
                LoadAttributeFromDataList(reader, attributeUsage);
                attributeUsages.Add(attributeUsage);
            }

            return attributeUsages;
        }

        private static void LoadAttributeFromDataList(Calrevel.Data.IDCDataReader reader, AttributeUsage attributeUsage)
        {
            attributeUsage.AttributeShortName = (string)reader.FieldValueNoNull("Attrib_strCode", null);
            attributeUsage.Context = (string)reader.FieldValueNoNull("AttribUsage_strContext", null);
            attributeUsage.Value = (string)reader.FieldValueNoNull("AttribUsage_strValue", null);
        }

        private void LoadSessionAttributeCinemaIDs(List<Attribute> attributes, AttributeQueryOptions queryOptions)
        {
            // When no attributes were read, the link repository is not called at all.
            if (!attributes.Any())
            {
                return;
            }

            // The query's cinema filter is forwarded unchanged to the link query.
            var attributeCinemaLookup = _sessionAttributeLinkRepository.QueryCinemaIdsForAttributes(
                attributes,
                new SessionAttributeLinkQueryOptions { CinemaId = queryOptions.CinemaId, CinemaIds = queryOptions.CinemaIds });

            attributes.ForEach(attribute =>
            {
                // Each attribute gets its own new collection built from the lookup entries for its
                // ShortName.
                attribute.SessionAttributeCinemaIDs = new Collection<string>(attributeCinemaLookup[attribute.ShortName].ToList());
            });
        }
    }
}
