namespace Calrevel.Connect.Tests
{
    using System;
    using Calrevel.Connect.Startup;
    using Xunit;

    /// <summary>
    /// Starts the program once for the tests, as the web host does, with the settings that ship
    /// with it, and the system settings that every start reads.
    /// </summary>
    public class ConnectFixture : IDisposable
    {
        /// <summary>
        /// The system settings, by name and value, that the start and an order read.
        /// </summary>
        private static readonly string[] SystemSettings =
        {
            "DisplaySessionsByBusinessDate", "N", "DefaultDisplaySessionCutOffMins", "0", "LoyaltyViaSalesServer", "N", "LoyaltyUsesHOCodes", "NO",
            "LoyaltyConnectionTimeout", "30", "LoyaltyDefaultCinema", "", "LoyaltyIntegration", "N", "PrimaryDataLanguage", "en", "AlternateDataLanguage", "fr",
            "SendPrintAtHomeTicketWithEmail", "N", "SendBookingConfirmationEmails", "N", "PrintAtHomeSites", "", "IT_ClientClass", "WWW", "IT_ClientID", "CONNECT",
            "IT_AppendCinemaIdForPayments", "N"
        };

        public ConnectFixture()
        {
            for (var i = 0; i < SystemSettings.Length; i += 2)
            {
                SetSystemSetting(SystemSettings[i], SystemSettings[i + 1]);
            }

            if (Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM tblLoyaltyModuleConfig WHERE LMC_strApplicationId = '-'")) == 0)
            {
                Db.Insert("tblLoyaltyModuleConfig", new { LMC_strApplicationId = "-" });
            }

            // Every test writes its own rows, so nothing is kept in the caches between reads.
            App = Start(TimeSpan.Zero);
        }

        public ConnectApplication App { get; private set; }

        /// <summary>
        /// Starts the program with the settings that ship with it, the caches keeping entries for
        /// the given time, and the OData stand-in on a free port (0) and the sales-server stand-in
        /// at an address of its own, so that starts side by side do not collide.
        /// </summary>
        public static ConnectApplication Start(TimeSpan cacheMaxAge, Action<ConnectSettings> configure = null)
        {
            var settings = ConnectSettings.Load();
            settings.CacheMaxAge = cacheMaxAge;
            settings.ODataPort = 0;
            settings.SalesServerUrl += "/" + Db.NewId();
            configure?.Invoke(settings);
            return ConnectApplication.Start(settings);
        }

        /// <summary>
        /// Writes a system setting (tblConfigure) in place of any value it had.
        /// </summary>
        public static void SetSystemSetting(string name, string value)
        {
            Db.Execute("DELETE FROM tblConfigure WHERE Configure_strName = @p0", name);
            Db.Insert("tblConfigure", new { Configure_strName = name, Configure_strValue = value });
        }

        public void Dispose()
        {
            App.Dispose();
        }
    }

    [CollectionDefinition("Connect")]
    public class ConnectCollection : ICollectionFixture<ConnectFixture>
    {
    }
}
