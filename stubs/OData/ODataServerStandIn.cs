// Stand-in for the OData API that src/ reads through System.Data.Services.Client (ODataMovieService
// and Repositories/OData): a plain HTTP server on 127.0.0.1 answering the entity sets Languages,
// Settings and LoyaltyGenrePreferences and the service operations GetNowShowingScheduledFilms and
// GetComingSoonScheduledFilms with Atom feeds, read from the database through Npgsql on each request.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Calrevel.Rest.StandIn;
using Npgsql;

namespace Calrevel.OData.StandIn
{
    /// <summary>
    /// Each request is handled on a thread-pool thread. The path names an entity set or a service
    /// operation, and Query turns it into rows read fresh through Npgsql and shaped as Entry
    /// objects. Filter then narrows those entries by $filter, and Feed writes them as an Atom feed
    /// in which related Sessions and Attributes are nested inline. An unknown segment gets a 404
    /// and any exception a 500, both sent as a metadata error document.
    /// </summary>
    public class ODataServerStandIn : LoopbackServer
    {
        private const string DataNs = "http://schemas.microsoft.com/ado/2007/08/dataservices";
        private const string MetadataNs = DataNs + "/metadata";
        private const string AtomNs = "http://www.w3.org/2005/Atom";

        /// <summary>
        /// How a scheduled film (m) finds its head office film (f), as MovieService.Match: by HOPK,
        /// else by head office code, else by the scheduled film's own id.
        /// </summary>
        private const string FilmMatch = @"(CASE WHEN COALESCE(m.HOPK, '') <> '' THEN f.Film_strCode = m.HOPK
            WHEN COALESCE(m.Movie_HOFilmCode, '') <> '' THEN f.Film_strHOFilmCode = m.Movie_HOFilmCode
            ELSE f.Film_strCode = m.Movie_strID END)";

        private const string FilmColumns = @"COALESCE(m.Movie_strID, f.Film_strCode) AS Movie_strID, m.Cinema_strID, m.HOPK,
            CASE WHEN m.Movie_strID IS NULL THEN f.Film_strHOFilmCode ELSE m.Movie_HOFilmCode END AS Movie_HOFilmCode,
            COALESCE(m.Movie_strName, f.Film_strTitle) AS Title, COALESCE(m.Movie_strName_2, f.Film_strTitleAlt) AS TitleAlt,
            COALESCE(m.Movie_strRating, f.Film_strCensor) AS Rating, COALESCE(m.Movie_strRating_2, f.Film_strCensorAlt) AS RatingAlt,
            COALESCE(m.Movie_strRating_Description, f.Film_strContent) AS RatingDescription,
            COALESCE(m.Movie_strRating_Description_2, f.Film_strContentAlt) AS RatingDescriptionAlt,
            m.Movie_intList_Pos, m.Movie_strPlaythroughMarketingFilm,
            EXISTS (SELECT 1 FROM tblMovieSalesProfile p WHERE p.Movie_strCode = m.Movie_strID AND p.Cinema_strID = m.Cinema_strID) AS HasAdvanceSaleRule,
            c.Cinema_strName, c.Cinema_strName_2, f.Film_dtmOpeningDate, f.Film_strDescriptionLong, f.Film_strDescriptionAlt,
            f.Film_strURLforTrailer, f.Film_intDuration, f.Film_strTwitterTag, f.Film_strShortCode";

        private const string DynamicPricing = @"EXISTS (SELECT 1 FROM tblSessionTicketPriceAdjustment a
            JOIN tblPricesAll p ON a.Cinema_strID = p.Cinema_strID AND a.Price_strCode = p.Price_strTicket_Type_Code AND a.AreaCat_strCode = p.AreaCat_strCode
            WHERE a.Cinema_strID = s.Cinema_strID AND a.Session_intSessionId = s.Session_strID
                AND p.Price_strGroup_Code = s.Price_strGroup_Code AND a.STPA_strIsAvailable = 'Y') AS HasDynamicPricing";

        private readonly string _connectionString;

        public ODataServerStandIn(string connectionString, int port)
            : base(port)
        {
            _connectionString = connectionString;
        }

        protected override void Handle(HttpListenerContext context)
        {
            ThreadPool.QueueUserWorkItem(_ => Answer(context));
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            string body;
            try
            {
                string set = context.Request.Url.AbsolutePath.Trim('/');
                // Only bare set or operation names, with or without a trailing (), are recognised.
                // A key segment such as Languages('1') or any deeper path reaches the default case
                // and gets a 404, where an OData service would return the single addressed entry.
                set = set.EndsWith("()") ? set.Substring(0, set.Length - 2) : set;
                // Of the system query options only $filter is read. $top, $skip, $orderby and
                // $select are ignored here and never change the result, while an OData service
                // applies each of them.
                NameValueCollection options = context.Request.QueryString;
                List<Entry> entries = Query(set, options);
                if (entries == null)
                {
                    response.StatusCode = 404;
                    body = Error("Resource not found for the segment '" + set + "'.");
                }
                else
                {
                    body = Feed(set, Filter(entries, options["$filter"]));
                    response.ContentType = "application/atom+xml;charset=utf-8";
                }
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                body = Error(e.Message);
            }
            if (response.StatusCode != 200)
            {
                response.ContentType = "application/xml;charset=utf-8";
            }
            response.AddHeader("DataServiceVersion", "1.0;");
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private List<Entry> Query(string set, NameValueCollection options)
        {
            switch (set)
            {
                case "Languages":
                    return Read("SELECT * FROM tblLanguage ORDER BY Lang_intCode", null)
                        .Select(r => new Entry(set, "Calrevel.Connect.Language", r["Lang_intCode"])
                            .Add("FileName", r["Lang_strINIFile"])
                            .Add("IETFTag", r["Lang_strIETF_Tag"] ?? ""))
                        .ToList();
                case "Settings":
                    return Read("SELECT Configure_strName, Configure_strValue FROM tblConfigure", null)
                        .Select(r => new Entry(set, "Calrevel.Connect.Setting", r["Configure_strName"]).Add("Value", r["Configure_strValue"]))
                        .ToList();
                case "LoyaltyGenrePreferences":
                    // The genres a member may prefer are the film categories; the schema holds no
                    // alternate-language name for them, so NameAlt is not sent.
                    return Read("SELECT FilmCat_strCode, FilmCat_strName FROM tblFilmCategory ORDER BY FilmCat_strName", null)
                        .Select(r => new Entry(set, "Calrevel.Connect.Loyalty.Preferences.Genre", r["FilmCat_strCode"]).Add("Name", r["FilmCat_strName"]))
                        .ToList();
                case "GetNowShowingScheduledFilms":
                    return ScheduledFilms(false, options);
                case "GetComingSoonScheduledFilms":
                    return ScheduledFilms(true, options);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Now showing: scheduled films with a session from now on that passes the session options.
        /// Coming soon: head office films flagged as upcoming that open after today (the film
        /// repository's coming-soon condition), with their scheduled films, or one made from the film
        /// where no cinema schedules it yet (as MovieService's mock movie).
        /// Options honoured: cinemaId, siteGroupId (the group's cinemas), cinemaEventId (sessions of
        /// that event), attributeShortName (sessions whose Session_strAttributes holds ;X;),
        /// salesChannel (sessions whose Session_strSalesChannels holds ;X;), includeAdvanceSales=false
        /// (drops films whose head office opening date is after today), skipSessionLoad=true (films
        /// without Sessions). userSessionId and loyaltyMembershipId are accepted and ignored: members
        /// live in the loyalty server, and the schema links no member to films. Sessions, with their
        /// Attributes, always come inline, so $expand asks for nothing more; play-through films are
        /// not folded under their parent film.
        /// </summary>
        private List<Entry> ScheduledFilms(bool comingSoon, NameValueCollection options)
        {
            var parameters = new Dictionary<string, object>();
            var filmWhere = new List<string>();
            var sessionWhere = new List<string> { "s.Session_dtmDate_Time >= LOCALTIMESTAMP" };
            AddOption(options, "cinemaId", "m.Cinema_strID = @cinemaId", filmWhere, parameters);
            AddOption(options, "siteGroupId", "m.Cinema_strID IN (SELECT Cinema_strID FROM tblCinemaSiteGroupLink WHERE CinSiteGroup_strCode = @siteGroupId)", filmWhere, parameters);
            AddOption(options, "cinemaEventId", "s.Event_strCode = @cinemaEventId", sessionWhere, parameters);
            AddOption(options, "attributeShortName", "s.Session_strAttributes LIKE '%;' || @attributeShortName || ';%'", sessionWhere, parameters);
            AddOption(options, "salesChannel", "s.Session_strSalesChannels LIKE '%;' || @salesChannel || ';%'", sessionWhere, parameters);
            if (options["includeAdvanceSales"] == "false")
            {
                filmWhere.Add("(f.Film_dtmOpeningDate IS NULL OR f.Film_dtmOpeningDate < CURRENT_DATE + 1)");
            }
            string sessionCondition = string.Join(" AND ", sessionWhere);

            string sql;
            if (comingSoon)
            {
                filmWhere.Add("f.Film_strUpcomingFeatureFlag = 'Y' AND f.Film_dtmOpeningDate >= CURRENT_DATE + 1");
                sql = "SELECT " + FilmColumns + " FROM tblFilm f LEFT JOIN tblMovies m ON " + FilmMatch
                    + " LEFT JOIN tblCinema c ON c.Cinema_strID = m.Cinema_strID WHERE " + string.Join(" AND ", filmWhere)
                    + " ORDER BY f.Film_dtmOpeningDate, Title";
            }
            else
            {
                filmWhere.Add("EXISTS (SELECT 1 FROM tblSessions s WHERE s.Cinema_strID = m.Cinema_strID AND s.Movie_strID = m.Movie_strID AND " + sessionCondition + ")");
                sql = "SELECT " + FilmColumns + " FROM tblMovies m LEFT JOIN LATERAL (SELECT * FROM tblFilm f WHERE " + FilmMatch + " LIMIT 1) f ON TRUE"
                    + " LEFT JOIN tblCinema c ON c.Cinema_strID = m.Cinema_strID WHERE " + string.Join(" AND ", filmWhere)
                    + " ORDER BY m.Movie_intList_Pos, Title";
            }

            ILookup<string, Entry> attributes = Read("SELECT sa.Cinema_strID AS SessionCinema, sa.Session_strID AS SessionId, a.* FROM tblSessionAttribute sa"
                    + " JOIN tblAttribute a ON a.Attrib_strShortName = sa.Attrib_strShortName AND a.Attrib_strStatus = 'A' ORDER BY a.Attrib_intDisplayPriority", null)
                .ToLookup(r => r["SessionCinema"] + "-" + r["SessionId"], Attribute);
            ILookup<string, Entry> sessions = Read("SELECT s.*, " + DynamicPricing + " FROM tblSessions s WHERE " + sessionCondition + " ORDER BY s.Session_dtmDate_Time", parameters)
                .ToLookup(r => r["Cinema_strID"] + "-" + r["Movie_strID"], r => Session(r, attributes));
            bool skipSessions = options["skipSessionLoad"] == "true";

            return Read(sql, parameters).Select(r =>
            {
                Entry film = ScheduledFilm(r);
                List<Entry> filmSessions = sessions[film.Key].ToList();
                film.Add("HasSessionsAvailable", filmSessions.Any());
                if (!skipSessions)
                {
                    film.Links.Add("Sessions", filmSessions);
                }
                return film;
            }).ToList();
        }

        private static void AddOption(NameValueCollection options, string name, string condition, List<string> where, Dictionary<string, object> parameters)
        {
            string value = options[name];
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            // String literals come quoted, e.g. '7', with inner quotes doubled.
            if (value.Length > 1 && value.StartsWith("'") && value.EndsWith("'"))
            {
                value = value.Substring(1, value.Length - 2).Replace("''", "'");
            }
            where.Add(condition);
            parameters[name] = value;
        }

        // Columns and properties as ScheduledFilmRepository, SessionRepository and AttributeRepository map them.
        private static Entry ScheduledFilm(IDictionary<string, object> r)
        {
            return new Entry("ScheduledFilms", "Calrevel.Connect.ScheduledFilm", r["Cinema_strID"] + "-" + r["Movie_strID"])
                .Add("ScheduledFilmId", r["Movie_strID"])
                .Add("CinemaId", r["Cinema_strID"])
                .Add("FilmHOPK", r["HOPK"])
                .Add("FilmHOCode", r["Movie_HOFilmCode"])
                .Add("Title", r["Title"])
                .Add("TitleAlt", r["TitleAlt"])
                .Add("Rating", r["Rating"])
                .Add("RatingAlt", r["RatingAlt"])
                .Add("RatingDescription", r["RatingDescription"])
                .Add("RatingDescriptionAlt", r["RatingDescriptionAlt"])
                .Add("DisplaySequence", r["Movie_intList_Pos"])
                .Add("HasSalesProfileRules", r["HasAdvanceSaleRule"])
                .Add("IsPlayThroughMarketingFilm", string.Equals((string)r["Movie_strPlaythroughMarketingFilm"], "Y", StringComparison.OrdinalIgnoreCase))
                .Add("CinemaName", r["Cinema_strName"])
                .Add("CinemaNameAlt", r["Cinema_strName_2"])
                .Add("OpeningDate", r["Film_dtmOpeningDate"])
                .Add("Synopsis", r["Film_strDescriptionLong"])
                .Add("SynopsisAlt", r["Film_strDescriptionAlt"])
                .Add("TrailerUrl", r["Film_strURLforTrailer"])
                .Add("RunTime", r["Film_intDuration"])
                .Add("TwitterTag", r["Film_strTwitterTag"])
                .Add("ShortCode", r["Film_strShortCode"]);
        }

        private static Entry Session(IDictionary<string, object> r, ILookup<string, Entry> attributes)
        {
            string playThroughId = (string)r["Session_strPlaythroughID"];
            var session = new Entry("Sessions", "Calrevel.Connect.Session", r["Cinema_strID"] + "-" + r["Session_strID"])
                .Add("CinemaId", r["Cinema_strID"])
                .Add("SessionId", r["Session_strID"])
                .Add("ScheduledFilmId", r["Movie_strID"])
                .Add("Showtime", r["Session_dtmDate_Time"])
                .Add("IsAllocatedSeating", (string)r["Session_strSeatAllocation_On"] == "Y")
                .Add("SeatsAvailable", r["Session_decSeats_Available"] ?? 0)
                .Add("AllowChildAdmits", (string)r["Session_strChild_Allowed"] == "Y")
                .Add("AllowComplimentaryTickets", ((string)r["Session_strNoFreeList"] ?? "N") == "N")
                .Add("EventId", r["Event_strCode"])
                .Add("ScreenName", r["Screen_strName"])
                .Add("ScreenNameAlt", r["Screen_strNameAlt"])
                .Add("ScreenNumber", r["Screen_bytNum"] == null ? null : (object)Convert.ToInt32(r["Screen_bytNum"]))
                .Add("SalesChannels", r["Session_strSalesChannels"])
                .Add("PriceGroupCode", r["Price_strGroup_Code"])
                .Add("CinemaOperatorCode", r["CinOperator_strCode"])
                .Add("FormatCode", r["Format_strCode"])
                .Add("HasDynamicallyPricedTicketsAvailable", r["HasDynamicPricing"])
                .Add("PlayThroughId", playThroughId == "0" ? null : playThroughId)
                .Add("RestrictToFilmPromotions", (string)r["Session_strRestrictToFilmPromotions"] == "Y");
            session.Links.Add("Attributes", attributes[session.Key].ToList());
            return session;
        }

        private static Entry Attribute(IDictionary<string, object> r)
        {
            return new Entry("Attributes", "Calrevel.Connect.Attribute", r["Attrib_strCode"])
                .Add("Description", r["Attrib_strDescription"])
                .Add("AltDescription", r["Attrib_strAltDescription"])
                .Add("ShortName", r["Attrib_strShortName"])
                .Add("AltShortName", r["Attrib_strAltShortName"])
                .Add("Message", r["Attrib_strMessage"])
                .Add("MessageAlt", r["Attrib_strMessageAltLang"])
                .Add("SalesChannels", r["Attrib_strSalesChannels"] ?? "")
                .Add("DisplayPriority", r["Attrib_intDisplayPriority"] ?? 100)
                .Add("HOPK", r["HOPK"]);
        }

        /// <summary>
        /// Only what LINQ Where(m => m.X == value) on these queries sends: "Property eq literal"
        /// terms joined by "and".
        /// </summary>
        private static List<Entry> Filter(List<Entry> entries, string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return entries;
            }
            // Only "Name eq literal" terms are picked out. Anything else, such as ne, gt or an or
            // between terms, is dropped without error. A non-empty filter in which no term matches
            // the pattern therefore returns every entry, where an OData service would apply those
            // operators or answer 400 for a query it cannot parse.
            var terms = Regex.Matches(filter, @"(\w+) eq (?:'((?:[^']|'')*)'|(\w+))").Cast<Match>()
                .Select(t => new { Name = t.Groups[1].Value, Value = t.Groups[2].Success ? t.Groups[2].Value.Replace("''", "'") : t.Groups[3].Value })
                .ToList();
            return entries.Where(e => terms.All(t =>
            {
                object value = e.Properties.FirstOrDefault(p => p.Key == t.Name).Value;
                return value == null ? t.Value == "null" : Literal(value) == t.Value;
            })).ToList();
        }

        private List<IDictionary<string, object>> Read(string sql, Dictionary<string, object> parameters)
        {
            var rows = new List<IDictionary<string, object>>();
            using (var connection = new NpgsqlConnection(_connectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                foreach (KeyValuePair<string, object> parameter in parameters ?? new Dictionary<string, object>())
                {
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                }
                connection.Open();
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        }
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        private string Feed(string set, List<Entry> entries)
        {
            using (var stream = new MemoryStream())
            {
                using (XmlWriter w = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    w.WriteStartElement("feed", AtomNs);
                    w.WriteAttributeString("xml", "base", null, BaseUri.ToString());
                    w.WriteAttributeString("xmlns", "d", null, DataNs);
                    w.WriteAttributeString("xmlns", "m", null, MetadataNs);
                    WriteFeedContent(w, set, set, entries);
                    w.WriteEndElement();
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private void WriteFeedContent(XmlWriter w, string title, string path, List<Entry> entries)
        {
            w.WriteElementString("title", AtomNs, title);
            w.WriteElementString("id", AtomNs, BaseUri + path);
            w.WriteElementString("updated", AtomNs, XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc));
            foreach (Entry entry in entries)
            {
                WriteEntry(w, entry);
            }
        }

        private void WriteEntry(XmlWriter w, Entry entry)
        {
            string path = entry.Set + "('" + Uri.EscapeDataString(entry.Key.Replace("'", "''")) + "')";
            w.WriteStartElement("entry", AtomNs);
            w.WriteElementString("id", AtomNs, BaseUri + path);
            w.WriteElementString("title", AtomNs, "");
            w.WriteElementString("updated", AtomNs, XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc));
            w.WriteStartElement("author", AtomNs);
            w.WriteElementString("name", AtomNs, "");
            w.WriteEndElement();
            WriteLink(w, "edit", entry.Type, path, null);
            foreach (KeyValuePair<string, List<Entry>> link in entry.Links)
            {
                // Related entries are sent inline, as for $expand.
                WriteLink(w, DataNs + "/related/" + link.Key, link.Key, path + "/" + link.Key, "application/atom+xml;type=feed");
                w.WriteStartElement("m", "inline", MetadataNs);
                w.WriteStartElement("feed", AtomNs);
                WriteFeedContent(w, link.Key, path + "/" + link.Key, link.Value);
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndElement();
            }
            w.WriteStartElement("category", AtomNs);
            w.WriteAttributeString("term", entry.Type);
            w.WriteAttributeString("scheme", DataNs + "/scheme");
            w.WriteEndElement();
            w.WriteStartElement("content", AtomNs);
            w.WriteAttributeString("type", "application/xml");
            w.WriteStartElement("m", "properties", MetadataNs);
            foreach (KeyValuePair<string, object> property in entry.Properties)
            {
                w.WriteStartElement("d", property.Key, DataNs);
                if (property.Value == null)
                {
                    w.WriteAttributeString("m", "null", MetadataNs, "true");
                }
                else
                {
                    string type = property.Value is bool ? "Edm.Boolean" : property.Value is int ? "Edm.Int32"
                        : property.Value is DateTime ? "Edm.DateTime" : property.Value is decimal ? "Edm.Decimal" : null;
                    if (type != null)
                    {
                        w.WriteAttributeString("m", "type", MetadataNs, type);
                    }
                    w.WriteString(Literal(property.Value));
                }
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteEndElement();
            w.WriteEndElement();
        }

        private static void WriteLink(XmlWriter w, string rel, string title, string href, string type)
        {
            w.WriteStartElement("link", AtomNs);
            w.WriteAttributeString("rel", rel);
            if (type != null)
            {
                w.WriteAttributeString("type", type);
            }
            w.WriteAttributeString("title", title);
            w.WriteAttributeString("href", href);
            if (type == null)
            {
                w.WriteEndElement();
            }
        }

        private static string Literal(object value)
        {
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string Error(string message)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><error xmlns=\"" + MetadataNs + "\"><code></code><message xml:lang=\"en-US\">"
                + System.Security.SecurityElement.Escape(message) + "</message></error>";
        }

        private class Entry
        {
            public Entry(string set, string type, object key)
            {
                Set = set;
                Type = type;
                Key = Convert.ToString(key, CultureInfo.InvariantCulture);
                Add("ID", Key);
            }

            public string Set { get; private set; }
            public string Type { get; private set; }
            public string Key { get; private set; }
            public List<KeyValuePair<string, object>> Properties { get; } = new List<KeyValuePair<string, object>>();
            public Dictionary<string, List<Entry>> Links { get; } = new Dictionary<string, List<Entry>>();

            public Entry Add(string name, object value)
            {
                Properties.Add(new KeyValuePair<string, object>(name, value));
                return this;
            }
        }
    }
}
