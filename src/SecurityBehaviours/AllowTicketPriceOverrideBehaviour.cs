/*
 * Security behaviour that decides whether the caller may override ticket prices, by delegating to
 * the shared authorizer.
 */
using Calrevel.WebServices.Security;

namespace Calrevel.Connect.SecurityBehaviours
{
    public class AllowTicketPriceOverrideBehaviour : IAllowTicketPriceOverrideBehaviour
    {
        private readonly ISecurityBehaviourAuthorizer _securityBehaviourAuthorizer;

        public AllowTicketPriceOverrideBehaviour(ISecurityBehaviourAuthorizer securityBehaviourAuthorizer)
        {
            _securityBehaviourAuthorizer = securityBehaviourAuthorizer;
        }

        public bool HasAccess()
        {
            // Unlike the other behaviours here, this one grants access whenever authentication is
            // disabled.
            return _securityBehaviourAuthorizer.HasAccess("AllowTicketPriceOverride", allowAccessWhenSecurityIsDisabled: true);
        }
    }
}
