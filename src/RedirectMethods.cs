namespace Calrevel.Connect
{
    /// <summary>
    /// The redirect methods used in the web payment configuration
    /// </summary>
    public enum RedirectMethods
    {
        /// <summary>
        /// Post
        /// </summary>
        Post,
        /// <summary>
        /// Get
        /// </summary>
        Get
    };
}
