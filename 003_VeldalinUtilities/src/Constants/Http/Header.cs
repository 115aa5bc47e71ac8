namespace Veldalin.Utilities.Constants.Http
{
    /// <summary>
    /// Common http headers
    /// </summary>
    public static class Header
    {
        /// <summary>
        /// Gets or sets the application's user agent.
        /// </summary>
        /// <value>The user agent.</value>
        public static string UserAgent { get; set; }
    }
}
