/*
 * Drives the upload step of an import: it takes a NavigationParameter on navigation, derives the
 * valid records of the chosen import type from its holder, and offers them for review, export and
 * upload. An upload runs from ConfirmCommand through zero, one or two confirmation dialogs, chosen
 * by import type and IsInternalUser, to UploadValidsCommand. That command checks connectivity,
 * resets Progress and wraps _UploadRecords in a NotifyTask; _UploadImport then picks the upload
 * service by import type and project or company level. Afterwards ImportErrors,
 * SuccessfulImportCount and IsFinishedUploading switch the table from valid records to failed
 * ones, and RetryErrors clears upload errors and resubmits the valid rows not yet marked
 * successful. Many properties are computed from NavigationParam, ImportErrors, IsFinishedUploading
 * and UploadTask, so the setters of those raise change notifications for each dependent.
 */
using Imports.Helpers;
using Imports.Models;
using Imports.Properties;
using Imports.Services;
using Imports.Services.Uploaders;
using Nito.Mvvm;
using Prism.Commands;
using Veldalin.Imports.Holders;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Utilities.Analytics;
using Veldalin.Utilities.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Imports.Utilities;
using Bugsnag;

namespace Imports.ViewModels
{
    public class UploadPageViewModel : ViewModelBase
    {
        private readonly IApplicationState _applicationState;
        private readonly INavigationService _navigationService;
        private readonly IConnectionService _connectionService;
        private readonly CostCodeUploadService _costCodeUploadService;
        private readonly CustomSegmentsFlatUploadService _customSegmentsFlatUploadService;
        private readonly CustomSegmentsTieredUploadService _customSegmentsTieredService;
        private readonly LocationUploadService _locationUploadService;
        private readonly ContactUploadService _contactUploadService;
        private readonly PunchUploadService _punchUploadService;
        private readonly ScheduleUploadService _scheduleUploadService;
        private readonly SubmittalUploadService _submittalUploadService;
        private readonly UserUploadService _userUploadService;
        private readonly VendorUploadService _vendorUploadService;
        /// <summary>
        /// Captured once in the constructor, so _UploadRecords can run property updates on the
        /// constructing thread's dispatcher after its awaits.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        private NavigationParameter _navigationParam;
        private ProgressPayload _progress;
        private bool _isFinishedUploading;
        private int _successfulImportCount;
        private bool _showEnterExpectedTextDialog;
        private bool _showAcknowledgeImportDialog;
        /// <summary>
        /// Starts as an empty list rather than null, so counts, Clear and DisplayRecords work
        /// before the first upload.
        /// </summary>
        private IList<BaseImportModel> _importErrors = new List<BaseImportModel>();
        /// <summary>
        /// Starts as an already completed task, so IsTableShown can read UploadTask.IsCompleted
        /// before any upload has been started.
        /// </summary>
        private NotifyTask _uploadTask = NotifyTask.Create(Task.CompletedTask);

        public UploadPageViewModel(IApplicationState applicationState, INavigationService navigationService, IConnectionService connectionService, CostCodeUploadService costCodeUploadService, LocationUploadService locationUploadService, ContactUploadService contactUploadService, PunchUploadService punchUploadService, ScheduleUploadService scheduleUploadService, SubmittalUploadService submittalUploadService, UserUploadService userUploadService, VendorUploadService vendorUploadService, CustomSegmentsFlatUploadService customSegmentsFlatUploadService, CustomSegmentsTieredUploadService customSegmentsTieredService)
        {
            _costCodeUploadService = costCodeUploadService;
            _locationUploadService = locationUploadService;
            _contactUploadService = contactUploadService;
            _punchUploadService = punchUploadService;
            _scheduleUploadService = scheduleUploadService;
            _submittalUploadService = submittalUploadService;
            _userUploadService = userUploadService;
            _vendorUploadService = vendorUploadService;
            _customSegmentsFlatUploadService = customSegmentsFlatUploadService;
            _customSegmentsTieredService = customSegmentsTieredService;
            _applicationState = applicationState;
            _navigationService = navigationService;
            _connectionService = connectionService;

            // Dispatcher.CurrentDispatcher returns the dispatcher of the thread running the
            // constructor. Later upload code marshals onto it.
            _dispatcher = Dispatcher.CurrentDispatcher;

            NavigateToMenuCommand = new DelegateCommand(_NavigateToMenu);

            //Command to export only valid records
            ExportValidsCommand = new DelegateCommand(_ExportValids);

            // Enabled only while ValidRecords holds at least one item. ObservesProperty
            // re-evaluates CanExecute whenever a ValidRecords change is raised, which the
            // NavigationParam setter does.
            ConfirmCommand = new DelegateCommand(() =>
            {
                _Confirm();
            }, () => ValidRecords?.Count > 0)
                .ObservesProperty(() => ValidRecords);

            // Uploads every valid record. RetryErrors instead passes only the rows whose
            // IsSuccessfulResponse is false.
            UploadValidsCommand = new DelegateCommand(() => _UploadRecordsCommand(ValidRecords.Cast<BaseImportModel>()), () => ValidRecords?.Count > 0)
                .ObservesProperty(() => ValidRecords);

            ExportErrorsCommand = new DelegateCommand(_ExportErrors);

            // Enabled only while ImportErrors has items. It is re-evaluated when the ImportErrors
            // setter raises a change, not when the list is changed in place.
            RetryErrorsCommand = new DelegateCommand(_RetryErrors, () => ImportErrors?.Count > 0)
                .ObservesProperty(() => ImportErrors);

            // Second confirmation step, bound to the acknowledge dialog. It continues into
            // _ConfirmDestination with showConfirmation left true.
            AcknowledgeConfirmationCommand = new DelegateCommand(() => _ConfirmDestination(), () => ValidRecords?.Count > 0)
                .ObservesProperty(() => ValidRecords);
        }

        #region Properties

        public ICommand ExportValidsCommand { get; }
        public ICommand ConfirmCommand { get; }
        public ICommand UploadValidsCommand { get; }
        public ICommand NavigateToMenuCommand { get; }
        public ICommand ExportErrorsCommand { get; }
        public ICommand RetryErrorsCommand { get; }

        public ICommand AcknowledgeConfirmationCommand { get; }

        /// <summary>
        /// Required Navigation parameter with the type of import type.
        /// </summary>
        public NavigationParameter NavigationParam
        {
            get => _navigationParam;
            // On change, every property computed from NavigationParam is raised here, because
            // those getters have no backing fields and would otherwise keep stale values in the
            // view.
            private set
            {
                if (_navigationParam != value)
                {
                    _navigationParam = value;
                    RaisePropertyChanged(nameof(ImportType));
                    RaisePropertyChanged(nameof(ImportAction));
                    RaisePropertyChanged(nameof(ImportTitle));
                    RaisePropertyChanged(nameof(ValidRecords));
                    RaisePropertyChanged(nameof(ImportSubHeaderCanBeImported));
                    RaisePropertyChanged(nameof(IsTableShown));
                    RaisePropertyChanged(nameof(DisplayRecords));
                    RaisePropertyChanged(nameof(HelpPageLink));
                    RaisePropertyChanged(nameof(CompanyProjectName));
                    RaisePropertyChanged(nameof(NavigationParam));
                }
            }
        }

        public string HelpPageLink => NavigationParam == null ? string.Empty : SupportLinkHelper.GetSupportLinkForUploadPage(NavigationParam.ImportType);

        /// <summary>
        /// Uses the project name for project-level imports and the company name otherwise. It is
        /// empty before any parameter is set.
        /// </summary>
        public string CompanyProjectName => NavigationParam == null ? string.Empty : NavigationParam.IsProjectLevel ? _applicationState.Project.Name : _applicationState.Company.Name;

        public ProgressPayload Progress
        {
            get => _progress;
            set
            {
                // Each new payload gets its own observers for CurrentProgress and TotalProgress,
                // so UploadText refreshes as the upload services report progress into it.
                if (SetProperty(ref _progress, value))
                {
                    RaisePropertyChanged(nameof(UploadText));
                    _progress.ObservePropertyChanged(p => p.CurrentProgress, () => RaisePropertyChanged(nameof(UploadText)));
                    _progress.ObservePropertyChanged(p => p.TotalProgress, () => RaisePropertyChanged(nameof(UploadText)));
                }
            }
        }

        public bool IsFinishedUploading
        {
            get => _isFinishedUploading;
            set
            {
                if (SetProperty(ref _isFinishedUploading, value))
                {
                    RaisePropertyChanged(nameof(IsTableShown));
                }
            }
        }

        /// <summary>
        /// Collection of all records that failed to import.
        /// This detects duplicates errors & records that failed during upload.
        /// </summary>
        public IList<BaseImportModel> ImportErrors
        {
            get => _importErrors;
            set
            {
                if (SetProperty(ref _importErrors, value))
                {
                    RaisePropertyChanged(nameof(IsTableShown));
                    RaisePropertyChanged(nameof(DisplayRecords));
                    RaisePropertyChanged(nameof(ImportHeaderRecordsNotImported));
                }
            }
        }

        public NotifyTask UploadTask
        {
            get => _uploadTask;
            set
            {
                if (SetProperty(ref _uploadTask, value))
                {
                    // The Status observer re-raises IsTableShown and DisplayRecords when the
                    // upload completes or faults. The two raises after it cover the switch to the
                    // new, possibly running, task.
                    _uploadTask.ObservePropertyChanged(t => t.Status, () =>
                    {
                        // This will trigger the UI to update when the task finishes
                        RaisePropertyChanged(nameof(IsTableShown));
                        RaisePropertyChanged(nameof(DisplayRecords));
                    });
                    RaisePropertyChanged(nameof(IsTableShown));
                    RaisePropertyChanged(nameof(DisplayRecords));
                }
            }
        }

        public IList ValidRecords
        {
            get
            {
                // Returns null when any link from NavigationParam to ImportsCollection is missing.
                // Each read builds a new list, so callers get a snapshot and not a live view.
                var records = NavigationParam?.ImportsHolder?.ImportsCollection?.Where(model => model.IsValid);

                if (records == null)
                {
                    return null;
                }

                // Casts to the model type of the import so the list is typed. Locations also drops
                // records that already have a ServerId: three valid rows, one with a ServerId,
                // give a list of two. Unlisted types give null.
                return NavigationParam.ImportType switch
                {
                    Models.ImportType.Users => records.Cast<ImportUserModel>().ToList(),
                    Models.ImportType.Vendors => records.Cast<ImportVendorModel>().ToList(),
                    Models.ImportType.CostCodes => records.Cast<ImportCostCodeModel>().ToList(),
                    Models.ImportType.CustomSegmentsTiered => records.Cast<ImportSegmentItemTieredModel>().ToList(),
                    Models.ImportType.Locations => records.Cast<ImportLocationModel>().Where(item => !item.ServerId.HasValue).ToList(),
                    Models.ImportType.Schedule => records.Cast<ImportScheduleModel>().ToList(),
                    Models.ImportType.Submittals => records.Cast<ImportSubmittalModel>().ToList(),
                    Models.ImportType.Contacts => records.Cast<ImportContactModel>().ToList(),
                    Models.ImportType.Punch => records.Cast<ImportPunchModel>().ToList(),
                    Models.ImportType.CustomSegmentsFlat => records.Cast<ImportSegmentItemFlatModel>().ToList(),
                    _ => null
                };
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so there are two phases. Before finishing, the table
        /// shows when no upload is running and valid records exist. After finishing, it shows only
        /// when errors exist: 0 errors hides it, 3 errors show it.
        /// </summary>
        public bool IsTableShown => UploadTask.IsCompleted && !IsFinishedUploading && ValidRecords?.Count > 0
            || IsFinishedUploading && ImportErrors?.Any() == true;

        /// <summary>
        /// With no Progress, both format arguments are null and format as empty text.
        /// </summary>
        public string UploadText => string.Format(Resources.UploadingRecords, Progress?.CurrentProgress, Progress?.TotalProgress);

        /// <summary>
        /// Because this string property holds the simple name ImportType in expressions, the enum
        /// is written as Models.ImportType throughout the class.
        /// </summary>
        public string ImportType => ResourceStringHelper.GetString(NavigationParam?.ImportType.ToString());

        public string ImportAction => ResourceStringHelper.GetString(NavigationParam?.ImportAction.ToString());

        public string ImportTitle => string.Format(Resources.ActionTitle, ImportAction, ImportType);

        public int SuccessfulImportCount
        {
            get => _successfulImportCount;
            private set
            {
                if (SetProperty(ref _successfulImportCount, value))
                {
                    RaisePropertyChanged(nameof(SuccessfulImport));
                }
            }
        }

        public string SuccessfulImport => string.Format(Resources.ImportSuccess, SuccessfulImportCount);

        /// <summary>
        /// Shows the count of valid records and, for project-level imports, the project's
        /// DisplayName rather than its Name.
        /// </summary>
        public string ImportSubHeaderCanBeImported => string.Format(Resources.SubTitle, ValidRecords?.Count, NavigationParam?.IsProjectLevel == true ? _applicationState.Project.DisplayName : _applicationState.Company.Name);

        public string ImportHeaderRecordsNotImported => string.Format(Resources.RecordsWereNotImported, ImportErrors?.Count ?? 0);

        /// <summary>
        /// After a finished upload with errors this is a copy of ImportErrors. In every other case,
        /// including a finished upload with no errors, it is ValidRecords, and IsTableShown hides
        /// the table in that last case.
        /// </summary>
        public IList DisplayRecords => ImportErrors?.Any() == true && IsFinishedUploading ? ImportErrors.ToList() : ValidRecords;

        /// <summary>
        /// Raises a change on every set, even when the value is the same.
        /// ShowAcknowledgeImportDialog below uses SetProperty and raises only on a real change.
        /// </summary>
        public bool ShowEnterExpectedTextDialog
        {
            get => _showEnterExpectedTextDialog;
            set
            {
                _showEnterExpectedTextDialog = value;
                RaisePropertyChanged(nameof(ShowEnterExpectedTextDialog));
            }
        }

        public bool ShowAcknowledgeImportDialog
        {
            get => _showAcknowledgeImportDialog;
            set => SetProperty(ref _showAcknowledgeImportDialog, value);
        }

        #endregion Properties

        public override void OnNavigatedTo(Prism.Regions.NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // A missing key yields a default pair with a null Value, so the earlier
            // NavigationParam is kept. A value of another type makes the cast throw.
            var navParam = (NavigationParameter)navigationContext.Parameters.FirstOrDefault(kvp => kvp.Key == "NavigationParam").Value;
            if (navParam != null)
            {
                NavigationParam = navParam;
            }
            // Resets per-visit state so each visit starts in the pre-upload phase, with a fresh
            // progress payload and a completed UploadTask.
            IsFinishedUploading = false;
            Progress = new ProgressPayload();
            // Clears the existing list in place, which raises no ImportErrors change notification.
            ImportErrors?.Clear();
            SuccessfulImportCount = 0;
            UploadTask = NotifyTask.Create(Task.CompletedTask);
        }

        #region Export Commands

        private async void _ExportValids()
        {
            await _Export(Resources.Valid, ValidRecords);
        }

        private async void _ExportErrors()
        {
            // The as-cast yields null when the list object does not implement the non-generic
            // IList. _Export then returns without exporting.
            await _Export(Resources.UploadError, ImportErrors as IList, errorType: ErrorType.UploadError);
        }

        private async Task _Export(string exportType, IList recordsToExport, ErrorType? errorType = null)
        {
            // Returns early for a null list. Otherwise the switch casts the records to the model
            // type of the import, reports an analytics event with the record count, and then
            // exports. Import types without a case export nothing.
            if (recordsToExport == null) return;
            string suggestedFilename;
            switch (NavigationParam.ImportType)
            {
                case Models.ImportType.Users:
                    suggestedFilename = _SuggestedFileName(Resources.Users, exportType);
                    // Users, Vendors, Cost Codes and both custom segment types have separate
                    // project and company events. The other types report a single event.
                    ReportAnalytic(NavigationParam.IsProjectLevel ? AnalyticsEvents.ImportsEvents.PROJECT_USER_VALIDS_EXPORT : AnalyticsEvents.ImportsEvents.COMPANY_USER_VALIDS_EXPORT, recordsToExport.Count);
                    await ExportHelper.ExportAsync(recordsToExport.Cast<ImportUserModel>().ToList(), suggestedFilename, errorType);
                    break;
                case Models.ImportType.Vendors:
                    suggestedFilename = _SuggestedFileName(Resources.Vendors, exportType);
                    ReportAnalytic(NavigationParam.IsProjectLevel ? AnalyticsEvents.ImportsEvents.PROJECT_VENDOR_VALIDS_EXPORT : AnalyticsEvents.ImportsEvents.COMPANY_VENDOR_VALIDS_EXPORT, recordsToExport.Count);
                    await ExportHelper.ExportAsync(recordsToExport.Cast<ImportVendorModel>().ToList(), suggestedFilename, errorType);
                    break;
                case Models.ImportType.CostCodes:
                    suggestedFilename = _SuggestedFileName(Resources.CostCodes, exportType);
                    ReportAnalytic(NavigationParam.IsProjectLevel ? AnalyticsEvents.ImportsEvents.PROJECT_COST_CODE_VALIDS_EXPORT : AnalyticsEvents.ImportsEvents.COMPANY_COST_CODE_VALIDS_EXPORT, recordsToExport.Count);
                    await ExportHelper.ExportAsync(recordsToExport.Cast<ImportCostCodeModel>().ToList(), suggestedFilename, errorType);
                    break;
                case Models.ImportType.CustomSegmentsFlat:
                    suggestedFilename = _SuggestedFileName(Resources.CustomSegmentsFlat, exportType);
                    ReportAnalytic(NavigationParam.IsProjectLevel ? AnalyticsEvents.ImportsEvents.PROJECT_CUSTOM_FLAT_SEGMENT_EXPORT : AnalyticsEvents.ImportsEvents.COMPANY_CUSTOM_FLAT_SEGMENT_EXPORT, recordsToExport.Count);
                    await ExportHelper.ExportAsync(recordsToExport.Cast<ImportSegmentItemFlatModel>().ToList(), suggestedFilename, errorType);
                    break;
                case Models.ImportType.CustomSegmentsTiered:
                    suggestedFilename = _SuggestedFileName(Resources.CustomSegmentsTiered, exportType);
                    ReportAnalytic(NavigationParam.IsProjectLevel ? AnalyticsEvents.ImportsEvents.PROJECT_CUSTOM_TIERED_SEGMENT_EXPORT : AnalyticsEvents.ImportsEvents.COMPANY_CUSTOM_TIERED_SEGMENT_EXPORT, recordsToExport.Count);
                    await ExportHelper.ExportAsync(recordsToExport.Cast<ImportSegmentItemTieredModel>().ToList(), suggestedFilename, errorType);
                    break;
                case Models.ImportType.Locations:
                    suggestedFilename = _SuggestedFileName(Resources.Locations, exportType);
                    ReportAnalytic(AnalyticsEvents.ImportsEvents.PROJECT_LOCATION_VALIDS_EXPORT, recordsToExport.Count);
                    await ExportHelper.ExportAsync(recordsToExport.Cast<ImportLocationModel>().ToList(), suggestedFilename, errorType);
                    break;
                case Models.ImportType.Schedule:
                    suggestedFilename = _SuggestedFileName(Resources.Schedule, exportType);
                    ReportAnalytic(AnalyticsEvents.ImportsEvents.SCHEDULE_VALIDS_EXPORT, recordsToExport.Count);
                    await ExportHelper.ExportAsync(recordsToExport.Cast<ImportScheduleModel>().ToList(), suggestedFilename, errorType);
                    break;
                case Models.ImportType.Submittals:
                    suggestedFilename = _SuggestedFileName(Resources.Submittals, exportType);
                    ReportAnalytic(AnalyticsEvents.ImportsEvents.SUBMITTAL_VALIDS_EXPORT, recordsToExport.Count);
                    await ExportHelper.ExportAsync(recordsToExport.Cast<ImportSubmittalModel>().ToList(), suggestedFilename, errorType);
                    break;
                case Models.ImportType.Contacts:
                    suggestedFilename = _SuggestedFileName(Resources.Contacts, exportType);
                    ReportAnalytic(AnalyticsEvents.ImportsEvents.PROJECT_CONTACT_VALIDS_EXPORT, recordsToExport.Count);
                    await ExportHelper.ExportAsync(recordsToExport.Cast<ImportContactModel>().ToList(), suggestedFilename, errorType);
                    break;
                case Models.ImportType.Punch:
                    suggestedFilename = _SuggestedFileName(Resources.Punch, exportType);
                    ReportAnalytic(AnalyticsEvents.ImportsEvents.PROJECT_PUNCH_VALIDS_EXPORT, recordsToExport.Count);
                    await ExportHelper.ExportAsync(recordsToExport.Cast<ImportPunchModel>().ToList(), suggestedFilename, errorType);
                    break;
            }
        }

        /// <summary>
        /// The task returned by TrackEventAsync is not awaited, so the export goes ahead without
        /// waiting for the event to be sent.
        /// </summary>
        private static void ReportAnalytic(string eventString, int count)
        {
            AnalyticsClient.Current.TrackEventAsync(eventString, new ImportAnalyticsProperties { RecordsCount = count });
        }
        #endregion Export Commands

        #region Navigation Commands

        private void _NavigateToMenu()
        {
            _navigationService.Navigate("ToolPage");
        }
        #endregion Navigation Commands

        #region Event Handlers

        private async void _RetryErrors()
        {
            // Checks connectivity first. With no internet access, a message box is shown and no
            // records or errors are changed.
            if (!await _connectionService.HasInternetAccessAsync())
            {
                _ShowNoInternetMessage();
            }
            else
            {
                // Only the analytics event depends on the import type. Types without a case, such
                // as the custom segment types, retry without an event.
                switch (NavigationParam.ImportType)
                {
                    case Models.ImportType.Users:
                        await AnalyticsClient.Current.TrackEventAsync(NavigationParam.IsProjectLevel ? AnalyticsEvents.ImportsEvents.PROJECT_USER_RETRY_UPLOAD : AnalyticsEvents.ImportsEvents.COMPANY_USER_RETRY_UPLOAD);
                        break;

                    case Models.ImportType.Vendors:
                        await AnalyticsClient.Current.TrackEventAsync(NavigationParam.IsProjectLevel ? AnalyticsEvents.ImportsEvents.PROJECT_VENDOR_RETRY_UPLOAD : AnalyticsEvents.ImportsEvents.COMPANY_VENDOR_RETRY_UPLOAD);
                        break;

                    case Models.ImportType.CostCodes:
                        await AnalyticsClient.Current.TrackEventAsync(NavigationParam.IsProjectLevel ? AnalyticsEvents.ImportsEvents.PROJECT_COST_CODE_RETRY_UPLOAD : AnalyticsEvents.ImportsEvents.COMPANY_COST_CODE_RETRY_UPLOAD);
                        break;

                    case Models.ImportType.Locations:
                        await AnalyticsClient.Current.TrackEventAsync(AnalyticsEvents.ImportsEvents.PROJECT_LOCATION_RETRY_UPLOAD);
                        break;

                    case Models.ImportType.Contacts:
                        await AnalyticsClient.Current.TrackEventAsync(AnalyticsEvents.ImportsEvents.PROJECT_CONTACT_RETRY_UPLOAD);
                        break;

                    case Models.ImportType.Schedule:
                        await AnalyticsClient.Current.TrackEventAsync(AnalyticsEvents.ImportsEvents.PROJECT_SCHEDULE_RETRY_UPLOAD);
                        break;

                    case Models.ImportType.Submittals:
                        await AnalyticsClient.Current.TrackEventAsync(AnalyticsEvents.ImportsEvents.PROJECT_SUBMITTAL_RETRY_UPLOAD);
                        break;

                    case Models.ImportType.Punch:
                        await AnalyticsClient.Current.TrackEventAsync(AnalyticsEvents.ImportsEvents.PROJECT_PUNCH_RETRY_UPLOAD);
                        break;

                    default:
                        break;
                }

                // Removes only UploadErrorMessage entries, so validation messages of other kinds
                // stay on the record. Resetting IsSuccessfulResponse makes every current error row
                // eligible for the retry below.
                foreach (var record in ImportErrors)
                {
                    // Remove any current upload errors.
                    record.ErrorMessages.RemoveWhere(errorMessage => errorMessage is UploadErrorMessage);

                    // Remove IsSuccessfulResponse
                    record.IsSuccessfulResponse = false;
                }

                // Select only the items that were not successful to retry the upload.
                // ValidRecords == ImportsCollection == What is in the table. (Never gets cleared.)
                var recordsToUpload = ValidRecords.Cast<BaseImportModel>().Where(record => !record.IsSuccessfulResponse);
                // The query is lazy and is materialised in _UploadRecordsCommand before the upload
                // runs. Example: 10 valid rows, 7 marked successful and 3 failed, retry only the
                // 3.
                _UploadRecordsCommand(recordsToUpload);
            }
        }

        /// <summary>
        /// Joins the model and export type names with an underscore, for example "Users" and
        /// "Valid" give "Users_Valid". It then formats that with the company Id for company-level
        /// imports or the project Id for project-level ones.
        /// </summary>
        private string _SuggestedFileName(string modelType, string exportType)
        {
            var exportTypeName = modelType + "_" + exportType;
            if (!NavigationParam.IsProjectLevel)
            {
                return string.Format(Resources.ExportCompanyFilename, exportTypeName, _applicationState.Company.Id);
            }
            else
            {
                return string.Format(Resources.ExportProjectFilename, exportTypeName, _applicationState.Project?.Id);
            }
        }

        /// <summary>
        /// First confirmation step. Users, Vendors and Contacts open the acknowledge dialog and
        /// stop here; AcknowledgeConfirmationCommand resumes at _ConfirmDestination. Other types go
        /// straight on. With showConfirmation false, nothing happens.
        /// </summary>
        private void _Confirm(bool showConfirmation = true)
        {
            if (showConfirmation)
            {
                switch (NavigationParam.ImportType)
                {
                    case Models.ImportType.Users:
                    case Models.ImportType.Vendors:
                    case Models.ImportType.Contacts:
                        ShowAcknowledgeImportDialog = true;
                        return;
                }

                _ConfirmDestination(showConfirmation);
            }
        }

        /// <summary>
        /// Second step. Users, Vendors and Contacts open the expected-text dialog. The other listed
        /// types upload at once unless IsInternalUser is set. Unlisted types return without doing
        /// anything.
        /// </summary>
        private void _ConfirmDestination(bool showConfirmation = true)
        {
            if (showConfirmation)
            {
                switch (NavigationParam.ImportType)
                {
                    case Models.ImportType.Users:
                    case Models.ImportType.Vendors:
                    case Models.ImportType.Contacts:
                        ShowEnterExpectedTextDialog = true;
                        break;

                    case Models.ImportType.CostCodes:
                    case Models.ImportType.Locations:
                    case Models.ImportType.Submittals:
                    case Models.ImportType.Punch:
                    case Models.ImportType.Schedule:
                    case Models.ImportType.CustomSegmentsFlat:
                    case Models.ImportType.CustomSegmentsTiered:
                        if(!IsInternalUser) UploadValidsCommand.Execute(null);
                        break;

                    default:
                        return;
                }
            }

            // Reached for every listed type, or when showConfirmation is false. Internal users
            // always get the expected-text dialog instead of the immediate upload.
            if (IsInternalUser)
            {
                ShowEnterExpectedTextDialog = true;
            }
        }

        /// <summary>
        /// Shared by the upload and retry paths. With no internet access, it shows the message and
        /// leaves Progress and UploadTask unchanged.
        /// </summary>
        private async void _UploadRecordsCommand(IEnumerable<BaseImportModel> recordsToUpload)
        {
            if (!await _connectionService.HasInternetAccessAsync())
            {
                _ShowNoInternetMessage();
            }
            else
            {
                // Materialising here fixes the set of rows, and so the progress total, before the
                // upload services change the flags that the retry filter reads.
                var toUploadList = recordsToUpload.ToList();
                Progress = new ProgressPayload(0d, toUploadList?.Count ?? 0);
                // NotifyTask.Create starts _UploadRecords and tracks its completion. The
                // UploadTask setter then wires the status observer that refreshes the table.
                UploadTask = NotifyTask.Create(_UploadRecords(toUploadList));
            }
        }

        /// <summary>
        /// Exceptions are reported, and the upload then finishes with every row it was given
        /// shown as failed. IsBusy is always cleared.
        /// </summary>
        private async Task _UploadRecords(IEnumerable<BaseImportModel> recordsToUpload)
        {
            try
            {
                IsBusy = true;
                // Switching IsFinishedUploading back to false puts the view into the upload phase
                // for a retry. It is set on the captured dispatcher's thread.
                await _dispatcher.InvokeAsync(() => IsFinishedUploading = false);

                // A null input becomes an empty list, so the service always receives a list.
                var recordsList = recordsToUpload?.ToList() 
                                  ?? new List<BaseImportModel>();

                // Every upload argument comes from NavigationParam. _UploadImport switches on
                // NavigationParam.ImportType itself, which here is the same value passed as
                // importType.
                var result = await _UploadImport(NavigationParam.SelectedSegmentId, NavigationParam.ImportType, NavigationParam.IsProjectLevel, recordsList);

                // A null result sets ImportErrors to null. DisplayRecords and IsTableShown guard
                // that case with null-conditional checks.
                ImportErrors = result?.Errors;

                // Example: a result with SuccessfulRowCount 8 gives SuccessfulImport formatted
                // with 8, and a null result gives 0.
                var successCount = result?.SuccessfulRowCount ?? 0;

                _dispatcher.Invoke(() =>
                {
                    SuccessfulImportCount = successCount;
                    // The setter raises SuccessfulImport only when the count changes. This
                    // explicit raise also refreshes it when a retry ends with the same count as
                    // before.
                    RaisePropertyChanged(nameof(SuccessfulImport));
                    // The setter raises only IsTableShown. DisplayRecords is refreshed when the
                    // UploadTask status observer fires on completion.
                    IsFinishedUploading = true;
                });
            }
            catch (Exception exception)
            {
                BugsnagHelper.Error(exception);
                // Every row handed to this upload becomes an error row, so the user can export or
                // retry them. A null input leaves ImportErrors null.
                ImportErrors = recordsToUpload?.ToList();
                _dispatcher.Invoke(() =>
                {
                    SuccessfulImportCount = 0;
                    IsFinishedUploading = true;
                });
            }
            finally
            {
                // Runs on success and on failure, so IsBusy is cleared either way.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Each project-level case comes before its company case, so its when guard decides first.
        /// Types with only a project case fall through at company level to the
        /// NotImplementedException below, which _UploadRecords catches.
        /// </summary>
        private async Task<ISyncResult> _UploadImport(long selectedSegmentId, ImportType importType, bool isProjectLevel, IEnumerable<BaseImportModel> recordsToUpload)
        {
            switch (NavigationParam.ImportType)
            {
                case Models.ImportType.Users when isProjectLevel:
                    return await _userUploadService.UploadProjectImportAsync(recordsToUpload?.Cast<ImportUserModel>().ToList(), _applicationState.Company.Id, _applicationState.Project, Progress);
                case Models.ImportType.Users:
                    return await _userUploadService.UploadCompanyImportAsync(recordsToUpload?.Cast<ImportUserModel>().ToList(), _applicationState.Company.Id, Progress);

                case Models.ImportType.Vendors when isProjectLevel:
                    return await _vendorUploadService.UploadProjectImportAsync(recordsToUpload?.Cast<ImportVendorModel>().ToList(), _applicationState.Company.Id, _applicationState.Project, Progress);
                case Models.ImportType.Vendors:
                    return await _vendorUploadService.UploadCompanyImportAsync(recordsToUpload?.Cast<ImportVendorModel>().ToList(), _applicationState.Company.Id, Progress);

                case Models.ImportType.CustomSegmentsFlat when isProjectLevel:
                    return await _customSegmentsFlatUploadService.UploadProjectImportAsync(selectedSegmentId, recordsToUpload?.Cast<ImportSegmentItemFlatModel>().ToList(), _applicationState.Company.Id, _applicationState.Project.Id, Progress);
                case Models.ImportType.CustomSegmentsFlat:
                    return await _customSegmentsFlatUploadService.UploadCompanyImportAsync(selectedSegmentId, recordsToUpload?.Cast<ImportSegmentItemFlatModel>().ToList(), _applicationState.Company.Id, Progress);

                case Models.ImportType.CustomSegmentsTiered when isProjectLevel:
                    return await _customSegmentsTieredService.UploadProjectImportAsync(selectedSegmentId, recordsToUpload?.Cast<ImportSegmentItemTieredModel>().ToList(), _applicationState.Project.Id, Progress);
                case Models.ImportType.CustomSegmentsTiered:
                    return await _customSegmentsTieredService.UploadCompanyImportAsync(selectedSegmentId, recordsToUpload?.Cast<ImportSegmentItemTieredModel>().ToList(), _applicationState.Company.Id, Progress);

                case Models.ImportType.CostCodes when isProjectLevel:
                    return await _costCodeUploadService.UploadProjectImportAsync(recordsToUpload?.Cast<ImportCostCodeModel>().ToList(), _applicationState.Company.Id, _applicationState.Project, Progress);
                case Models.ImportType.CostCodes:
                    // Company-level cost codes need the holder to be a CostCodeImportsHolder with
                    // a CostCodeListServerId. Otherwise the throw is caught by _UploadRecords and
                    // every row is shown as failed.
                    var costCodeListServerId = (NavigationParam.ImportsHolder as CostCodeImportsHolder)?.CostCodeListServerId;
                    if (!costCodeListServerId.HasValue) throw new Exception("No Cost Code List ServerId was found");
                    return await _costCodeUploadService.UploadCompanyImportAsync(recordsToUpload?.Cast<ImportCostCodeModel>().ToList(), _applicationState.Company.Id,
                        costCodeListServerId.Value, Progress);

                case Models.ImportType.Locations when isProjectLevel:
                    return await _locationUploadService.UploadProjectImportAsync(recordsToUpload?.Cast<ImportLocationModel>().ToList(), _applicationState.Project, Progress);

                case Models.ImportType.Schedule when isProjectLevel:
                    // Schedule uploads also pass NavigationParam.ScheduleTempFile to the service,
                    // along with the project Id.
                    return await _scheduleUploadService.UploadProjectImportAsync(recordsToUpload?.Cast<ImportScheduleModel>().ToList(), _applicationState.Project.Id, Progress, NavigationParam.ScheduleTempFile);

                case Models.ImportType.Submittals when isProjectLevel:
                    return await _submittalUploadService.UploadProjectImportAsync(recordsToUpload?.Cast<ImportSubmittalModel>().ToList(), _applicationState.Company.Id, _applicationState.Project, Progress);

                case Models.ImportType.Punch when isProjectLevel:
                    return await _punchUploadService.UploadProjectImportAsync(recordsToUpload?.Cast<ImportPunchModel>().ToList(), _applicationState.Project, Progress);

                case Models.ImportType.Contacts when isProjectLevel:
                    return await _contactUploadService.UploadProjectImportAsync(recordsToUpload?.Cast<ImportContactModel>().ToList(), _applicationState.Company.Id, _applicationState.Project, Progress);
            }

            // Caught by _UploadRecords, so the user sees every row as failed and the exception
            // goes to Bugsnag.
            throw new NotImplementedException(importType switch
            {
                Models.ImportType.Locations or Models.ImportType.Schedule or Models.ImportType.Submittals
                    or Models.ImportType.Punch or Models.ImportType.Contacts => $"Import Type Company {importType} upload is not implemented.",
                _ => $"Import Type {importType} upload is not implemented."
            });
        }
        #endregion Event Handlers

        /// <summary>
        /// MessageBox.Show is modal. The calling command handler returns only after the user closes
        /// it.
        /// </summary>
        private static void _ShowNoInternetMessage()
        {
            MessageBox.Show(Resources.LostInternetConnectionError, Resources.Error);
        }
    }
}
