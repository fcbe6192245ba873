namespace Calrevel.Connect.Startup
{
    /// <summary>
    /// The client application's identity towards the sales and loyalty servers, and the application
    /// id its database connection is registered under, from the settings.
    /// </summary>
    public class ClientApplicationIdentifiers : IClientApplicationIdentifiers, IDatabaseConnectionIdentifiers
    {
        public ClientApplicationIdentifiers(ConnectSettings settings)
        {
            ClientClass = settings.ClientClass;
            ClientId = settings.ClientId;
            WorkstationName = settings.WorkstationName;
            SalesChannel = settings.SalesChannel;
            AppId = settings.AppId;
        }

        public string ClientClass { get; private set; }
        public string ClientId { get; private set; }
        public string WorkstationName { get; private set; }
        public string SalesChannel { get; private set; }
        public string AppId { get; private set; }
    }
}
