/*
 * Base for typed uploaders. It holds the app state, tool permissions, API client and dispatcher
 * they share, along with fixed batching and retry limits and helpers that flag a failed row and
 * report upload counts to analytics. Marking an error updates the row itself; the obsolete
 * overload also adds the row once to a shared error list.
 */
using System.Collections.Generic;
using Veldalin.Api;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Utilities.Analytics;

namespace Imports.Services
{
    public abstract class UploadService<T>
        where T : BaseImportModel
    {
        protected readonly IApplicationState _applicationState;
        protected readonly IToolService _toolService;
        protected readonly IVeldalinClient _veldalinClient;
        protected readonly Utilities.IDispatcher _dispatcher;

        /// <summary>
        /// Protected constants for derived uploaders: rows per batch, retries per failed request
        /// and the number of concurrent consumers.
        /// </summary>
        protected const int _BATCH_SIZE = 25;
        protected const int _MAX_NUMBER_OF_RETRIES = 2;
        protected const int _NUMBER_OF_CONSUMERS = 8;

        protected UploadService(IApplicationState applicationState, IToolService toolService, IVeldalinClient veldalinClient, Utilities.IDispatcher dispatcher)
        {
            _applicationState = applicationState;
            _toolService = toolService;
            _veldalinClient = veldalinClient;
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Reports analytics for a bulk upload operation to GTM
        /// </summary>
        protected static void _ReportUploadAnalytics(string analyticKey, int recordsCount, int successCount, int failureCount)
        {
            AnalyticsClient.Current.TrackEventAsync(analyticKey,
                new ImportAnalyticsProperties { RecordsCount = recordsCount, SuccessCount = successCount, FailureCount = failureCount });
        }

        /// <summary>
        /// Marks the row as failed and appends the message; calling this twice on one row keeps
        /// both messages.
        /// </summary>
        protected void _MarkAsError(UploadErrorMessage uploadErrorMessage, T model)
        {
            model.IsSuccessfulResponse = false;
            model.ErrorMessages.Add(uploadErrorMessage);
        }

        [System.Obsolete("Prefer _MarkAsError(UploadErrorMessage uploadErrorMessage, T model)")]
        protected void _MarkAsError(IList<T> importModelsWithErrors, UploadErrorMessage uploadErrorMessage, T model)
        {
            _MarkAsError(uploadErrorMessage, model);

            // The uploaders' consumers fail rows at the same time, so the list is checked and
            // added to under a lock on it.
            lock (importModelsWithErrors)
            {
                // The Contains check keeps each failed row in the list once, even if several of
                // its batches fail.
                if (!(importModelsWithErrors.Contains(model)))
                {
                    importModelsWithErrors.Add(model);
                }
            }
        }
    }
}
