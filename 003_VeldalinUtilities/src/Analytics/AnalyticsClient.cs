/*
 * Holds the process-wide analytics client behind a lock. It starts as a no-op client, so Current
 * is usable before any real client is assigned.
 */
namespace Veldalin.Utilities.Analytics
{
    public static class AnalyticsClient
    {
        /// <summary>
        /// Global object
        /// </summary>
        private static readonly object _lock = new object();
        private static IAnalyticsClient _currentContext = new EmptyAnalyticsClient();

        public static IAnalyticsClient Current
        {
            get { lock (_lock) { return _currentContext; } }
            set { lock (_lock) { _currentContext = value; } }
        }
    }
}
