/*
 * Static, process-wide settings for paging, protocol, port and the API and login hosts. A second
 * host pair sits beside the IsFedRamp flag, which is the only value that can be changed at run
 * time.
 */
namespace Imports.Constants
{
    public static class Defaults
    {
        public static int PageSize { get; } = 1000;

        public static int InitialPageNumber { get; } = 1;

        public static string Protocol { get; } = "https";

        public static string ApiHost { get; } = "api.veldalin.com";

        public static string AuthHost { get; } = "login.veldalin.com";

        public static string SandboxMonthlyHost { get; } = "api-monthly.veldalin.com";

        public static int Port { get; } = 443;

        /// <summary>
        /// This setter is static and public, so one write changes the value for every later reader
        /// in the process.
        /// </summary>
        public static bool IsFedRamp { get; set; } = false;

        public static string ApiHostFedRamp { get; } = "api.veldalingov.com";

        public static string AuthHostFedRamp { get; } = "login.veldalingov.com";
    }
}
