/*
 * Uploads imported location rows into a project's location tree so that each parent exists on the
 * server before its children are sent. Rows that pass the filter seed an async producer–consumer
 * queue drained by several concurrent consumers, and each location created or found by name
 * enqueues its valid children with the server id as their ParentId. Rows are updated in place with
 * their outcome, errors gather in one shared list, and progress ticks are serialized by an
 * AsyncLock and applied through the dispatcher. A failed row marks all of its descendants as
 * errored, each with its own progress tick.
 */
using Imports.Helpers;
using Imports.Models;
using Nito.AsyncEx;
using Veldalin.Api;
using Veldalin.Api.Models;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Imports.Utilities;
using Veldalin.Utilities.Analytics;

namespace Imports.Services.Uploaders
{
    /// <summary>
    /// Location-specific uploader; the consumer count, client, dispatcher, analytics and
    /// error-marking helpers it uses are inherited from UploadService.
    /// </summary>
    public class LocationUploadService : UploadService<ImportLocationModel>
    {
        #region Construction

        public LocationUploadService(IApplicationState applicationState, IToolService toolService, IVeldalinClient veldalinClient, IDispatcher dispatcher)
          : base(applicationState, toolService, veldalinClient, dispatcher) { }

        #endregion

        #region Public Methods

        /// <summary>
        /// Same upload with analytics reporting turned on.
        /// </summary>
        public Task<SyncResult<ImportLocationModel>> UploadProjectImportAsync(IList<ImportLocationModel> importModels, Project project, ProgressPayload progressPayload)
        {
            return UploadProjectImportAsync(importModels, project, progressPayload, true);
        }

        /// <summary>
        /// Saves ImportModels to Veldalin using REST API
        /// </summary>
        /// <returns>uploadedRows(int) by default and importModelsWithErrors(List of ImportLocationModel) if error occurs</returns>
        public async Task<SyncResult<ImportLocationModel>> UploadProjectImportAsync(IList<ImportLocationModel> importModels, Project project, ProgressPayload progressPayload, bool includeAnalytics)
        {
            // Any exception escaping the upload is reported and every input row is returned as an
            // error with zero successes, so callers get a result instead of an exception.
            try
            {
                // Only valid rows that are roots or already carry a ParentId start the upload;
                // children waiting for a parent's server id are reached later through Children. A
                // null list yields null here, which the next check treats as empty.
                var locationModels = importModels?.ToList()
                    .Where(location =>
                        (location.ParentId.HasValue || location.IsRoot) &&
                        location.IsValid)
                    .ToList();

                if (locationModels == null || !locationModels.Any())
                {
                    Log.Information($@"{nameof(LocationUploadService)}.{nameof(UploadProjectImportAsync)}: there weren't any locations to be processed.");

                    return new SyncResult<ImportLocationModel>();
                }

                var importModelsWithErrors = new List<ImportLocationModel>();
                var progressPayloadLock = new AsyncLock();
                // The queue is seeded with the starting rows and grows as parents succeed.
                // Consumers finish only after CompleteAdding, which is called once the progress
                // payload reports Completed; without a caller's payload the upload keeps its own.
                progressPayload ??= new ProgressPayload(0, importModels.Count);
                // Seed example: roots A and B with child C of A start the queue as [A, B]; C is
                // added only once A is created or found on the server.
                var queue = new AsyncProducerConsumerQueue<ImportLocationModel>(locationModels);

                // Each dequeued row is handled by _UploadLocationsAsync; the error list, queue,
                // payload and lock passed here are shared by all consumers.
                await Task.WhenAll(
                    queue.CreateConsumers(
                        (importLocationModel) => _UploadLocationsAsync(importLocationModel, importModelsWithErrors, project.Id, queue, progressPayload, progressPayloadLock), _NUMBER_OF_CONSUMERS)
                ).ConfigureAwait(false);

                Log.Information($"{nameof(LocationUploadService)}.{nameof(UploadProjectImportAsync)}: Number of errors:{importModelsWithErrors.Count}, Number of valid import location models:{importModels.Count}");

                if (includeAnalytics)
                {
                    // The total is every row passed in; only rows uploaded or reused count as
                    // succeeded, so rows filtered out above are neither.
                    _ReportUploadAnalytics(AnalyticsEvents.ImportsEvents.PROJECT_LOCATION_UPLOAD, importModels.Count,
                         importModels.Count(model => model.IsSuccessfulResponse), importModelsWithErrors.Count);
                }

                // Counted over the full input rather than the filtered list, since children
                // reached through the queue are flagged in place on the same models.
                return new SyncResult<ImportLocationModel>(
                    successfulRowCount: importModels.Count(model => model.IsSuccessfulResponse),
                    errors: importModelsWithErrors);
            }
            catch (Exception ex)
            {
                Imports.Helpers.BugsnagHelper.Error(ex);
                return new SyncResult<ImportLocationModel>(0, importModels);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Handles one dequeued row: creates it on the server, then either feeds its valid children
        /// back into the queue or routes the failure to the error helpers, and finally adds this
        /// row's single progress tick.
        /// </summary>
        private async Task _UploadLocationsAsync(ImportLocationModel model, IList<ImportLocationModel> importModelsWithErrors, long projectId,
            AsyncProducerConsumerQueue<ImportLocationModel> queue, ProgressPayload progressPayload, AsyncLock progressPayloadLock)
        {
            try
            {
                // ParentId is the server id set by the parent's handler, or whatever the row
                // already carried for roots and pre-linked rows.
                var createLocationRequest = new LocationCreateBody
                {
                    Location = new LocationCreateBodyLocation
                    {
                        NodeName = model.Location,
                        ParentId = model.ParentId
                    }
                };

                var locationResponse = await _veldalinClient.Locations
                    .CreateAsync(projectId, createLocationRequest)
                    .ConfigureAwait(false);

                var location = locationResponse.ResponseObject;

                // A response without an id counts as failure just like a thrown error, but the row
                // gets a resource message instead of the server's text.
                if (location?.Id != null)
                {
                    model.IsSuccessfulResponse = true;

                    foreach (var childModel in model.Children)
                    {
                        // Invalid children are skipped, so they are never sent and keep whatever
                        // state they had.
                        if (!childModel.IsValid)
                            continue;

                        childModel.ParentId = location.Id;
                        await queue.EnqueueAsync(childModel);
                    }
                }
                else
                {
                    model.IsSuccessfulResponse = false;
                    var errorMessage = new UploadErrorMessage("Location", Imports.Properties.Resources.UploadErrorMessageProblemCreatingLocation);

                    await _MarkErroredAndProgressAndChildren(model, importModelsWithErrors, errorMessage, queue, progressPayload, progressPayloadLock).ConfigureAwait(false);
                    // That call already added this row's progress tick.
                    return;
                }
            }
            catch (Veldalin.Api.Exceptions.VeldalinException veldalinException)
            {
                // A name clash is not treated as an error when the server already holds this
                // location: the existing one is reused so its subtree can still be uploaded
                // beneath it.
                if (veldalinException.Message.ToLower().Contains("has already been taken"))
                {
                    IList<Location> locations;
                    try
                    {
                        // Lists every location in the project to find the one whose name clashed.
                        locations = await _veldalinClient.Locations.ListAllAsync(projectId).ConfigureAwait(false);
                    }
                    catch (Exception listException)
                    {
                        Imports.Helpers.BugsnagHelper.Error(listException);
                        locations = new List<Location>();
                    }

                    // The match is on the full path, ignoring case. If no existing location
                    // matches, or the list could not be read, the clash falls through to the
                    // error path below.
                    var location = locations.FirstOrDefault(item => string.Equals(item.Name, model.FullLocation, StringComparison.OrdinalIgnoreCase));
                    
                    if (location != null)
                    {
                        model.IsSuccessfulResponse = true;
                        // The existing server id is recorded on the row and handed to its
                        // children, just as a newly created id would be.
                        model.ServerId = location.Id;

                        foreach (var childModel in model.Children)
                        {
                            if (!childModel.IsValid)
                                continue;

                            childModel.ParentId = location.Id;
                            await queue.EnqueueAsync(childModel).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        await _HandleLocationExceptionAsync(model, importModelsWithErrors, queue, progressPayload, progressPayloadLock, veldalinException.Message).ConfigureAwait(false);
                    }
                }
                else
                {
                    Imports.Helpers.BugsnagHelper.Error(veldalinException);

                    // Other API errors are reported before the row and its subtree are marked
                    // failed.
                    await _HandleLocationExceptionAsync(model, importModelsWithErrors, queue, progressPayload, progressPayloadLock, veldalinException.Message).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Imports.Helpers.BugsnagHelper.Error(ex);
                await _HandleLocationExceptionAsync(model, importModelsWithErrors, queue, progressPayload, progressPayloadLock, ex.Message).ConfigureAwait(false);
            }

            // Update Progress Bar
            if (progressPayload != null)
            {
                // Holding the lock makes each increment and its Completed check one step, so two
                // consumers cannot interleave between them.
                using (await progressPayloadLock.LockAsync())
                {
                    // Adds 1 per row whenever TotalProgress is at least 1, and 0 when the total is
                    // 0. Example: with a total of 3, CurrentProgress reaches 3 on the third tick.
                    await _dispatcher.InvokeAsync(() => { progressPayload.CurrentProgress += Math.Min(1, progressPayload.TotalProgress); });

                    if (progressPayload.Completed)
                    {
                        queue.CompleteAdding();
                    }
                }
            }
        }

        /// <summary>
        /// Marks the row itself with the raw message but adds no tick for it, because
        /// _UploadLocationsAsync adds that tick after its catch blocks; each child subtree is
        /// marked and ticked with the parent-invalid message.
        /// </summary>
        private async Task _HandleLocationExceptionAsync(ImportLocationModel model, IList<ImportLocationModel> importModelsWithErrors,
            AsyncProducerConsumerQueue<ImportLocationModel> queue, ProgressPayload progressPayload,
            AsyncLock progressPayloadLock, string errorMessage)
        {
            _MarkAsError(importModelsWithErrors, new UploadErrorMessage(string.Empty, errorMessage), model);

            // All children are cascaded here, valid or not, unlike the success paths, which skip
            // invalid ones.
            foreach (var child in model.Children)
            {
                await _MarkErroredAndProgressAndChildren(child, importModelsWithErrors, new UploadErrorMessage(string.Empty, Imports.Properties.Resources.ErrorMessageParentLocationInvalid),
                                                         queue, progressPayload, progressPayloadLock)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Marks a row as errored, adds its progress tick, then recurses depth-first so every
        /// descendant gets the same message and its own tick. Example: called on a failed row with
        /// two children, one of which has a child of its own, it adds four ticks in total.
        /// </summary>
        private async Task _MarkErroredAndProgressAndChildren(ImportLocationModel model, IList<ImportLocationModel> importModelsWithErrors,
            UploadErrorMessage uploadErrorMessage, AsyncProducerConsumerQueue<ImportLocationModel> queue, ProgressPayload progressPayload,
            AsyncLock progressPayloadLock)
        {
            _MarkAsError(importModelsWithErrors, uploadErrorMessage, model);

            // Progress
            if (progressPayload != null)
            {
                using (await progressPayloadLock.LockAsync())
                {
                    await _dispatcher.InvokeAsync(() => { progressPayload.CurrentProgress += Math.Min(1, progressPayload.TotalProgress); });

                    if (progressPayload.Completed)
                    {
                        // Closing the queue here as well as in _UploadLocationsAsync matters
                        // because the final tick may come from a cascaded descendant rather than
                        // from a dequeued row.
                        queue.CompleteAdding();
                    }
                }
            }

            foreach (var childModel in model.Children)
            {
                await _MarkErroredAndProgressAndChildren(childModel, importModelsWithErrors, uploadErrorMessage, queue, progressPayload, progressPayloadLock)
                    .ConfigureAwait(false);
            }
        }

        #endregion
    }
}
