/*
 * Carries import outcome counts and an error message as properties for a tracked analytics event.
 */
namespace Veldalin.Utilities.Analytics
{
    public class ImportAnalyticsProperties : IAnalyticsProperty
    {
        public int RecordsCount { get; set; }
        public int SuccessCount { get; set; }
        public int FailureCount { get; set; }
        public string ErrorMessage { get; set; } = string.Empty;
    }
}
