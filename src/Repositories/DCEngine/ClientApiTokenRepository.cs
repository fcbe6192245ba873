/*
 * Reads client API tokens from tblClientApiToken through DCEngine and maps each row's token and
 * client id columns into a ClientApiToken. Both public queries go through GetTokens, which streams
 * rows lazily.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Repositories;
using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class ClientApiTokenRepository : IClientApiTokenRepository
    {
        private readonly Data.DCEngine _dcEngine;

        public ClientApiTokenRepository(Data.DCEngine dcEngine)
        {
            _dcEngine = dcEngine;
        }

        public IEnumerable<ClientApiToken> GetAll()
        {
            const string sql = "SELECT * FROM tblClientApiToken";

            var tokens = GetTokens(sql);

            return tokens;
        }

        public ClientApiToken GetById(string id)
        {
            const string sqlFormat = @"SELECT *
                                      FROM tblClientApiToken
                                      WHERE ClientApiToken_strToken = {0}";

            var sql = string.Format(sqlFormat, Data.DCEngine.SQLServerStr(id));

            var tokens = GetTokens(sql);

            // SingleOrDefault returns null when no row matches and throws when more than one row
            // holds the same token.
            return tokens.SingleOrDefault();
        }

        /// <summary>
        /// This is an iterator. The query, and the exception when GetList fails, run only when the
        /// caller starts enumerating, not when GetTokens is called. The list is disposed when
        /// enumeration finishes or the enumerator is disposed.
        /// </summary>
        private IEnumerable<ClientApiToken> GetTokens(string sql)
        {
            DCList data = null;

            if (!_dcEngine.GetList(sql, ref data))
                throw new System.Exception("Could not load ClientApiToken. Consult DCEngine error logs for details");

            using (data)
            {
                while (data.MoveNext())
                    yield return GetToken(data);
            }
        }

        private ClientApiToken GetToken(DCList data)
        {
            // FieldValue results are cast directly to string, so each column must hold a string or
            // null.
            return new ClientApiToken
            {
                Token = (string)data.FieldValue("ClientApiToken_strToken"),
                ClientId = (string)data.FieldValue("ClientApiToken_strClientId")
            };
        }
    }
}
