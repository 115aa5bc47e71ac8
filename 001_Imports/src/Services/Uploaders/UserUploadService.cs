/*
 * Uploads imported user rows to the Veldalin API, either company-wide or into one project. The
 * company path creates any missing vendors named in the rows' Company column, resolves each row's
 * vendor ID by name, and sends the rows in batches through concurrent queue consumers to the user
 * sync endpoint. The project path checks admin access, adds the rows' vendors to the project and
 * runs the company path. It then adds rows not yet on the project and changes permission templates
 * of rows already on it. Failing rows gather in one shared list, locked on itself, and success
 * counts are total rows minus that list.
 */
using Veldalin.Api;
using Veldalin.Api.Models;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using static Veldalin.Utilities.Extensions.ListExtensions;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using static Imports.Helpers.BugsnagHelper;
using static Imports.Models.Converters.UserConverter;
using static Imports.Models.Converters.VendorConverter;
using static Imports.Helpers.AsyncProducerConsumerQueueHelper;
using static Imports.Properties.Resources;
using Nito.AsyncEx;
using Imports.RestActions;
using Veldalin.Api.Wrappers;
using Imports.Models;
using Veldalin.Utilities.Analytics;

namespace Imports.Services.Uploaders
{
	public class UserUploadService : UploadService<ImportUserModel>
	{
		/// <summary>
		/// The constructor for the UserUploadService class.
		/// </summary>
		/// <param name="applicationState">The application state.</param>
		/// <param name="toolService">The tool service.</param>
		/// <param name="veldalinClient">The Veldalin client.</param>
		/// <param name="dispatcher">The dispatcher.</param>
		public UserUploadService(IApplicationState applicationState, IToolService toolService, IVeldalinClient veldalinClient, Utilities.IDispatcher dispatcher) : base (applicationState, toolService, veldalinClient, dispatcher)
		{
		}

		/// <summary>
		/// Uploads a company import asynchronously.
		/// </summary>
		/// <param name="importModels">The import models.</param>
		/// <param name="companyId">The ID of the company.</param>
		/// <param name="progressPayload">The progress payload. (Optional)</param>
		/// <returns>A Task containing the SyncResult.</returns>
		public async Task<SyncResult<ImportUserModel>> UploadCompanyImportAsync(IList<ImportUserModel> importModels, long companyId, ProgressPayload progressPayload = null)
		{
			// A null list and an empty list both make the null-conditional test not true, so
			// either returns an empty result before any API call.
			if (importModels?.Any() is not true)
			{
				return new SyncResult<ImportUserModel>();
			}

			// Any exception escaping the steps below turns the whole import into a failure: the
			// catch returns zero successes and every input row as an error, even rows whose batch
			// had already synced.
			try
			{
				// Get all the vendor names on the import models
				var listOfVendorNamesOnValidModels = importModels
					.Where(userModel => !string.IsNullOrWhiteSpace(userModel.Company))
					.Select(userModel => userModel.Company)
					.Distinct(StringComparer.OrdinalIgnoreCase)
					.ToList();

				// Vendor creation must finish before the vendor list is fetched, so that names
				// just created can be resolved to IDs in the loop below.
				await _EnsureCompanyUserVendorIdsExist(listOfVendorNamesOnValidModels, companyId).ConfigureAwait(false);
				var listOfCompanyVendors = await _veldalinClient.Vendors.ListAllAsync(companyId).ConfigureAwait(false);

				var syncedBodies = new List<CompanyUserSyncBodyUpdate>();
				var importModelsWithErrors = new List<ImportUserModel>();

				// Begin storing the models as either a record to updated or created
				foreach (var importModel in importModels)
				{
					// Resolution is by case-insensitive name against the fetched list; a name with
					// no match is reported inside _GetVendorId and comes back as null.
					var vendorId = _GetVendorId(listOfCompanyVendors, importModel.Company);
					// A blank Company is not an error and simply yields no vendor; only a
					// non-blank name that failed to resolve marks the row.
					if (!string.IsNullOrWhiteSpace(importModel.Company) && !vendorId.HasValue)
					{
						Log.Information("UserUploadService.UploadCompanyImportAsync: not able to find a vendor ID.");
						var errorMessage = new UploadErrorMessage(nameof(ImportUserModel.Company), ResourceManager.GetString(nameof(UploadErrorMessageProblemAssociatingCompanyWithUser)));
						_MarkAsError(importModelsWithErrors, errorMessage, importModel);
					}

					// Rows flagged above are still converted and queued, so the batch they fall in
					// is sent with a null vendor ID for them.
					syncedBodies.Add(ConvertToCompanyUserSyncBody_Update(importModel, vendorId));
				}

				// A single lock per upload serialises progress updates from all consumers so that
				// no increment of the shared payload is lost.
				var progressLock = new AsyncLock();
				var queue = new AsyncProducerConsumerQueue<CompanyUserSyncBody>();
				// Eight consumers upload in parallel. They share importModelsWithErrors, which is
				// changed only under a lock on it; each changes only the rows of its own batch.
				var tasks = queue.CreateConsumers(userSyncBody => _UploadCompanyUserAsync(userSyncBody, importModels, importModelsWithErrors, companyId, progressPayload, progressLock), _NUMBER_OF_CONSUMERS);

				// Chunk the Veldalin API Calls
				foreach (var userSyncBodyUpdatesChunk in syncedBodies.Chunk(_BATCH_SIZE))
				{
					// Each chunk becomes one sync request; for example, with a batch size of 25,
					// sixty rows become three requests holding 25, 25 and 10 updates.
					var userSyncBody = new CompanyUserSyncBody { Updates = userSyncBodyUpdatesChunk.ToArray() };
					await queue.EnqueueAsync(userSyncBody).ConfigureAwait(false);
				}

				// CompleteAdding lets each consumer's loop end once the queue drains; without it,
				// WhenAll below would never finish.
				queue.CompleteAdding();
				await Task.WhenAll(tasks).ConfigureAwait(false);
				// Logged only after all consumers finish, because before then the error list can
				// still grow.
				Log.Information($"{nameof(UserUploadService)}.{nameof(UploadCompanyImportAsync)}: Number of errors:{importModelsWithErrors.Count}, Number of valid import vendor models:{importModels.Count}");
				_ReportUploadAnalytics(AnalyticsEvents.ImportsEvents.COMPANY_USER_UPLOAD, importModels.Count, importModels.Count - importModelsWithErrors.Count, importModelsWithErrors.Count);

				// Example: 40 rows with 3 in the error list gives a result of 37 successes and
				// those 3 rows.
				return new SyncResult<ImportUserModel>(importModels.Count - importModelsWithErrors.Count, importModelsWithErrors);
			}
			catch (Exception ex)
			{
				Error(ex);
				return new SyncResult<ImportUserModel>(0, importModels);
			}
		}

		/// <summary>
		/// Uploads a project import asynchronously.
		/// </summary>
		/// <param name="importModels">The import models.</param>
		/// <param name="companyId">The ID of the company.</param>
		/// <param name="project">The project.</param>
		/// <param name="progressPayload">The progress payload. (Optional)</param>
		/// <returns>A Task containing the SyncResult.</returns>
		public async Task<SyncResult<ImportUserModel>> UploadProjectImportAsync(IList<ImportUserModel> importModels, long companyId, Project project, ProgressPayload progressPayload = null)
		{
			// Null or empty input is logged and returns an empty result, matching the company
			// path.
			if (importModels?.Any() is not true)
			{
				Log.Information("UserUploadService.UploadProjectImportAsync: there weren't any importUserModels.");
				return new SyncResult<ImportUserModel>();
			}

			// Declared outside the try so that company errors, add failures and update failures
			// all accumulate in one list.
			var importModelsWithErrors = new List<ImportUserModel>();
			try
			{
				// The project directory permission must be at least Admin; otherwise nothing is
				// uploaded and the result holds zero successes and an empty error list.
				if (await _toolService.GetLatestProjectDirectoryPermissionAsync(project.Id).ConfigureAwait(false) < ToolAccess.Admin)
				{
					Log.Information($"Access to tool denied.");
					return new SyncResult<ImportUserModel>(0, importModelsWithErrors);
				}

				// Project vendors are set up before the company upload, which then finds those
				// vendors already created and only resolves their IDs.
				await _EnsureProjectUserVendorsExistInProject(importModels, companyId, project.Id).ConfigureAwait(false);
				// No progress payload is passed, so the company sync step does not move the
				// progress bar during a project import.
				var userSyncResult = await UploadCompanyImportAsync(importModels, companyId).ConfigureAwait(false);
				if (userSyncResult.Errors.Any())
				{
					importModelsWithErrors.AddRange(userSyncResult.Errors);
				}

				// Both user lists are requested before either is awaited, so the two calls run at
				// the same time.
				var companyUsersTask = _veldalinClient.Users.ListAllCompanyUsersAsync(companyId).ConfigureAwait(false);
				var projectUsersTask = _veldalinClient.Users.ListAllProjectUsersAsync(project.Id).ConfigureAwait(false);
				// Rows the company sync rejected are left out, so only rows that now exist as
				// company users are added to or updated in the project.
				var syncedUsersInCompany = new List<ImportUserModel>(importModels.Except(userSyncResult.Errors));

				var companyUsers = await companyUsersTask;
				var projectUsers = await projectUsersTask;

				// Adding handles rows whose email is not on the project and updating handles rows
				// whose email is, so the two steps never act on the same row.
				await _AddUsersToProject(progressPayload, project.Id, importModelsWithErrors, syncedUsersInCompany, companyUsers, projectUsers).ConfigureAwait(false);
				await _UpdateProjectUsers(progressPayload, project.Id, importModelsWithErrors, syncedUsersInCompany, companyUsers, projectUsers).ConfigureAwait(false);
				Log.Information($"{nameof(UserUploadService)}.{nameof(UploadProjectImportAsync)}: Number of errors:{importModelsWithErrors.Count}, Number of valid import vendor models:{importModels.Count}");
				_ReportUploadAnalytics(AnalyticsEvents.ImportsEvents.PROJECT_USER_UPLOAD, importModels.Count, importModels.Count - importModelsWithErrors.Count, importModelsWithErrors.Count);

				// Both project steps have finished by this point, so the count subtracts errors
				// from company sync, project adds and project updates together.
				return new SyncResult<ImportUserModel>(importModels.Count - importModelsWithErrors.Count, importModelsWithErrors);
			}
			catch (Exception ex)
			{
				Error(ex);
				return new SyncResult<ImportUserModel>(0, importModels);
			}
		}

		// Adds the Project Vendors for the Project (Veldalin API Call)
		private async Task _AddProjectVendorsAsync(long companyId, long projectId, IEnumerable<long> vendorIds)
		{
			// The try wraps the whole loop, so the first failing vendor stops the rest from being
			// added and the exception is only reported, not returned to the caller.
			try
			{
				foreach (var vendorId in vendorIds)
				{
					// Vendors are added one at a time in the order given.
					await _veldalinClient.Vendors.AddToProject(companyId, vendorId, projectId).ConfigureAwait(false);
				}
			}
			catch (Exception ex)
			{
				Error(ex);
			}
		}

		// Adds the Project User to the Project (Veldalin API Call)
		private async Task _AddProjectUserAsync(ProjectContactAddBody addBody, long userId, ImportUserModel model, IList<ImportUserModel> importModelsWithErrors, long projectId, ProgressPayload progressPayload, AsyncLock progressPayloadLock, int numberOfRetries = 0)
		{
			// Record the user to be created
			try
			{
				// Each add happens once per consumer item; retries below call this same method
				// recursively.
				await _veldalinClient.Users.AddCompanyUserToProject(userId, projectId, addBody).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Error(ex);
				// Before the limit is reached, the call is repeated with the retry count raised;
				// once the count equals _MAX_NUMBER_OF_RETRIES, the row is marked instead, so one
				// call makes at most that many plus one attempts.
				if (numberOfRetries >= _MAX_NUMBER_OF_RETRIES)
				{
					_MarkAsError(importModelsWithErrors, new UploadErrorMessage(nameof(ImportUserModel.Company), ResourceManager.GetString(nameof(UploadErrorMessageProblemAddingUserToProject))), model);
				}
				else
				{
					// The retry gets a null payload and lock, so it skips the progress step and
					// the outer call advances progress once for this row.
					await _AddProjectUserAsync(addBody, userId, model, importModelsWithErrors, projectId, null, null, ++numberOfRetries).ConfigureAwait(false);
				}
			}

			if (progressPayload is not null)
			{
				using (await progressPayloadLock.LockAsync())
				{
					await _dispatcher.InvokeAsync(() =>
					{
						// The increment is capped at the total; for example, with 9 of 10 done it
						// becomes 10, and at 10 of 10 it stays 10.
						progressPayload.CurrentProgress = Math.Min(progressPayload.CurrentProgress + 1, progressPayload.TotalProgress);
					});
				}
			}
		}

		// Adds the Project User to the Project
		private async Task _AddUsersToProject(ProgressPayload progressPayload, long projectId, IList<ImportUserModel> importModelsWithErrors, IEnumerable<ImportUserModel> syncedUsersInCompany, IList<CompanyUser> companyUsers, IList<ProjectUser> projectUsers)
		{
			// Rows whose email already appears among project users, ignoring case, are skipped
			// here and handled by _UpdateProjectUsers.
			var usersToAddToProject = syncedUsersInCompany
				.Where(userModel => !projectUsers.Any(projectUser => string.Equals(projectUser.EmailAddress, userModel.EmailAddress, StringComparison.OrdinalIgnoreCase)))
				.ToList();

			if (usersToAddToProject.Any())
			{
				var progressLock = new AsyncLock();
				var addToProjectQueue = new AsyncProducerConsumerQueue<(ProjectContactAddBody Body, long UserId, ImportUserModel ImportUserModel)>();
				var addToProjectTasks = addToProjectQueue.CreateConsumers(userSyncBodyAndUserId => _AddProjectUserAsync(userSyncBodyAndUserId.Body, userSyncBodyAndUserId.UserId, userSyncBodyAndUserId.ImportUserModel, importModelsWithErrors, projectId, progressPayload, progressLock), _NUMBER_OF_CONSUMERS);

				foreach (var model in usersToAddToProject)
				{
					// The project add needs the company user's ID, looked up by email in the list
					// fetched after the company sync.
					var contactId = _GetContactId(model.EmailAddress, companyUsers);
					if (contactId is null)
					{
						// A row whose email has no company user gets its message and joins the
						// error list directly, without being queued, so it never advances
						// progress.
						model.ErrorMessages.Add(new UploadErrorMessage("user", ResourceManager.GetString(nameof(UploadErrorMessageErrorAddingUserToProject))));
						// Consumers may already be adding to the same list, so this producer-side
						// add also takes the lock.
						lock (importModelsWithErrors)
						{
							importModelsWithErrors.Add(model);
						}
						continue;
					}

					// The body carries only the row's project permission template ID; the user ID
					// travels beside it in the tuple.
					var addBody = ConvertToProjectContactAddBody(model.ProjectPermissionTemplateId);
					await addToProjectQueue.EnqueueAsync((addBody, contactId.Value, model));
				}

				// Closing the queue after the last enqueue lets the consumers drain it and finish.
				addToProjectQueue.CompleteAdding();
				await Task.WhenAll(addToProjectTasks).ConfigureAwait(false);
			}
		}

		// Ensures the Project User Vendors Exist in the Project
		private async Task _EnsureProjectUserVendorsExistInProject(IEnumerable<ImportUserModel> importUserModels, long companyId, long projectId)
		{
			// Names are deduplicated ignoring case, so "Acme" and "ACME" lead to a single vendor.
			var importUserModelVendorNames = importUserModels
				.Where(userModel => !string.IsNullOrWhiteSpace(userModel.Company))
				.Select(userModel => userModel.Company)
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.ToList();

			// No named vendors means nothing to create or add, so no API call is made.
			if (!importUserModelVendorNames.Any())
			{
				return;
			}

			await _EnsureCompanyUserVendorIdsExist(importUserModelVendorNames, companyId).ConfigureAwait(false);
			// The vendor list is fetched after creation and filtered to this import's names,
			// ignoring case, to obtain the IDs to attach to the project.
			var listOfVendorIds = (await _veldalinClient.Vendors.ListAllAsync(companyId).ConfigureAwait(false))
				.Where(vendor => importUserModelVendorNames.Contains(vendor.Name, StringComparer.OrdinalIgnoreCase))
				.Select(vendor => vendor.Id)
				.ToList();

			// If none of the names ended up as company vendors, nothing is added to the project.
			if (!listOfVendorIds.Any())
			{
				return;
			}

			await _AddProjectVendorsAsync(companyId, projectId, listOfVendorIds).ConfigureAwait(false);
		}

		// Creates the company's vendors from a CSV through a Sync. Chunks the request to 25 vendors per Sync Request. Returns any errors that might have occurred.
		private async Task<List<VendorSyncError>> _CreateCompanyVendors(long companyId, IList<string> vendorsNamesToCreate)
		{
			var errors = new List<VendorSyncError>();
			try
			{
				// Each chunk is its own sync request; errors from every chunk are merged into one
				// list.
				foreach (var vendorNamesChunk in vendorsNamesToCreate.Chunk(_BATCH_SIZE))
				{
					var body = new CompanyVendorSyncBody()
					{
						Updates = vendorNamesChunk.Select(ConvertToCompanyVendorSyncBodyUpdate).ToArray(),
						CompanyId = companyId
					};

					// Errors reported in the response body are gathered, while a thrown exception
					// ends the remaining chunks and is only reported, leaving just the errors
					// collected so far.
					var response = (await _veldalinClient.Vendors.SyncCompanyVendorsAsync(body).ConfigureAwait(false)).ResponseObject;
					if (response.Errors.Length > 0)
					{
						errors.AddRange(response.Errors.ToList());
					}
				}
			}
			catch (Exception ex)
			{
				Error(ex);
			}

			return errors;
		}

		// Gets the contact's ID or null.
		private static long? _GetContactId(string contactEmail, IEnumerable<CompanyUser> listOfCompanyContacts)
		{
			// A blank email returns null without reporting, while an email with no matching
			// contact is reported through Error before returning null.
			if (string.IsNullOrWhiteSpace(contactEmail))
			{
				return null;
			}

			// The match ignores case, and the first contact with that email wins if several share
			// it.
			var contact = listOfCompanyContacts.FirstOrDefault(contact => string.Equals(contact.EmailAddress, contactEmail, StringComparison.OrdinalIgnoreCase));
			if (contact == null)
			{
				Error(new InvalidOperationException("Could not find a contact ID with that email address."));
				return null;
			}

			return contact.Id;
		}

		// Gets the Work Classification ID by a value that's either an ID or a Name. 
		private static long? _GetWorkClassificationId(IList<WorkClassification> listOfWorkClassifications, string workClassificationName, string workClassificationId = null)
		{
			try
			{
				// Prefer Work Classification ID if it's available, and we're able to parse it into a long.
				if (!string.IsNullOrWhiteSpace(workClassificationId))
				{
					return long.TryParse(workClassificationId, out var idResult)
						? idResult
						: throw new ArgumentException("Could not find a work classification ID.");
				}

				// If we do not have a Name, return null without attempting to lookup a work classification ID.
				if (string.IsNullOrWhiteSpace(workClassificationName))
				{
					return null;
				}

				// If there are no Work Classifications in the list of Work Classifications, then return null without attempting to lookup a work classification ID.
				if (!listOfWorkClassifications.Any())
				{
					return null;
				}

				// A name with no case-insensitive match throws so that the catch reports it and
				// returns null, the same as a bad ID.
				var workClassificationResult = listOfWorkClassifications.FirstOrDefault(workClassification => string.Equals(workClassification.Name, workClassificationName, StringComparison.OrdinalIgnoreCase))
					?? throw new ArgumentException("Could not find a Work Classification ID by Name.");

				return workClassificationResult.Id;
			}
			catch (Exception ex)
			{
				Error(ex);
				return null;
			}
		}

		// Gets the vendor id by a value that's either an ID or a Name.
		private static long? _GetVendorId(IList<VendorExtendedCompany> listOfCompanyVendors, string vendorName, string vendorId = null)
		{
			try
			{
				// Prefer vendor ID if it's available, and we're able to parse it into a long.
				if (!string.IsNullOrWhiteSpace(vendorId))
				{
					return long.TryParse(vendorId, out var idResult)
						? idResult
						: throw new ArgumentException("Could not find a vendor ID.");
				}

				// If we do not have a Name, return null without attempting to lookup a vendor id.
				if (string.IsNullOrWhiteSpace(vendorName))
				{
					return null;
				}

				// If there are no vendors in the list of company vendors, then return null without attempting to lookup a vendor id.
				if (!listOfCompanyVendors.Any())
				{
					return null;
				}

				// A missing name match throws so it is reported by the catch; callers see only a
				// null.
				var vendorResult = listOfCompanyVendors.FirstOrDefault(vendor => string.Equals(vendor.Name, vendorName, StringComparison.OrdinalIgnoreCase))
					?? throw new ArgumentException("Could not find a vendor ID by Name.");

				return vendorResult?.Id;
			}
			catch (Exception ex)
			{
				Error(ex);
				return null;
			}
		}

		// Ensures that the company's vendor IDs are up to date with the CSVs uploaded and are on Veldalin (Veldalin API Call)
		private async Task _EnsureCompanyUserVendorIdsExist(List<string> importVendorNames, long companyId, int numberOfRetries = 0)
		{
			// The loop replaces recursion: each pass creates the names still missing, and later
			// passes retry only the names that came back as errors.
			while (true)
			{
				if (!importVendorNames.Any())
				{
					return;
				}

				// Vendor names are fetched fresh each pass so that names created by an earlier
				// pass are not sent again.
				var veldalinVendorNames = (await _veldalinClient.Vendors.ListAllAsync(companyId).ConfigureAwait(false)).Select(vendor => vendor.Name);
				// Names already on the company are dropped with Except's default string equality,
				// which takes into account differences in letter case.
				var vendorNamesToCreate = importVendorNames.Except(veldalinVendorNames).Distinct().ToArray();
				if (!vendorNamesToCreate.Any())
				{
					return;
				}

				var errors = await _CreateCompanyVendors(companyId, vendorNamesToCreate).ConfigureAwait(false);
				if (!errors.Any())
				{
					return;
				}

				// Once the retry count reaches _MAX_NUMBER_OF_RETRIES, the remaining failures are
				// reported as one exception and the method returns normally, so callers continue
				// with whatever vendors exist.
				if (numberOfRetries >= _MAX_NUMBER_OF_RETRIES)
				{
					Error(new Exception($"Failed to create {errors.Count} vendors."));
					return;
				}

				// The next pass works only on the names the sync rejected, taken from the error
				// entries.
				importVendorNames = errors.Select(error => error.Name).ToList();
				numberOfRetries++;
			}
		}

		// Marks the importModels with the specified Error Message.
		private void _MarkAsError(CompanyUserSyncBody syncBody, IList<ImportUserModel> importUserModels, IList<ImportUserModel> importModelsWithErrors, UploadErrorMessage uploadErrorMessage)
		{
			// Marks every row in a batch with the same message, used when a whole sync request
			// fails.
			foreach (var batchModel in syncBody.Updates)
			{
				// First throws if no import row has the update's email, ignoring case.
				var modelToError = importUserModels.First(userModel => string.Equals(userModel.EmailAddress, batchModel.EmailAddress, StringComparison.OrdinalIgnoreCase));
				_MarkAsError(importModelsWithErrors, uploadErrorMessage, modelToError);
			}
		}

		// Uploads the Company User to Veldalin (Veldalin API Call)
		private async Task _UploadCompanyUserAsync(CompanyUserSyncBody syncBody, IList<ImportUserModel> importUserModels, IList<ImportUserModel> importModelsWithErrors, long companyId, ProgressPayload progressPayload, AsyncLock progressPayloadLock, int numberOfRetries = 0)
		{
			try
			{
				// One call syncs the whole batch; the response lists accepted users as entities
				// and rejected ones as errors, each keyed by email.
				var syncResponse = (await _veldalinClient.Users.SyncAsync(companyId, syncBody).ConfigureAwait(false)).ResponseObject;
				foreach (var userSuccess in syncResponse.Entities)
				{
					// Every import row with the echoed email is marked, ignoring case; an email
					// that matches no row marks none.
					foreach (var userModel in importUserModels.Where(userModel => string.Equals(userModel.EmailAddress, userSuccess.EmailAddress, StringComparison.OrdinalIgnoreCase)))
					{
						userModel.IsSuccessfulResponse = true;
					}
				}

				var errorMessages = new List<string>();
				if (syncResponse.Errors.Any())
				{
					foreach (var error in syncResponse.Errors)
					{
						// Only the first row with the error's email receives the messages; if no
						// row matches, the messages are still collected for logging.
						var modelToError = importUserModels.FirstOrDefault(userModel => string.Equals(userModel.EmailAddress, error.EmailAddress, StringComparison.OrdinalIgnoreCase));
						if (modelToError != null)
						{
							modelToError.IsSuccessfulResponse = false;
						}

						foreach (var errorMessage in error.Errors)
						{
							// Several messages for one field are joined; for example, key "email"
							// with "is invalid" and "is taken" becomes "is invalid | is taken".
							var errorResult = new UploadErrorMessage(errorMessage.Key, string.Join(" | ", errorMessage.Value));

							modelToError?.ErrorMessages.Add(errorResult);
							errorMessages.Add(errorResult?.DisplayMessage);
						}

						// Consumers run concurrently, so the membership check and the add happen
						// under one lock to keep each row in the list once.
						lock (importModelsWithErrors)
						{
							if (modelToError != null && !importModelsWithErrors.Contains(modelToError))
							{
								importModelsWithErrors.Add(modelToError);
							}
						}
					}
				}

				foreach (var update in syncBody.Updates)
				{
					// A row neither accepted nor already listed as an error is treated as failed,
					// so every update in the batch ends up counted one way or the other.
					var modelProviderSuccessOrError = importUserModels.FirstOrDefault(userModel => string.Equals(userModel.EmailAddress, update.EmailAddress, StringComparison.OrdinalIgnoreCase));
					lock (importModelsWithErrors)
					{
						if (modelProviderSuccessOrError != null && !modelProviderSuccessOrError.IsSuccessfulResponse && !importModelsWithErrors.Contains(modelProviderSuccessOrError))
						{
							Log.Information("UserUploadService._UploadCompanyUserAsync: server returned no entity and no error for an import record; treating as failure.");
							var errorMessage = new UploadErrorMessage("user", ResourceManager.GetString(nameof(UploadErrorMessageErrorFindingUser)));
							_MarkAsError(importModelsWithErrors, errorMessage, modelProviderSuccessOrError);
							errorMessages.Add(errorMessage.DisplayMessage);
						}
					}
				}

				// Throwing here sends the collected messages to the WebException handler below,
				// which only reports them; the rows were already marked above.
				if (errorMessages.Any())
				{
					throw new WebException(string.Join("; ", errorMessages));
				}
			}
			catch (WebException ex)
			{
				Error(ex);
			}
			catch (TaskCanceledException ex)
			{
				Error(ex);
				if (numberOfRetries >= _MAX_NUMBER_OF_RETRIES)
				{
					_MarkAsError(syncBody, importUserModels, importModelsWithErrors, new UploadErrorMessage("Timeout", ResourceManager.GetString(nameof(UploadErrorMessageTimeout))));
				}
				else
				{
					// The retry passes a null payload and lock, so progress for the batch is
					// advanced once by the outermost call.
					await _UploadCompanyUserAsync(syncBody, importUserModels, importModelsWithErrors, companyId, null, null, ++numberOfRetries).ConfigureAwait(false);
				}
			}
			catch (Exception ex)
			{
				Error(ex);
				// Any other failure marks the whole batch; a RestException's listed error
				// messages, joined with commas, replace the exception's own message when present.
				var exceptionMessage = ex.Message;
				if (ex is RestException restException)
				{
					if (restException.Errors.Any())
					{
						exceptionMessage = string.Join(", ", restException.Errors.Select(e => e.Message));
					}
				}

				_MarkAsError(syncBody, importUserModels, importModelsWithErrors, new UploadErrorMessage(string.Empty, exceptionMessage));
			}

			// Progress is advanced after every outcome, success or failure, so the bar reaches its
			// end even when batches fail.
			if (progressPayload is not null)
			{
				using (await progressPayloadLock.LockAsync())
				{
					await _dispatcher.InvokeAsync(() =>
					{
						progressPayload.CurrentProgress += Math.Min(syncBody.Updates.Length, progressPayload.TotalProgress);
					});
				}
			}
		}

		// Updates the project's users.
		private async Task _UpdateProjectUsers(ProgressPayload progressPayload, long projectId, IList<ImportUserModel> importModelsWithErrors, IEnumerable<ImportUserModel> syncedUsersInCompany, IList<CompanyUser> companyUsers, IList<ProjectUser> projectUsers)
		{
			// A row needs an update only when it has a non-blank default template, its email is on
			// the project ignoring case, and the current template name differs once spaces are
			// removed and case ignored; "Project Manager" against "projectmanager" counts as equal
			// and is skipped.
			var projectUsersToUpdate = syncedUsersInCompany
				.Where(userModel =>
					projectUsers.Any(projectUser =>
						!string.IsNullOrWhiteSpace(userModel.DefaultPermissionTemplate)
							&& string.Equals(projectUser.EmailAddress, userModel.EmailAddress, StringComparison.OrdinalIgnoreCase)
							&& !string.Equals(projectUser.PermissionTemplate?.Name?.Replace(" ", ""), userModel.DefaultPermissionTemplate.Replace(" ", ""), StringComparison.OrdinalIgnoreCase)))
				.ToList();

			if (projectUsersToUpdate.Any())
			{
				var progressLock = new AsyncLock();
				var updateProjectUserQueue = new AsyncProducerConsumerQueue<(PermissionTemplateAssignmentsBody Body, ImportUserModel ImportUserModel)>();
				var updateTasks = updateProjectUserQueue.CreateConsumers(bodyAndUserModel => _UpdateProjectUserAsync(bodyAndUserModel.Body, bodyAndUserModel.ImportUserModel, importModelsWithErrors, projectId, progressPayload, progressLock), _NUMBER_OF_CONSUMERS);

				foreach (var model in projectUsersToUpdate)
				{
					// The permission update needs the company user's ID; a row without a matching
					// company user is marked and skipped, not queued.
					var contactId = _GetContactId(model.EmailAddress, companyUsers);
					if (contactId is null)
					{
						model.ErrorMessages.Add(new UploadErrorMessage("user", ResourceManager.GetString(nameof(UploadErrorMessageErrorFindingUser))));
						lock (importModelsWithErrors)
						{
							importModelsWithErrors.Add(model);
						}
						continue;
					}

					// The row's ProjectPermissionTemplateId must have a value here, since Value is
					// read without a check.
					var updateBody = ConvertToPermissionTemplateUpdateBody(model.ProjectPermissionTemplateId.Value, contactId.Value);
					await updateProjectUserQueue.EnqueueAsync((updateBody, model)).ConfigureAwait(false);
				}

				updateProjectUserQueue.CompleteAdding();
				await Task.WhenAll(updateTasks).ConfigureAwait(false);
			}
		}

		// Updates the project user by ID (Veldalin API Call)
		private async Task _UpdateProjectUserAsync(PermissionTemplateAssignmentsBody body, ImportUserModel model, IList<ImportUserModel> importModelsWithErrors, long projectId, ProgressPayload progressPayload, AsyncLock progressPayloadLock, int numberOfRetries = 0)
		{
			// Record the user to be updated
			try
			{
				// A failure is retried recursively until the retry count reaches
				// _MAX_NUMBER_OF_RETRIES, then the row is marked as an update error.
				await _veldalinClient.PermissionTemplateAssignments.UpdateAsync(projectId, body).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Error(ex);
				if (numberOfRetries >= _MAX_NUMBER_OF_RETRIES)
				{
					_MarkAsError(importModelsWithErrors, new UploadErrorMessage(nameof(ImportUserModel.Company), ResourceManager.GetString(nameof(UploadErrorMessageProblemUpdatingUserInProject))), model);
				}
				else
				{
					// The retry passes no payload or lock, so only the outermost call advances
					// progress for this row.
					await _UpdateProjectUserAsync(body, model, importModelsWithErrors, projectId, null, null, ++numberOfRetries);
				}
			}

			if (progressPayload is not null)
			{
				using (await progressPayloadLock.LockAsync())
				{
					await _dispatcher.InvokeAsync(() =>
					{
						// The increment is capped at the total, as in _AddProjectUserAsync.
						progressPayload.CurrentProgress = Math.Min(progressPayload.CurrentProgress + 1, progressPayload.TotalProgress);
					});
				}
			}
		}
	}
}
