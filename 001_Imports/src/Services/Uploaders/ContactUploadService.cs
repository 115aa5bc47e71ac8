/*
 * Creates project people in Veldalin from imported contact rows, several at a time.
 * UploadProjectImportAsync filters the rows and requires at least admin access to the project
 * directory tool. It then seeds an async producer-consumer queue and lets a set of consumers run
 * _UploadPersonAsync on each row. The consumers share one error list and one progress lock. Each
 * consumer builds a person, calls the people API, records failures in the shared list and advances
 * the shared progress payload, and the caller gets a SyncResult with a success count and the
 * failed rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Imports.Helpers;
using Imports.Models;
using Imports.Properties;
using Veldalin.Api;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Utilities.Analytics;

namespace Imports.Services.Uploaders
{
    /// <summary>
    /// Handles uploading people to Veldalin.
    /// </summary>
    public class ContactUploadService : UploadService<ImportContactModel>
    {
        /// <summary>
        /// Handles uploading people to Veldalin.
        /// </summary>
        /// <param name="applicationState"></param>
        /// <param name="toolService"></param>
        /// <param name="veldalinClient"></param>
        /// <param name="dispatcher"></param>
        public ContactUploadService(IApplicationState applicationState, IToolService toolService, IVeldalinClient veldalinClient, Utilities.IDispatcher dispatcher) : base(applicationState, toolService, veldalinClient, dispatcher)
        {
        }

        /// <summary>
        /// Uploads the person to Veldalin
        /// </summary>
        /// <param name="importModels"></param>
        /// <param name="companyId"></param>
        /// <param name="project"></param>
        /// <param name="progressPayload"></param>
        /// <returns></returns>
        public async Task<SyncResult<ImportContactModel>> UploadProjectImportAsync(IList<ImportContactModel> importModels, long companyId, Veldalin.Api.Models.Project project, ProgressPayload progressPayload)
        {
            try
            {
                // Rows with a blank first or last name, or with IsValid false, are dropped here
                // and never uploaded or reported as errors; a null input list gives null, which
                // the next check treats as empty.
                var listOfPeopleReadyToBeProcessed = importModels?.Where(person => !string.IsNullOrWhiteSpace(person.FirstName) && !string.IsNullOrWhiteSpace(person.LastName) && person.IsValid)
                    .ToList();
                if (listOfPeopleReadyToBeProcessed == null || !listOfPeopleReadyToBeProcessed.Any())
                {
                    Serilog.Log.Information($"ContactUploadService.UploadProjectImportAsync: there weren't any contacts to be processed.");
                    return new SyncResult<ImportContactModel>();
                }

                var importModelsWithErrors = new List<ImportContactModel>();

                // Any access level ordered below Admin stops the upload; the result then has zero
                // successes and an empty error list, so no row is returned as failed.
                if (await _toolService.GetLatestProjectDirectoryPermissionAsync(project.Id).ConfigureAwait(false) < ToolAccess.Admin)
                {
                    Serilog.Log.Information("Access to tool denied.");
                    return new SyncResult<ImportContactModel>(0, importModelsWithErrors);
                }

                var progressLock = new Nito.AsyncEx.AsyncLock();

                // The queue is seeded with every filtered row up front, so no producer runs
                // alongside the consumers.
                var queue = new Nito.AsyncEx.AsyncProducerConsumerQueue<ImportContactModel>(listOfPeopleReadyToBeProcessed);
                var consumers = Helpers.AsyncProducerConsumerQueueHelper.CreateConsumers(queue, importPeopleModel => _UploadPersonAsync(importPeopleModel, importModelsWithErrors, project.Id, queue, progressPayload, progressLock), _NUMBER_OF_CONSUMERS);
                // Marking the queue complete after the consumers start lets them finish once the
                // seeded rows are drained instead of waiting for more items.
                queue.CompleteAdding();
                await Task.WhenAll(consumers).ConfigureAwait(false);

                // The second count logged is the size of the unfiltered input, so it includes rows
                // the filter dropped.
                Serilog.Log.Information($"{nameof(ContactUploadService)}.{nameof(UploadProjectImportAsync)}: Number of errors:{importModelsWithErrors.Count}, Number of valid import contact models:{importModels.Count}");

                // Analytics get the unfiltered total, the successes and the errors; with 10 input
                // rows, 8 passing the filter and 2 failing, that is 10, 6 and 2.
                _ReportUploadAnalytics(AnalyticsEvents.ImportsEvents.PROJECT_CONTACT_ITEM_UPLOAD, importModels.Count, listOfPeopleReadyToBeProcessed.Count - importModelsWithErrors.Count, importModelsWithErrors.Count());

                // Success is the models sent minus errors, so models skipped by the name or
                // validity filter are not counted as successes.
                return new SyncResult<ImportContactModel>(listOfPeopleReadyToBeProcessed.Count - importModelsWithErrors.Count, importModelsWithErrors);
            }
            catch (Exception ex)
            {
                BugsnagHelper.Error(ex);
                // On an unexpected failure every input row, including filtered-out ones, is
                // returned as failed with no successes.
                return new SyncResult<ImportContactModel>(0, importModels);
            }
        }

        /// <summary>
        /// Uploads the person to Veldalin
        /// </summary>
        /// <param name="pModel"></param>
        /// <param name="pImportModelsWithErrors"></param>
        /// <param name="pProjectId"></param>
        /// <param name="pQueue"></param>
        /// <param name="pProgressPayload"></param>
        /// <param name="pProgressPayloadLock"></param>
        /// <returns></returns>
        private async Task _UploadPersonAsync(ImportContactModel pModel, IList<ImportContactModel> pImportModelsWithErrors, long pProjectId, Nito.AsyncEx.AsyncProducerConsumerQueue<ImportContactModel> pQueue, ProgressPayload pProgressPayload, Nito.AsyncEx.AsyncLock pProgressPayloadLock)
        {
            try
            {
                // IsEmployeeOf may be null, as for a blank cell at the end of an xlsx row.
                var fullPerson = new Veldalin.Api.Models.FullPerson
                {
                    FirstName = pModel.FirstName,
                    LastName = pModel.LastName,
                    WorkClassificationId = pModel.WorkClassificationId,
                    // If this isn't a 'yes' (despite how the dropdown shows), assume it's a 'no'.
                    IsEmployee = string.Equals(pModel.IsEmployeeOf, "yes", StringComparison.InvariantCultureIgnoreCase),
                    EmployeeId = pModel.EmployeeId,
                };

                var createdPerson = await _veldalinClient.People.CreateProjectPersonAsync(pProjectId, fullPerson).ConfigureAwait(false);
                // Only a returned person with an Id counts as success; a null response object or a
                // null Id is treated as a failure.
                if (createdPerson.ResponseObject?.Id != null)
                    pModel.IsSuccessfulResponse = true;
                else
                {
                    pModel.IsSuccessfulResponse = false;
                    _MarkAsError(pImportModelsWithErrors, new UploadErrorMessage("Person", Resources.UploadErrorMessageProblemCreatingPerson), pModel);
                }
            }
            catch (RestActions.RestException ex)
            {
                BugsnagHelper.Error(ex);
                var errorString = ex.Message;

                // When the API returns detailed errors their messages replace the exception
                // message, joined with commas; errors "A" and "B" give "A, B".
                if (ex.Errors.Any())
                    errorString = string.Join(", ", ex.Errors.Select(e => e.Message));

                _MarkAsError(pImportModelsWithErrors, new UploadErrorMessage(string.Empty, errorString), pModel);
            }
            catch (Exception ex)
            {
                BugsnagHelper.Error(ex);
                _MarkAsError(pImportModelsWithErrors, new UploadErrorMessage(string.Empty, ex.Message), pModel);
            }

            // Progress advances after every row, whether it succeeded or failed, and is skipped
            // entirely when no payload is given.
            if (pProgressPayload != null)
            {
                // The async lock makes the concurrent consumers update progress one at a time,
                // each waiting for its dispatcher call to finish before the next starts.
                using (await pProgressPayloadLock.LockAsync())
                {
                    await _dispatcher.InvokeAsync(() =>
                    {
                        // Each row adds TotalProgress capped at 1: a TotalProgress of 0.5 adds
                        // 0.5, while a TotalProgress of 10 adds 1.
                        pProgressPayload.CurrentProgress += Math.Min(1d, pProgressPayload.TotalProgress);
                    });
                }
            }
        }
    }
}
