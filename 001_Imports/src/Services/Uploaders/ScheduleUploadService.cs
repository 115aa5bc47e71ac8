/*
 * Uploads imported schedule tasks for a project, parents before children, and reports which
 * imported models failed. Resources go up first, and the remaining named, valid models that are
 * roots or already have a parent id are converted to sync bodies and queued in batches. A single
 * consumer sends each batch and matches the response back to the models. It then gives each
 * successful model's waiting children the new id and queues them as further batches, so deeper
 * levels go out only after their parents succeed. Failures mark a model and its unsent subtree,
 * each step adding progress under a shared lock, and the queue is closed once progress reports
 * completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Imports.Helpers;
using Veldalin.Api;
using Imports.Models;
using Veldalin.Api.Models;
using Imports.Models.Converters;
using Imports.RestActions;
using Imports.Utilities;
using Nito.AsyncEx;
using Veldalin.Utilities.Extensions;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Imports.Properties;
using Serilog;
using System.Windows;
using Veldalin.Utilities.Analytics;

namespace Imports.Services.Uploaders
{
    public class ScheduleUploadService : UploadService<ImportScheduleModel>
    {
        /// <summary>
        /// One consumer drains the queue, so batches are sent one at a time in enqueue order, and
        /// child batches always come after the batch that gave their parents ids.
        /// </summary>
        private const int _NUMBER_OF_CONSUMERS_SINGLE = 1;
        /// <summary>
        /// Uploads the resources that tasks refer to and writes the results back onto the models
        /// before any task is synced.
        /// </summary>
        private readonly IScheduleResourceUploadHelper _scheduleResourceUploadHelper;
        /// <summary>
        /// Uploads the temporary schedule file and deletes it afterwards.
        /// </summary>
        private readonly IScheduleFileUploadService _scheduleFileUploadService;
        private readonly ILaunchDarklyService _launchDarklyService;

        public ScheduleUploadService
        (
            IApplicationState applicationState,
            IToolService toolService,
            IVeldalinClient veldalinClient,
            IDispatcher dispatcher,
            IScheduleResourceUploadHelper scheduleResourceUploadHelper,
            IScheduleFileUploadService scheduleFileUploadService,
            ILaunchDarklyService launchDarklyService
        ) : base(applicationState, toolService, veldalinClient, dispatcher)
        {
            _scheduleResourceUploadHelper = scheduleResourceUploadHelper;
            _scheduleFileUploadService = scheduleFileUploadService;
            _launchDarklyService = launchDarklyService;
        }

        /// <summary>
        /// Returns the number of models with a successful response and the list of those without
        /// one. The passed models are changed in place during the run: IsSuccessfulResponse,
        /// ParentId and error marks are all set on them.
        /// </summary>
        public async Task<SyncResult<ImportScheduleModel>> UploadProjectImportAsync
        (
            IList<ImportScheduleModel> importModels,
            long projectId,
            ProgressPayload progressPayload,
            ScheduleTempFile? scheduleTempFile = null
        )
        {
            try
            {
                // The null-conditional passes null instead of a sequence when importModels is
                // null.
                var content = await _scheduleResourceUploadHelper
                    .UploadScheduleResourcesAsync(importModels?.Where(task => !string.IsNullOrWhiteSpace(task.TaskName) && task.IsValid), projectId);
                _scheduleResourceUploadHelper.UpdateModelsWithResources(importModels, content);
                // Tasks failed by their resources, and their subtrees, are never sent, so they
                // count as done now.
                await _dispatcher.InvokeAsync(() => progressPayload.CurrentProgress += importModels.Count(task => !task.IsValid));

                // Only roots and models that already have a ParentId are sent first. Example: root
                // R with child C whose ParentId is null puts only R here; C is queued once R's
                // response returns its id.
                var importModelsWithOutErrors = importModels?
                    .Where(task => !string.IsNullOrWhiteSpace(task.TaskName) && (task.ParentId.HasValue || task.IsRoot) && task.IsValid)
                    .ToList();

                // With nothing to send, every model without a successful response counts as an
                // error. Example: 5 models, none successful, gives 0 successes and 5 errors.
                if (importModelsWithOutErrors is null || !importModelsWithOutErrors.Any())
                {
                    Log.Information("ScheduleUploadService.UploadProjectImportAsync: there weren't any tasks to be processed.");
                    var errorModelsNoTask = _GenerateImportModelsWithErrors(importModels);
                    return new SyncResult<ImportScheduleModel>((importModels?.Count ?? 0) - errorModelsNoTask.Count, errorModelsNoTask);
                }

                IList<ScheduleTaskSyncBody> tempScheduleTasks = _ConvertToScheduleTasks(importModelsWithOutErrors);
                // The consumer tasks are awaited only after all first-level batches are enqueued.
                // The queue is closed with CompleteAdding in the upload path once progress reports
                // completion.
                await Task.WhenAll(await _CreateScheduleProcessingTasks(importModels, projectId, progressPayload, tempScheduleTasks)).ConfigureAwait(false);

                // Counted after the queue is drained, so it covers models that failed, were never
                // matched to a response, or were never sent.
                var errors = _GenerateImportModelsWithErrors(importModels);

                Log.Information($"{nameof(ScheduleUploadService)}.{nameof(UploadProjectImportAsync)}: Number of errors:{errors.Count}, Number of valid import vendor models:{importModels.Count}");

                // The file is uploaded only when at least one model succeeded and a temp path is
                // present. Example: 10 models with 10 errors skip the upload.
                if (importModels.Count - errors.Count > 0 && scheduleTempFile.HasValue && !string.IsNullOrWhiteSpace(scheduleTempFile?.TempFilePath))
                {
                    try
                    {
                        await _scheduleFileUploadService.UploadScheduleFileAsync(scheduleTempFile.Value);
                    }
                    catch (Exception ex)
                    {
                        // A failed file upload is shown to the user and reported, but it does not
                        // change the task result returned below.
                        MessageBox.Show("An exception occurred while attempting to upload to the 'Schedules' folder", Resources.Error);
                        BugsnagHelper.Error(ex);
                    }
                    finally
                    {
                        // Runs whether or not the upload succeeded.
                        _scheduleFileUploadService.DeleteTempScheduleFile(scheduleTempFile?.TempFilePath);
                    }
                }

                // The totals reported here are the same counts returned on the next line.
                _ReportUploadAnalytics(AnalyticsEvents.ImportsEvents.PROJECT_SCHEDULE_UPLOAD, importModels.Count, importModels.Count - errors.Count, errors.Count);

                return new SyncResult<ImportScheduleModel>(importModels.Count - errors.Count, errors);
            }
            catch (Exception e)
            {
                // Any failure outside the per-batch handling reports zero successes and every
                // model as failed, whatever was already synced.
                BugsnagHelper.Error(e);
                return new SyncResult<ImportScheduleModel>(0, importModels);
            }       
        }

        #region Helpers

        /// <summary>
        /// Returns null for a null list; otherwise returns, in input order, the models whose
        /// IsSuccessfulResponse is false.
        /// </summary>
        private static List<ImportScheduleModel> _GenerateImportModelsWithErrors(IList<ImportScheduleModel> importModels)
        {
            if (importModels is null)
            {
                return null;
            }
            return importModels
                .Where(im => !im.IsSuccessfulResponse)
                .ToList();
        }

        /// <summary>
        /// The consumer is created before the batches are enqueued, and its tasks are returned for
        /// the caller to await.
        /// </summary>
        private async Task<IList<Task>> _CreateScheduleProcessingTasks
        (
            IList<ImportScheduleModel> importModels,
            long projectId,
            ProgressPayload progressPayload,
            IList<ScheduleTaskSyncBody> bodyArray)
        {
            var progressLock = new AsyncLock();
            var queue = new AsyncProducerConsumerQueue<List<ScheduleTaskSyncBody>>();

            // Each dequeued batch is handed over with the queue itself, so the upload method can
            // enqueue child batches and close the queue.
            IList<Task> tasks = AsyncProducerConsumerQueueHelper.CreateConsumers(queue, (scheduleTasks) => _UploadScheduleTasksAsync(scheduleTasks, importModels, projectId, queue, progressPayload, progressLock), _NUMBER_OF_CONSUMERS_SINGLE);

            // Bodies are split into chunks of _BATCH_SIZE; the last chunk may be smaller.
            foreach (var chunkedBatch in bodyArray.Chunk(_BATCH_SIZE))
            {
                await queue.EnqueueAsync(chunkedBatch.ToList()).ConfigureAwait(false);
            }

            return tasks;
        }

        private IList<ScheduleTaskSyncBody> _ConvertToScheduleTasks(IEnumerable<ImportScheduleModel> importModels)
        {
            var tempScheduleTasks = new List<ScheduleTaskSyncBody>();
            foreach (var model in importModels)
            {
                // Converted in input order, using the project's time zone name.
                tempScheduleTasks.Add(ScheduleConverter.ConvertToScheduleTask_Update(model, _applicationState.ProjectTzName));
            }
            return tempScheduleTasks;
        }

        /// <summary>
        /// Sends one batch. Successes are matched back to models and their waiting children are
        /// queued; errors mark models and their unsent subtrees. The finally block adds this
        /// batch's progress whatever the outcome.
        /// </summary>
        private async Task _UploadScheduleTasksAsync
        (
            IList<ScheduleTaskSyncBody> syncBody,
            IList<ImportScheduleModel> importScheduleModels,
            long projectId,
            AsyncProducerConsumerQueue<List<ScheduleTaskSyncBody>> queue,
            ProgressPayload progressPayload,
            AsyncLock progressPayloadLock
        )
        {
            try
            {
                var response = (await _veldalinClient.ScheduleTasks
                    .SyncProjectScheduleTaskAsync(projectId, syncBody)
                    .ConfigureAwait(false)
                ).ResponseObject;

                // Children are collected across the whole response and queued after the loop, so
                // they form new batches behind anything already queued.
                var childSyncBodies = new List<ScheduleTaskSyncBody>();
                foreach (var scheduleSuccess in response.Tasks)
                {
                    // Matching is by exact task name and parent, to the first such model not yet
                    // matched, so tasks sharing a name each get their own response. A missing
                    // name throws here and the whole batch is handled by the general catch.
                    var successfulModel = importScheduleModels.First(scheduleModel => !scheduleModel.IsSuccessfulResponse && scheduleModel.ParentId == scheduleSuccess.ParentId && string.Equals(scheduleModel.TaskName, scheduleSuccess.TaskName, StringComparison.Ordinal));


                    successfulModel.IsSuccessfulResponse = true;
                    foreach (var child in successfulModel.Children)
                    {
                        // Only valid children still lacking a ParentId are queued. Example: root R
                        // succeeds with id 42, so its child C, whose ParentId is null, gets
                        // ParentId 42 and is queued.
                        if (child.IsValid && child.ParentId is null)
                        {
                            child.ParentId = scheduleSuccess.Id;
                            childSyncBodies.Add(ScheduleConverter.ConvertToScheduleTask_Update(child, _applicationState.ProjectTzName));
                        }
                    }
                }

                foreach (var chunkedBatch in childSyncBodies.Chunk(_BATCH_SIZE))
                {
                    // These children are enqueued before the finally block adds this batch's
                    // progress.
                    await queue.EnqueueAsync(chunkedBatch.ToList()).ConfigureAwait(false);
                }

                // Errors are handled after the successes. The failed models are marked, then
                // everything is thrown as one WebException, which the catch below only reports, so
                // the batch is not marked a second time.
                if (response.Errors.Any())
                {
                    List<string> allErrorsForBugsnagging = new List<string>();
                    foreach (var error in response.Errors)
                    {
                        // Error matching by name ignores case, unlike success matching, and skips
                        // the models that succeeded.
                        var failedModel = importScheduleModels.FirstOrDefault(scheduleModel => !scheduleModel.IsSuccessfulResponse && string.Equals(scheduleModel.TaskName, error.Name, StringComparison.OrdinalIgnoreCase));

                        failedModel.IsSuccessfulResponse = false;

                        foreach (var item in error.Errors)
                        {
                            // Pairs the field key with its joined messages; for example, values
                            // "a" and "b" give "a | b".
                            var originalUploadErrorMessage = new UploadErrorMessage(item.Key, string.Join(" | ", item.Value));

                            // Children of a failed task get a generic parent-invalid message
                            // instead of the server's message.
                            var parentInvalidErrorMessage = new UploadErrorMessage(string.Empty, Resources.ErrorMessageParentScheduleTaskInvalid);

                            _MarkAsError(originalUploadErrorMessage, failedModel);
                            foreach (var child in failedModel.Children)
                            {
                                if (child.ParentId is null)
                                {
                                    await _MarkErroredAndProgressAndChildren(child, parentInvalidErrorMessage, queue, progressPayload, progressPayloadLock).ConfigureAwait(false);
                                }
                            }
                            allErrorsForBugsnagging.Add(originalUploadErrorMessage?.DisplayMessage);
                        }
                    }
                    // All messages are joined with "; " into one report.
                    throw new WebException(string.Join("; ", allErrorsForBugsnagging));
                }
            }
            catch (WebException ex)
            {
                // The per-task errors were already marked above, so this only reports them.
                BugsnagHelper.Error(ex);
            }
            catch (TaskCanceledException ex)
            {
                BugsnagHelper.Error(ex);
                // A timeout marks every task in the batch with the timeout message.
                _MarkAsError(syncBody, importScheduleModels, new UploadErrorMessage("Timeout", Resources.UploadErrorMessageTimeout), queue, progressPayload, progressPayloadLock);
            }
            catch (Exception ex)
            {
                BugsnagHelper.Error(ex);
                string message = ex.Message;
                // A RestException with listed errors replaces the generic message with those
                // errors joined; for example, two errors give "m1, m2".
                if (ex is RestException restException && restException.Errors.Any())
                {
                    message = string.Join(", ", restException.Errors.Select(e => e.Message));
                }

                _MarkAsError(syncBody, importScheduleModels, new UploadErrorMessage(string.Empty, message), queue, progressPayload, progressPayloadLock);
            }
            finally
            {
                // The lock keeps this update from interleaving with the per-model progress steps
                // taken while subtrees are failed.
                using (await progressPayloadLock.LockAsync())
                {
                    // Adds the batch size, capped at the total. Example: a 50-body batch with a
                    // total of 30 adds 30.
                    await _dispatcher.InvokeAsync (() => progressPayload.CurrentProgress += Math.Min(syncBody.Count, progressPayload.TotalProgress));
                }

                // Closing the queue lets the consumer finish, so the tasks awaited in
                // UploadProjectImportAsync complete.
                if (progressPayload.Completed)
                {
                    queue.CompleteAdding();
                }
            }
        }

        /// <summary>
        /// Marks each model of a failed batch with the given message, and its descendants with the
        /// parent-invalid message.
        /// </summary>
        private async void _MarkAsError
        (
            IList<ScheduleTaskSyncBody> syncTasks,
            IList<ImportScheduleModel> importScheduleModels,
            UploadErrorMessage uploadErrorMessage,
            AsyncProducerConsumerQueue<List<ScheduleTaskSyncBody>> queue,
            ProgressPayload progressPayload,
            AsyncLock progressPayloadLock
        )
        {
            foreach (var batchModel in syncTasks)
            {
                // First throws when no model with the synced task's parent matches its name,
                // compared without regard to case.
                var failedModel = importScheduleModels.First(scheduleModels => scheduleModels.ParentId == batchModel.ParentId && string.Equals(scheduleModels.TaskName, batchModel.Name, StringComparison.OrdinalIgnoreCase));

                _MarkAsError(uploadErrorMessage, failedModel);

                // Unlike the response-error path, every child is passed on here; the recursive
                // method skips the invalid ones and those that already have a ParentId.
                foreach (var child in failedModel.Children)
                {
                    await _MarkErroredAndProgressAndChildren(child, new UploadErrorMessage(string.Empty, Resources.ErrorMessageParentScheduleTaskInvalid), queue, progressPayload, progressPayloadLock).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Marks a model and all of its descendants depth-first, adding one step of progress for
        /// each one under the lock. A model already failed has been counted with its subtree, and
        /// one with a ParentId is sent, and counted, on its own.
        /// </summary>
        private async Task _MarkErroredAndProgressAndChildren
        (
            ImportScheduleModel model,
            UploadErrorMessage uploadErrorMessage,
            AsyncProducerConsumerQueue<List<ScheduleTaskSyncBody>> queue,
            ProgressPayload progressPayload,
            AsyncLock progressPayloadLock)
        {
            // Returning before marking means a skipped model's descendants are not visited either.
            if (!model.IsValid || model.ParentId.HasValue)
            {
                return;
            }

            _MarkAsError(uploadErrorMessage, model);

            using (await progressPayloadLock.LockAsync())
            {
                // Each model adds one step, capped at TotalProgress. Example: 1 normally, or 0
                // when the total is 0.
                await _dispatcher.InvokeAsync(() => progressPayload.CurrentProgress += Math.Min(1, progressPayload.TotalProgress));

                // Checked inside the lock, right after the increment it depends on.
                if (progressPayload.Completed)
                {
                    queue.CompleteAdding();
                }
            }

            foreach (var child in model.Children)
            {
                await _MarkErroredAndProgressAndChildren(child, uploadErrorMessage, queue, progressPayload, progressPayloadLock).ConfigureAwait(false);
            }
        }

        #endregion
    }
}
