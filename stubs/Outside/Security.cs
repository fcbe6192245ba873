// Replacement for the maker's API security library (Calrevel.WebServices.Security): the settings
// switch, the current request's client identity and the behaviour authorization, which checks the
// identity's token and the client's granted behaviours against lookups the start hands it (the
// project's IClientApiTokenRepository for tokens).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Calrevel.WebServices.Security.Model;
using Calrevel.WebServices.Security.Services.Requests.ApiAuthorization;
using Calrevel.WebServices.Security.Services.Responses.ApiAuthorization;

namespace Calrevel.WebServices.Security
{
    public interface IClientApiIdentityProvider
    {
        ClientApiIdentity GetClientApiIdentity();
    }
}

namespace Calrevel.WebServices.Security.Configuration
{
    public interface ISecuritySettings
    {
        bool EnableAuthentication { get; }
    }

    public class SecuritySettings : ISecuritySettings
    {
        public SecuritySettings(bool enableAuthentication)
        {
            EnableAuthentication = enableAuthentication;
        }

        public bool EnableAuthentication { get; private set; }
    }
}

namespace Calrevel.WebServices.Security.Model
{
    public class ClientApiToken
    {
        public string Token { get; set; }
        public string ClientId { get; set; }
    }

    public class ClientApiIdentity
    {
        public ClientApiToken ClientApiToken { get; set; }
    }

    public class BehaviourInfo
    {
        public string Name { get; set; }
    }
}

namespace Calrevel.WebServices.Security.Services.Requests.ApiAuthorization
{
    public class AuthorizeBehaviourRequest
    {
        public ClientApiIdentity Identity { get; set; }
        public BehaviourInfo Behaviour { get; set; }
    }
}

namespace Calrevel.WebServices.Security.Services.Responses.ApiAuthorization
{
    public class AuthorizeResponse
    {
        public bool IsAuthorized { get; set; }
    }
}

namespace Calrevel.WebServices.Security.Services
{
    public interface IClientApiIdentityService
    {
        ClientApiIdentity GetClientApiIdentity();
    }

    public interface IApiAuthorizationService
    {
        AuthorizeResponse AuthorizeBehaviour(AuthorizeBehaviourRequest request);
    }

    /// <summary>
    /// Gives the identity of the current request's token, or null when the request has no token or
    /// the token is unknown.
    /// </summary>
    public class ClientApiIdentityService : IClientApiIdentityService, IClientApiIdentityProvider
    {
        private readonly Func<string, string> _clientIdForToken;
        private readonly AsyncLocal<string> _requestToken = new AsyncLocal<string>();

        /// <param name="clientIdForToken">The client id a token belongs to, or null for an unknown token.</param>
        public ClientApiIdentityService(Func<string, string> clientIdForToken)
        {
            _clientIdForToken = clientIdForToken;
        }

        /// <summary>
        /// The API token that came with the request being served, kept per call context: the host
        /// sets it when a request starts and sets null when it ends.
        /// </summary>
        public string RequestToken
        {
            get { return _requestToken.Value; }
            set { _requestToken.Value = value; }
        }

        public ClientApiIdentity GetClientApiIdentity()
        {
            var token = RequestToken;
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }

            var clientId = _clientIdForToken(token);
            if (string.IsNullOrEmpty(clientId))
            {
                return null;
            }

            return new ClientApiIdentity { ClientApiToken = new ClientApiToken { Token = token, ClientId = clientId } };
        }
    }

    /// <summary>
    /// Authorizes a behaviour when the identity's token still belongs to the identity's client and
    /// that client is granted the behaviour by name (ordinal match).
    /// </summary>
    public class ApiAuthorizationService : IApiAuthorizationService
    {
        private readonly Func<string, string> _clientIdForToken;
        private readonly Func<string, IEnumerable<string>> _behavioursForClient;

        /// <param name="clientIdForToken">The client id a token belongs to, or null for an unknown token.</param>
        /// <param name="behavioursForClient">The behaviour names a client is granted; null means none.</param>
        public ApiAuthorizationService(Func<string, string> clientIdForToken, Func<string, IEnumerable<string>> behavioursForClient)
        {
            _clientIdForToken = clientIdForToken;
            _behavioursForClient = behavioursForClient;
        }

        public AuthorizeResponse AuthorizeBehaviour(AuthorizeBehaviourRequest request)
        {
            return new AuthorizeResponse { IsAuthorized = IsAuthorized(request) };
        }

        private bool IsAuthorized(AuthorizeBehaviourRequest request)
        {
            if (request == null || request.Behaviour == null || string.IsNullOrEmpty(request.Behaviour.Name)
                || request.Identity == null || request.Identity.ClientApiToken == null
                || string.IsNullOrEmpty(request.Identity.ClientApiToken.Token))
            {
                return false;
            }

            var clientId = _clientIdForToken(request.Identity.ClientApiToken.Token);
            if (string.IsNullOrEmpty(clientId)
                || (request.Identity.ClientApiToken.ClientId != null && request.Identity.ClientApiToken.ClientId != clientId))
            {
                return false;
            }

            var behaviours = _behavioursForClient(clientId);
            return behaviours != null && behaviours.Contains(request.Behaviour.Name, StringComparer.Ordinal);
        }
    }
}
