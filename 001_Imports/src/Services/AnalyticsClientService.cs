/*
 * Sends analytics events through the API client. Company and project ids set by
 * SetCompanyAndProjectAsync are kept for the overloads that take no ids. Every overload funnels
 * into the four-argument TrackEventAsync, which skips empty event names and reports failures
 * instead of throwing them.
 */
using Imports.Helpers;
using Veldalin.Api;
using Veldalin.Utilities.Analytics;
using System;
using System.Threading.Tasks;

namespace Imports.Services
{
    public class AnalyticsClientService : IAnalyticsClient
    {
        private readonly IVeldalinClient _client;
        /// <summary>
        /// Both ids are null until SetCompanyAndProjectAsync is called, and the id-less overloads
        /// then send nulls.
        /// </summary>
        private long? _companyId;
        private long? _projectId;

        public AnalyticsClientService(IVeldalinClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Accepts the username but neither stores nor sends it.
        /// </summary>
        public Task SetUserAsync(string username)
        {
            return Task.CompletedTask;
        }

        public Task SetCompanyAndProjectAsync(long? companyId, long? projectId)
        {
            _companyId = companyId;
            _projectId = projectId;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns without sending when eventName is null or empty. A failed send is reported to
        /// Bugsnag and swallowed, so tracking never faults the caller's task.
        /// </summary>
        public async Task TrackEventAsync(string eventName, IAnalyticsProperty property, long? companyId, long? projectId)
        {
            if (string.IsNullOrEmpty(eventName) || _IsDebug())
            {
                return;
            }

            try
            {
                await _client.Analytics.CreateAsync(companyId, projectId, eventName, property).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                BugsnagHelper.Error(ex);
            }
        }

        public Task TrackEventAsync(string eventName, long? companyId, long? projectId)
        {
            return TrackEventAsync(eventName, null, companyId, projectId);
        }

        public Task TrackEventAsync(string eventName)
        {
            return TrackEventAsync(eventName, _companyId, _projectId);
        }

        public Task TrackEventAsync(string eventName, IAnalyticsProperty property)
        {
            return TrackEventAsync(eventName, property, _companyId, _projectId);
        }

        private static bool _IsDebug()
        {
            return false;
        }
    }
}
