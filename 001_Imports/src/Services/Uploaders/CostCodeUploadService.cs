/*
 * Uploads imported cost codes to a company cost code list or to a project in batches, sending
 * parents before the children that need their server ids. Each public method keeps the valid
 * models that are roots or already have a parent id, chunks them into sync bodies and puts those
 * on a queue read by one consumer. The consumer sends a body, gives the returned server ids to
 * waiting children and queues those children as new bodies, and marks refused models together with
 * their waiting descendants. Progress is counted under a shared lock, and the queue is completed
 * when the progress payload reports completion, which lets the awaited consumer tasks end.
 */
using Bugsnag;
using Newtonsoft.Json;
using Nito.AsyncEx;
using Veldalin.Api;
using Veldalin.Api.Models;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Utilities.Extensions;
using Imports.Helpers;
using Imports.Models;
using Imports.Models.Converters;
using Imports.Properties;
using Imports.Utilities;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Veldalin.Utilities.Analytics;

namespace Imports.Services.Uploaders
{
    /// <summary>
    /// Company and project uploads follow the same queue-driven flow and differ in the sync body
    /// type, the client call and how a refused row's parent is read.
    /// </summary>
    public class CostCodeUploadService : UploadService<ImportCostCodeModel>
    {
        /// <summary>
        /// One consumer sends bodies one at a time in queue order, so a parent's response is
        /// handled before any batch holding its children is dequeued.
        /// </summary>
        private const int _NUMBER_OF_CONSUMERS_SINGLE = 1;

        public CostCodeUploadService(IApplicationState applicationState, IToolService toolService, IVeldalinClient veldalinClient, IDispatcher dispatcher) :
            base(applicationState, toolService, veldalinClient, dispatcher)
        {
        }

        /// <summary>
        /// Returns the number of models not marked as errors, plus the errored models. The consumer
        /// sets IsSuccessfulResponse and ParentId on the shared models in place while it works.
        /// </summary>
        public async Task<SyncResult<ImportCostCodeModel>> UploadCompanyImportAsync(IList<ImportCostCodeModel> importModels, long companyId, long listId, ProgressPayload progressPayload)
        {
            // The queue is completed only once progress reports Completed, so an upload without a
            // payload counts on one of its own.
            progressPayload ??= new ProgressPayload(0, importModels.Count);
            // Filled by the consumer and the error-marking helper; its count decides the success
            // total below.
            var importModelsWithErrors = new List<ImportCostCodeModel>();
            try
            {
                // Children whose parent is in this import have no id yet and wait for the parent's
                // response. Example: root A and child A.1 without a ParentId give a first wave
                // holding only A; once A comes back with Id 17, A.1 gets ParentId 17 and goes in a
                // later batch.
                var validCostCodeModels =
                    importModels
                        .Where(costCode => (costCode.ParentId.HasValue || costCode.IsRoot) && costCode.IsValid)
                        .ToList();
                // With nothing to send, no queue is created and no progress or analytics are
                // reported.
                if (!validCostCodeModels.Any())
                {
                    Log.Information($"{nameof(CostCodeUploadService)}.{nameof(UploadCompanyImportAsync)}: there weren't any cost codes to be processed.");
                    return new SyncResult<ImportCostCodeModel>();
                }

                var syncBodyUpdates = validCostCodeModels.Select(CostCodeConverter.ConvertToCompanyCostCodeBodyUpdate).ToList();

                // Serializes every progress increment and completion check across the handler and
                // the error-marking helper.
                AsyncLock progressLock = new AsyncLock();
                // Created without a bound, so the consumer can enqueue child batches from inside
                // its own handler without waiting for space.
                var queue = new AsyncProducerConsumerQueue<CompanyCostCodeSyncBody>();
                // Each dequeued body is passed to _UploadCompanyCostCodesAsync together with the
                // shared models, error list, queue, payload and lock. The returned tasks are
                // awaited below.
                var tasks = AsyncProducerConsumerQueueHelper.CreateConsumers(queue, (CompanyCostCodeSyncBody costCodeSyncBody) => _UploadCompanyCostCodesAsync(costCodeSyncBody, importModels, importModelsWithErrors, companyId, listId, queue, progressPayload, progressLock), _NUMBER_OF_CONSUMERS_SINGLE);

                // Enumerable.Chunk splits the updates in order: with a batch size of 100, 250
                // updates become bodies of 100, 100 and 50. Nothing here completes the queue; only
                // a progress update in the handler or helper does.
                foreach (var syncBodyUpdatesChunk in syncBodyUpdates.Chunk(_BATCH_SIZE))
                {
                    var syncBody = new CompanyCostCodeSyncBody
                    {
                        CompanyId = companyId,
                        Updates = syncBodyUpdatesChunk.ToArray(),
                        StandardCostCodeListId = listId
                    };
                    await queue.EnqueueAsync(syncBody).ConfigureAwait(false);
                }

                // Only after this await are all child batches done, so the error list is final for
                // the counts below.
                await Task.WhenAll(tasks).ConfigureAwait(false);

                Log.Information($"{nameof(CostCodeUploadService)}.{nameof(UploadCompanyImportAsync)}: Number of errors:{importModelsWithErrors.Count}, Number of valid import cost code models:{importModels.Count}");

                // The success count is every import model not in the error list: 40 models with 3
                // errors report 40 attempted, 37 succeeded and 3 failed.
                _ReportUploadAnalytics(AnalyticsEvents.ImportsEvents.COMPANY_COST_CODE_UPLOAD, importModels.Count,
                    importModels.Count - importModelsWithErrors.Count, importModelsWithErrors.Count);

                return new SyncResult<ImportCostCodeModel>(importModels.Count - importModelsWithErrors.Count, importModelsWithErrors);
            }
            catch (Exception ex)
            {
                // Any exception escaping the flow, for example from conversion or enqueueing, is
                // reported, and the whole import is returned as failed with zero successes.
                BugsnagHelper.Error(ex);
                return new SyncResult<ImportCostCodeModel>(0, importModels);
            }
        }

        /// <summary>
        /// Same flow as the company upload, but bodies carry only the updates and are sent to the
        /// project's id. The payload may be omitted.
        /// </summary>
        public async Task<SyncResult<ImportCostCodeModel>> UploadProjectImportAsync(IList<ImportCostCodeModel> importModels, long companyId, Project project, ProgressPayload progressPayload = null)
        {
            progressPayload ??= new ProgressPayload(0, importModels.Count);
            var importModelsWithErrors = new List<ImportCostCodeModel>();
            try
            {
                var validCostCodeModels =
                    importModels
                        .Where(costCode => (costCode.ParentId.HasValue || costCode.IsRoot) && costCode.IsValid)
                        .ToList();
                if (!validCostCodeModels.Any())
                {
                    Log.Information($"{nameof(CostCodeUploadService)}.{nameof(UploadProjectImportAsync)}: there weren't any cost codes to be processed.");
                    return new SyncResult<ImportCostCodeModel>();
                }

                var syncBodyUpdates = validCostCodeModels.Select(CostCodeConverter.ConvertToProjectCostCodeSyncBodyUpdate).ToList();

                AsyncLock progressLock = new AsyncLock();
                var queue = new AsyncProducerConsumerQueue<ProjectCostCodeSyncBody>();
                var tasks = AsyncProducerConsumerQueueHelper.CreateConsumers(queue, (ProjectCostCodeSyncBody costCodeSyncBody) => _UploadProjectCostCodesAsync(costCodeSyncBody, importModels, importModelsWithErrors, project.Id, queue, progressPayload, progressLock), _NUMBER_OF_CONSUMERS_SINGLE);

                foreach (var syncBodyUpdatesChunk in syncBodyUpdates.Chunk(_BATCH_SIZE))
                {
                    var syncBody = new ProjectCostCodeSyncBody
                    {
                        Updates = syncBodyUpdatesChunk.ToArray(),
                    };
                    await queue.EnqueueAsync(syncBody).ConfigureAwait(false);
                }

                await Task.WhenAll(tasks).ConfigureAwait(false);

                Log.Information($"{nameof(CostCodeUploadService)}.{nameof(UploadProjectImportAsync)}: Number of errors:{importModelsWithErrors.Count}, Number of valid import cost code models:{importModels.Count}");

                _ReportUploadAnalytics(AnalyticsEvents.ImportsEvents.PROJECT_COST_CODE_UPLOAD, importModels.Count,
                    importModels.Count - importModelsWithErrors.Count, importModelsWithErrors.Count);

                return new SyncResult<ImportCostCodeModel>(importModels.Count - importModelsWithErrors.Count, importModelsWithErrors);
            }
            catch (Exception ex)
            {
                BugsnagHelper.Error(ex);
                return new SyncResult<ImportCostCodeModel>(0, importModels);
            }
        }

        /// <summary>
        /// Marks a model as failed and counts it as one unit of progress, because it will never be
        /// uploaded. It then recurses through all of its descendants. An invalid model was left out
        /// of the upload, or is already marked and counted, so it is skipped.
        /// </summary>
        private async Task _MarkErroredAndProgressAndChildren<T>(ImportCostCodeModel model, IList<ImportCostCodeModel> importModelsWithErrors, UploadErrorMessage uploadErrorMessage, AsyncProducerConsumerQueue<T> queue, ProgressPayload progressPayload, AsyncLock progressPayloadLock)
        {
            if (!model.IsValid)
            {
                return;
            }

            _MarkAsError(importModelsWithErrors, uploadErrorMessage, model);

            // Both public methods supply a payload, but the helper still works without one by
            // skipping the count.
            if (progressPayload is not null)
            {
                // Holding the lock across the dispatched increment and the Completed check stops
                // another progress update from interleaving between them.
                using (await progressPayloadLock.LockAsync())
                {
                    await _dispatcher.InvokeAsync(() =>
                    {
                        // Adds one per model. Math.Min only changes this when TotalProgress is
                        // below one; a total of 0 adds 0.
                        progressPayload.CurrentProgress += Math.Min(1, progressPayload.TotalProgress);
                    });
                    if (progressPayload.Completed)
                    {
                        // Completing adding lets the consumer tasks end. Any later EnqueueAsync on
                        // this queue throws.
                        queue.CompleteAdding();
                    }
                }
            }

            // Descendants are walked depth first, and each valid one gets the same parent-invalid
            // message and one unit of progress.
            foreach (var child in model.Children)
            {
                await _MarkErroredAndProgressAndChildren(child, importModelsWithErrors, uploadErrorMessage, queue, progressPayload, progressPayloadLock).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Handles one dequeued body: it sends the body, gives server ids to waiting children and
        /// queues them, and marks refused models and their waiting descendants. In every case it
        /// counts the body's updates toward progress.
        /// </summary>
        private async Task _UploadCompanyCostCodesAsync(CompanyCostCodeSyncBody syncBody, IList<ImportCostCodeModel> importCostCodeModels, IList<ImportCostCodeModel> importModelsWithErrors, long companyId, long listId, AsyncProducerConsumerQueue<CompanyCostCodeSyncBody> queue, ProgressPayload progressPayload, AsyncLock progressPayloadLock)
        {
            try
            {
                // A null ResponseObject fails at the first member access below and is handled by
                // the general catch.
                CompanyCostCodeSyncResponse response = (await _veldalinClient.CostCodes.SyncCompanyCostCodesAsync(companyId, syncBody).ConfigureAwait(false)).ResponseObject;

                List<CompanyCostCodeSyncBodyUpdate> parentCostCodeSyncBodyUpdates = new();

                foreach (var successfulCostCode in response.Entities)
                {
                    // Responses are matched on FullCode. Of rows with a duplicate FullCode the first
                    // takes the response; the server refuses the others, and matching that error
                    // throws, which leads to the general catch.
                    var importCostCodeModel = importCostCodeModels.FirstOrDefault(importCostCodeModel => importCostCodeModel.FullCode == successfulCostCode.FullCode);
                    if (importCostCodeModel is not null)
                    {
                        // This flag keeps the model out of the general catch's failure marking if
                        // a later step of this batch throws.
                        importCostCodeModel.IsSuccessfulResponse = true;
                        foreach (var child in importCostCodeModel.Children)
                        {
                            // Invalid children are never sent and never get a parent id.
                            if (child.IsValid)
                            {
                                // Children that already had a parent id went in the first wave.
                                // Only children waiting on this parent get its new id, so no child
                                // is queued twice.
                                if (child.ParentId is null)
                                {
                                    child.ParentId = successfulCostCode.Id;
                                    parentCostCodeSyncBodyUpdates.Add(CostCodeConverter.ConvertToCompanyCostCodeBodyUpdate(child));
                                }
                            }
                        }
                    }
                }

                // Children are queued before the finally block counts this batch, so this batch's
                // own count comes after them.
                foreach (var parentCostCodeSyncBodyUpdatesChunk in parentCostCodeSyncBodyUpdates.Chunk(_BATCH_SIZE))
                {
                    var syncBodyWithParentIds = new CompanyCostCodeSyncBody
                    {
                        CompanyId = companyId,
                        Updates = parentCostCodeSyncBodyUpdatesChunk.ToArray(),
                        StandardCostCodeListId = listId
                    };
                    await queue.EnqueueAsync(syncBodyWithParentIds).ConfigureAwait(false);
                }

                // These are rows the server refused; the accepted rows above have already been
                // handled.
                if (response.Errors.Any())
                {
                    var allErrorsForBugsnagging = new List<string>();
                    foreach (var error in response.Errors)
                    {
                        // A failed root has no parent id to compare, so it is matched by Code
                        // among the roots. Otherwise Code and ParentId must both match.
                        var model =
                            error.ParentId is null
                                ? importCostCodeModels.SingleOrDefault(costCodeModel => costCodeModel.IsRoot && costCodeModel.Code == error.Code)
                                : importCostCodeModels.SingleOrDefault(costCodeModel => costCodeModel.Code == error.Code && costCodeModel.ParentId == error.ParentId);

                        if (model is not null)
                        {
                            foreach (var errorMessageKvp in error.Errors)
                            {
                                // One message is built per error key, with its values joined;
                                // values "required" and "too long" give "required | too long".
                                UploadErrorMessage originalUploadErrorMessage = new(errorMessageKvp.Key, string.Join(" | ", errorMessageKvp.Value));
                                UploadErrorMessage parentInvalidErrorMessage = new(string.Empty, Resources.ErrorMessageParentCostCodeInvalid);
                                // The refused model is marked without a progress step. Its unit is
                                // added by the finally block along with the rest of the body.
                                _MarkAsError(importModelsWithErrors, originalUploadErrorMessage, model);
                                foreach (var child in model.Children)
                                {
                                    // Only children still waiting on this parent fail with it.
                                    // Children with their own parent id were sent on their own.
                                    if (child.ParentId is null)
                                    {
                                        await _MarkErroredAndProgressAndChildren(child, importModelsWithErrors, parentInvalidErrorMessage, queue, progressPayload, progressPayloadLock).ConfigureAwait(false);
                                    }
                                }

                                allErrorsForBugsnagging.Add(originalUploadErrorMessage?.DisplayMessage);
                            }
                        }
                    }

                    // Thrown so that the WebException catch reports the collected messages. The
                    // models are already marked, so the general catch's marking does not run.
                    throw new WebException(string.Join("; ", allErrorsForBugsnagging));
                }
            }
            catch (WebException ex)
            {
                // Only reports, because the models were marked before the throw.
                BugsnagHelper.Error(ex);
            }
            catch (Exception ex)
            {
                BugsnagHelper.Error(ex);
                // An unexpected failure marks the models of this batch that did not succeed, and
                // the children still waiting for them.
                foreach (var model in importCostCodeModels.Where(model => !model.IsSuccessfulResponse && (model.ParentId.HasValue || model.IsRoot) && syncBody.Updates.Any(update => update.Code == model.Code && update.ParentId == model.ParentId)))
                {
                    // A model belongs to this batch when an update has its Code and ParentId. The
                    // refused model gets the exception's message.
                    _MarkAsError(importModelsWithErrors, new UploadErrorMessage(string.Empty, ex.Message), model);
                    // Children that have a parent id came in other batches and are left to those
                    // batches.
                    foreach (var child in model.Children.Where(child => child.ParentId is null))
                    {
                        await _MarkErroredAndProgressAndChildren(child, importModelsWithErrors, new UploadErrorMessage(string.Empty, Resources.ErrorMessageParentCostCodeInvalid), queue, progressPayload, progressPayloadLock).ConfigureAwait(false);
                    }
                }
            }
            finally
            {
                // Counts every update in the body once, whether it succeeded or failed. A body of
                // 3 updates with a total of 10 adds 3; Math.Min caps the step at the total, so 50
                // updates against a total of 30 add 30.
                if (progressPayload is not null)
                {
                    using (await progressPayloadLock.LockAsync())
                    {
                        await _dispatcher.InvokeAsync(() =>
                        {
                            progressPayload.CurrentProgress += Math.Min(syncBody.Updates.Length, progressPayload.TotalProgress);
                        });
                        if (progressPayload.Completed)
                        {
                            // This is normally where the queue is completed, when the last counted
                            // batch brings progress to completion.
                            queue.CompleteAdding();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Project counterpart of _UploadCompanyCostCodesAsync. It differs in the project sync call
        /// and in reading a refused row's parent from error.Parent.
        /// </summary>
        private async Task _UploadProjectCostCodesAsync(ProjectCostCodeSyncBody syncBody, IList<ImportCostCodeModel> importCostCodeModels, IList<ImportCostCodeModel> importModelsWithErrors, long projectId, AsyncProducerConsumerQueue<ProjectCostCodeSyncBody> queue, ProgressPayload progressPayload, AsyncLock progressPayloadLock)
        {
            try
            {
                ProjectCostCodeSyncResponse response = (await _veldalinClient.CostCodes.SyncProjectCostCodesAsync(projectId, syncBody).ConfigureAwait(false)).ResponseObject;

                List<ProjectCostCodeSyncBodyUpdate> parentCostCodeSyncBodyUpdates = new();

                foreach (var successfulCostCode in response.Entities)
                {
                    var importCostCodeModel = importCostCodeModels.FirstOrDefault(importCostCodeModel => importCostCodeModel.FullCode == successfulCostCode.FullCode);
                    if (importCostCodeModel is not null)
                    {
                        importCostCodeModel.IsSuccessfulResponse = true;
                        foreach (var child in importCostCodeModel.Children)
                        {
                            if (child.IsValid)
                            {
                                if (child.ParentId is null)
                                {
                                    child.ParentId = successfulCostCode.Id;
                                    parentCostCodeSyncBodyUpdates.Add(CostCodeConverter.ConvertToProjectCostCodeSyncBodyUpdate(child));
                                }
                            }
                        }
                    }
                }

                foreach (var parentCostCodeSyncBodyUpdatesChunk in parentCostCodeSyncBodyUpdates.Chunk(_BATCH_SIZE))
                {
                    var syncBodyWithParentIds = new ProjectCostCodeSyncBody
                    {
                        Updates = parentCostCodeSyncBodyUpdatesChunk.ToArray(),
                    };
                    await queue.EnqueueAsync(syncBodyWithParentIds).ConfigureAwait(false);
                }

                if (response.Errors.Any())
                {
                    var allErrorsForBugsnagging = new List<string>();
                    foreach (var error in response.Errors)
                    {
                        // A refused row with no parent object or no parent id is looked up among
                        // the roots by Code. Otherwise Code and the parent's id must both match,
                        // and more than one match throws into the general catch.
                        var model =
                            error.Parent?.Id is null
                                ? importCostCodeModels.SingleOrDefault(costCodeModel => costCodeModel.IsRoot && costCodeModel.Code == error.Code)
                                : importCostCodeModels.SingleOrDefault(costCodeModel => costCodeModel.Code == error.Code && costCodeModel.ParentId == error.Parent.Id.Value);

                        if (model is not null)
                        {
                            foreach (var errorMessageKvp in error.Errors)
                            {
                                UploadErrorMessage originalUploadErrorMessage = new(errorMessageKvp.Key, string.Join(" | ", errorMessageKvp.Value));
                                UploadErrorMessage parentInvalidErrorMessage = new(string.Empty, Resources.ErrorMessageParentCostCodeInvalid);
                                _MarkAsError(importModelsWithErrors, originalUploadErrorMessage, model);
                                foreach (var child in model.Children)
                                {
                                    if (child.ParentId is null)
                                    {
                                        await _MarkErroredAndProgressAndChildren(child, importModelsWithErrors, parentInvalidErrorMessage, queue, progressPayload, progressPayloadLock).ConfigureAwait(false);
                                    }
                                }

                                allErrorsForBugsnagging.Add(originalUploadErrorMessage?.DisplayMessage);
                            }
                        }
                    }

                    // As in the company handler, this throw reports the messages without marking
                    // the models a second time.
                    throw new WebException(string.Join("; ", allErrorsForBugsnagging));
                }
            }
            catch (WebException ex)
            {
                BugsnagHelper.Error(ex);
            }
            catch (Exception ex)
            {
                BugsnagHelper.Error(ex);
                // Same batch membership test as the company handler: Code and ParentId are matched
                // against this body's updates.
                foreach (var model in importCostCodeModels.Where(model => !model.IsSuccessfulResponse && (model.ParentId.HasValue || model.IsRoot) && syncBody.Updates.Any(update => update.Code == model.Code && update.ParentId == model.ParentId)))
                {
                    _MarkAsError(importModelsWithErrors, new UploadErrorMessage(string.Empty, ex.Message), model);
                    foreach (var child in model.Children.Where(child => child.ParentId is null))
                    {
                        await _MarkErroredAndProgressAndChildren(child, importModelsWithErrors, new UploadErrorMessage(string.Empty, Resources.ErrorMessageParentCostCodeInvalid), queue, progressPayload, progressPayloadLock).ConfigureAwait(false);
                    }
                }
            }
            finally
            {
                if (progressPayload is not null)
                {
                    using (await progressPayloadLock.LockAsync())
                    {
                        await _dispatcher.InvokeAsync(() =>
                        {
                            // Counts the body's updates as in the company handler, capped at
                            // TotalProgress.
                            progressPayload.CurrentProgress += Math.Min(syncBody.Updates.Length, progressPayload.TotalProgress);
                        });
                        if (progressPayload.Completed)
                        {
                            // After this point nothing more can be enqueued, so children must be
                            // queued before this runs.
                            queue.CompleteAdding();
                        }
                    }
                }
            }
        }
    }
}
