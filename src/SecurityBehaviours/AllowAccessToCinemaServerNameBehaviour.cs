/*
 * Security behaviour that asks the shared authorizer whether the caller may use the cinema server
 * name property.
 */
using Calrevel.WebServices.Security;

namespace Calrevel.Connect.SecurityBehaviours
{
    public class AllowAccessToCinemaServerNameBehaviour : IAllowAccessToCinemaServerNameBehaviour
    {
        private readonly ISecurityBehaviourAuthorizer _securityBehaviourAuthorizer;
        
        public AllowAccessToCinemaServerNameBehaviour(ISecurityBehaviourAuthorizer securityBehaviourAuthorizer)
        {
            _securityBehaviourAuthorizer = securityBehaviourAuthorizer;
        }

        public bool HasAccess()
        {
            // With authentication disabled this returns false, because the default for
            // allowAccessWhenSecurityIsDisabled is used.
            return _securityBehaviourAuthorizer.HasAccess("AllowAccessToCinemaServerNameProperty");
        }
    }
}
