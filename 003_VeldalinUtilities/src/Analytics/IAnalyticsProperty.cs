namespace Veldalin.Utilities.Analytics
{
    /// <summary>
    /// The payload attached to an analytics event; handed as it is to the API client.
    /// </summary>
    public interface IAnalyticsProperty
    {
    }
}
