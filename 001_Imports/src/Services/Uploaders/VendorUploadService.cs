/*
 * Imports vendor models into a company and, optionally, attaches them to a project. The company
 * path fills missing IDs by case-insensitive name match, creates any missing trades, converts each
 * model to a sync update and sends the updates in batches through a producer-consumer queue
 * drained by several concurrent consumers, then creates or updates business-register records. The
 * project path checks directory permission, runs the company path, then adds each synced vendor
 * not yet in the project, retrying failed adds. Consumers share the model list and one error list,
 * and serialize progress updates through an AsyncLock and the dispatcher. Both paths return the
 * success count (models minus errors) with the failed models.
 */
using Veldalin.Api;
using Veldalin.Api.Managers;
using Veldalin.Api.Models;
using Veldalin.Imports;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Utilities;
using Veldalin.Utilities.Extensions;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Imports.Helpers;
using Imports.Models;
using Imports.Services;
using Imports.Services.Uploaders;
using Imports.Utilities;
using Nito.AsyncEx;
using Imports.RestActions;
using Imports.Properties;
using Imports.Models.Converters;
using Veldalin.Utilities.Analytics;

namespace Imports.Services.Uploaders
{
    /// <summary>
    /// Uses members inherited from UploadService: the client, tool service, application state,
    /// dispatcher, batch size, consumer count, retry limit, analytics reporting and the
    /// single-model _MarkAsError overload.
    /// </summary>
    public class VendorUploadService : UploadService<ImportVendorModel>
    {
        /// <summary>
        /// Sends every model in company-level batches and returns how many succeeded with the list
        /// of failed models; each model's IsSuccessfulResponse is set as batch responses come back.
        /// </summary>
        public async Task<SyncResult<ImportVendorModel>> UploadCompanyImportAsync(
            IList<ImportVendorModel> importModels, long companyId, ProgressPayload progressPayload = null)
        {
            // A null or empty list returns an empty result before any network call.
            if (importModels is not { Count: > 0 })
            {
                Log.Information(
                    $"{nameof(VendorUploadService)}.{nameof(UploadCompanyImportAsync)}: there weren't any importVendorModels.");
                return new SyncResult<ImportVendorModel>();
            }

            // Filled concurrently by the consumers and by _HandleBusinessRegister; its count
            // drives the success figure in the result.
            var importModelsWithErrors = new List<ImportVendorModel>();

            try
            {
                // Fetched once, before the loop, and used only to back-fill IDs of models that
                // have none.
                var existingVendors = await _veldalinClient.Vendors
                    .ListAllAsync(companyId)
                    .ConfigureAwait(false);

                // Runs before the conversion loop so that the trade IDs it adds to each model are
                // in place when that model is converted to its sync update.
                await _EnsureTradesExist(importModels).ConfigureAwait(false);

                var syncBodyUpdates = new List<CompanyVendorSyncBodyUpdate>();
                foreach (var model in importModels)
                {
                    // Only ID-less models are matched by name; the first case-insensitive match
                    // wins, so "Acme" and "ACME" resolve to the same existing vendor. Unmatched
                    // models keep a blank Id and are later matched back to responses by Name.
                    if (string.IsNullOrWhiteSpace(model.Id))
                    {
                        var existingVendor =
                            existingVendors.FirstOrDefault(vendor =>
                                string.Equals(vendor.Name, model.Name, StringComparison.OrdinalIgnoreCase));

                        if (existingVendor is not null)
                        {
                            // Writing the ID back lets response entities and errors find this
                            // model by Id in _UploadCompanyVendorAsync and the batch _MarkAsError.
                            model.Id = existingVendor.Id.ToString();
                        }
                    }

                    syncBodyUpdates.Add(model.ConvertToCompanyVendorSyncBodyUpdate());
                }

                var progressLock = new AsyncLock();
                var queue = new AsyncProducerConsumerQueue<CompanyVendorSyncBody>();
                // Consumers start at once and wait on the queue; each dequeued body is synced by
                // _UploadCompanyVendorAsync, which records its own failures instead of throwing.
                var tasks = AsyncProducerConsumerQueueHelper.CreateConsumers(
                    queue,
                    async vendorSyncBody =>
                    {
                        await _UploadCompanyVendorAsync(
                            vendorSyncBody,
                            importModels,
                            importModelsWithErrors,
                            progressPayload,
                            progressLock);
                    },
                    _NUMBER_OF_CONSUMERS);

                // If _BATCH_SIZE were 100, 250 updates would become three bodies holding 100, 100
                // and 50 updates.
                foreach (var chunk in syncBodyUpdates.Chunk(_BATCH_SIZE))
                {
                    var body = new CompanyVendorSyncBody
                    {
                        CompanyId = companyId,
                        Updates = chunk.ToArray(),
                    };

                    await queue.EnqueueAsync(body).ConfigureAwait(false);
                }

                // Without CompleteAdding the consumers would keep waiting for more bodies and
                // WhenAll would never finish.
                queue.CompleteAdding();
                await Task.WhenAll(tasks).ConfigureAwait(false);

                // Runs only after every batch is done, so vendors created by the sync can be found
                // by name in a fresh listing.
                await _HandleBusinessRegister(importModels, companyId, importModelsWithErrors).ConfigureAwait(false);

                Log.Information(
                    $"{nameof(VendorUploadService)}.{nameof(UploadCompanyImportAsync)}: Number of errors:{importModelsWithErrors.Count}, Number of valid import vendor models:{importModels.Count}");

                // Success is total minus errors; 10 models with 3 errors report 7 successes.
                _ReportUploadAnalytics(
                    AnalyticsEvents.ImportsEvents.COMPANY_VENDOR_UPLOAD,
                    importModels.Count,
                    importModels.Count - importModelsWithErrors.Count,
                    importModelsWithErrors.Count);

                return new SyncResult<ImportVendorModel>(
                    importModels.Count - importModelsWithErrors.Count,
                    importModelsWithErrors);
            }
            catch (Exception error)
            {
                // Any exception outside the per-batch handling, such as listing vendors or
                // creating trades, returns zero successes with every input model as failed.
                BugsnagHelper.Error(error);
                return new SyncResult<ImportVendorModel>(0, importModels);
            }
        }

        /// <summary>
        /// Runs the company upload first, then adds the vendors that synced to the project;
        /// progress here counts one step per vendor added.
        /// </summary>
        public async Task<SyncResult<ImportVendorModel>> UploadProjectImportAsync(
            IList<ImportVendorModel> importModels,
            long companyId,
            Project project,
            ProgressPayload progressPayload = null)
        {
            if (importModels is not { Count: > 0 })
            {
                Log.Information(
                    $"{nameof(VendorUploadService)}.{nameof(UploadProjectImportAsync)}: there weren't any importVendorModels.");
                return new SyncResult<ImportVendorModel>();
            }

            var importModelsWithErrors = new List<ImportVendorModel>();

            try
            {
                var toolPermission = await _toolService
                    .GetLatestProjectDirectoryPermissionAsync(project.Id)
                    .ConfigureAwait(false);

                // Below Admin the method returns zero successes and an empty error list, so no
                // model is reported as failed.
                if (toolPermission < ToolAccess.Admin)
                {
                    Log.Information("Access to tool denied.");
                    return new SyncResult<ImportVendorModel>(0, importModelsWithErrors);
                }

                // Called without a progress payload, so the company sync does not advance this
                // upload's progress.
                var companyUploadResult = await UploadCompanyImportAsync(importModels, companyId).ConfigureAwait(false);
                if (companyUploadResult.Errors.Any())
                {
                    importModelsWithErrors.AddRange(companyUploadResult.Errors);
                }

                // Both listings start before either is awaited, so the two requests run at the
                // same time.
                var listOfProjectVendorsTask = _veldalinClient.Vendors
                    .ListAllProjectVendorsAsync(project.Id)
                    .ConfigureAwait(false);

                var listOfCompanyVendorsTask = _veldalinClient.Vendors
                    .ListAllAsync(companyId)
                    .ConfigureAwait(false);

                // Models that failed the company sync are left out and never added to the project.
                var syncedVendorsInCompany =
                    new List<ImportVendorModel>(importModels.Except(companyUploadResult.Errors));

                var listOfCompanyVendors = await listOfCompanyVendorsTask;

                // Models with an Id are checked against project vendor IDs, the rest against
                // names.
                var vendorsNotInProject =
                    _VendorsNotInProject(await listOfProjectVendorsTask, syncedVendorsInCompany);

                var progressLock = new AsyncLock();
                var queue = new AsyncProducerConsumerQueue<(long tupleVendorId, ImportVendorModel importVendorModel
                    )>();
                var tasks = AsyncProducerConsumerQueueHelper.CreateConsumers(
                    queue,
                    async vendor =>
                    {
                        await _UploadProjectVendorsAsync(
                            vendor.tupleVendorId,
                            vendor.importVendorModel,
                            importModelsWithErrors,
                            companyId,
                            project.Id,
                            progressPayload,
                            progressLock);
                    },
                    _NUMBER_OF_CONSUMERS);

                foreach (var model in vendorsNotInProject)
                {
                    // A non-blank model Id is parsed directly; otherwise the vendor is looked up
                    // by name in the fresh company listing.
                    long? vendorId = _GetVendorId(listOfCompanyVendors, model.Name, model.Id);
                    if (!vendorId.HasValue)
                    {
                        Log.Information(
                            $"{nameof(VendorUploadService)}.{nameof(UploadProjectImportAsync)}: not able to find a vendor ID.");
                        // Added to the error list directly, with no error message and without
                        // changing IsSuccessfulResponse.
                        importModelsWithErrors.Add(model);
                        continue;
                    }

                    // Each consumer adds one vendor to the project through
                    // _UploadProjectVendorsAsync.
                    await queue.EnqueueAsync((vendorId.Value, model)).ConfigureAwait(false);
                }

                queue.CompleteAdding();
                await Task.WhenAll(tasks).ConfigureAwait(false);

                Log.Information(
                    $"{nameof(VendorUploadService)}.{nameof(UploadProjectImportAsync)}: Number of errors:{importModelsWithErrors.Count}, Number of valid import vendor models:{importModels.Count}");

                _ReportUploadAnalytics(
                    AnalyticsEvents.ImportsEvents.PROJECT_VENDOR_UPLOAD,
                    importModels.Count,
                    importModels.Count - importModelsWithErrors.Count,
                    importModelsWithErrors.Count);

                return new SyncResult<ImportVendorModel>(
                    importModels.Count - importModelsWithErrors.Count,
                    importModelsWithErrors);
            }
            catch (Exception error)
            {
                // Unlike the company path, this handler also flags every model unsuccessful before
                // returning them all as failed.
                BugsnagHelper.Error(error);

                foreach (var model in importModels)
                {
                    model.IsSuccessfulResponse = false;
                }

                return new SyncResult<ImportVendorModel>(0, importModels);
            }
        }

        public VendorUploadService(
            IApplicationState applicationState,
            IToolService toolService,
            IVeldalinClient veldalinClient,
            IDispatcher dispatcher)
            : base(applicationState, toolService, veldalinClient, dispatcher)
        { }

        /// <summary>
        /// A non-blank vendorId wins: "42" returns 42, while "abc" throws, is reported and returns
        /// null. With no ID, a blank name or empty list returns null; otherwise the first
        /// case-insensitive name match's Id is returned, or null after reporting when none matches.
        /// </summary>
        private static long? _GetVendorId(
            IList<VendorExtendedCompany> listOfCompanyVendors,
            string vendorName,
            string vendorId = null)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(vendorId))
                {
                    if (long.TryParse(vendorId, out var parsedVendorId))
                    {
                        return parsedVendorId;
                    }

                    throw new ArgumentException("Could not find a vendor ID.");
                }

                if (string.IsNullOrWhiteSpace(vendorName) || !listOfCompanyVendors.Any())
                {
                    return null;
                }

                var matchingVendor = listOfCompanyVendors.FirstOrDefault(vendor =>
                    string.Equals(vendor.Name, vendorName, StringComparison.OrdinalIgnoreCase));

                if (matchingVendor == null)
                {
                    throw new ArgumentException("Could not find a vendor ID by Name.");
                }

                return matchingVendor?.Id;
            }
            catch (Exception error)
            {
                BugsnagHelper.Error(error);
                return null;
            }
        }

        /// <summary>
        /// Uses the company from _applicationState, not the companyId passed to the upload. Each
        /// model's Trades text is split by CharacterFixer.SplitField and each part is matched by
        /// name ignoring case.
        /// </summary>
        private async Task _EnsureTradesExist(IEnumerable<ImportVendorModel> importVendorModels)
        {
            var existingTrades = await _veldalinClient.Trades
                .ListAllAsync(_applicationState.Company.Id, true)
                .ConfigureAwait(false);

            foreach (var model in importVendorModels)
            {
                if (string.IsNullOrWhiteSpace(model.Trades))
                {
                    continue;
                }

                var splitTrades = CharacterFixer.SplitField(model.Trades);

                foreach (var trade in splitTrades)
                {
                    var matchingTrade =
                        existingTrades.FirstOrDefault(x => string.Equals(x.Name, trade,
                            StringComparison.OrdinalIgnoreCase));

                    if (matchingTrade is null)
                    {
                        var tradeCreateBody = new TradeCreateBody
                        {
                            Trade = new TradeCreateBodyTrade
                            {
                                Name = trade,
                            },
                        };

                        var newTrade = (await _veldalinClient.Trades
                            .CreateAsync(_applicationState.Company.Id, tradeCreateBody).ConfigureAwait(false)
                        ).ResponseObject;

                        // Adding the new trade to the cached list means a later model naming the
                        // same trade reuses it; two models both listing an absent "Plumbing"
                        // create it once.
                        existingTrades.Add(newTrade);
                        model.TradeIds.Add(newTrade.Id);
                    }
                    else if (!model.TradeIds.Contains(matchingTrade.Id))
                    {
                        model.TradeIds.Add(matchingTrade.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Models with a non-blank EntityID get their business register created or updated on the
        /// vendor of the same name, read from a fresh ExtendedCompany listing. Any exception thrown
        /// for one model is reported and marks that model under the field "Entity Type", and the
        /// loop continues.
        /// </summary>
        private async Task _HandleBusinessRegister(
            IList<ImportVendorModel> importVendorModels,
            long companyId,
            IList<ImportVendorModel> importModelsWithErrors)
        {
            var modelsWithBusinessRegister = importVendorModels
                .Where(model => !string.IsNullOrWhiteSpace(model.EntityID)).ToList();

            if (!modelsWithBusinessRegister.Any())
            {
                return;
            }

            var updatedVendors = await _veldalinClient.Vendors
                .ListAllAsync(companyId, View.ExtendedCompany)
                .ConfigureAwait(false);

            foreach (var importVendorModel in modelsWithBusinessRegister)
            {
                try
                {
                    var matchingVendor = updatedVendors.FirstOrDefault(vendor =>
                        string.Equals(vendor.Name, importVendorModel.Name, StringComparison.OrdinalIgnoreCase));

                    // No request is sent when the identifier matches exactly and the type matches
                    // ignoring case.
                    if (matchingVendor?.BusinessRegister?.Identifier == importVendorModel.EntityID &&
                        string.Equals(matchingVendor?.BusinessRegister.Type, importVendorModel.EntityType,
                            StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // The type is sent lower-cased, which is why the comparison above ignores
                    // case.
                    var businessRegisterBody = new BusinessRegisterBody
                    {
                        BusinessRegister = new BusinessRegisterBodyBusinessRegister
                        {
                            Identifier = importVendorModel.EntityID,
                            Type = importVendorModel.EntityType.ToLower(),
                        },
                    };

                    // A vendor with no register gets a create; one that already has a register
                    // gets an update.
                    if (matchingVendor?.BusinessRegister is null)
                    {
                        await _veldalinClient.BusinessRegisters.CreateAsync(
                            businessRegisterBody, companyId, matchingVendor!.Id).ConfigureAwait(false);
                        continue;
                    }

                    await _veldalinClient.BusinessRegisters.UpdateAsync(
                        businessRegisterBody, companyId, matchingVendor!.Id).ConfigureAwait(false);
                }
                catch (Exception error)
                {
                    BugsnagHelper.Error(error);

                    var errorMessage = error.Message;
                    // A RestException with error details contributes those messages joined by ", "
                    // instead of its own Message.
                    if (error is RestException restException && restException.Errors.Any())
                    {
                        errorMessage = string.Join(", ", restException.Errors.Select(e => e.Message));
                    }

                    var uploadError = new UploadErrorMessage("Entity Type", errorMessage);
                    _MarkAsError(importModelsWithErrors, uploadError, importVendorModel);
                }
            }
        }

        /// <summary>
        /// Marks every model in a failed batch with the same message. Each update is matched to its
        /// model by Id, then by exact Name; Single throws when no model, or more than one, has that
        /// name.
        /// </summary>
        private void _MarkAsError(
            CompanyVendorSyncBody syncBody,
            IList<ImportVendorModel> importVendorModels,
            IList<ImportVendorModel> importModelsWithErrors,
            UploadErrorMessage uploadErrorMessage)
        {
            foreach (var batchModel in syncBody.Updates)
            {
                var importModel =
                    importVendorModels.SingleOrDefault(vendorModel => vendorModel.Id == batchModel.Id.ToString()) ??

                    // most likey the vendor wasn't saved or doesn't have an ID
                    importVendorModels.Single(vendorModel => vendorModel.Name == batchModel.Name);

                importModel!.IsSuccessfulResponse = false;
                _MarkAsError(importModelsWithErrors, uploadErrorMessage, importModel);
            }
        }

        /// <summary>
        /// Syncs one batch and records per-model outcomes; errors are recorded rather than
        /// propagated, and the progress step runs after any outcome.
        /// </summary>
        private async Task _UploadCompanyVendorAsync(
            CompanyVendorSyncBody syncBody,
            IList<ImportVendorModel> importVendorModels,
            IList<ImportVendorModel> importModelsWithErrors,
            ProgressPayload progressPayload,
            AsyncLock progressPayloadLock
        )
        {
            try
            {
                var syncResponse = (await _veldalinClient.Vendors
                                .SyncCompanyVendorsAsync(syncBody)
                                .ConfigureAwait(false))
                    .ResponseObject;

                // Succeeded entities are matched to models by Id first, then by exact Name.
                foreach (var vendorSuccess in syncResponse.Entities)
                {
                    var model =
                        importVendorModels.SingleOrDefault(vendorModel => vendorModel.Id == vendorSuccess.Id.ToString()) ??
                        importVendorModels.Single(vendorModel =>
                            vendorModel.Name == vendorSuccess.Name);

                    model!.IsSuccessfulResponse = true;
                }

                if (syncResponse.Errors.Any())
                {
                    var errorMessages = new List<string>();
                    foreach (var error in syncResponse.Errors)
                    {
                        var model =
                            importVendorModels.SingleOrDefault(vendorModel => vendorModel.Id == error.Id.ToString()) ??
                            importVendorModels.Single(vendorModel => vendorModel.Name == error.Name);

                        model!.IsSuccessfulResponse = false;
                        foreach (var errorMessage in error.Errors)
                        {
                            // Each field error becomes one message; key "Email" with values
                            // "invalid" and "taken" gives "invalid | taken".
                            var uploadError =
                                new UploadErrorMessage(errorMessage.Key, string.Join(" | ", errorMessage.Value));

                            _MarkAsError(importModelsWithErrors, uploadError, model);

                            errorMessages.Add(uploadError?.DisplayMessage);
                        }
                    }

                    // By this point each failed model is already marked per field; the thrown
                    // WebException only carries the joined display messages to the handler below,
                    // which reports it without marking the whole batch.
                    throw new WebException(string.Join("; ", errorMessages));
                }
            }
            catch (WebException e)
            {
                BugsnagHelper.Error(e);
            }
            catch (TaskCanceledException e)
            {
                BugsnagHelper.Error(e);
                _MarkAsError(
                    syncBody,
                    importVendorModels,
                    importModelsWithErrors,
                    new UploadErrorMessage(
                        "Timeout",
                        Resources.UploadErrorMessageTimeout));
            }
            catch (Exception error)
            {
                // Any other failure marks the whole batch, with an empty field name.
                BugsnagHelper.Error(error);

                var errorMessage = error.Message;
                if (error is RestException restException && restException.Errors.Any())
                {
                    errorMessage = string.Join(", ", restException.Errors.Select(e => e.Message));
                }

                _MarkAsError(
                    syncBody,
                    importVendorModels,
                    importModelsWithErrors,
                    new UploadErrorMessage(string.Empty, errorMessage));
            }

            if (progressPayload is not null)
            {
                using (await progressPayloadLock.LockAsync())
                {
                    await _dispatcher.InvokeAsync(() =>
                    {
                        // Adds the batch size capped at TotalProgress; a batch of 50 with a total
                        // of 120 adds 50.
                        progressPayload.CurrentProgress +=
                            Math.Min(syncBody.Updates.Length, progressPayload.TotalProgress);
                    });
                }
            }
        }

        /// <summary>
        /// Adds one vendor to the project, retrying by calling itself with numberOfRetries
        /// increased by one. The model is marked as failed only after _MAX_NUMBER_OF_RETRIES + 1
        /// failed attempts: with a limit of 2, attempts run at counts 0, 1 and 2.
        /// </summary>
        private async Task _UploadProjectVendorsAsync(
            long vendorId,
            ImportVendorModel model,
            IList<ImportVendorModel> importModelsWithErrors,
            long companyId,
            long projectId,
            ProgressPayload progressPayload,
            AsyncLock progressPayloadLock,
            int numberOfRetries = 0
        )
        {
            try
            {
                await _veldalinClient.Vendors.AddToProject(companyId, vendorId, projectId)
                    .ConfigureAwait(false);
            }
            catch (Exception error)
            {
                BugsnagHelper.Error(error);
                if (numberOfRetries >= _MAX_NUMBER_OF_RETRIES)
                {
                    const string companyFieldName = "Company";
                    _MarkAsError(
                        importModelsWithErrors,
                        new UploadErrorMessage(companyFieldName, Resources.UploadErrorMessageProblemAddingVendorToProject),
                        model);
                }
                else
                {
                    // Retries pass a null progress payload so that only the outermost call
                    // advances progress, once per vendor whatever the outcome.
                    await _UploadProjectVendorsAsync(
                        vendorId,
                        model,
                        importModelsWithErrors,
                        companyId,
                        projectId,
                        progressPayload: null,
                        progressPayloadLock: null,
                        numberOfRetries: ++numberOfRetries)
                        .ConfigureAwait(false);
                }
            }

            if (progressPayload is not null)
            {
                using (await progressPayloadLock.LockAsync())
                {
                    await _dispatcher.InvokeAsync(() =>
                    {
                        // The cap keeps CurrentProgress from passing TotalProgress.
                        progressPayload.CurrentProgress =
                            Math.Min(progressPayload.CurrentProgress + 1, progressPayload.TotalProgress);
                    });
                }
            }
        }

        /// <summary>
        /// Returns the models not yet in the project, in input order. A model with Id "17" is
        /// skipped when the project holds vendor 17; an ID-less model is skipped when a project
        /// vendor has its name, ignoring case.
        /// </summary>
        private static IEnumerable<ImportVendorModel> _VendorsNotInProject(
            IList<VendorNormal> projectVendors,
            IEnumerable<ImportVendorModel> importVendorModels)
        {
            var vendorsNotInProject = new List<ImportVendorModel>();

            foreach (var importVendorModel in importVendorModels)
            {
                if (!string.IsNullOrWhiteSpace(importVendorModel.Id))
                {
                    var isVendorInProject = projectVendors
                        .Any(projectVendor => string.Equals(
                            projectVendor.Id.ToString(),
                            importVendorModel.Id,
                            StringComparison.OrdinalIgnoreCase));

                    if (!isVendorInProject)
                    {
                        vendorsNotInProject.Add(importVendorModel);
                    }

                    // A model with an Id is never checked by name, even when its ID is not found
                    // among the project vendors.
                    continue;
                }

                var isVendorInProjectByName = projectVendors.Any(projectVendor =>
                    string.Equals(
                        projectVendor.Name,
                        importVendorModel.Name,
                        StringComparison.OrdinalIgnoreCase));

                if (isVendorInProjectByName)
                {
                    continue;
                }

                vendorsNotInProject.Add(importVendorModel);
            }

            return vendorsNotInProject;
        }
    }
}
