/*
 * Validates a batch of imported location records in stages. First each record is checked for a
 * missing location and for gaps among its division columns, and records sharing a full location
 * are reduced to one. Next, records are matched against the existing project locations to pick up
 * server and parent ids. Finally, errors spread from invalid records down to their descendants.
 * Parents found neither in the batch nor among existing locations are created as implicit records
 * in a shared list and appended to Imports after the matching loop, so the final pass links them
 * too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Holders
{
	public class LocationImportsHolder : ImportsHolder<ImportLocationModel>
	{
		/// <summary>
		/// Parents created by _VerifyAncestry that the batch did not contain; appended to Imports
		/// only after the matching loop ends, so that loop never enumerates a list it is changing.
		/// </summary>
		private readonly IList<ImportLocationModel> _implicitImportModels = new List<ImportLocationModel>();
		
		public LocationImportsHolder(IList<ImportLocationModel> imports)
			: base(imports, implicitAddEnabled: true, importAction: ImportConstants.ImportAction.Add) { }

		public override void ValidateRecordsInternally()
		{
			foreach (ImportLocationModel locationModel in Imports)
			{
				if (string.IsNullOrWhiteSpace(locationModel.Location))
				{
					locationModel.ErrorMessages.Add(new ErrorMessage(
						"Location",
						ErrorType.Error,
						Resources.ErrorMessageNoLocationFound));
					// A record with no location skips the format check and carries just this one
					// error.
					continue;
				}

				_ValidateFormat(locationModel);
			}
		}

		public override void ValidateRecordsAgainstEachOther()
		{
			// Keeps the first record of each FullLocation group; grouping uses default,
			// case-sensitive string equality, so entries differing only in case survive even
			// though later matching ignores case.
			var importsWithDuplicatesRemoved = Imports
				.GroupBy(locationModel => locationModel.FullLocation)
				.Select(duplicates => duplicates.First())
				.ToList();

			Imports = importsWithDuplicatesRemoved;
		}

		public override void ValidateAgainstExisting(
			Dictionary<string, IList<object>> comparisonListsDictionary)
		{
			// Entries must be tuples of id, full location, name and parent id; Cast throws if any
			// entry has another type.
			var listOfExistingLocations = comparisonListsDictionary[ListOfExistingFieldKeys.PROJECT_LOCATIONS]
				.Cast<(long Id, string FullLocation, string Name, long? ParentId)>()
				.ToList();

			foreach (ImportLocationModel locationModel in Imports)
			{
				// Records that already failed earlier checks are neither matched nor given
				// implicit parents.
				bool noPreValidationError = !locationModel.ErrorMessages.Any();
				if (!noPreValidationError)
				{
					continue;
				}

				var fullLocation = locationModel.FullLocation.Trim();

				var existingLocationMatchingFullLocation = listOfExistingLocations
					.FirstOrDefault(item => string.Equals(
						item.FullLocation,
						fullLocation,
						StringComparison.OrdinalIgnoreCase));

				// When nothing matches, FirstOrDefault returns the default tuple, whose null
				// FullLocation marks the miss.
				bool existingLocationFound = existingLocationMatchingFullLocation.FullLocation != null;
				if (existingLocationFound)
				{
					locationModel.ServerId = existingLocationMatchingFullLocation.Id;
				}

				_VerifyAncestry(locationModel, listOfExistingLocations);
			}

			foreach (ImportLocationModel implicitModel in _implicitImportModels)
			{
				Imports.Add(implicitModel);
			}
		}

		private void _VerifyAncestry(
			ImportLocationModel currentLocation,
			IList<(long Id, string FullLocation, string Name, long? ParentId)> listOfExistingLocations)
		{
			// Stops when the parent is already known, or at top level where the full location is
			// just the record's own location.
			if (currentLocation.ParentId.HasValue ||
				currentLocation.FullLocation == currentLocation.Location)
			{
				return;
			}

			string parentFullLocation = currentLocation.ParentFullLocation;

			var existingParentLocation = listOfExistingLocations
				.FirstOrDefault(existingLocation => string.Equals(
					existingLocation.FullLocation,
					parentFullLocation,
					StringComparison.OrdinalIgnoreCase));

			bool locationParentWasFoundInExistingLocations = existingParentLocation.FullLocation != null;
			if (locationParentWasFoundInExistingLocations)
			{
				currentLocation.ParentId = existingParentLocation.Id;
			}
			
			bool parentExistsInExistingLocations = listOfExistingLocations
				.Any(existingLocation => string.Equals(
					existingLocation.FullLocation,
					parentFullLocation,
					StringComparison.OrdinalIgnoreCase));
			
			bool parentIsInCurrentImportSet = Imports
				.Any(importModel => string.Equals(
					importModel.FullLocation,
					parentFullLocation,
					StringComparison.OrdinalIgnoreCase));
			
			bool parentIsInImplicitLocationImports = _implicitImportModels
				.Any(implicitImportModel => string.Equals(
					implicitImportModel.FullLocation,
					parentFullLocation,
					StringComparison.OrdinalIgnoreCase));

			// A new implicit parent is checked in turn, so missing ancestors are created one level
			// per recursion until one exists or top level is reached.
			bool topLevelLocationIsUnconnected = !parentExistsInExistingLocations &&
				!parentIsInCurrentImportSet &&
				!parentIsInImplicitLocationImports;
			if (topLevelLocationIsUnconnected)
			{
				var unconnectedParentModel = new ImportLocationModel(parentFullLocation);
				_implicitImportModels.Add(unconnectedParentModel);
				_VerifyAncestry(unconnectedParentModel, listOfExistingLocations);
			}
		}

		public override void FinalValidations()
		{
			_AssignChildren();
			
			foreach (ImportLocationModel locationModel in Imports)
			{
				if (locationModel.IsValid)
				{
					continue;
				}
				
				// Only descendants are marked; the invalid record keeps its own errors.
				locationModel.Children.ForEach(_MarkSelfAndChildrenErrored);
			}
		}

		private static void _ValidateFormat(ImportLocationModel locationModel)
		{
			// The list scans Division6 down to Division1; a blank after any filled value is an
			// error. Example: Division3 and Division1 filled, Division2 blank gives 6, 5, 4
			// skipped, 3 sets the flag, 2 raises the error.
			bool topLevelLocationWasSet = false;

			var locationValuesHeirarchy = new List<string> {
				locationModel.Division6,
				locationModel.Division5,
				locationModel.Division4,
				locationModel.Division3,
				locationModel.Division2,
				locationModel.Division1
			};

			foreach (string locationValue in locationValuesHeirarchy)
			{
				bool foundLocationValue = !string.IsNullOrWhiteSpace(locationValue);
				if (foundLocationValue)
				{
					topLevelLocationWasSet = true;
					continue;
				}

				if (!topLevelLocationWasSet)
				{
					continue;
				}

				locationModel.ErrorMessages.Add(new ErrorMessage(
					"Location",
					ErrorType.Error,
					Resources.ErrorMessagesMustBeFilledFullyFromLeft));
				break;
			}
		}

		private void _AssignChildren()
		{
			foreach (ImportLocationModel model in Imports)
			{
				// Compares every record with every other, so the cost grows with the square of the
				// batch size.
				model.Children = Imports
					.Where(locationModel => string.Equals(
						locationModel.ParentFullLocation,
						model.FullLocation,
						StringComparison.OrdinalIgnoreCase))
					.ToList();
			}
		}

		private void _MarkSelfAndChildrenErrored(ImportLocationModel model)
		{
			// Avoids adding the error twice and ends recursion at a node already marked.
			bool invalidParentError = model.ErrorMessages
				.Any(errorMessage => errorMessage is InvalidParentErrorMessage);
			if (invalidParentError)
			{
				return;
			}

			model.ErrorMessages.Add(new InvalidParentErrorMessage(
				"Parent Invalid",
				Resources.ErrorMessageParentLocationInvalid));

			foreach (ImportLocationModel child in model.Children)
			{
				_MarkSelfAndChildrenErrored(child);
			}
		}
	}
}
