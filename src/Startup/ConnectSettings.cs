using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Calrevel.Connect.Startup
{
    /// <summary>
    /// What the start needs to create the services: the database, the client application's
    /// identity, where the stand-ins for the servers listen (all on this machine), and the folders
    /// for mail, logs and templates. Relative paths are taken from the application base folder.
    /// </summary>
    public class ConnectSettings
    {
        public const string FileName = "Connect.config";

        public ConnectSettings()
        {
            ConnectionString = "Host=127.0.0.1;Database=calrevel;Username=postgres;Password=postgres";
            AppId = "Connect";
            ClientClass = "WWW";
            ClientId = "CONNECT";
            WorkstationName = "Connect";
            SalesChannel = "WWW";
            LoyaltyLocalSettings = "LMC_strCinemaID=;LMC_strHOServerID=;LMC_intLoggingLevel=;LMC_strUseLoyalLink=;LMC_strConnectorProgId=;LMC_strServiceSettings1=;";
            SalesServerUrl = "http://127.0.0.1:8701/salesserver";
            SalesServerSeatPlan = "";
            SalesServerAreaSummary = "";
            ODataPort = 8765;
            Addresses = "";
            MailPickupFolder = "Mail";
            LogFile = "";
            CacheMaxAge = TimeSpan.FromSeconds(60);
            EmailTemplatesFolder = "Templates/Email";
            EnableAuthentication = false;
            ClientBehaviours = "";
            PassTypes = "";
            AlwaysEmailedPassTypes = "";
        }

        /// <summary>The PostgreSQL database that DCEngine, the web client layer and the OData stand-in read.</summary>
        public string ConnectionString { get; set; }

        /// <summary>The application id the web client layer registers the connection string under.</summary>
        public string AppId { get; set; }

        public string ClientClass { get; set; }
        public string ClientId { get; set; }
        public string WorkstationName { get; set; }
        public string SalesChannel { get; set; }

        /// <summary>
        /// The name the loyalty stand-in listens under: the text the loyalty configuration repository
        /// builds from the client class's tblLoyaltyModuleConfig row (or the "-" row). The default is
        /// what a row with every column empty gives.
        /// </summary>
        public string LoyaltyLocalSettings { get; set; }

        /// <summary>
        /// The sales-server address whose stand-in the start makes and connects to the loyalty
        /// stand-in; a cinema reaches it when its Cinema_strVSSWebServiceURL is this address.
        /// </summary>
        public string SalesServerUrl { get; set; }

        /// <summary>Seat plan and area summary of that stand-in; empty gives the stand-in's defaults.</summary>
        public string SalesServerSeatPlan { get; set; }
        public string SalesServerAreaSummary { get; set; }

        /// <summary>The port of the OData stand-in on 127.0.0.1.</summary>
        public int ODataPort { get; set; }

        /// <summary>
        /// The ports of the address-validation and REST ticketing stand-ins on 127.0.0.1; 0 takes a
        /// free port.
        /// </summary>
        public int AddressServicePort { get; set; }
        public int TicketingServicePort { get; set; }

        /// <summary>The addresses the address-validation stand-in knows: "Address1|Address2|Suburb|City|State|ZipCode;...".</summary>
        public string Addresses { get; set; }

        public string MailPickupFolder { get; set; }

        /// <summary>The log file; empty writes to standard error.</summary>
        public string LogFile { get; set; }

        public TimeSpan CacheMaxAge { get; set; }

        public string EmailTemplatesFolder { get; set; }

        /// <summary>Whether API security checks the client's token and granted behaviours.</summary>
        public bool EnableAuthentication { get; set; }

        /// <summary>
        /// Behaviours each client is granted: "CLIENTID=Behaviour1|Behaviour2;CLIENTID2=Behaviour3".
        /// </summary>
        public string ClientBehaviours { get; set; }

        /// <summary>Pass types the pass service knows, and those always sent with the e-mail; pipe-delimited.</summary>
        public string PassTypes { get; set; }
        public string AlwaysEmailedPassTypes { get; set; }

        /// <summary>
        /// Reads Connect.config from the application base folder; the defaults when it is not there.
        /// </summary>
        public static ConnectSettings Load()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
            return File.Exists(path) ? Load(path) : new ConnectSettings();
        }

        /// <summary>
        /// Reads an appSettings-style file (&lt;add key="..." value="..."/&gt;); a key the file does not
        /// name keeps its default.
        /// </summary>
        public static ConnectSettings Load(string path)
        {
            var values = XDocument.Load(path).Descendants("add")
                .Where(e => e.Attribute("key") != null)
                .ToDictionary(e => (string)e.Attribute("key"), e => (string)e.Attribute("value") ?? "", StringComparer.OrdinalIgnoreCase);

            var settings = new ConnectSettings();
            Read(values, "ConnectionString", v => settings.ConnectionString = v);
            Read(values, "AppId", v => settings.AppId = v);
            Read(values, "ClientClass", v => settings.ClientClass = v);
            Read(values, "ClientId", v => settings.ClientId = v);
            Read(values, "WorkstationName", v => settings.WorkstationName = v);
            Read(values, "SalesChannel", v => settings.SalesChannel = v);
            Read(values, "LoyaltyLocalSettings", v => settings.LoyaltyLocalSettings = v);
            Read(values, "SalesServerUrl", v => settings.SalesServerUrl = v);
            Read(values, "SalesServerSeatPlan", v => settings.SalesServerSeatPlan = v);
            Read(values, "SalesServerAreaSummary", v => settings.SalesServerAreaSummary = v);
            Read(values, "ODataPort", v => settings.ODataPort = int.Parse(v, CultureInfo.InvariantCulture));
            Read(values, "AddressServicePort", v => settings.AddressServicePort = int.Parse(v, CultureInfo.InvariantCulture));
            Read(values, "TicketingServicePort", v => settings.TicketingServicePort = int.Parse(v, CultureInfo.InvariantCulture));
            Read(values, "Addresses", v => settings.Addresses = v);
            Read(values, "MailPickupFolder", v => settings.MailPickupFolder = v);
            Read(values, "LogFile", v => settings.LogFile = v);
            Read(values, "CacheMaxAgeSeconds", v => settings.CacheMaxAge = TimeSpan.FromSeconds(double.Parse(v, CultureInfo.InvariantCulture)));
            Read(values, "EmailTemplatesFolder", v => settings.EmailTemplatesFolder = v);
            Read(values, "EnableAuthentication", v => settings.EnableAuthentication = bool.Parse(v));
            Read(values, "ClientBehaviours", v => settings.ClientBehaviours = v);
            Read(values, "PassTypes", v => settings.PassTypes = v);
            Read(values, "AlwaysEmailedPassTypes", v => settings.AlwaysEmailedPassTypes = v);
            return settings;
        }

        /// <summary>
        /// A path from the settings, taken from the application base folder when it is relative.
        /// </summary>
        public static string FullPath(string path)
        {
            return string.IsNullOrEmpty(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }

        private static void Read(IDictionary<string, string> values, string key, Action<string> set)
        {
            string value;
            if (values.TryGetValue(key, out value))
            {
                set(value);
            }
        }
    }
}
