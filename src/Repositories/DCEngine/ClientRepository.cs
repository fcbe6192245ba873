using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Data;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.DCEngine {
    /// <summary>
    /// Client repository that retrieves from the DCEngine database.
    /// </summary>
    public class ClientRepository : IClientRepository {
        /// <summary>
        /// All queries read tblClient; Client_strStatus "A" marks an active client.
        /// </summary>
        readonly Data.DCEngine _dcEngine;

        /// <summary>
        /// Initializes a new instance of the ClientRepository class.
        /// </summary>
        /// <param name="dcEngine">The DCEngine data source with which to retrieve data.</param>
        public ClientRepository(Data.DCEngine dcEngine) {
            _dcEngine = dcEngine;
        }

        /// <summary>
        /// Gets the Client with the specified id.
        /// </summary>
        /// <param name="id">The id of the Client to get.</param>
        /// <returns>The Client with the specified id.</returns>
        public Client GetById(string id) {
            // The id is escaped by SQLServerStr before it is placed in the query text.
            var sql = string.Format(@"
                            SELECT Client_strId, Client_strSalesChannel, Client_strStatus, Workstation_strCode
                            FROM tblClient
                            WHERE Client_strId = {0}", Data.DCEngine.SQLServerStr(id));

            DCList list = null;

            if (!_dcEngine.GetList(sql, ref list)) {
                throw new Exception(string.Format("Could not load Client with ID '{0}'. Consult DCEngine " +
                    "error logs for details", id));
            }

            using (list) {
                // A missing client is an error rather than a null return.
                if (list.RowCount == 0) {
                    throw new Exception(string.Format("Could not load Client with ID '{0}'. No rows found.", id));
                }

                // Only the first row is used if several match.
                list.MoveNext();
                var client = new Client();
                GetClientFromDataList(list, client);
                return client;
            }
        }

        /// <summary>
        /// Gets all Clients available to the application.
        /// </summary>
        /// <returns>
        /// IQueryable collection of clients.
        /// </returns>
        public IQueryable<Client> GetAll() {
            DCList list = null;

            if (!_dcEngine.GetList(@"SELECT Client_strId, Client_strSalesChannel, Client_strStatus, Workstation_strCode FROM tblClient", ref list)) {
                throw new ApplicationException("Could not load list of Clients. Consult DCEngine error logs for details");
            }

            using (list) {
                // GetClientsFromDataList copies every row into a list before the using block
                // disposes the DCList.
                return GetClientsFromDataList(list);
            }
        }

        /// <summary>
        /// Gets the authenticated client with the specified token.
        /// </summary>
        /// <param name="token">The token sent from the request.</param>
        /// <returns>
        /// The Client with the specified token provided.
        /// Error thrown if there is not one found.
        /// </returns>
        public Client GetAuthenticatedClient(string token) {
            // The token is matched through tblClientApiToken; a client with several tokens is
            // found by any of them.
            var sql = string.Format(@"
                                    SELECT a.Client_strId, a.Client_strSalesChannel, a.Client_strStatus, a.Workstation_strCode
                                    FROM tblClient a Inner Join tblClientApiToken b on (a.Client_strId = b.ClientApiToken_strClientId)
                                    WHERE ClientApiToken_strToken = {0}", Data.DCEngine.SQLServerStr(token));

            DCList list = null;

            if (!_dcEngine.GetList(sql, ref list)) {
                throw new ApplicationException("Could not load list of Clients. Consult DCEngine error logs for details");
            }

            using (list) {
                // An unknown token throws, so callers never receive null.
                if (list.RowCount == 0) {
                    throw new Exception(string.Format("Could not load Client with Provided Token. No rows found."));
                }

                list.MoveNext();
                var client = new Client();
                GetClientFromDataList(list, client);
                return client;
            }
        }

        /// <summary>
        /// Gets the clients from data list.
        /// </summary>
        /// <param name="clientList">The data list to use to populate the Client object.</param>
        /// <returns>An IQueryable collection of clients</returns>
        private static IQueryable<Client> GetClientsFromDataList(DCList clientList) {
            var clients = new List<Client>();

            while (clientList.MoveNext()) {
                var client = new Client();
                GetClientFromDataList(clientList, client);
                clients.Add(client);
            }

            return clients.AsQueryable();
        }

        /// <summary>
        /// Parses the Client data from the specified DCList object and populates it within
        /// the Client object provided.
        /// </summary>
        /// <param name="clientList">The datalist.</param>
        /// <param name="client">The client.</param>
        private static void GetClientFromDataList(DCList clientList, Client client) {
            client.ID = (string)clientList.FieldValue("Client_strId");
            client.SalesChannel = (string)clientList.FieldValue("Client_strSalesChannel");
            // ClientClass is filled from the sales channel column, the same value as SalesChannel.
            client.ClientClass = (string)clientList.FieldValue("Client_strSalesChannel");
            client.WorkstationCode = (string)clientList.FieldValue("Workstation_strCode");
            // Any status other than "A", including null, gives an inactive client.
            client.IsActive = (string)clientList.FieldValue("Client_strStatus") == "A";
        }
    }
}
