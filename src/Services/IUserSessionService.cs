namespace Calrevel.Connect.Services
{
    public interface IUserSessionService
    {
        /// <summary>
        /// The session id argument is optional and defaults to null.
        /// </summary>
        void SetUserSessionId(string sessionId = null);
        string GetUserSessionId();
        void ResetUserSession();

        void CreateUserSessionId(); // If you want to start using a new shopping basket for a current user
    }
}
