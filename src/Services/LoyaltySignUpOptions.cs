namespace Calrevel.Connect.Services
{
    /// <summary>
    /// Sign-up options set by the application at start; by default a username is required.
    /// </summary>
    public class LoyaltySignUpOptions : ILoyaltySignUpOptions
    {
        public bool AllowSignUpWithNoUsername { get; set; }
    }
}
