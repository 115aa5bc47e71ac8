/*
 * Turns a user-chosen import file into a typed holder for one import type. CreateImportsHolder
 * picks a per-type builder. Each builder first logs an analytics event, then picks an importer
 * from the file's extension, reads the file into a list of models and wraps that list in the
 * matching holder. A null path, or an extension with no importer, makes the builder return null
 * instead of throwing. Schedule imports also copy the source file to a temp file that travels with
 * the holder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Imports.Models;
using Veldalin.Imports;
using Veldalin.Imports.Holders;
using Veldalin.Imports.Models;
using Veldalin.Imports.Transporters;
using Veldalin.Utilities.Analytics;

namespace Imports.Helpers
{
	public static class ImportsHolderHelper
	{
		#region Public Methods

		/// <summary>
		/// Returns null, not an exception, when fileToImport is null or its extension has no
		/// importer, so callers must check the result. isProjectLevel only reaches Users, Vendors,
		/// CostCodes and both segment types, and importAction only reaches Users, Vendors and
		/// Schedule.
		/// </summary>
		public static IImportsHolder CreateImportsHolder(
			ImportType importType,
			string fileToImport,
			bool isProjectLevel,
			ImportConstants.ImportAction importAction)
		{	
			switch (importType)
			{
				case ImportType.Users:
					return _CreateUserImportsHolder(fileToImport, isProjectLevel, importAction);

				case ImportType.Vendors:
					return _CreateVendorImportsHolder(fileToImport, isProjectLevel, importAction);

				case ImportType.CostCodes:
					return _CreateCostCodeImportsHolder(fileToImport, isProjectLevel);

				case ImportType.CustomSegmentsTiered:
					return _CreateCustomSegmentTieredHolder(fileToImport, isProjectLevel);

				case ImportType.Locations:
					return _CreateLocationImportsHolder(fileToImport);

				case ImportType.Submittals:
					return _CreateSubmittalImportsHolder(fileToImport);

				case ImportType.Contacts:
					return _CreateContactImportsHolder(fileToImport);

				case ImportType.Schedule:
					return _CreateScheduleImportsHolder(fileToImport, importAction);

				case ImportType.Punch:
					return _CreatePunchImportsHolder(fileToImport);

				case ImportType.CustomSegmentsFlat:
					return _CreateCustomSegmentFlatHolder(fileToImport, isProjectLevel); 

				// Adding an ImportType needs a case here and in _ReportAnalytics; the latter also
				// throws for an unknown type, and it runs before the file is read.
				default:
					throw new ArgumentOutOfRangeException($"{nameof(importType)}");
			}
		}

		#endregion

		#region Private Methods

		private static CustomSegmentsFlatHolder _CreateCustomSegmentFlatHolder(string fileToImport, bool isProjectLevel)
		{
			// Analytics is reported before the null and importer checks, so an event is tracked
			// even when no holder is built.
			_ReportAnalytics(ImportType.CustomSegmentsFlat, isProjectLevel);

			if (fileToImport == null)
			{
				return null;
			}

			var importer = _GetImporter(fileToImport);
			if (importer == null)
			{
				return null;
			}

			IList<ImportSegmentItemFlatModel> models;
			// FileShare.ReadWrite lets the file open while another process still holds it open for
			// writing; the stream is closed as soon as Import returns, before the holder is built.
			using (var fileStream = new FileStream(fileToImport, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				models = importer.Import<ImportSegmentItemFlatModel>(fileStream);
			}

			return new CustomSegmentsFlatHolder(models, isProjectLevel);
		}

		private static CustomSegmentsTieredHolder _CreateCustomSegmentTieredHolder(string fileToImport, bool isProjectLevel)
		{
			_ReportAnalytics(ImportType.CustomSegmentsTiered, isProjectLevel);

			if (fileToImport == null)
			{
				return null;
			}

			var importer = _GetImporter(fileToImport);
			if (importer == null)
			{
				return null;
			}

			IList<ImportSegmentItemTieredModel> models;
			using (var fileStream = new FileStream(fileToImport, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				models = importer.Import<ImportSegmentItemTieredModel>(fileStream);
			}

			return new CustomSegmentsTieredHolder(models, isProjectLevel);
		}

		private static UserImportsHolder _CreateUserImportsHolder(
			string fileToImport,
			bool isProjectLevel,
			ImportConstants.ImportAction importAction)
		{
			_ReportAnalytics(ImportType.Users, isProjectLevel);

			if (fileToImport == null)
			{
				return null;
			}

			var importer = _GetImporter(fileToImport);
			if (importer == null)
			{
				return null;
			}

			IList<ImportUserModel> models;
			using (var fileStream = new FileStream(fileToImport, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				models = importer.Import<ImportUserModel>(fileStream);
			}

			// Each model is stamped with the import level after parsing, so the caller's level
			// overrides whatever parsing left in the property.
			foreach (var importUserModel in models)
			{
				importUserModel.IsProjectLevel = isProjectLevel;
			}

			return new UserImportsHolder(models, isProjectLevel, importAction);
		}

		private static VendorImportsHolder _CreateVendorImportsHolder(
			string fileToImport,
			bool isProjectLevel,
			ImportConstants.ImportAction importAction)
		{
			_ReportAnalytics(ImportType.Vendors, isProjectLevel);

			if (fileToImport == null)
			{
				return null;
			}

			var importer = _GetImporter(fileToImport);
			if (importer == null)
			{
				return null;
			}

			IList<ImportVendorModel> models;
			using (var fileStream = new FileStream(fileToImport, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				models = importer.Import<ImportVendorModel>(fileStream);
			}

			return new VendorImportsHolder(models, isProjectLevel, importAction);
		}

		private static CostCodeImportsHolder _CreateCostCodeImportsHolder(string fileToImport,
			bool isProjectLevel)
		{
			_ReportAnalytics(ImportType.CostCodes, isProjectLevel);

			if (fileToImport == null)
			{
				return null;
			}

			var importer = _GetImporter(fileToImport);
			if (importer == null)
			{
				return null;
			}

			IList<ImportCostCodeModel> models;
			using (var fileStream = new FileStream(fileToImport, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				models = importer.Import<ImportCostCodeModel>(fileStream);
			}

			// When the import has retugned some valid item, but an empty row
			// in the cells (an empty Description and an empty Code), filter it out.
			// With this code, ONLY non empty code and description will be imported
			var filteredModel = models.Where(model => (!string.IsNullOrWhiteSpace(model.Code) || !string.IsNullOrWhiteSpace(model.Description))).ToList();
			// A row stays if either Code or Description has non-whitespace text: Code "100" with
			// an empty Description is kept, while Code " " with Description "" is dropped.
			return new CostCodeImportsHolder(filteredModel, isProjectLevel);
		}

		private static LocationImportsHolder _CreateLocationImportsHolder(
			string fileToImport)
		{
			// Locations, Submittals, Contacts, Punch and Schedule always report with
			// isProjectLevel false, and their analytics events have no company or project variant
			// anyway.
			_ReportAnalytics(ImportType.Locations, false);

			if (fileToImport == null)
			{
				return null;
			}

			var importer = _GetImporter(fileToImport);
			if (importer == null)
			{
				return null;
			}

			IList<ImportLocationModel> models;
			using (var fileStream = new FileStream(fileToImport, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				models = importer.Import<ImportLocationModel>(fileStream);
			}

			return new LocationImportsHolder(models);
		}

		private static SubmittalImportsHolder _CreateSubmittalImportsHolder(
			string fileToImport)
		{
			_ReportAnalytics(ImportType.Submittals, false);

			if (fileToImport == null)
			{
				return null;
			}

			var importer = _GetImporter(fileToImport);
			if (importer == null)
			{
				return null;
			}

			IList<ImportSubmittalModel> models;
			using (var fileStream = new FileStream(fileToImport, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				models = importer.Import<ImportSubmittalModel>(fileStream);
			}

			return new SubmittalImportsHolder(models);
		}

		private static ContactImportsHolder _CreateContactImportsHolder(
			string fileToImport)
		{
			_ReportAnalytics(ImportType.Contacts, false);

			if (fileToImport == null)
			{
				return null;
			}

			var importer = _GetImporter(fileToImport);
			if (importer == null)
			{
				return null;
			}

			IList<ImportContactModel> models;
			using (var fileStream = new FileStream(fileToImport, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				models = importer.Import<ImportContactModel>(fileStream);
			}

			return new ContactImportsHolder(models);
		}

		private static PunchImportsHolder _CreatePunchImportsHolder(
			string fileToImport)
		{
			_ReportAnalytics(ImportType.Punch, false);

			if (fileToImport == null)
			{
				return null;
			}

			var importer = _GetImporter(fileToImport);
			if (importer == null)
			{
				return null;
			}

			IList<ImportPunchModel> models;
			using (var fileStream = new FileStream(fileToImport, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				models = importer.Import<ImportPunchModel>(fileStream);
			}

			return new PunchImportsHolder(models);
		}

		private static ScheduleImportsHolder _CreateScheduleImportsHolder(
			string fileToImport,
			ImportConstants.ImportAction importAction)
		{
			_ReportAnalytics(ImportType.Schedule, false);

			if (fileToImport == null)
			{
				return null;
			}

			var importer = _GetImporter(fileToImport);
			if (importer == null)
			{
				return null;
			}

			IList<ImportScheduleModel> models;
			// tempFile stays null if saving the copy fails; the holder is still built from the
			// parsed models.
			ScheduleTempFile? tempFile = null;
			using (var fileStream = new FileStream(fileToImport, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				models = importer.Import<ImportScheduleModel>(fileStream);
			}

			// The file is opened a second time so the copy starts from the beginning; the first
			// stream was already closed after Import read it.
			using (var fileStream = new FileStream(fileToImport, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				try
				{
					// Path.GetFileName keeps only the original name, e.g. C:\Jobs\plan.csv gives
					// plan.csv, which is paired with the temp copy's path.
					tempFile = new ScheduleTempFile(Path.GetFileName(fileToImport), _SaveImportFile(fileStream));
				}
				catch (Exception ex)
				{
					// A failed copy is reported to Bugsnag with Error severity and swallowed, so
					// the import continues without the temp file.
					BugsnagHelper.Error(ex);
				}
			}

			return new ScheduleImportsHolder(models, importAction, tempFile);
		}

		/// <summary>
		/// Picks one analytics event name per import type. CostCodes, both segment types, Users and
		/// Vendors choose a project or company event from isProjectLevel, and the rest have one
		/// fixed event.
		/// </summary>
		private static void _ReportAnalytics(ImportType importType, bool isProjectLevel)
		{
			string analyticsEventName;
			switch (importType)
			{
				case ImportType.CostCodes:
					analyticsEventName = isProjectLevel
						? AnalyticsEvents.ImportsEvents.PROJECT_COST_CODE_FILE_IMPORTED
						: AnalyticsEvents.ImportsEvents.COMPANY_COST_CODE_FILE_IMPORTED;
					break;

				case ImportType.CustomSegmentsFlat:
					analyticsEventName = isProjectLevel
						? AnalyticsEvents.ImportsEvents.PROJECT_CUSTOM_SEGMENT_FLAT_IMPORTED
						: AnalyticsEvents.ImportsEvents.COMPANY_CUSTOM_SEGMENT_FLAT_IMPORTED;
					break;

				case ImportType.CustomSegmentsTiered:
					analyticsEventName = isProjectLevel
						? AnalyticsEvents.ImportsEvents.PROJECT_CUSTOM_SEGMENT_TIERED_IMPORTED
						: AnalyticsEvents.ImportsEvents.COMPANY_CUSTOM_SEGMENT_TIERED_IMPORTED;
					break;

				case ImportType.Locations:
					analyticsEventName = AnalyticsEvents.ImportsEvents.PROJECT_LOCATION_FILE_IMPORTED;
					break;

				case ImportType.Contacts:
					analyticsEventName = AnalyticsEvents.ImportsEvents.CONTACT_FILE_IMPORTED;
					break;

				case ImportType.Punch:
					analyticsEventName = AnalyticsEvents.ImportsEvents.PUNCH_FILE_IMPORTED;
					break;

				case ImportType.Schedule:
					analyticsEventName = AnalyticsEvents.ImportsEvents.SCHEDULE_FILE_IMPORTED;
					break;

				case ImportType.Submittals:
					analyticsEventName = AnalyticsEvents.ImportsEvents.SUBMITTAL_FILE_IMPORTED;
					break;

				case ImportType.Users:
					analyticsEventName = isProjectLevel
						? AnalyticsEvents.ImportsEvents.PROJECT_USER_FILE_IMPORTED
						: AnalyticsEvents.ImportsEvents.COMPANY_USER_FILE_IMPORTED;
					break;

				case ImportType.Vendors:
					analyticsEventName = isProjectLevel
						? AnalyticsEvents.ImportsEvents.PROJECT_VENDOR_FILE_IMPORTED
						: AnalyticsEvents.ImportsEvents.COMPANY_VENDOR_FILE_IMPORTED;
					break;

				default:
					// Throws for any ImportType without a case here, which aborts the builder
					// before the file is opened.
					throw new ArgumentOutOfRangeException($"{nameof(importType)}");
			}

			AnalyticsClient.Current.TrackEventAsync(analyticsEventName);
		}

		private static ICanImport _GetImporter(string file)
		{
			// Path.GetExtension keeps the dot and ToLower folds case, so Jobs.CSV and jobs.csv
			// both give .csv. The ?. only matters for a null path, which callers rule out first.
			// FirstOrDefault yields null when nothing matches, and callers turn that into a null
			// holder.
			var extension = Path.GetExtension(file)?.ToLower();
			// The lowercased extension, including the dot, must equal the one in the importer's
			// Extension pattern ("*.csv"). A file with no extension gives "", which matches none.
			return Transporters.Importers.FirstOrDefault(x => Path.GetExtension(x.Extension) == extension);
		}

		private static string _SaveImportFile(FileStream fileStream)
		{
			// Path.GetTempFileName creates an empty, uniquely named file and returns its path;
			// File.OpenWrite then writes into it from the start.
			var tempFilePath = Path.GetTempFileName();
			using (var newStream = File.OpenWrite(tempFilePath))
			{
				// CopyTo copies from the stream's current position to its end, which is why the
				// caller passes a freshly opened stream.
				fileStream.CopyTo(newStream);
				// Returning inside the using still disposes newStream, so the copy is flushed and
				// closed before the path is used; nothing here deletes the temp file.
				return tempFilePath;
			}
		}
		#endregion
	}
}
