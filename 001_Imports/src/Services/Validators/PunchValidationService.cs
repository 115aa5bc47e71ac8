/*
 * Checks a batch of imported punch rows against data that already exists for the company and
 * project before import. ValidateAsync first scans every row to see which optional fields are
 * used. For each field kind in use it starts one list request, and all of these start before any
 * is awaited. It then turns each result into a list of tuples. Locations are resolved before the
 * general check: rows with a known location get its id, and unknown locations go through
 * LocationValidationService, which yields either errors or new-location warnings. All lookup lists
 * then go, under fixed keys, to Validator.Validate.
 */
using Veldalin.Api;
using Veldalin.Api.Models;
using Veldalin.Imports;
using Veldalin.Imports.Holders;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Imports.Services.Validators {
	public class PunchValidationService: ValidationService<PunchImportsHolder> {
		/// <summary>
		/// Validates locations the project does not have yet, handled as a separate
		/// LocationImportsHolder built in _ValidatePunchLocationsAsync.
		/// </summary>
		private readonly LocationValidationService _locationValidationService;

		public PunchValidationService(IApplicationState applicationState, IVeldalinClient veldalinClient, LocationValidationService locationValidationService) : base(applicationState, veldalinClient) {
			_locationValidationService = locationValidationService;
		}
		public override async Task ValidateAsync(PunchImportsHolder punchImportsHolder) {
			// With no rows there are no API calls and no validator run, so the holder gets no
			// messages at all.
			if (!punchImportsHolder.Imports.Any()) {
				return;
			}

			Task<IList<PunchUserPickerOptions>> listOfPunchUserPickerOptionsTask = null;

			Task<IList<Trade>> listOfTradesTask = null;

			Task<IList<Location>> listOfProjectLocationsTask = null;

			Task<IList<CostCode>> listOfProjectCostCodesTask = null;

			Task<IList<PunchItemType>> listOfPunchTypesTask = null;

			Task<IList<PunchItem>> listOfPunchItemsTask = null;

			bool hasTrades = false;
			bool hasLocations = false;
			bool hasCostCodes = false;
			bool hasPunchTypes = false;
			bool hasPunchNumbers = false;

			bool hasPunchItemManagers = false;
			bool hasAssignees = false;
			bool hasCreators = false;
			bool hasFinalApprovers = false;
			// Each flag flips on the first row with a non-blank value, and the false check stops
			// it from flipping again, so each list is requested at most once. For example, 500
			// rows that all name a trade cause a single Trades.ListAllAsync call.
			foreach (ImportPunchModel punch in punchImportsHolder.Imports) {
				if (!string.IsNullOrWhiteSpace(punch.PunchItemManager) && hasPunchItemManagers == false) {
					hasPunchItemManagers = true;
				}

				if (!string.IsNullOrWhiteSpace(punch.AssignedTo) && hasAssignees == false) {
					hasAssignees = true;
				}

				if (!string.IsNullOrWhiteSpace(punch.CreatedBy) && hasCreators == false) {
					hasCreators = true;
				}

				if (!string.IsNullOrWhiteSpace(punch.FinalApprover) && hasFinalApprovers == false) {
					hasFinalApprovers = true;
				}

				if (!string.IsNullOrWhiteSpace(punch.Trade) && hasTrades == false) {
					hasTrades = true;

					// Trades are listed by company id, while every other list below is listed by
					// project id.
					listOfTradesTask = _veldalinClient.Trades.ListAllAsync(_applicationState.Company.Id);
				}

				if (!string.IsNullOrWhiteSpace(punch.Location) && hasLocations == false) {
					hasLocations = true;

					listOfProjectLocationsTask = _veldalinClient.Locations.ListAllAsync(_applicationState.Project.Id);
				}

				if (!string.IsNullOrWhiteSpace(punch.CostCode) && hasCostCodes == false) {
					hasCostCodes = true;

					listOfProjectCostCodesTask = _veldalinClient.CostCodes.ListAllProjectCostCodesAsync(_applicationState.Project.Id);
				}

				if (!string.IsNullOrWhiteSpace(punch.PunchItemType) && hasPunchTypes == false) {
					hasPunchTypes = true;

					listOfPunchTypesTask = _veldalinClient.PunchItemTypes.ListAllAsync(_applicationState.Project.Id);
				}

				if (!string.IsNullOrWhiteSpace(punch.PunchItemNumber) && hasPunchNumbers == false) {
					hasPunchNumbers = true;

					listOfPunchItemsTask = _veldalinClient.PunchItems.ListAllAsync(_applicationState.Project.Id);
				}
			}

			// One picker-options request covers all four user roles, and it is only made if at
			// least one row names any user.
			if (hasPunchItemManagers || hasAssignees || hasCreators || hasFinalApprovers) {
				listOfPunchUserPickerOptionsTask = _veldalinClient.PunchItems.ListAllPickerOptionsAsync(_applicationState.Project.Id);
			}

			// Each list starts empty and stays empty when its field kind appears in no row, so the
			// validator always receives a list for every key.
			List<(string name, long id)> existingTrades = new List<(string name, long id)>();
			if (listOfTradesTask != null) {
				IList<Trade> trades = await listOfTradesTask.ConfigureAwait(false);
				// Trade names are trimmed before matching, in the same way as location, punch type
				// and punch item names below.
				existingTrades = trades.Select<Trade, (string name, long id)>(trade => (trade.Name.Trim(), trade.Id)).ToList();
			}

			List<(long id, string fullLocation, string name, long? parentId)> existingProjectLocations = new List<(long id, string fullLocation, string name, long? parentId)>();
			if (listOfProjectLocationsTask != null) {
				IList<Location> locations = await listOfProjectLocationsTask.ConfigureAwait(false);
				existingProjectLocations = locations.Select<Location, (long id, string fullLocation, string name, long? parentId)>(location => (location.Id, location.Name.Trim(), location.NodeName.Trim(), location.ParentId)).ToList();
			}

			List<(string code, string sortableCode, long id)> existingProjectCostCodes = new List<(string code, string sortableCode, long id)>();
			if (listOfProjectCostCodesTask != null) {
				IList<CostCode> costCodes = await listOfProjectCostCodesTask.ConfigureAwait(false);
				// Cost codes without an Id are dropped because the tuple needs a non-null id. Code
				// and SortableCode are passed on untrimmed.
				existingProjectCostCodes = costCodes.Where(code => code.Id.HasValue).Select<CostCode, (string code, string sortableCode, long id)>(code => (code.Code, code.SortableCode, code.Id.Value)).ToList();
			}

			List<(string name, long id)> punchItemTypes = new List<(string name, long id)>();
			if (listOfPunchTypesTask != null) {
				IList<PunchItemType> itemTypes = await listOfPunchTypesTask.ConfigureAwait(false);
				punchItemTypes = itemTypes.Select<PunchItemType, (string name, long id)>(itemType => (itemType.Name.Trim(), itemType.Id)).ToList();
			}

			List<(string name, int position)> punchItems = new List<(string name, int position)>();
			if (listOfPunchItemsTask != null) {
				IList<PunchItem> punchNumbers = await listOfPunchItemsTask.ConfigureAwait(false);
				// Each existing punch item is kept as its trimmed Name with its Position.
				punchItems = punchNumbers.Select<PunchItem, (string name, int position)>(item => (item.Name.Trim(), item.Position)).ToList();
			}

			List<(string username, long id)> potentialPunchItemAssignees = new List<(string username, long id)>();
			List<(string username, long id)> potentialPunchItemManagers = new List<(string username, long id)>();
			List<(string username, long id)> potentialFinalApprovers = new List<(string username, long id)>();
			List<(string username, long id)> potentialCreators = new List<(string username, long id)>();
			if (listOfPunchUserPickerOptionsTask != null) {
				IList<PunchUserPickerOptions> listPunchUserPickerOptions = await listOfPunchUserPickerOptionsTask.ConfigureAwait(false);
				List<PunchUserPickerOptions> punchUserPickerOptions = listPunchUserPickerOptions.ToList();

				// Project users are fetched only after the picker options arrive. Each user is
				// paired with the options entry whose Id equals the user's Id, or with null when
				// there is none.
				List<(PunchUserPickerOptions punchUserPickerOptions, ProjectUser projectUser)> userList = (await _veldalinClient.Users.ListAllProjectUsersAsync(_applicationState.Project.Id).ConfigureAwait(false)).Select(user => (punchUserPickerOptions.FirstOrDefault(options => options.Id == user.Id), user)).ToList();

				if (hasAssignees) {
					// For every role the tuple's username is the user's email address and its id
					// is the picker-options Id. Each role list is filled only when some row uses
					// that role.
					potentialPunchItemAssignees = userList.Where(item => item.punchUserPickerOptions.PotentialAssignee).Select(item => (item.projectUser.EmailAddress, item.punchUserPickerOptions.Id)).ToList();
				}

				if (hasFinalApprovers) {
					potentialFinalApprovers = userList.Where(item => item.punchUserPickerOptions.PotentialFinalApprover).Select(item => (item.projectUser.EmailAddress, item.punchUserPickerOptions.Id)).ToList();
				}

				if (hasPunchItemManagers) {
					potentialPunchItemManagers = userList.Where(item => item.punchUserPickerOptions.PotentialManager).Select(item => (item.projectUser.EmailAddress, item.punchUserPickerOptions.Id)).ToList();
				}

				if (hasCreators) {
					potentialCreators = userList.Where(item => item.punchUserPickerOptions.PotentialCreator).Select(item => (item.projectUser.EmailAddress, item.punchUserPickerOptions.Id)).ToList();
				}
			}
			
			// This runs before Validator.Validate, so LocationId values and any location errors or
			// warnings are already on the rows when the general check runs.
			await _ValidatePunchLocationsAsync(punchImportsHolder, existingProjectLocations).ConfigureAwait(false);

			// Each tuple list is cast element by element into a list of objects so that lists of
			// different tuple shapes fit one dictionary type. The keys come from
			// ListOfExistingFieldKeys.
			Dictionary<string, IList<object>> validatorKwargs = new Dictionary<string, IList<object>> {
				{ ListOfExistingFieldKeys.PUNCH_ITEM_TYPES, punchItemTypes.Cast<dynamic>().ToList() },
				{ ListOfExistingFieldKeys.TRADES, existingTrades.Cast<dynamic>().ToList() },
				{ ListOfExistingFieldKeys.POTENTIAL_PUNCH_ITEM_ASSIGNEES, potentialPunchItemAssignees.Cast<dynamic>().ToList() },
				{ ListOfExistingFieldKeys.POTENTIAL_PUNCH_ITEM_MANAGERS, potentialPunchItemManagers.Cast<dynamic>().ToList() },
				{ ListOfExistingFieldKeys.POTENTIAL_PUNCH_ITEM_FINAL_APPROVERS, potentialFinalApprovers.Cast<dynamic>().ToList() },
				{ ListOfExistingFieldKeys.POTENTIAL_PUNCH_ITEM_CREATORS, potentialCreators.Cast<dynamic>().ToList() },
				{ ListOfExistingFieldKeys.PROJECT_LOCATIONS, existingProjectLocations.Cast<dynamic>().ToList() },
				{ ListOfExistingFieldKeys.PROJECT_COST_CODES, existingProjectCostCodes.Cast<dynamic>().ToList() },
				{ ListOfExistingFieldKeys.PUNCH_ITEMS, punchItems.Cast<dynamic>().ToList() },
			};
			
			Validator.Validate(punchImportsHolder, validatorKwargs);
		}

		/// <summary>
		/// Resolves each row's location against the project's existing locations. A match sets
		/// LocationId. A non-match is validated as a new location, and the result comes back to the
		/// rows as either copied errors or new-location warnings.
		/// </summary>
		private async Task _ValidatePunchLocationsAsync(PunchImportsHolder punchImportsHolder, IList<(long id, string fullLocation, string name, long? parentId)> existingProjectLocations) {
			LocationImportsHolder newLocationsHolder = new LocationImportsHolder(new List<ImportLocationModel>());

			// Both sides are normalised through ImportLocationModel.FullLocation and compared
			// ignoring case. A miss returns the default tuple, whose name is null, and that null
			// name is the no-match test below.
			foreach (ImportPunchModel model in punchImportsHolder.Imports) {
				(long id, string fullLocation, string name, long? parentId) matchingLocation = existingProjectLocations.FirstOrDefault(i => !string.IsNullOrWhiteSpace(model.Location) && string.Equals(new ImportLocationModel(i.fullLocation).FullLocation, new ImportLocationModel(model.Location.Trim()).FullLocation, System.StringComparison.OrdinalIgnoreCase));

				// A row with a blank location matches nothing and is left untouched. Each row with
				// an unknown location adds its own entry, so several rows naming the same new
				// location add several entries.
				if (!string.IsNullOrWhiteSpace(model.Location) && matchingLocation.name == null) {
					ImportLocationModel newLocation = new ImportLocationModel(model.Location);
					
					newLocationsHolder.Imports.Add(newLocation);
				} else if (!string.IsNullOrWhiteSpace(model.Location) && matchingLocation.name != null) {
					model.LocationId = matchingLocation.id;
				}
			}

			// When every named location already exists, the location validator is never called.
			if (newLocationsHolder.Imports.Any() == false) {
				return;
			}

			// The location validator records its findings on the models in newLocationsHolder,
			// which the two loops below read back.
			await _locationValidationService.ValidateAsync(newLocationsHolder).ConfigureAwait(false);

			if (newLocationsHolder.ImportsWithErrors.Any()) {
				// Errors are mapped back to punch rows by comparing FullLocation, trimmed and
				// ignoring case, because the holder models keep no link to the rows they came
				// from.
				foreach (ImportLocationModel erroredLocationModel in newLocationsHolder.ImportsWithErrors) {
					// Errors go to every row with that location.
					foreach (ImportPunchModel matchingImport in punchImportsHolder.Imports.Where(punchModel => !string.IsNullOrWhiteSpace(punchModel.Location) && string.Equals(new ImportLocationModel(punchModel.Location.Trim()).FullLocation, erroredLocationModel.FullLocation.Trim(), System.StringComparison.OrdinalIgnoreCase))) {
						foreach (ErrorMessage errorMessage in erroredLocationModel.ErrorMessages) {
							matchingImport.ErrorMessages.Add(errorMessage);
						}
					}
				}
			}

			// Only new locations that passed validation lead to warnings, so no row gets both
			// errors and a warning for the same location.
			foreach (ImportLocationModel newLocation in newLocationsHolder.Imports.Where(i => !i.ErrorMessages.Any())) {
				// Every row with that location is warned once, also when its name comes in several
				// casings.
				foreach (ImportPunchModel matchingImport in punchImportsHolder.Imports.Where(punchModel => !string.IsNullOrWhiteSpace(punchModel.Location) && string.Equals(new ImportLocationModel(punchModel.Location.Trim()).FullLocation, newLocation.FullLocation.Trim(), System.StringComparison.OrdinalIgnoreCase)
					&& !punchModel.ErrorMessages.OfType<ResolvableWarning>().Any(em => string.Equals(em.Issue, newLocation.FullLocation, System.StringComparison.OrdinalIgnoreCase)))) {
					matchingImport.ErrorMessages.Add(new NewLocationWarningMessage(newLocation.FullLocation));

					// Every ancestor path that the project lacks gets its own warning unless the
					// row already has one for it. For a three-level path where only the top level
					// exists, the row is warned about the full path and about its parent path.
					foreach (ImportLocationModel ancestor in _CreateNewLocationAncestors(newLocation)) {
						if (existingProjectLocations.FirstOrDefault(i => string.Equals(new ImportLocationModel(i.fullLocation).FullLocation, ancestor.FullLocation, System.StringComparison.OrdinalIgnoreCase)).name == null && !matchingImport.ErrorMessages.Any(em => string.Equals(((ResolvableWarning)em).Issue, ancestor.FullLocation, System.StringComparison.OrdinalIgnoreCase))) {
							matchingImport.ErrorMessages.Add(new NewLocationWarningMessage(ancestor.FullLocation));
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks up from the new location through ParentFullLocation until that is blank. The list
		/// runs from the nearest parent to the top, and a top-level location yields an empty list.
		/// </summary>
		private static IEnumerable<ImportLocationModel> _CreateNewLocationAncestors(ImportLocationModel newLocation) {
			List<ImportLocationModel> ancestors = new List<ImportLocationModel>();

			string parentFullLocation = newLocation.ParentFullLocation;
			while (!string.IsNullOrWhiteSpace(parentFullLocation)) {
				// Each step builds a model from the parent path so that the next parent can be
				// read from that model's ParentFullLocation.
				ImportLocationModel ancestor = new ImportLocationModel(parentFullLocation);
				ancestors.Add(ancestor);

				parentFullLocation = ancestor.ParentFullLocation;
			}

			return ancestors;
		}
	}
}
