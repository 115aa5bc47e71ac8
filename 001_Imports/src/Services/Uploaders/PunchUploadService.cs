/*
 * Uploads imported punch items into a project. Location names are resolved to location ids first,
 * and any missing locations are validated and created through the location services. The remaining
 * valid models then go into a producer-consumer queue drained by several concurrent consumers.
 * Each consumer creates one punch item, attaches its comment, and advances the shared progress
 * under a lock. Failures from every stage collect in one shared error list, and the success count
 * is the input count minus that list's size.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Imports.Helpers;
using Imports.Models;
using Imports.Services.Validators;
using Imports.Utilities;
using Veldalin.Api;
using Veldalin.Api.Models;
using Veldalin.Api.Wrappers;
using Veldalin.Imports.Holders;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Serilog;
using Veldalin.Utilities.Analytics;

namespace Imports.Services.Uploaders
{
	/// <summary>
	/// Uses _veldalinClient, _dispatcher, _MarkAsError, _ReportUploadAnalytics and
	/// _NUMBER_OF_CONSUMERS, which come from the UploadService base.
	/// </summary>
	public class PunchUploadService : UploadService<ImportPunchModel>
	{
		/// <summary>
		/// Used only while resolving and creating locations before any punch item is sent.
		/// </summary>
		private readonly LocationUploadService _locationUploadService;
		private readonly LocationValidationService _locationValidationService;
		
		public PunchUploadService(
			LocationUploadService locationUploadService,
			LocationValidationService locationValidationService,
			IApplicationState applicationState, IToolService toolService, IVeldalinClient veldalinClient, IDispatcher dispatcher)
			: base(applicationState, toolService, veldalinClient, dispatcher)
		{
			_locationUploadService = locationUploadService;
			_locationValidationService = locationValidationService;
		}

		/// <summary>
		/// Null or empty input returns an empty result without calling the API. Otherwise location
		/// ids must be assigned before the queue is filled, because each create body copies
		/// LocationId when it is built.
		/// </summary>
		public async Task<SyncResult<ImportPunchModel>> UploadProjectImportAsync(IList<ImportPunchModel> importModels, Project project, ProgressPayload progressPayload = null)
		{
			if (importModels is null || !importModels.Any())
			{
				Log.Information($"{nameof(PunchUploadService)}.{nameof(UploadProjectImportAsync)}: there weren't any importPunchModels.");
				return new SyncResult<ImportPunchModel>();
			}

			var importModelsWithErrors = new List<ImportPunchModel>();
			try
			{
				await _EnsurePunchLocationsExist(project, importModels, importModelsWithErrors).ConfigureAwait(false);
				var producerConsumerQueue = new Nito.AsyncEx.AsyncProducerConsumerQueue<ImportPunchModel>(importModels.Where(model => model.IsValid));

				var progressLock = new Nito.AsyncEx.AsyncLock();
				var consumers = AsyncProducerConsumerQueueHelper.CreateConsumers(
					producerConsumerQueue,
					async importPunchModel => await _UploadPunchItemAsync(importPunchModel, importModelsWithErrors, project.Id, progressPayload, progressLock).ConfigureAwait(false),
					_NUMBER_OF_CONSUMERS);
				// Every item is already queued, so completing the queue here lets the consumers
				// stop once it is drained; without it the WhenAll below would keep waiting for
				// more items.
				producerConsumerQueue.CompleteAdding();
				await Task.WhenAll(consumers).ConfigureAwait(false);
				Log.Information($"{nameof(PunchUploadService)}.{nameof(UploadProjectImportAsync)}: Number of errors:{importModelsWithErrors.Count}, Number of valid import location models:{importModels.Count}");
				// With 10 models and 3 in the error list, analytics receives 10 total, 7 succeeded
				// and 3 failed.
				_ReportUploadAnalytics(AnalyticsEvents.ImportsEvents.PROJECT_PUNCH_ITEM_UPLOAD, importModels.Count, importModels.Count - importModelsWithErrors.Count, importModelsWithErrors.Count);

				return new SyncResult<ImportPunchModel>(importModels.Count - importModelsWithErrors.Count, importModelsWithErrors);
			}
			catch (Exception ex)
			{
				BugsnagHelper.Error(ex);
				// Any exception outside the per-item handlers reports zero successes and returns
				// every input model as an error, including items that may already have been
				// created.
				return new SyncResult<ImportPunchModel>(0, importModels);
			}
		}

		/// <summary>
		/// Runs only after a punch item was created, so model.Id holds the new id. A blank Comments
		/// value makes no request; a response without an id or an exception records the model as an
		/// error.
		/// </summary>
		private async Task _AddCommentsToPunchItemsAsync(long projectId, IList<ImportPunchModel> importModelsWithErrors, ImportPunchModel model)
		{
			try
			{
				if (model.Id is not null
				    && !string.IsNullOrWhiteSpace(model.Comments))
				{
					var punchItemCommentCreateBody = new PunchItemCommentCreateBody
					{
						Comment = new PunchItemCommentCreateBodyComment { Body = model.Comments }
					};
					var response = await _veldalinClient.PunchItems.CreatePunchItemCommentAsync(projectId, model.Id.Value, punchItemCommentCreateBody).ConfigureAwait(false);
					if (response.ResponseObject?.Id is null)
					{
						_MarkAsError(importModelsWithErrors, new UploadErrorMessage("Punch Item Comment", Properties.Resources.UploadErrorMessageProblemAttachingCommentsToPunch), model);
					}
				}
			}
			catch (Exception ex)
			{
				BugsnagHelper.Error(ex);
				_MarkAsError(importModelsWithErrors, new UploadErrorMessage("Punch", Properties.Resources.UploadErrorMessageExceptionAddingComments), model);
			}
		}

		/// <summary>
		/// Only models with a location name and no LocationId take part. Names are matched against
		/// the project's locations by the FullLocation of an ImportLocationModel, ignoring case.
		/// Unmatched names are validated and uploaded, and the project is then listed again so the
		/// newly created ids can be assigned.
		/// </summary>
		private async Task _EnsurePunchLocationsExist(Project project, IEnumerable<ImportPunchModel> models, IList<ImportPunchModel> importModelsWithErrors)
		{
			var modelsNeedingLocationId = models.Where(
				model => !string.IsNullOrWhiteSpace(model.Location)
				&& !model.LocationId.HasValue
			).ToList();
			if (!modelsNeedingLocationId.Any())
			{
				return;
			}

			// Maps errored location models back to every pending punch model whose trimmed
			// location gives the same FullLocation. It copies the location's messages onto each
			// such punch model and adds the model to the error list.
			void addLocationErrorsToPunchItems(IEnumerable<ImportLocationModel> erroredLocationModels)
			{
				foreach (var erroredLocationModel in erroredLocationModels)
				{
					foreach (var punchModel in modelsNeedingLocationId.Where(punchModel => string.Equals(new ImportLocationModel(punchModel.Location.Trim()).FullLocation, erroredLocationModel.FullLocation, StringComparison.OrdinalIgnoreCase)))
					{
						foreach (var errorMessage in erroredLocationModel.ErrorMessages)
						{
							punchModel?.ErrorMessages.Add(errorMessage);
						}

						importModelsWithErrors.Add(punchModel);
					}
				}
			}

			var locations = await _veldalinClient.Locations.ListAllAsync(project.Id).ConfigureAwait(false);
			var locationsHolder = new LocationImportsHolder(new List<ImportLocationModel>());
			foreach (var model in modelsNeedingLocationId)
			{
				var location = locations.FirstOrDefault(i => string.Equals(new ImportLocationModel(i.Name!).FullLocation, new ImportLocationModel(model.Location.Trim()).FullLocation, StringComparison.OrdinalIgnoreCase));
				if (location is null)
				{
					// Each unmatched punch model adds its own entry, so one new location can
					// appear many times here until the set below removes duplicates.
					var locationModel = new ImportLocationModel(model.Location);
					locationsHolder.Imports.Add(locationModel);
				}
				else
				{
					model.LocationId = location.Id;
				}
			}

			if (!locationsHolder.Imports.Any())
			{
				return;
			}

			await _locationValidationService.ValidateAsync(locationsHolder);

			// A punch item naming a location that fails validation takes its errors, as for a failed
			// upload below, and is not uploaded without it.
			addLocationErrorsToPunchItems(locationsHolder.Imports.Where(i => i.ErrorMessages.Any()));

			// LocationEqualityComparer collapses repeats, so a new location named by many punch
			// items is uploaded once. Entries that failed validation are left out.
			var distinctImports = new HashSet<ImportLocationModel>(new LocationEqualityComparer());
			foreach(var i in locationsHolder.Imports.Where(i => !i.ErrorMessages.Any()))
			{
				distinctImports.Add(i);
			}

			if (!distinctImports.Any())
			{
				return;
			}

			// The location upload gets its own progress payload counting only these locations,
			// separate from the punch item progress.
			var response = await _locationUploadService.UploadProjectImportAsync(distinctImports.ToList(), project, new ProgressPayload(0, distinctImports.Count), false);
			addLocationErrorsToPunchItems(response.Errors);

			// The list is rebuilt because the first pass already assigned ids to matched models;
			// only models waiting on newly created locations remain.
			modelsNeedingLocationId = models.Where(
				model => !string.IsNullOrWhiteSpace(model.Location)
				&& !model.LocationId.HasValue
			).ToList();
			if (!modelsNeedingLocationId.Any())
			{
				return;
			}

			// Models whose location still has no match after this listing keep a null LocationId.
			locations = await _veldalinClient.Locations.ListAllAsync(project.Id).ConfigureAwait(false);
			foreach (var model in modelsNeedingLocationId)
			{
				var location = locations.FirstOrDefault(i => string.Equals(new ImportLocationModel(i.Name!).FullLocation, new ImportLocationModel(model.Location.Trim()).FullLocation, StringComparison.OrdinalIgnoreCase));
				if (location is not null)
				{
					model.LocationId = location.Id;
				}
			}
		}

		private async Task _UploadPunchItemAsync(ImportPunchModel model, IList<ImportPunchModel> importModelsWithErrors, long projectId, ProgressPayload progressPayload, Nito.AsyncEx.AsyncLock progressPayloadLock)
		{
			try
			{
				var punchItemCreateBody = new PunchItemCreateBody
				{
					Name = model.ItemName,
					Description = model.Description,
					Position = model.PunchItemNumber,
					Priority = model.Priority,
					ScheduleImpact = model.ScheduleImpact,
					Reference = model.Reference,
					CostImpact = model.CostImpact,
					TradeId = model.TradeId,
					PunchItemTypeId = model.PunchItemTypeId,
					AssigneeIds = model.AssigneeIds?.ToArray(),
					PunchItemManagerId = model.PunchItemManagerId,
					FinalApproverId = model.FinalApproverId,
					LocationId = model.LocationId,
					CreatedById = model.CreatedById,
					CostCodeId = model.CostCodeId
				};

				// Non-integer text such as "12.50" fails int parsing, so the amount is left unset
				// and no error is raised. The same applies to the schedule days above.
				if (int.TryParse(model.ScheduleImpactDays, out int scheduleDays))
				{
					punchItemCreateBody.ScheduleImpactDays = scheduleDays;
				}

				if (int.TryParse(model.CostImpactAmount, out int costAmounts))
				{
					punchItemCreateBody.CostImpactAmount = costAmounts;
				}

				// The "d" pattern of en-US is the short date M/d/yyyy. A due date that parses is
				// sent as yyyy-MM-dd; any other text leaves DueDate unset.
				if (DateTime.TryParseExact(
					    model.DueDate,
					    "d",
					    CultureInfo.CreateSpecificCulture("en-US"),
					    DateTimeStyles.None,
					    out var dueDate
				    )
				   )
				{
					punchItemCreateBody.DueDate = dueDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
				}

				var response = await _veldalinClient.PunchItems.CreateFromImportAsync(projectId, punchItemCreateBody).ConfigureAwait(false);
				// A missing id in the response counts as a failed upload; on success the id is
				// stored for the comment request.
				if (response.ResponseObject?.Id is null)
				{
					_MarkAsError(importModelsWithErrors, new UploadErrorMessage("Punch Item", Properties.Resources.UploadErrorMessageWebError), model);
				}
				else
				{
					model.IsSuccessfulResponse = true;
					model.Id = response.ResponseObject.Id;
					await _AddCommentsToPunchItemsAsync(projectId, importModelsWithErrors, model).ConfigureAwait(false);
				}
			}
			catch (Exception ex)
			{
				BugsnagHelper.Error(ex);
				_MarkAsError(importModelsWithErrors, new UploadErrorMessage("Punch", Properties.Resources.UploadErrorMessageExceptionError), model);
			}

			// Progress advances once per item whether it succeeded or failed. The lock keeps
			// concurrent consumers from losing increments, and Math.Min keeps the value from
			// passing TotalProgress.
			if (progressPayload is not null)
			{
				using (await progressPayloadLock.LockAsync())
				{
					await _dispatcher.InvokeAsync(() => { progressPayload.CurrentProgress = Math.Min(progressPayload.CurrentProgress + 1, progressPayload.TotalProgress); });
				}
			}
		}
	}
}
