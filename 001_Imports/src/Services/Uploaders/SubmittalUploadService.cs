/*
 * Uploads imported submittal rows to a project in two phases. First it resolves or creates the
 * submittal package for each row that names a package, writing the server id back onto the row.
 * Then the valid rows go into a prefilled queue that several consumers drain concurrently; each
 * builds a submittal body, may resolve a specification section by area, and creates the submittal.
 * All failures collect in one shared list, and progress is bumped under a lock on the dispatcher.
 * The result reports success and failure counts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Imports.Helpers;
using Imports.Models;
using Imports.RestActions;
using Imports.Utilities;
using Nito.AsyncEx;
using Veldalin.Api;
using Veldalin.Api.Managers;
using Veldalin.Api.Models;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Serilog;
using Veldalin.Utilities.Analytics;

using Resources = Imports.Properties.Resources;

namespace Imports.Services.Uploaders
{
    public class SubmittalUploadService : UploadService<ImportSubmittalModel>
    {
        public SubmittalUploadService(IApplicationState applicationState, IToolService toolService, IVeldalinClient veldalinClient, IDispatcher dispatcher)
            : base(applicationState, toolService, veldalinClient, dispatcher)
        {
        }

        public async Task<SyncResult<ImportSubmittalModel>> UploadProjectImportAsync(IList<ImportSubmittalModel> importModels, long companyId, Project project, ProgressPayload progressPayload = null)
        {
            try
            {
                // An empty input returns an empty result with no API calls and no analytics event.
                if (!importModels.Any())
                {
                    Log.Information($"{nameof(SubmittalUploadService)}.{nameof(UploadProjectImportAsync)}: there weren't any submittals to be processed.");
                    return new SyncResult<ImportSubmittalModel>();
                }

                // This single list is shared by package resolution and by every consumer, and its
                // count later gives the failure total.
                var importModelsWithErrors = new List<ImportSubmittalModel>();
                // Packages must be resolved before the queue is built, because each submittal body
                // copies its row's PackageId.
                await _EnsurePackagesExist(project.Id, importModels, importModelsWithErrors).ConfigureAwait(false);
                var queue = new AsyncProducerConsumerQueue<ImportSubmittalModel>(importModels.Where(model => model.IsValid));

                var progressLock = new AsyncLock();
                // Each consumer runs _UploadSubmittalsAsync for the rows it takes off the queue,
                // with _NUMBER_OF_CONSUMERS of them sharing one progress lock.
                var consumers = AsyncProducerConsumerQueueHelper.CreateConsumers(queue, model => _UploadSubmittalsAsync(model, importModelsWithErrors, project.Id, progressPayload, progressLock), _NUMBER_OF_CONSUMERS);

                // The queue is already full, so marking it complete lets consumers finish once it
                // is drained; without this, the wait below would not end.
                queue.CompleteAdding();

                await Task.WhenAll(consumers).ConfigureAwait(false);

                Log.Information($"{nameof(SubmittalUploadService)}.{nameof(UploadProjectImportAsync)}: Number of errors:{importModelsWithErrors.Count}, Number of valid import submittal models:{importModels.Count}");

                _ReportUploadAnalytics(AnalyticsEvents.ImportsEvents.SUBMITTAL_UPLOAD, importModels.Count, importModels.Count - importModelsWithErrors.Count, importModelsWithErrors.Count);

                // Success is the input count minus the error count; for example, 10 rows with 2
                // errors report 8.
                return new SyncResult<ImportSubmittalModel>(importModels.Count - importModelsWithErrors.Count, importModelsWithErrors);
            }
            catch (Exception e)
            {
                // Any exception that escapes, such as a failed package listing, reports zero
                // successes and returns every input row as failed.
                BugsnagHelper.Error(e);
                return new SyncResult<ImportSubmittalModel>(0, importModels);
            }
        }

        /// <summary>
        /// Only rows with a non-blank PackageNumber and no PackageId need work. The project's
        /// packages are listed once, and that in-memory list is searched for each such row.
        /// </summary>
        private async Task _EnsurePackagesExist(long projectId, IEnumerable<ImportSubmittalModel> models, IList<ImportSubmittalModel> importModelsWithErrors)
        {
            var modelsNeedingPackageId = models.Where(model => !string.IsNullOrWhiteSpace(model.PackageNumber) && !model.PackageId.HasValue).ToList();
            if (!modelsNeedingPackageId.Any())
            {
                return;
            }

            var response = await _veldalinClient.SubmittalPackages.ListAsync(projectId).ConfigureAwait(false);
            var existingPackages = response.ResponseObject;
            foreach (var model in modelsNeedingPackageId)
            {
                // A match needs the trimmed PackageNumber to equal the package number and the
                // title to be equal, both ignoring case.
                var existingPackage = existingPackages.FirstOrDefault(candidate =>
                    string.Equals(candidate.Number, model.PackageNumber.Trim(), StringComparison.OrdinalIgnoreCase)
                    && string.Equals(model.PackageTitle, candidate.Title, StringComparison.OrdinalIgnoreCase));
                if (existingPackage == null)
                {
                    try
                    {
                        var package = new SubmittalPackageBodyPackage()
                        {
                            Number = model.PackageNumber,
                            SpecificationSectionId = model.PackageSpecSectionId,
                            Title = model.PackageTitle
                        };
                        var newPackageResponse = await _veldalinClient.SubmittalPackages.CreateAsync(projectId, package).ConfigureAwait(false);
                        var createdPackage = newPackageResponse.ResponseObject;
                        // Adding the new package to the searched list lets later rows with the
                        // same number and title reuse it. For example, three such rows cause one
                        // create and two reuses.
                        existingPackages.Add(createdPackage);
                        model.PackageId = createdPackage.ServerId;
                    }
                    catch (Exception e)
                    {
                        // A failed create marks only this row, under the "Package" field, and the
                        // loop goes on with the remaining rows.
                        BugsnagHelper.Error(e);
                        _MarkAsError(importModelsWithErrors, new UploadErrorMessage("Package", Imports.Properties.Resources.UploadErrorMessageProblemCreatingPackage), model);
                    }
                }
                else
                {
                    model.PackageId = existingPackage.ServerId;
                }
            }
        }

        private async Task _UploadSubmittalsAsync(ImportSubmittalModel model, IList<ImportSubmittalModel> importModelsWithErrors, long projectId, ProgressPayload progressPayload, AsyncLock progressPayloadLock)
        {
            try
            {
                var submittalModel = new SubmittalBodySubmittal
                {
                    Description = model.Description,
                    LocationId = model.LocationId,
                    Number = model.SubmittalNumber,
                    ResponsibleContractorId = model.ResponsibleContractorId,
                    SpecificationSectionId = model.SubmittalSpecSectionId,
                    StatusId = model.StatusId,
                    SubmittalManagerId = model.SubmittalManagerId,
                    SubmittalPackageId = model.PackageId,
                    Title = model.SubmittalTitle,
                    Type = model.SubmittalType
                };

                // dates require special handling, since the API requires UTC or date only string with format yyyy-mm-dd and the prop could be null or string empty
                if (Int32.TryParse(model.DesignTeamReviewTime, out int intDesignTeamReviewTime)) { submittalModel.DesignTeamReviewTime = intDesignTeamReviewTime; }
                // Review and lead times that are blank or not whole numbers leave the body's field
                // unset; dates go through TryParseDate the same way.
                if (Int32.TryParse(model.InternalReviewTime, out int intInternalReviewTime)) { submittalModel.InternalReviewTime = intInternalReviewTime; }
                if (TryParseDate(model.IssueDate, out string issueDate)) { submittalModel.IssueDate = issueDate; }
                if (Int32.TryParse(model.LeadTime, out int intLeadTime)) { submittalModel.LeadTime = intLeadTime; }
                if (TryParseDate(model.ReceivedDate, out string receivedDate)) { submittalModel.ReceivedDate = receivedDate; }
                if (TryParseDate(model.RequiredOnSiteDate, out string requiredOnSiteDate)) { submittalModel.RequiredOnSiteDate = requiredOnSiteDate; }
                if (TryParseDate(model.SubmitByDate, out string submitByDate)) { submittalModel.SubmitBy = submitByDate; }

                // This is the starting value; a SpecSectionArea below replaces it with the
                // looked-up section's id, or with null.
                submittalModel.SpecificationSectionId = model.SubmittalSpecSectionId;
                if (!string.IsNullOrWhiteSpace(model.SpecSectionArea))
                {
                    // The section list is fetched separately for every row that names an area; a
                    // null list is treated as empty.
                    var specSectionsResponse = await _veldalinClient.SpecificationSections.ListWithDivisionsAsync(projectId).ConfigureAwait(false);
                    var specSections = specSectionsResponse.ResponseObject;
                    var filteredSpecSections = (specSections ?? Enumerable.Empty<SpecificationSectionDivision>()).Where(s => string.Equals(s.SpecificationAreaName, model.SpecSectionArea, StringComparison.OrdinalIgnoreCase));
                    if (!string.IsNullOrWhiteSpace(model.SubmittalSpecSectionNumber))
                    {
                        filteredSpecSections = filteredSpecSections.Where(s => string.Equals(s.Number, model.SubmittalSpecSectionNumber, StringComparison.OrdinalIgnoreCase));
                    }
                    else if (!string.IsNullOrWhiteSpace(model.SubmittalSpecSectionDescription))
                    {
                        // A section number takes priority over a description. The description
                        // matches a Label either exactly (ignoring case) or as a case-sensitive
                        // substring.
                        filteredSpecSections = filteredSpecSections.Where(s => string.Equals(s.Label, model.SubmittalSpecSectionDescription, StringComparison.OrdinalIgnoreCase) || s.Label?.Contains(model.SubmittalSpecSectionDescription)  == true);
                    }

                   // Sections with a CurrentRevisionId sort first, then by Label. For example, a
                   // revised "B" wins over an unrevised "A". If nothing matches, the id becomes
                   // null.
                   var specSection = filteredSpecSections.OrderByDescending(s => !string.IsNullOrEmpty(s.CurrentRevisionId) ? 1 : 0).ThenBy(s => s.Label).FirstOrDefault();
                    submittalModel.SpecificationSectionId = specSection?.Id;
                }

                var newSubmittalResponse = await _veldalinClient.Submittals.CreateAsync(projectId, submittalModel).ConfigureAwait(false);
                var createdSubmittal = newSubmittalResponse.ResponseObject;
                // A call that returns no submittal is marked as an error with an empty field name.
                if (createdSubmittal != null)
                {
                    model.IsSuccessfulResponse = true;
                }
                else
                {
                    model.IsSuccessfulResponse = false;
                    _MarkAsError(importModelsWithErrors, new UploadErrorMessage(string.Empty, Imports.Properties.Resources.UploadErrorMessageProblemCreatingSubmittal), model);
                }
            }
            catch (Exception e)
            {
                BugsnagHelper.Error(e);
                var errorMessage = e.Message;
                // When the API returns error entries, their messages are joined with ", " in place
                // of the exception message.
                if (e is RestException restException && restException.Errors.Any())
                {
                    errorMessage = string.Join(", ", restException.Errors.Select(error => error.Message));
                }

                _MarkAsError(importModelsWithErrors, new UploadErrorMessage(string.Empty, errorMessage), model);
            }

            // Progress moves once per row whether it succeeded or failed. The lock stops consumers
            // from interleaving updates, and the update runs on the dispatcher. Each row adds 1,
            // or TotalProgress itself when that is below 1, so a total of 0 adds nothing.
            if (progressPayload != null)
            {
                using (await progressPayloadLock.LockAsync())
                {
                    await _dispatcher.InvokeAsync(() => progressPayload.CurrentProgress += Math.Min(1, progressPayload.TotalProgress));
                }
            }
        }

        /// <summary>
        /// Accepts only the en-US short date pattern (month/day/four-digit year) and returns it as
        /// year-month-day text. Null, blank or other formats return false; callers use the result
        /// only on true.
        /// </summary>
        private bool TryParseDate(string s, out string result)
        {
            result = DateTime.MinValue.ToShortDateString();
            if (DateTime.TryParseExact(s, "d", CultureInfo.CreateSpecificCulture("en-US"), DateTimeStyles.None, out DateTime parsedResult))
            {
                result = parsedResult.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                return true;
            }
            return false;
        }
    }
}
