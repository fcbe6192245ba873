/*
 * Central check behind the security behaviours. It answers whether the current client may use a
 * named behaviour by consulting the security settings, the client API identity and the API
 * authorization service, in that order.
 */
using Calrevel.WebServices.Security;
using Calrevel.WebServices.Security.Configuration;
using Calrevel.WebServices.Security.Model;
using Calrevel.WebServices.Security.Services;
using Calrevel.WebServices.Security.Services.Requests.ApiAuthorization;
using Calrevel.WebServices.Security.Services.Responses.ApiAuthorization;

namespace Calrevel.Connect.SecurityBehaviours
{
    public class SecurityBehaviourAuthorizer : ISecurityBehaviourAuthorizer
    {
        private readonly IClientApiIdentityProvider _clientApiIdentityProvider;
        private readonly IApiAuthorizationService _apiAuthorizationService;
        private readonly ISecuritySettings _securitySettings;

        public SecurityBehaviourAuthorizer(IClientApiIdentityProvider clientApiIdentityProvider, IApiAuthorizationService apiAuthorizationService, ISecuritySettings securitySettings)
        {
            _clientApiIdentityProvider = clientApiIdentityProvider;
            _apiAuthorizationService = apiAuthorizationService;
            _securitySettings = securitySettings;
        }

        public bool HasAccess(string behaviourName, bool allowAccessWhenSecurityIsDisabled = false)
        {
            // When authentication is off, no identity or authorization lookup happens, and the
            // caller's flag alone decides; it is false by default.
            if (!_securitySettings.EnableAuthentication)
            {
                return allowAccessWhenSecurityIsDisabled;
            }

            ClientApiIdentity clientApiIdentity = _clientApiIdentityProvider.GetClientApiIdentity();
            
            // With authentication on, a request without a client identity is refused outright
            // rather than sent to the authorization service.
            if (clientApiIdentity == null)
            {
                return false;
            }
            
            // Only the behaviour name is sent, and the service's IsAuthorized answer is returned
            // as is.
            AuthorizeResponse authorizeResponse = _apiAuthorizationService.AuthorizeBehaviour(new AuthorizeBehaviourRequest
            {
                Identity = clientApiIdentity,
                Behaviour = new BehaviourInfo { Name = behaviourName }
            });

            return authorizeResponse.IsAuthorized;
        }
    }
}
