/*
 * Implements IAnalyticsClient with every call returning an already-completed task and ignoring all
 * arguments, including nulls. It is what AnalyticsClient.Current returns until another client is
 * assigned.
 */
using System.Threading.Tasks;

namespace Veldalin.Utilities.Analytics
{
    public class EmptyAnalyticsClient : IAnalyticsClient
    {
        public Task SetUserAsync(string username) => Task.CompletedTask;

        public Task SetCompanyAndProjectAsync(long? companyId, long? projectId) => Task.CompletedTask;

        public Task TrackEventAsync(string eventName, IAnalyticsProperty property, long? companyId, long? projectId) => Task.CompletedTask;

        public Task TrackEventAsync(string eventName, long? companyId, long? projectId) => Task.CompletedTask;

        public Task TrackEventAsync(string eventName) => Task.CompletedTask;

        public Task TrackEventAsync(string eventName, IAnalyticsProperty property) => Task.CompletedTask;
    }
}
