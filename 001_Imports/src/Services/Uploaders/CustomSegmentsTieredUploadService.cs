/*
 * Uploads tiered segment import rows for a company or a project to the Veldalin API, sending
 * parents before their children. Each upload method filters the rows. A private builder then
 * creates one producer-consumer queue with its consumer tasks, queues the rows that are root or
 * already have a parent id, and hands the tasks back to be awaited. Each consumer creates or
 * updates one row on the server, then queues that row's valid children that still lack a parent
 * id, giving them the row's new server id. A shared ProgressPayload, advanced under an AsyncLock
 * on the dispatcher, decides when the queue stops taking rows, and failed rows with their waiting
 * descendants are gathered in one error list that becomes the SyncResult.
 */
using Imports.Models;
using Imports.Properties;
using Nito.AsyncEx;
using Veldalin.Api;
using Veldalin.Api.Models.Segments;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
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
    /// Uses _veldalinClient, _dispatcher, _NUMBER_OF_CONSUMERS, _MarkAsError and
    /// _ReportUploadAnalytics, which are not declared here and come from UploadService.
    /// </summary>
    public class CustomSegmentsTieredUploadService : UploadService<ImportSegmentItemTieredModel>
    {
        /// <summary>
        /// Passes all four dependencies to UploadService and adds no state of its own.
        /// </summary>
        public CustomSegmentsTieredUploadService(
            IApplicationState applicationState,
            IToolService toolService,
            Veldalin.Api.IVeldalinClient veldalinClient,
            Utilities.IDispatcher dispatcher)
            : base(applicationState, toolService, veldalinClient, dispatcher)
        {
        }

        /// <summary>
        /// Uploads rows into one segment of a company and returns the success count together with
        /// the failed rows. A child without a ParentId is not sent by this method directly; its
        /// parent's consumer queues it once the parent's server id is known.
        /// </summary>
        public async Task<SyncResult<ImportSegmentItemTieredModel>> UploadCompanyImportAsync(
            long segmentId,
            IList<ImportSegmentItemTieredModel> importModels,
            long companyId,
            ProgressPayload? progressPayload = null)
        {
            // The queue is closed only once progress reports Completed, so an upload without a
            // payload counts on one of its own.
            progressPayload ??= new ProgressPayload(0, importModels.Count);
            var importModelsWithErrors = new List<ImportSegmentItemTieredModel>();
            try
            {
                // Keeps only the rows that can be sent now: non-blank Code and Description, valid,
                // and either root or already holding a ParentId. Children still waiting for a
                // parent id are left out here and reach the queue through their parent's consumer.
                var segmentsList = importModels
                    .Where(segment =>
                        !string.IsNullOrWhiteSpace(segment.Code)
                        && !string.IsNullOrWhiteSpace(segment.Description)
                        && segment.IsValid
                        && (segment.IsRoot || segment.ParentId.HasValue))
                    .ToList();

                // With nothing to send, this returns an empty SyncResult without reporting
                // analytics or touching progress.
                if (!segmentsList.Any())
                {
                    Log.Information($"{nameof(CustomSegmentsTieredUploadService)}.{nameof(UploadCompanyImportAsync)}" +
                        $": there weren't any tiered segment to be processed.");

                    return new SyncResult<ImportSegmentItemTieredModel>();
                }

                // The builder has queued every filtered row by the time it returns. The consumer
                // tasks it returns are awaited next, and children keep being queued while they
                // run.
                var tasks = await _CreateProcessingTasksByCompany(
                    segmentId,
                    segmentsList,
                    companyId,
                    progressPayload,
                    importModelsWithErrors);
                await Task.WhenAll(tasks).ConfigureAwait(false);

                Log.Information($"{nameof(CustomSegmentsTieredUploadService)}.{nameof(UploadCompanyImportAsync)}" +
                    $": Number of errors:{importModelsWithErrors.Count}" +
                    $", Number of valid import tiered segments models: {importModels.Count - importModelsWithErrors.Count}");

                // Reports the total, success and error counts. For example, 10 models with 2 in
                // the error list report 10, 8 and 2.
                _ReportUploadAnalytics(
                    AnalyticsEvents.ImportsEvents.COMPANY_TIERED_SEGMENT_UPLOAD,
                    importModels.Count,
                    importModels.Count - importModelsWithErrors.Count,
                    importModelsWithErrors.Count);

                // Every model not in the error list counts as a success, so 10 models with 2
                // errors give a success count of 8.
                return new SyncResult<ImportSegmentItemTieredModel>(
                    importModels.Count - importModelsWithErrors.Count,
                    importModelsWithErrors);
            }
            catch (Exception ex)
            {
                Helpers.BugsnagHelper.Error(ex);
                // If anything throws at this level, every import model is returned as failed and
                // none as successful.
                return new SyncResult<ImportSegmentItemTieredModel>(0, importModels);
            }
        }

        /// <summary>
        /// Project counterpart of UploadCompanyImportAsync, with the same filter, queueing,
        /// progress and result rules. It calls the project endpoints and reports the project
        /// analytics event instead.
        /// </summary>
        public async Task<SyncResult<ImportSegmentItemTieredModel>> UploadProjectImportAsync(
            long segmentId,
            List<ImportSegmentItemTieredModel> importModels,
            long projectId,
            ProgressPayload? progressPayload = null)
        {
            // Same default payload as the company upload, sized to all of importModels.
            progressPayload ??= new ProgressPayload(0, importModels.Count);
            var importModelsWithErrors = new List<ImportSegmentItemTieredModel>();
            try
            {
                var segmentsList = importModels
                    .Where(segment =>
                        !string.IsNullOrWhiteSpace(segment.Code)
                        && !string.IsNullOrWhiteSpace(segment.Description)
                        && segment.IsValid
                        && (segment.IsRoot || segment.ParentId.HasValue))
                    .ToList();

                if (!segmentsList.Any())
                {
                    Log.Information($"{nameof(CustomSegmentsTieredUploadService)}.{nameof(UploadProjectImportAsync)}" +
                        $": there weren't any tiered segment to be processed.");

                    return new SyncResult<ImportSegmentItemTieredModel>();
                }

                var tasks = await _CreateProcessingTasksByProject(
                    segmentId,
                    segmentsList,
                    projectId,
                    progressPayload,
                    importModelsWithErrors);
                await Task.WhenAll(tasks).ConfigureAwait(false);

                Log.Information($"{nameof(CustomSegmentsTieredUploadService)}.{nameof(UploadProjectImportAsync)}" +
                    $": Number of errors:{importModelsWithErrors.Count}" +
                    $", Number of valid import tiered segments models: {importModels.Count - importModelsWithErrors.Count}");

                _ReportUploadAnalytics(
                    AnalyticsEvents.ImportsEvents.PROJECT_TIERED_SEGMENT_UPLOAD,
                    importModels.Count,
                    importModels.Count - importModelsWithErrors.Count,
                    importModelsWithErrors.Count);

                return new SyncResult<ImportSegmentItemTieredModel>(
                    importModels.Count - importModelsWithErrors.Count,
                    importModelsWithErrors);
            }
            catch (Exception ex)
            {
                Helpers.BugsnagHelper.Error(ex);
                // As in the company upload, a failure at this level reports every row as failed
                // and none as successful.
                return new SyncResult<ImportSegmentItemTieredModel>(0, importModels);
            }
        }


        #region private methods

        /// <summary>
        /// Creates one AsyncLock and one queue per upload, shared by all consumers, so that
        /// progress updates and the decision to close the queue are serialized across them. Each
        /// consumer is handed the queue so it can add the children of the row it has just uploaded.
        /// </summary>
        private async Task<IList<Task>> _CreateProcessingTasksByProject(
            long segmentId,
            IList<ImportSegmentItemTieredModel> importModels,
            long projectId,
            ProgressPayload? progressPayload,
            IList<ImportSegmentItemTieredModel> importModelsWithErrors)
        {
            var progressLock = new AsyncLock();
            var queue = new AsyncProducerConsumerQueue<ImportSegmentItemTieredModel>();
            var tasks = Helpers.AsyncProducerConsumerQueueHelper
                .CreateConsumers(
                    queue,
                    importModel => _UploadProjectTieredSegmentsAsync(
                        segmentId,
                        importModel,
                        importModelsWithErrors,
                        projectId,
                        queue,
                        progressPayload,
                        progressLock),
                    _NUMBER_OF_CONSUMERS);

            // Rows are queued in input order. Children come later from their parents' consumers,
            // so a child is not sent before its parent has a server id.
            foreach (var row in importModels)
            {
                await queue.EnqueueAsync(row).ConfigureAwait(false);
            }

            // Returns the consumer tasks without awaiting them; the upload method awaits them.
            return tasks;
        }

        /// <summary>
        /// Company version of the builder, identical except that its consumers call the company
        /// upload.
        /// </summary>
        private async Task<IList<Task>> _CreateProcessingTasksByCompany(
            long segmentId,
            IList<ImportSegmentItemTieredModel> importModels,
            long companyId,
            ProgressPayload? progressPayload,
            IList<ImportSegmentItemTieredModel> importModelsWithErrors)
        {
            var progressLock = new AsyncLock();
            var queue = new AsyncProducerConsumerQueue<ImportSegmentItemTieredModel>();
            var tasks = Helpers.AsyncProducerConsumerQueueHelper
                .CreateConsumers(
                    queue,
                    importModel => _UploadCompanyTieredSegmentsAsync(
                        segmentId,
                        importModel,
                        importModelsWithErrors,
                        companyId,
                        queue,
                        progressPayload,
                        progressLock),
                    _NUMBER_OF_CONSUMERS);

            foreach (var row in importModels)
            {
                await queue.EnqueueAsync(row).ConfigureAwait(false);
            }

            return tasks;
        }

        /// <summary>
        /// Consumer step for one company row: create or update the row on the server, then queue
        /// its waiting children with the returned id as their ParentId.
        /// </summary>
        private async Task _UploadCompanyTieredSegmentsAsync(
            long segmentId,
            ImportSegmentItemTieredModel importTieredSegmentItemModel,
            IList<ImportSegmentItemTieredModel> importModelsWithErrors,
            long companyId,
            AsyncProducerConsumerQueue<ImportSegmentItemTieredModel> queue,
            ProgressPayload? progressPayload,
            AsyncLock progressPayloadLock)
        {
            // Counts the row itself. A failure raises this to include the waiting children that
            // will now never be queued, so that progress can still reach its total.
            var processedCount = 1;
            try
            {
                {
                    var body = Models.Converters
                        .CustomSegmentTieredConverter
                        .ConvertToSegmentItemBody(importTieredSegmentItemModel);

                    // This is not the most robust solution as we dont support error handling
                    // but at least it will update the existing ones
                    var segments = await _veldalinClient.SegmentItems.ListAllCompanySegmentsItemsAsync(companyId, segmentId);
                    // An existing item matches when its PathCode equals the row's FullCode, and
                    // the first match wins. With no match a new item is created. The full item
                    // list is fetched again for every row.
                    var segmentExisting = segments.FirstOrDefault(x => x.PathCode == importTieredSegmentItemModel.FullCode);

                    // The id of this response, whether from an update or a create, becomes the
                    // parent id of the waiting children.
                    CreateSegmentItemResponse response;
                    if (segmentExisting != null)
                    {
                        var segmentResponse = await _veldalinClient.SegmentItems
                            .UpdateCompanySegmentItemAsync(companyId, segmentId, segmentExisting.Id, body)
                            .ConfigureAwait(false);

                        response = segmentResponse.ResponseObject;
                    }
                    else
                    {
                        var segmentResponse = await _veldalinClient.SegmentItems
                            .CreateCompanySegmentItemAsync(companyId, segmentId, body)
                            .ConfigureAwait(false);

                        response = segmentResponse.ResponseObject;
                    }

                    var childsegmentsToBeEnqueued = new List<SegmentItemBody>();
                    // Only valid children without a ParentId are taken up here. Invalid children
                    // are skipped, and a child that already has a ParentId is left alone.
                    foreach (var childImportModel in importTieredSegmentItemModel.Children)
                    {
                        if (!childImportModel.IsValid)
                            continue;

                        if (!childImportModel.ParentId.HasValue)
                        {
                            // ParentId is written before the child is queued. A later failure of
                            // this row then no longer counts the child as waiting, because it is
                            // already on its way.
                            childImportModel.ParentId = response.Id;

                            childsegmentsToBeEnqueued.Add(Models.Converters.CustomSegmentTieredConverter
                                .ConvertToSegmentItemBody(childImportModel));

                            // Children are queued inside the try, so they are in the queue before
                            // this row's progress step in the finally can close it.
                            await queue.EnqueueAsync(childImportModel).ConfigureAwait(false);
                        }
                    }
                }
            }
            catch (WebException webException)
            {
                Helpers.BugsnagHelper.Error(webException);
                // The failed row is marked with an error message on the "Code" field. Its children
                // are never queued, so they fail with it.
                processedCount = _MarkErroredWithWaitingChildren(importTieredSegmentItemModel, new UploadErrorMessage("Code", webException.Message), importModelsWithErrors);
            }
            catch (Veldalin.Api.Exceptions.VeldalinException veldalinException)
            {
                // A Veldalin API error is handled like a WebException, with its message placed on
                // the Code field.
                Helpers.BugsnagHelper.Error(veldalinException);
                processedCount = _MarkErroredWithWaitingChildren(importTieredSegmentItemModel, new UploadErrorMessage("Code", veldalinException.Message), importModelsWithErrors);
            }
            catch (Exception ex)
            {
                Helpers.BugsnagHelper.Error(ex);
                // Any other exception is recorded with no field name. The row and its waiting
                // children are still counted as processed.
                processedCount = _MarkErroredWithWaitingChildren(importTieredSegmentItemModel, new UploadErrorMessage(string.Empty, ex.Message), importModelsWithErrors);
            }
            finally
            {
                // The lock keeps each consumer's increment and its Completed check together, so no
                // other consumer's update falls between them. Once Completed turns true, the
                // consumer that caused it closes the queue.
                using (await progressPayloadLock.LockAsync())
                {
                    await _dispatcher.InvokeAsync(() =>
                    {
                        // This runs on the dispatcher because progress is bound to the UI. It adds
                        // 1 per processed row, or per row failed with its waiting children, or 0
                        // when TotalProgress is 0. The upload methods always pass a payload, their
                        // own when the caller gives none.
                        progressPayload!.CurrentProgress += Math.Min(processedCount, progressPayload.TotalProgress);
                    });

                    if (progressPayload!.Completed)
                        queue.CompleteAdding();
                }
            }
        }

        /// <summary>
        /// Company consumer variant that always updates and uses the row's ServerId as the item id,
        /// which the ! operator assumes is set. It queues waiting children the same way. On failure
        /// it marks only the row itself, through the other _MarkAsError overload.
        /// </summary>
        private async Task _UpdateCompanyTieredSegmentsAsync(
            long segmentId,
            ImportSegmentItemTieredModel importTieredSegmentItemModel,
            IList<ImportSegmentItemTieredModel> importModelsWithErrors,
            long companyId,
            AsyncProducerConsumerQueue<ImportSegmentItemTieredModel> queue,
            ProgressPayload? progressPayload,
            AsyncLock progressPayloadLock)
        {
            try
            {
                {
                    var body = Models.Converters
                        .CustomSegmentTieredConverter
                        .ConvertToSegmentItemBody(importTieredSegmentItemModel);

                    var segmentResponse = await _veldalinClient.SegmentItems
                        .UpdateCompanySegmentItemAsync(companyId, segmentId, importTieredSegmentItemModel.ServerId!.Value, body)
                        .ConfigureAwait(false);

                    // The update response's id becomes the ParentId of each waiting child, as in
                    // the upload variant.
                    CreateSegmentItemResponse response = segmentResponse.ResponseObject;


                    var childsegmentsToBeEnqueued = new List<SegmentItemBody>();
                    foreach (var childImportModel in importTieredSegmentItemModel.Children)
                    {
                        if (!childImportModel.IsValid)
                            continue;

                        if (!childImportModel.ParentId.HasValue)
                        {
                            childImportModel.ParentId = response.Id;

                            childsegmentsToBeEnqueued.Add(Models.Converters.CustomSegmentTieredConverter
                                .ConvertToSegmentItemBody(childImportModel));

                            // As in the upload variant, children are queued before the finally can
                            // close the queue.
                            await queue.EnqueueAsync(childImportModel).ConfigureAwait(false);
                        }
                    }

                }
            }
            catch (WebException webException)
            {
                Helpers.BugsnagHelper.Error(webException);
                // Unlike the upload variants, a failure here doesn't mark the waiting children or
                // count them as progress.
                _MarkAsError(new UploadErrorMessage("Code", webException.Message), importTieredSegmentItemModel);
            }
            catch (Veldalin.Api.Exceptions.VeldalinException veldalinException)
            {
                Helpers.BugsnagHelper.Error(veldalinException);
                _MarkAsError(new UploadErrorMessage("Code", veldalinException.Message), importTieredSegmentItemModel);
            }
            catch (Exception ex)
            {
                Helpers.BugsnagHelper.Error(ex);
                _MarkAsError(new UploadErrorMessage(string.Empty, ex.Message), importTieredSegmentItemModel);
            }
            finally
            {
                using (await progressPayloadLock.LockAsync())
                {
                    await _dispatcher.InvokeAsync(() =>
                    {
                        // Adds one step for this row, capped at TotalProgress, because no children
                        // are counted here.
                        progressPayload!.CurrentProgress += Math.Min(1, progressPayload.TotalProgress);
                    });

                    if (progressPayload!.Completed)
                        queue.CompleteAdding();
                }
            }
        }

        /// <summary>
        /// Project counterpart of _UploadCompanyTieredSegmentsAsync, with the same lookup,
        /// create-or-update, child queuing and progress steps. It builds the body after the lookup,
        /// and it files every exception message, including unexpected ones, under Code.
        /// </summary>
        private async Task _UploadProjectTieredSegmentsAsync(
            long segmentId,
            ImportSegmentItemTieredModel importTieredSegmentModel,
            IList<ImportSegmentItemTieredModel> importModelsWithErrors,
            long projectId,
            AsyncProducerConsumerQueue<ImportSegmentItemTieredModel> queue,
            ProgressPayload? progressPayload,
            AsyncLock progressPayloadLock)
        {
            // Starts at 1 for the row itself. On failure it becomes the count returned by
            // _MarkErroredWithWaitingChildren.
            var processedCount = 1;
            try
            {
                {
                    // This is not the most robust solution as we dont support error handling
                    // but at least it will update the existing ones
                    var segments = await _veldalinClient.SegmentItems.ListAllProjectSegmentsItemsAsync(projectId, segmentId);
                    // The same PathCode to FullCode match as in the company consumer; the first
                    // hit is updated in place.
                    var segmentExisting = segments
                        .FirstOrDefault(x => x.PathCode == importTieredSegmentModel.FullCode);

                    var body = Models.Converters
                        .CustomSegmentTieredConverter
                        .ConvertToSegmentItemBody(importTieredSegmentModel);

                    CreateSegmentItemResponse response;
                    if (segmentExisting != null)
                    {
                        var segmentResponse = await _veldalinClient.SegmentItems
                            .UpdateProjectSegmentItemAsync(projectId, segmentId, segmentExisting.Id, body)
                            .ConfigureAwait(false);

                        response = segmentResponse.ResponseObject;
                    }
                    else
                    {
                        var segmentResponse = await _veldalinClient.SegmentItems
                            .CreateProjectSegmentItemAsync(projectId, segmentId, body)
                            .ConfigureAwait(false);

                        response = segmentResponse.ResponseObject;
                    }

                    var childsegmentsToBeEnqueued = new List<SegmentItemBody>();
                    foreach (var childImportModel in importTieredSegmentModel.Children)
                    {
                        if (!childImportModel.IsValid)
                            continue;

                        if (!childImportModel.ParentId.HasValue)
                        {
                            // The server id of the new or updated project item becomes the
                            // ParentId of each waiting child.
                            childImportModel.ParentId = response.Id;

                            childsegmentsToBeEnqueued.Add(Models.Converters.CustomSegmentTieredConverter
                                .ConvertToSegmentItemBody(childImportModel));

                            // Queued before the finally runs, so the queue can't be closed while
                            // this child is still pending.
                            await queue.EnqueueAsync(childImportModel).ConfigureAwait(false);
                        }
                    }

                }
            }

            catch (WebException webException)
            {
                Helpers.BugsnagHelper.Error(webException);
                // The failed row and all of its waiting descendants are counted together, so
                // CurrentProgress can still reach TotalProgress.
                processedCount = _MarkErroredWithWaitingChildren(importTieredSegmentModel, new UploadErrorMessage("Code", webException.Message), importModelsWithErrors);
            }
            catch (Veldalin.Api.Exceptions.VeldalinException veldalinException)
            {
                Helpers.BugsnagHelper.Error(veldalinException);
                processedCount = _MarkErroredWithWaitingChildren(importTieredSegmentModel, new UploadErrorMessage("Code", veldalinException.Message), importModelsWithErrors);
            }
            catch (Exception ex)
            {
                Helpers.BugsnagHelper.Error(ex);
                processedCount = _MarkErroredWithWaitingChildren(importTieredSegmentModel, new UploadErrorMessage("Code", ex.Message), importModelsWithErrors);
            }
            finally
            {
                using (await progressPayloadLock.LockAsync())
                {
                    await _dispatcher.InvokeAsync(() =>
                    {
                        // Take a failed row with two waiting valid children, neither of which has
                        // waiting children of its own. processedCount is 3, so progress moves by
                        // 3, or by TotalProgress if that is smaller.
                        progressPayload!.CurrentProgress += Math.Min(processedCount, progressPayload.TotalProgress);
                    });

                    if (progressPayload!.Completed)
                        queue.CompleteAdding();
                }
            }
        }

        /// <summary>
        /// Marks a failed row, and the valid children still waiting for its id with their own, as
        /// failed. None of them will be sent, so the count returned is counted as progress.
        /// </summary>
        private int _MarkErroredWithWaitingChildren(
            ImportSegmentItemTieredModel importModel,
            UploadErrorMessage uploadErrorMessage,
            IList<ImportSegmentItemTieredModel> importModelsWithErrors)
        {
            // The row itself goes into importModelsWithErrors with the message it was given.
            _MarkAsError(importModelsWithErrors, uploadErrorMessage, importModel);

            // Recurses down the tree. Each valid child still without a ParentId is marked with the
            // parent cost code error resource and adds its own count; invalid children and
            // children with a ParentId add nothing. Example: a row with one waiting child that has
            // two waiting children of its own returns 1 + (1 + 1 + 1) = 4.
            return 1 + importModel.Children
                .Where(child => child.IsValid && !child.ParentId.HasValue)
                .Sum(child => _MarkErroredWithWaitingChildren(child, new UploadErrorMessage(string.Empty, Resources.ErrorMessageParentCostCodeInvalid), importModelsWithErrors));
        }
        #endregion
    }
}
