using System.Threading;
using Calrevel.Connect.Services;

namespace Calrevel.Connect.Startup
{
    /// <summary>
    /// The user session (shopping basket) id of the request being served, kept per call context:
    /// the host sets it when a request starts.
    /// </summary>
    public class UserSession : IUserSessionService
    {
        private readonly AsyncLocal<string> _userSessionId = new AsyncLocal<string>();

        /// <summary>
        /// No id starts a new one.
        /// </summary>
        public void SetUserSessionId(string sessionId = null)
        {
            _userSessionId.Value = sessionId ?? UserSessionIdGenerator.GenerateNew();
        }

        public string GetUserSessionId()
        {
            return _userSessionId.Value;
        }

        public void ResetUserSession()
        {
            _userSessionId.Value = null;
        }

        public void CreateUserSessionId()
        {
            _userSessionId.Value = UserSessionIdGenerator.GenerateNew();
        }
    }
}
