/*
 * Security behaviour that checks, through the shared authorizer, whether the client's sales
 * channel should be enforced for this caller.
 */
using Calrevel.WebServices.Security;

namespace Calrevel.Connect.SecurityBehaviours
{
    public class EnforceSalesChannelBehaviour : IEnforceSalesChannelBehaviour
    {
        private readonly ISecurityBehaviourAuthorizer _securityBehaviourAuthorizer;

        public EnforceSalesChannelBehaviour(ISecurityBehaviourAuthorizer securityBehaviourAuthorizer)
        {
            _securityBehaviourAuthorizer = securityBehaviourAuthorizer;
        }

        public bool HasAccess()
        {
            // Returns false when authentication is disabled, since the default flag is used.
            return _securityBehaviourAuthorizer.HasAccess("EnforceClientSalesChannel");
        }
    }
}
