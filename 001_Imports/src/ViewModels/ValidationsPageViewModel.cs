/*
 * Runs a post-validation page that walks imported records through numbered steps. Those steps are
 * resolving deduplicated resolvable warnings one at a time, exporting warning records, exporting
 * error records, and then navigating on to the upload page. On arrival, OnNavigatedTo resets
 * StepNumber to 0, takes the NavigationParameter, builds the warning queue and calls
 * _GoToNextStep, which skips any step with nothing to show. The approve and reject commands pop
 * the head of the queue, and approval also strips that message from the imports; once the queue
 * empties, the step advances. The export command writes a typed file for the current step, reports
 * an analytics event and advances. Several read-only properties are derived from NavigationParam
 * and StepNumber, so their setters raise change notifications for them explicitly.
 */
using Imports.Helpers;
using Imports.Models;
using Imports.Properties;
using Imports.Utilities;
using Prism.Commands;
using Prism.Regions;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Utilities.Analytics;
using Veldalin.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Imports.Services;

namespace Imports.ViewModels
{
    /// <summary>
    /// State lives in StepNumber and in the queue WarningTypesToResolve, whose head is the warning
    /// on screen. StepNumber is 0 before arrival, 1 while resolving warnings, 2 for the warning
    /// export and 3 for the error export; 4 or more means the upload page has been navigated to.
    /// </summary>
    public class ValidationsPageViewModel : ViewModelBase
    {
        #region Fields

        private readonly IApplicationState _applicationState;
        private readonly INavigationService _navigationService;
        private NavigationParameter _navigationParam;
        /// <summary>
        /// Starts as an empty list rather than null, so the Any() checks in _GoToNextStep and
        /// _GetCurrentWarningToResolveFields work before navigation assigns a real queue.
        /// </summary>
        private IList<ResolvableWarning> _warningTypesToResolve = new List<ResolvableWarning>();
        /// <summary>
        /// Issue strings for the head of the warning queue; stays null until the queue is first
        /// assigned, then is recomputed on every replacement.
        /// </summary>
        private IList<string> _currentWarningsToResolve;
        private int _stepNumber;

        #endregion

        #region Constructor

        public ValidationsPageViewModel(IApplicationState applicationState, INavigationService navigationService)
        {
            _applicationState = applicationState;
            _navigationService = navigationService;

            // Both resolve commands share one handler; the flag decides only whether the head
            // warning's message is stripped from the imports before the queue moves on.
            ApproveResolveItemCommand = new DelegateCommand(() => _ResolveItem(true));
            RejectResolveItemCommand = new DelegateCommand(() => _ResolveItem(false));
            ExportCommand = new DelegateCommand(_ExportAsync);
            BackCommand = new DelegateCommand(_Back);
        }

        #endregion

        #region Commands

        public ICommand ApproveResolveItemCommand { get; }

        public ICommand RejectResolveItemCommand { get; }

        public ICommand ExportCommand { get; }

        public ICommand BackCommand { get; }

        #endregion

        #region Properties

        public NavigationParameter NavigationParam
        {
            get => _navigationParam;
            private set
            {
                // Returns early for an equal value, so re-sending the same parameter raises no
                // notifications.
                if (_navigationParam == value) return;
                _navigationParam = value;
                // Title, type, action and help link are computed from the parameter and have no
                // backing fields, so they must be announced here or bound text stays stale.
                RaisePropertyChanged(nameof(ImportType));
                RaisePropertyChanged(nameof(ImportAction));
                RaisePropertyChanged(nameof(ImportTitle));
                RaisePropertyChanged(nameof(HelpPageLink));
                RaisePropertyChanged(nameof(NavigationParam));
            }
        }

        /// <summary>
        /// Empty before any parameter arrives; otherwise the link is picked by import type.
        /// </summary>
        public string HelpPageLink => NavigationParam == null ? string.Empty :
            SupportLinkHelper.GetSupportLinkForValidationPage(NavigationParam.ImportType);

        public IList<ResolvableWarning> WarningTypesToResolve
        {
            get => _warningTypesToResolve;
            set
            {
                // SetProperty reports false when the value is unchanged. That is why callers
                // assign a new list, such as Skip(1).ToList(), instead of editing the old one;
                // otherwise the issue list and instruction would not refresh.
                if (!SetProperty(ref _warningTypesToResolve, value)) return;
                CurrentWarningsToResolve = _GetCurrentWarningToResolveFields();
                RaisePropertyChanged(nameof(TranslatedWarningToResolveInstruction));
            }
        }

        public IList<string> CurrentWarningsToResolve
        {
            get => _currentWarningsToResolve;
            private set => SetProperty(ref _currentWarningsToResolve, value);
        }

        public int StepNumber
        {
            get => _stepNumber;
            set
            {
                // Export title, button text and grid rows all depend on the step, so each change
                // re-announces them.
                if (!SetProperty(ref _stepNumber, value)) return;
                RaisePropertyChanged(nameof(ExportTitle));
                RaisePropertyChanged(nameof(ExportButtonText));
                RaisePropertyChanged(nameof(ExportGridItemSource));
            }
        }

        public string ImportType => ResourceStringHelper.GetString(NavigationParam?.ImportType.ToString());

        public string ImportAction => ResourceStringHelper.GetString(NavigationParam?.ImportAction.ToString());

        public string ImportTitle => string.Format(Resources.ActionTitle,
            ImportAction, ImportType);

        public string ExportTitle
        {
            get
            {
                // Any step other than 2 shows error records out of the total; step 2 shows warning
                // records out of the total. A missing parameter or holder makes the counts null,
                // which string.Format prints as empty.
                if (StepNumber != 2) return string.Format(Resources.CannotExport,
                    NavigationParam?.ImportsHolder?.ImportsWithErrors.Count,
                    NavigationParam?.ImportsHolder?.ImportsCollection.Count);

                return string.Format(Resources.ChoseNotToExport,
                    NavigationParam?.ImportsHolder?.ImportsWithWarnings.Count,
                    NavigationParam?.ImportsHolder?.ImportsCollection.Count);
            }
        }

        /// <summary>
        /// An empty queue yields an empty string; otherwise the head warning's instruction key is
        /// looked up and localized.
        /// </summary>
        public string TranslatedWarningToResolveInstruction => WarningTypesToResolve?.Any() == false
            ? string.Empty
            : ResourceStringHelper.GetString(WarningTypesToResolve?.First().DisplayInstructionalMessage);

        public string ExportButtonText
        {
            get
            {
                if (StepNumber != 2) return Resources.ExportErrors;
                return Resources.ExportWarnings;
            }
        }

        public object ExportGridItemSource
        {
            get
            {
                // Step 2 lists records with warnings and step 3 records with errors; at any other
                // step the grid source is null.
                IList<BaseImportModel> exportImports = null;
                if(StepNumber == 2)
                    exportImports = NavigationParam?.ImportsHolder.ImportsWithWarnings;
                else if(StepNumber == 3)
                    exportImports = NavigationParam?.ImportsHolder.ImportsWithErrors;

                if(exportImports == null)
                    return exportImports;

                // The rows are rebuilt as a list of the import's concrete model type rather than
                // BaseImportModel. Cast throws if an element is of another type, and an import
                // type not listed returns null.
                switch (NavigationParam.ImportType)
                {
                    case Models.ImportType.Users:
                        return exportImports.Cast<ImportUserModel>().ToList();
                    case Models.ImportType.Vendors:
                        return exportImports.Cast<ImportVendorModel>().ToList();
                    case Models.ImportType.CostCodes:
                        return exportImports.Cast<ImportCostCodeModel>().ToList();
                    case Models.ImportType.CustomSegmentsFlat:
                        return exportImports.Cast<ImportSegmentItemFlatModel>().ToList();
                    case Models.ImportType.CustomSegmentsTiered:
                        return exportImports.Cast<ImportSegmentItemTieredModel>().ToList();
                    case Models.ImportType.Locations:
                        return exportImports.Cast<ImportLocationModel>().ToList();
                    case Models.ImportType.Schedule:
                        return exportImports.Cast<ImportScheduleModel>().ToList();
                    case Models.ImportType.Submittals:
                        return exportImports.Cast<ImportSubmittalModel>().ToList();
                    case Models.ImportType.Contacts:
                        return exportImports.Cast<ImportContactModel>().ToList();
                    case Models.ImportType.Punch:
                        return exportImports.Cast<ImportPunchModel>().ToList();
                    default:
                        return null;
                }
            }
        }

        #endregion

        #region Override Methods

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // Reset before _GoToNextStep, so every visit starts at 0 and moves to the first step
            // with something to show, even if the page was last left at a later step.
            StepNumber = 0;

            // Reads the value passed under the key "NavigationParam". When that key is absent,
            // FirstOrDefault yields a default pair whose Value is null, and the previous
            // NavigationParam is kept.
            var param = (NavigationParameter)navigationContext.Parameters
                .FirstOrDefault(kvp => kvp.Key == nameof(NavigationParam)).Value;
            if (param != null)
                NavigationParam = param;

            // Order matters: the queue must exist before _GoToNextStep checks it to decide whether
            // step 1 is skipped.
            _AssignResolvableWarnings();
            _UpdateUiProperties();
            _GoToNextStep();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Collects the Issue of every message, across all imports, whose Message text equals the
        /// head warning's, then sorts them. Example: issues B, A, B give A, B after Distinct. When
        /// the head is an OverwriteCompanyInfoByIdWarningMessage, duplicates are kept and the
        /// result is A, B, B.
        /// </summary>
        private IList<string> _GetCurrentWarningToResolveFields()
        {
            if (!WarningTypesToResolve.Any())
                return new List<string>();

            var currentWarningToResolve = WarningTypesToResolve.First();
            var suggestions = from model in NavigationParam.ImportsHolder.ImportsCollection
                              from message in model.ErrorMessages
                              where message.Message == currentWarningToResolve.Message
                              select ((ResolvableWarning)message).Issue;
            if (currentWarningToResolve is OverwriteCompanyInfoByIdWarningMessage)
                return suggestions.OrderBy(val => val).ToList();

            return suggestions.Distinct().OrderBy(val => val).ToList();
        }

        /// <summary>
        /// Builds the queue only from imports that carry no Error-type message and at least one
        /// ResolvableWarning. It keeps the first warning seen for each distinct Message text.
        /// Example: imports holding X, Y and X, Z give the queue X, Y, Z, while an import holding X
        /// plus an error contributes nothing.
        /// </summary>
        private void _AssignResolvableWarnings()
        {
            var resolvableWarnings =
                from import in NavigationParam.ImportsHolder.ImportsCollection
                where import.ErrorMessages.All(message => message.ErrorType != ErrorType.Error)
                    && import.ErrorMessages.Any(message => message is ResolvableWarning)
                from resolvableWarning in import.ErrorMessages.OfType<ResolvableWarning>()
                select resolvableWarning;

            var uniqueWarnings = new HashSet<string>();
            var unduplicatedWarnings = new List<ResolvableWarning>();

            foreach (var warning in resolvableWarnings)
            {
                // HashSet.Add returns false for a Message already seen, so later duplicates are
                // dropped and first-seen order is kept.
                if (uniqueWarnings.Add(warning.Message))
                {
                    unduplicatedWarnings.Add(warning);
                }
            }

            // Assigning through the property recomputes CurrentWarningsToResolve for the new head.
            WarningTypesToResolve = unduplicatedWarnings;
        }

        /// <summary>
        /// Approve (true) or reject (false) the head warning, then drop it from the queue; when the
        /// queue empties, the step moves on.
        /// </summary>
        private void _ResolveItem(bool response)
        {
            if (response)
            {
                // With an empty queue an approval does nothing, not even a step change.
                var currentWarningToResolve = WarningTypesToResolve.FirstOrDefault();
                if (currentWarningToResolve == null)
                    return;

                // Matching is by Message text over every import, so approving removes that message
                // from all records. This includes records with errors, whose warnings were never
                // queued.
                var unresolvedImports = NavigationParam.ImportsHolder.ImportsCollection
                    .Where(import =>
                        import.ErrorMessages.Any(message => message.Message == currentWarningToResolve.Message));

                foreach (var unresolved in unresolvedImports)
                    unresolved.ErrorMessages.RemoveWhere(message => message.Message == currentWarningToResolve.Message);
            }

            // A new list is assigned so the setter fires. A rejection leaves the imports' messages
            // untouched and only shortens the queue. A rejection on an empty queue produces
            // another empty list and so advances the step.
            WarningTypesToResolve = WarningTypesToResolve.Skip(1).ToList();

            if (!WarningTypesToResolve.Any())
                _GoToNextStep();

            // Refreshes the head's issue list and instruction bindings after the queue changed.
            _UpdateUiProperties();
        }

        /// <summary>
        /// Exports for the current step and then advances regardless; at a step other than 2 or 3
        /// it only advances. Being async void, the command returns to its caller before the export
        /// finishes.
        /// </summary>
        private async void _ExportAsync()
        {
            if (StepNumber == 2) await _ExportWarningsAsync();
            else if (StepNumber == 3) await _ExportErrorsAsync();

            _GoToNextStep();
        }

        private void _Back()
        {
            // The loaded imports are dropped from the shared parameter before it is handed back to
            // the template page.
            NavigationParam.ImportsHolder = null;
            _navigationService.Navigate("SelectTemplatePage", NavigationParam);
        }

        /// <summary>
        /// Moves one step past StepNumber and keeps skipping steps with nothing to show. Example:
        /// start at 0 with an empty queue, no warning records and some error records. Step 1
        /// becomes 2, step 2 becomes 3, and the page stops at step 3.
        /// </summary>
        private void _GoToNextStep()
        {
            var proposedStep = StepNumber;

            // Pre-increment: the comparison sees the step after adding one.
            if (++proposedStep == 1 && !WarningTypesToResolve.Any())
                proposedStep++;

            if (proposedStep == 2 && NavigationParam?.ImportsHolder?.ImportsWithWarnings?.Any() != true)
                proposedStep++;

            if (proposedStep == 3 && NavigationParam?.ImportsHolder?.ImportsWithErrors.Any() != true)
                proposedStep++;

            // A value of 4 or more means every step is done. Navigation happens first, and
            // StepNumber is still set to the new value afterwards.
            if (proposedStep >= 4)
            {
                _navigationService.Navigate("UploadPage", NavigationParam);
            }
            StepNumber = proposedStep;
        }

        /// <summary>
        /// Raises change notifications for the warning properties even when their setters did not.
        /// This keeps bindings matched to the queue after each navigation and resolution.
        /// </summary>
        private void _UpdateUiProperties()
        {
            RaisePropertyChanged(nameof(WarningTypesToResolve));
            RaisePropertyChanged(nameof(CurrentWarningsToResolve));
            RaisePropertyChanged(nameof(TranslatedWarningToResolveInstruction));
        }

        /// <summary>
        /// Recomputes the rows from ImportsCollection rather than using ImportsWithWarnings. It
        /// takes invalid records whose every message is a Warning, leaving any record with an error
        /// to the error export. Each listed type reports its analytics event with the row count,
        /// then exports the typed list under a suggested name; an unlisted type exports nothing.
        /// </summary>
        private async Task _ExportWarningsAsync()
        {
            var importsWithWarnings = NavigationParam.ImportsHolder.ImportsCollection
                .Where(model => !model.IsValid && model.ErrorMessages.All(message => message.ErrorType == ErrorType.Warning))
                .ToList();

            var exportType = Resources.Warnings;

            // User, vendor, cost code and segment imports pick a project or company event from
            // IsProjectLevel; the other types have a single event.
            switch (NavigationParam.ImportType)
            {
                case Models.ImportType.Users:
                    _ReportAnalytic(NavigationParam.IsProjectLevel
                        ? AnalyticsEvents.ImportsEvents.PROJECT_USER_WARNINGS_EXPORT
                        : AnalyticsEvents.ImportsEvents.COMPANY_USER_WARNINGS_EXPORT,
                        importsWithWarnings.Count);
                    await ExportHelper.ExportAsync(importsWithWarnings.Cast<ImportUserModel>().ToList(), _SuggestedFileName(Resources.Users, exportType), ErrorType.Warning);
                    break;
                case Models.ImportType.Vendors:
                    _ReportAnalytic(NavigationParam.IsProjectLevel
                        ? AnalyticsEvents.ImportsEvents.PROJECT_VENDOR_WARNINGS_EXPORT
                        : AnalyticsEvents.ImportsEvents.COMPANY_VENDOR_WARNINGS_EXPORT,
                        importsWithWarnings.Count);
                    await ExportHelper.ExportAsync(importsWithWarnings.Cast<ImportVendorModel>().ToList(), _SuggestedFileName(Resources.Vendors, exportType), ErrorType.Warning);
                    break;
                case Models.ImportType.CostCodes:
                    _ReportAnalytic(NavigationParam.IsProjectLevel
                        ? AnalyticsEvents.ImportsEvents.PROJECT_COST_CODE_WARNINGS_EXPORT
                        : AnalyticsEvents.ImportsEvents.COMPANY_COST_CODE_WARNINGS_EXPORT,
                        importsWithWarnings.Count);
                    await ExportHelper.ExportAsync(importsWithWarnings.Cast<ImportCostCodeModel>().ToList(), _SuggestedFileName(Resources.CostCodes, exportType), ErrorType.Warning);
                    break;
                case Models.ImportType.CustomSegmentsFlat:
                    _ReportAnalytic(NavigationParam.IsProjectLevel
                        ? AnalyticsEvents.ImportsEvents.PROJECT_FLAT_SEGMENT_WARNING_EXPORT
                        : AnalyticsEvents.ImportsEvents.COMPANY_FLAT_SEGMENT_WARNING_EXPORT,
                        importsWithWarnings.Count);
                    await ExportHelper.ExportAsync(importsWithWarnings.Cast<ImportSegmentItemFlatModel>().ToList(), _SuggestedFileName(Resources.FlatSegments, exportType), ErrorType.Warning);
                    break;
                case Models.ImportType.CustomSegmentsTiered:
                    _ReportAnalytic(NavigationParam.IsProjectLevel
                        ? AnalyticsEvents.ImportsEvents.PROJECT_TIERED_SEGMENT_WARNING_EXPORT
                        : AnalyticsEvents.ImportsEvents.COMPANY_TIERED_SEGMENT_WARNING_EXPORT,
                        importsWithWarnings.Count);
                    await ExportHelper.ExportAsync(importsWithWarnings.Cast<ImportSegmentItemTieredModel>().ToList(), _SuggestedFileName(Resources.TieredSegments, exportType), ErrorType.Warning);
                    break;
                case Models.ImportType.Locations:
                    _ReportAnalytic(AnalyticsEvents.ImportsEvents.PROJECT_LOCATION_WARNINGS_EXPORT,
                        importsWithWarnings.Count);
                    await ExportHelper.ExportAsync(importsWithWarnings.Cast<ImportLocationModel>().ToList(), _SuggestedFileName(Resources.Locations, exportType), ErrorType.Warning);
                    break;
                case Models.ImportType.Schedule:
                    _ReportAnalytic(AnalyticsEvents.ImportsEvents.SCHEDULE_WARNINGS_EXPORT,
                        importsWithWarnings.Count);
                    await ExportHelper.ExportAsync(importsWithWarnings.Cast<ImportScheduleModel>().ToList(), _SuggestedFileName(Resources.Schedule, exportType), ErrorType.Warning);
                    break;
                case Models.ImportType.Submittals:
                    _ReportAnalytic(AnalyticsEvents.ImportsEvents.SUBMITTALS_WARNINGS_EXPORT,
                        importsWithWarnings.Count);
                    await ExportHelper.ExportAsync(importsWithWarnings.Cast<ImportSubmittalModel>().ToList(), _SuggestedFileName(Resources.Submittals, exportType), ErrorType.Warning);
                    break;
                case Models.ImportType.Contacts:
                    _ReportAnalytic(AnalyticsEvents.ImportsEvents.CONTACT_WARNINGS_EXPORT,
                        importsWithWarnings.Count);
                    await ExportHelper.ExportAsync(importsWithWarnings.Cast<ImportContactModel>().ToList(), _SuggestedFileName(Resources.Contacts, exportType), ErrorType.Warning);
                    break;
                case Models.ImportType.Punch:
                    _ReportAnalytic(AnalyticsEvents.ImportsEvents.PUNCH_WARNINGS_EXPORT,
                        importsWithWarnings.Count);
                    await ExportHelper.ExportAsync(importsWithWarnings.Cast<ImportPunchModel>().ToList(), _SuggestedFileName(Resources.Punch, exportType), ErrorType.Warning);
                    break;
            }
        }

        /// <summary>
        /// Selects invalid records with at least one Error message; such records may also hold
        /// warnings. The export call receives Error and Warning combined as its flag value.
        /// </summary>
        private async Task _ExportErrorsAsync()
        {
            var importsWithErrors = NavigationParam.ImportsHolder.ImportsCollection
                .Where(model => !model.IsValid && model.ErrorMessages.Any(message => message.ErrorType == ErrorType.Error))
                .ToList();

            var exportType = Resources.Errors;

            switch (NavigationParam.ImportType)
            {
                case Models.ImportType.Users:
                    _ReportAnalytic(NavigationParam.IsProjectLevel
                        ? AnalyticsEvents.ImportsEvents.PROJECT_USER_ERRORS_EXPORT
                        : AnalyticsEvents.ImportsEvents.COMPANY_USER_ERRORS_EXPORT,
                        importsWithErrors.Count);
                    await ExportHelper.ExportAsync(importsWithErrors.Cast<ImportUserModel>().ToList(), _SuggestedFileName(Resources.Users, exportType), ErrorType.Error | ErrorType.Warning);
                    break;
                case Models.ImportType.Vendors:
                    _ReportAnalytic(NavigationParam.IsProjectLevel
                        ? AnalyticsEvents.ImportsEvents.PROJECT_VENDOR_ERRORS_EXPORT
                        : AnalyticsEvents.ImportsEvents.COMPANY_VENDOR_ERRORS_EXPORT,
                        importsWithErrors.Count);
                    await ExportHelper.ExportAsync(importsWithErrors.Cast<ImportVendorModel>().ToList(), _SuggestedFileName(Resources.Vendors, exportType), ErrorType.Error | ErrorType.Warning);
                    break;
                case Models.ImportType.CostCodes:
                    _ReportAnalytic(NavigationParam.IsProjectLevel
                        ? AnalyticsEvents.ImportsEvents.PROJECT_COST_CODE_ERRORS_EXPORT
                        : AnalyticsEvents.ImportsEvents.COMPANY_COST_CODE_ERRORS_EXPORT,
                        importsWithErrors.Count);
                    await ExportHelper.ExportAsync(importsWithErrors.Cast<ImportCostCodeModel>().ToList(), _SuggestedFileName(Resources.CostCodes, exportType), ErrorType.Error | ErrorType.Warning);
                    break;
                case Models.ImportType.Locations:
                    _ReportAnalytic(AnalyticsEvents.ImportsEvents.PROJECT_LOCATION_ERRORS_EXPORT,
                        importsWithErrors.Count);
                    await ExportHelper.ExportAsync(importsWithErrors.Cast<ImportLocationModel>().ToList(), _SuggestedFileName(Resources.Locations, exportType), ErrorType.Error | ErrorType.Warning);
                    break;
                case Models.ImportType.Schedule:
                    _ReportAnalytic(AnalyticsEvents.ImportsEvents.SCHEDULE_ERRORS_EXPORT,
                        importsWithErrors.Count);
                    await ExportHelper.ExportAsync(importsWithErrors.Cast<ImportScheduleModel>().ToList(), _SuggestedFileName(Resources.Schedule, exportType), ErrorType.Error | ErrorType.Warning);
                    break;
                case Models.ImportType.Submittals:
                    _ReportAnalytic(AnalyticsEvents.ImportsEvents.SUBMITTALS_ERRORS_EXPORT,
                        importsWithErrors.Count);
                    await ExportHelper.ExportAsync(importsWithErrors.Cast<ImportSubmittalModel>().ToList(), _SuggestedFileName(Resources.Submittals, exportType), ErrorType.Error | ErrorType.Warning);
                    break;
                case Models.ImportType.Contacts:
                    _ReportAnalytic(AnalyticsEvents.ImportsEvents.CONTACT_ERRORS_EXPORT,
                        importsWithErrors.Count);
                    await ExportHelper.ExportAsync(importsWithErrors.Cast<ImportContactModel>().ToList(), _SuggestedFileName(Resources.Contacts, exportType), ErrorType.Error | ErrorType.Warning);
                    break;
                case Models.ImportType.Punch:
                    _ReportAnalytic(AnalyticsEvents.ImportsEvents.PUNCH_ERRORS_EXPORT,
                        importsWithErrors.Count);
                    await ExportHelper.ExportAsync(importsWithErrors.Cast<ImportPunchModel>().ToList(), _SuggestedFileName(Resources.Punch, exportType), ErrorType.Error | ErrorType.Warning);
                    break;
                case Models.ImportType.CustomSegmentsFlat:
                    _ReportAnalytic(NavigationParam.IsProjectLevel
                        ? AnalyticsEvents.ImportsEvents.PROJECT_CUSTOM_SEGMENTS_FLAT_ERROR_EXPORT
                        : AnalyticsEvents.ImportsEvents.COMPANY_CUSTOM_SEGMENTS_FLAT_ERROR_EXPORT,
                        importsWithErrors.Count);
                    await ExportHelper.ExportAsync(importsWithErrors.Cast<ImportSegmentItemFlatModel>().ToList(), _SuggestedFileName(Resources.CustomSegmentsFlat, exportType), ErrorType.Error | ErrorType.Warning);
                    break;
                case Models.ImportType.CustomSegmentsTiered:
                    _ReportAnalytic(NavigationParam.IsProjectLevel
                        ? AnalyticsEvents.ImportsEvents.PROJECT_CUSTOM_SEGMENTS_TIERED_ERROR_EXPORT
                        : AnalyticsEvents.ImportsEvents.COMPANY_CUSTOM_SEGMENTS_TIERED_ERROR_EXPORT,
                        importsWithErrors.Count);
                    await ExportHelper.ExportAsync(importsWithErrors.Cast<ImportSegmentItemTieredModel>().ToList(), _SuggestedFileName(Resources.CustomSegmentsTiered, exportType), ErrorType.Error | ErrorType.Warning);
                    break;
            }
        }

        /// <summary>
        /// Sends one event carrying the record count; the call is not awaited, so the export
        /// proceeds without waiting on it.
        /// </summary>
        private static void _ReportAnalytic(string eventString, int count)
        {
            AnalyticsClient.Current.TrackEventAsync(eventString,
                    new ImportAnalyticsProperties
                    {
                        RecordsCount = count
                    });
        }

        /// <summary>
        /// Joins model and export type with an underscore and fills the project or company file
        /// name template with the matching id. Example: modelType Users and exportType Warnings
        /// give Users_Warnings as the first argument. With no current project, the id argument is
        /// null and formats as empty.
        /// </summary>
        private string _SuggestedFileName(string modelType, string exportType)
        {
            var nameAddition = modelType + "_" + exportType;

            return NavigationParam.IsProjectLevel
                ? string.Format(Resources.ExportProjectFilename, nameAddition, _applicationState.Project?.Id)
                : string.Format(Resources.ExportCompanyFilename, nameAddition, _applicationState.Company.Id);
        }

        #endregion
    }
}
