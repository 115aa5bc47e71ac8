/*
 * Declares the asynchronous contract for analytics reporting: setting the current user and company
 * or project context, and tracking named events, optionally with a property payload and explicit
 * company and project IDs.
 */
using System.Threading.Tasks;

namespace Veldalin.Utilities.Analytics
{
    public interface IAnalyticsClient
    {
        Task SetUserAsync(string username);

        Task SetCompanyAndProjectAsync(long? companyId, long? projectId = null);

        Task TrackEventAsync(string eventName, IAnalyticsProperty property, long? companyId, long? projectId);

        Task TrackEventAsync(string eventName, long? companyId, long? projectId);

        Task TrackEventAsync(string eventName);

        Task TrackEventAsync(string eventName, IAnalyticsProperty property);
    }
}
