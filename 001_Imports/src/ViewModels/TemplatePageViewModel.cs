/*
 * Runs the template step of the import wizard. OnNavigatedTo takes a NavigationParameter, keeps it
 * as the shared state and starts loading the custom segments in the background. Picking a segment
 * writes the import type and segment id into that same NavigationParameter. Save Template, Next
 * and Back then read it, sometimes rewrite its fields, and hand the same instance to the
 * navigation service. Blank Excel templates are downloaded from links built once per process from
 * a base address. Existing user, vendor or schedule data can be exported through the matching
 * export service, with ProcessFileTask exposing the running export to bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Imports.Helpers;
using Imports.Models;
using Imports.Services;
using Imports.Services.Exporters;
using Imports.Utilities;
using Microsoft.Win32;
using Nito.Mvvm;
using Prism.Commands;
using Prism.Regions;
using Veldalin.Api.Models.Segments;
using Veldalin.Imports;
using Veldalin.Utilities.Analytics;

namespace Imports.ViewModels
{
    public class TemplatePageViewModel : ViewModelBase
    {
        /// <summary>
        /// Export services used only by _SaveDataTask, one each for the three import types that
        /// support exporting existing data.
        /// </summary>
        private readonly ScheduleExportService _scheduleExportService;
        private readonly UserExportService _userExportService;
        private readonly VendorExportService _vendorExportService;

        /// <summary>
        /// Supplies the project or company id that goes into the blank-template file name in
        /// _SaveTemplate.
        /// </summary>
        private readonly IApplicationState _applicationState;
        private readonly INavigationService _navigationService;
        private readonly ILaunchDarklyService _launchDarklyService;
        private readonly ISegmentsHelper _segmentsHelper;

        /// <summary>
        /// Backing field for SelectedSegment. It is written directly in _Back because the property
        /// setter ignores null.
        /// </summary>
        private Segment _selectedSegment;
        /// <summary>
        /// Shared wizard state, received in OnNavigatedTo. SelectedSegment, _SaveTemplate and
        /// _NextPage mutate its fields in place before it is passed on to the next page.
        /// </summary>
        private NavigationParameter _navigationParam;

        // Reads the template bucket name from assembly metadata, with a default bucket as fallback.
        // The VELDALIN_TEMPLATES_URL environment variable, when set, names another address.
        private static string _GetTemplateBucketUrl()
        {
            // The override wins over the assembly metadata whenever it is non-empty.
            var templatesUrl = Environment.GetEnvironmentVariable("VELDALIN_TEMPLATES_URL");
            if (!string.IsNullOrEmpty(templatesUrl))
            {
                // Trailing slashes are trimmed because every template link appends "/file.xlsx". A
                // value ending in "/" would otherwise produce a double separator.
                return templatesUrl.TrimEnd('/');
            }

            // Takes the first metadata entry whose key matches exactly. If none exists, or its
            // value is null, the built-in bucket name is used.
            var bucketName = Assembly.GetExecutingAssembly()
                .GetCustomAttributes<AssemblyMetadataAttribute>()
                .FirstOrDefault(a => a.Key == "TemplateBucketName")?.Value ?? "veldalin-imports-templates";
            return $"https://{bucketName}.s3.amazonaws.com";
        }

        /// <summary>
        /// Static initializers run in textual order, so this field must stay above TemplateLinks.
        /// Moved below it, the links would be built while it is still null. It is resolved once per
        /// process, so changing the environment variable afterwards has no effect.
        /// </summary>
        private static readonly string _VELDALIN_IMPORTS_TEMPLATES_S3_URL = _GetTemplateBucketUrl();
        
        /// <summary>
        /// Maps each import type to the URL of its blank template. _SaveTemplate indexes it
        /// directly, so a type missing here throws KeyNotFoundException there, which lands in the
        /// generic catch and shows the download error message.
        /// </summary>
        private static readonly Dictionary<ImportType, string> TemplateLinks = new Dictionary<ImportType, string>()
        {
            {Models.ImportType.Contacts, $"{_VELDALIN_IMPORTS_TEMPLATES_S3_URL}/import_template_contacts.xlsx"},
            {Models.ImportType.CostCodes, $"{_VELDALIN_IMPORTS_TEMPLATES_S3_URL}/import_template_cost_codes.xlsx"},
            {Models.ImportType.CustomSegmentsFlat, $"{_VELDALIN_IMPORTS_TEMPLATES_S3_URL}/import_template_custom_segments_flat.xlsx"},
            {Models.ImportType.CustomSegmentsTiered, $"{_VELDALIN_IMPORTS_TEMPLATES_S3_URL}/import_template_custom_segments_tiered.xlsx"},
            {Models.ImportType.Locations, $"{_VELDALIN_IMPORTS_TEMPLATES_S3_URL}/import_template_locations.xlsx"},
            {Models.ImportType.Punch, $"{_VELDALIN_IMPORTS_TEMPLATES_S3_URL}/import_template_punchlist.xlsx"},
            {Models.ImportType.Schedule, $"{_VELDALIN_IMPORTS_TEMPLATES_S3_URL}/import_template_schedule_v2.xlsx"},
            {Models.ImportType.Submittals, $"{_VELDALIN_IMPORTS_TEMPLATES_S3_URL}/import_template_submittals.xlsx"},
            {Models.ImportType.Users, $"{_VELDALIN_IMPORTS_TEMPLATES_S3_URL}/import_template_users_v3.xlsx"},
            {Models.ImportType.Vendors, $"{_VELDALIN_IMPORTS_TEMPLATES_S3_URL}/import_template_vendors.xlsx"}
        };

        /// <summary>
        /// Starts as an already completed task, so bindings to ProcessFileTask see a finished,
        /// non-null task before any export has run.
        /// </summary>
        private NotifyTask _processFileTask = NotifyTask.Create(Task.CompletedTask);

        public TemplatePageViewModel(
            ScheduleExportService scheduleExportService,
            UserExportService userExportService,
            VendorExportService vendorExportService,
            IApplicationState applicationState,
            INavigationService navigationService,
            ILaunchDarklyService launchDarklyService,
            ISegmentsHelper segmentsHelper)
        {
            _scheduleExportService = scheduleExportService;
            _userExportService = userExportService;
            _vendorExportService = vendorExportService;
            _applicationState = applicationState;
            _navigationService = navigationService;
            _launchDarklyService = launchDarklyService;
            _segmentsHelper = segmentsHelper;

            SaveTemplateCommand = new DelegateCommand(_SaveTemplate);
            // In the segment step, Next waits for a segment to be picked.
            NextPageCommand = new DelegateCommand(() => _NextPage(true), () => !IsSelectSegmentAction || IsSegmentSelected)
                .ObservesProperty(() => IsSegmentSelected).ObservesProperty(() => IsSelectSegmentAction);
            // Both export commands share _SaveExistingData and differ only in the isBackup flag
            // passed through to the export service.
            SaveBackupCommand = new DelegateCommand(() => _SaveExistingData(true));
            SaveExistingDataCommand = new DelegateCommand(() => _SaveExistingData(false));

            BackCommand = new DelegateCommand(_Back);
        }

        public System.Windows.Input.ICommand SaveTemplateCommand { get; }
        public System.Windows.Input.ICommand NextPageCommand { get; }
        public System.Windows.Input.ICommand SaveBackupCommand { get; }
        public System.Windows.Input.ICommand SaveExistingDataCommand { get; }
        public System.Windows.Input.ICommand BackCommand { get; }

        /// <summary>
        /// Filled asynchronously by _RetrieveSegmentsData after navigation. It stays null until the
        /// first fetch ends, and becomes an empty list if the fetch fails.
        /// </summary>
        public IList<Segment> CustomSegments { get; set; }


        public Segment SelectedSegment
        {
            get => _selectedSegment;
            set
            {
                // A null assignment, such as from a binding clearing its selection, is ignored.
                // Only _Back clears the selection, and it does so through the field.
                if (value != null)
                {
                    // NavigationParam must already be set when a non-null segment arrives, because
                    // the segment's type and id are written into it. This mutates the existing
                    // instance, so the NavigationParam setter's notifications do not fire.
                    NavigationParam.ImportType = _GetImportType(value);
                    NavigationParam.SelectedSegmentId = value.Id;
                    _selectedSegment = value;
                    RaisePropertyChanged(nameof(IsSegmentSelected));
                }
            }
        }

        /// <summary>
        /// Drives NextPageCommand's CanExecute while the page is in the Select action.
        /// </summary>
        public bool IsSegmentSelected => SelectedSegment != null;

        public NavigationParameter NavigationParam
        {
            get => _navigationParam;
            private set
            {
                // The dependent display properties are recomputed from NavigationParam, so they
                // are re-raised only when a different value is assigned. Changing fields on the
                // current instance does not pass through here.
                if (_navigationParam != value)
                {
                    _navigationParam = value;
                    RaisePropertyChanged(nameof(ImportAction));
                    RaisePropertyChanged(nameof(ImportType));
                    RaisePropertyChanged(nameof(ImportTitle));
                    RaisePropertyChanged(nameof(Header));
                    RaisePropertyChanged(nameof(HelpPageLink));
                    RaisePropertyChanged(nameof(SelectedSegment));
                    RaisePropertyChanged(nameof(NavigationParam));
                }
            }
        }

        public NotifyTask ProcessFileTask
        {
            get => _processFileTask;
            set => SetProperty(ref _processFileTask, value);
        }

        /// <summary>
        /// Turns the enum name into a localized string through ResourceStringHelper, for example
        /// ImportType.Users becomes the lookup key "Users".
        /// </summary>
        public string ImportType => ResourceStringHelper.GetString(NavigationParam?.ImportType.ToString());

        public bool IsUser => NavigationParam?.ImportType == Models.ImportType.Users;

        public string ImportAction => ResourceStringHelper.GetString(NavigationParam?.ImportAction.ToString());

        public string ImportTitle
        {
            get
            {
                if (NavigationParam == null)
                {
                    return string.Empty;
                }

                var action = NavigationParam.ImportAction.ToString();
                var type = NavigationParam.ImportType.ToString();
                // The resource key is the action name followed by the type name. For example,
                // ImportAction Add with ImportType Users gives the key "AddUsers", and if that
                // resource is blank the title falls back to "Add Users".
                var key = action + type;

                var title = Properties.Resources.ResourceManager.GetString(key, System.Globalization.CultureInfo.CurrentUICulture);
                // Fallback in case resx entries are not yet added
                return string.IsNullOrWhiteSpace(title) ? $"{action} {type}" : title;
            }
        }
        public string Header
        {
            get
            {
                switch (NavigationParam?.ImportType)
                {
                    // Users and Vendors share one header. A null NavigationParam or a type not
                    // listed here gives an empty header.
                    case Models.ImportType.Users:
                    case Models.ImportType.Vendors:
                        return Properties.Resources.PrepareUserTitle;
                    case Models.ImportType.CostCodes:
                        return Properties.Resources.PrepareCostCodesTitle;
                    case Models.ImportType.CustomSegmentsFlat:
                    case Models.ImportType.CustomSegmentsTiered:
                        return Properties.Resources.PrepareYourBudgetCodeSegment;
                    case Models.ImportType.Locations:
                        return Properties.Resources.PrepareLocationsTitle;
                    case Models.ImportType.Schedule:
                        return Properties.Resources.PrepareScheduleTitle;
                    case Models.ImportType.Submittals:
                        return Properties.Resources.PrepareSubmittalsTitle;
                    case Models.ImportType.Contacts:
                        return Properties.Resources.PrepareContactsTitle;
                    case Models.ImportType.Punch:
                        return Properties.Resources.PreparePunchTitle;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// The link depends on both the import type and whether the import is project-level or
        /// company-level.
        /// </summary>
        public string HelpPageLink
        {
            get
            {
                if (NavigationParam == null)
                {
                    return string.Empty;
                }

                return SupportLinkHelper.GetSupportLinkForTemplatePage(NavigationParam.ImportType,
                    NavigationParam.IsProjectLevel);
            }
        }

        public bool IsAddAction => NavigationParam?.ImportAction == ImportConstants.ImportAction.Add;
        public bool IsUpdateAction => NavigationParam?.ImportAction == ImportConstants.ImportAction.Update;
        /// <summary>
        /// True for Add or Update and false for Select; false for every flag when NavigationParam
        /// is null.
        /// </summary>
        public bool IsAddOrUpdateAction => NavigationParam?.ImportAction == ImportConstants.ImportAction.Update ||
                                           NavigationParam?.ImportAction == ImportConstants.ImportAction.Add;
        public bool IsSelectSegmentAction => NavigationParam?.ImportAction == ImportConstants.ImportAction.Select;

        /// <summary>
        /// Called by Prism on each arrival, including when _NextPage navigates back to TemplatePage
        /// in Add mode.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // Looks up the entry keyed "NavigationParam". If it is absent, the default pair has a
            // null Value, the cast yields null and the current state is left unchanged.
            var param = (NavigationParameter)navigationContext.Parameters.FirstOrDefault(kvp => kvp.Key == "NavigationParam").Value;
            if (param != null)
            {
                NavigationParam = param;
                // Fire-and-forget: the async void method returns at its first await, so
                // CustomSegments is usually still unset when the notifications below are raised.
                // It raises them again once the fetch ends.
                _RetrieveSegmentsData(NavigationParam.IsProjectLevel);
                // The NavigationParam setter does not raise the action flags, IsUser or
                // CustomSegments, so they are raised here. HelpPageLink and SelectedSegment are
                // repeated for the case where the setter skipped because the same instance came
                // back.
                RaisePropertyChanged(nameof(IsAddAction));
                RaisePropertyChanged(nameof(IsUpdateAction));
                RaisePropertyChanged(nameof(IsAddOrUpdateAction));
                RaisePropertyChanged(nameof(IsUser));
                RaisePropertyChanged(nameof(IsSelectSegmentAction));
                RaisePropertyChanged(nameof(HelpPageLink));
                RaisePropertyChanged(nameof(CustomSegments));
                RaisePropertyChanged(nameof(SelectedSegment));
            }
        }

#region Methods

        /// <summary>
        /// Builds a suggested file name and reports the download to analytics. It then asks the
        /// user for a path, downloads the type's template there, opens it, and moves on with
        /// _NextPage(false).
        /// </summary>
        private void _SaveTemplate()
        {
            try
            {
                var isProjectLevel = NavigationParam.IsProjectLevel;
                // The id inserted into the file name comes from the current project for
                // project-level imports and from the company otherwise.
                var entityId = isProjectLevel ? _applicationState.Project.Id : _applicationState.Company.Id;
                string fileName = null;
                switch (NavigationParam.ImportType)
                {
                    case Models.ImportType.Users:
                        // Each name has the form "<type resource>_<FileBlankTemplateName formatted
                        // with entityId>.xlsx". Only the type prefix and the analytics call vary
                        // between cases.
                        fileName = $"{Properties.Resources.Users}_{String.Format(Properties.Resources.FileBlankTemplateName, entityId)}.xlsx";
                        _ReportSaveUserTemplateAnalytics(isProjectLevel);
                        break;
                    case Models.ImportType.Vendors:
                        fileName = $"{Properties.Resources.Vendors}_{String.Format(Properties.Resources.FileBlankTemplateName, entityId)}.xlsx";
                        _ReportSaveVendorTemplateAnalytics(isProjectLevel);
                        break;
                    case Models.ImportType.CostCodes:
                    case Models.ImportType.CustomSegmentsFlat:
                    case Models.ImportType.CustomSegmentsTiered:
                        // Cost codes opened straight from ToolPage have no SelectedSegment and
                        // take the default branch. The structure is compared case-insensitively.
                        // "Tiered", "tiered" and "TIERED" all take the same branch.
                        switch (SelectedSegment?.Structure.ToLower())
                        {
                            // For a tiered segment, Type is compared exactly against "cost_code".
                            // A match is treated as the cost-code template, and any other tiered
                            // segment uses the tiered custom-segment template named after the
                            // segment.
                            case "tiered":
                                if (SelectedSegment.Type == "cost_code")
                                {
                                    NavigationParam.ImportType = Models.ImportType.CostCodes;
                                    fileName =
                                        $"{Properties.Resources.CostCodes}_{String.Format(Properties.Resources.FileBlankTemplateName, entityId)}.xlsx";
                                    _ReportSaveCostCodeTemplateAnalytics(isProjectLevel);
                                    // This break leaves the inner switch from inside the if, so
                                    // the tiered custom-segment assignments below are skipped for
                                    // cost-code segments.
                                    break;
                                }

                                NavigationParam.ImportType = Models.ImportType.CustomSegmentsTiered;
                                fileName =
                                    $"{SelectedSegment.Name.Replace("\\", "")}_{string.Format(Properties.Resources.FileBlankTemplateName, entityId)}.xlsx";
                                _ReportSaveCostCodeTemplateAnalytics(isProjectLevel);
                                break;

                            case "flat":
                                NavigationParam.ImportType = Models.ImportType.CustomSegmentsFlat;
                                fileName =
                                    $"{SelectedSegment.Name.Replace("\\", "")}_{string.Format(Properties.Resources.FileBlankTemplateName, entityId)}.xlsx";
                                _ReportSaveCostCodeTemplateAnalytics(isProjectLevel);
                                break;

                            // No segment, or a structure other than tiered or flat, keeps the
                            // current ImportType and falls back to a cost-code file name.
                            default:
                                fileName =
                                    $"{Properties.Resources.CostCodes}_{String.Format(Properties.Resources.FileBlankTemplateName, entityId)}.xlsx";
                                _ReportSaveCostCodeTemplateAnalytics(isProjectLevel);
                                break;
                        }

                        break;

                    case Models.ImportType.Locations:
                        fileName =
                            $"{Properties.Resources.Locations}_{String.Format(Properties.Resources.FileBlankTemplateName, entityId)}.xlsx";
                        _ReportSaveLocationTemplateAnalytics();
                        break;
                    case Models.ImportType.Schedule:
                        fileName =
                            $"{Properties.Resources.Schedule}_{String.Format(Properties.Resources.FileBlankTemplateName, entityId)}.xlsx";
                        _ReportSaveScheduleTemplateAnalytics();
                        break;
                    case Models.ImportType.Submittals:
                        fileName =
                            $"{Properties.Resources.Submittals}_{String.Format(Properties.Resources.FileBlankTemplateName, entityId)}.xlsx";
                        _ReportSaveSubmittalsTemplateAnalytics();
                        break;
                    case Models.ImportType.Contacts:
                        fileName =
                            $"{Properties.Resources.Contacts}_{String.Format(Properties.Resources.FileBlankTemplateName, entityId)}.xlsx";
                        _ReportSaveContactListTemplateAnalytics();
                        break;
                    case Models.ImportType.Punch:
                        fileName =
                            $"{Properties.Resources.PunchList}_{String.Format(Properties.Resources.FileBlankTemplateName, entityId)}.xlsx";
                        _ReportSavePunchListTemplateAnalytics();
                        break;
                }

                // A type not handled by the switch leaves fileName null, so the dialog opens
                // without a suggested name.
                var saveFileDialog = new SaveFileDialog() {FileName = fileName};

                // ShowDialog returns a nullable bool. Only an explicit true proceeds, while cancel
                // (false) and null both skip the download.
                if (saveFileDialog.ShowDialog() == true)
                {
                    using (WebClient client = new WebClient())
                    {
                        // The URL is chosen by NavigationParam.ImportType after the cost-code
                        // branch may have rewritten it. A flat segment therefore downloads the
                        // flat template even if the page was opened as a tiered one.
                        client.DownloadFile(TemplateLinks[NavigationParam.ImportType], saveFileDialog.FileName);
                        // Opens the downloaded file with whatever program the shell associates
                        // with it. This can throw the Win32Exception handled below even though the
                        // download succeeded.
                        System.Diagnostics.Process.Start(saveFileDialog.FileName);
                    }
                }

                // Runs whether the dialog was confirmed or cancelled, so the wizard advances
                // either way. Any exception above skips it and keeps the user on this page.
                _NextPage(false);
            }
            catch (System.ComponentModel.Win32Exception e) when (e.NativeErrorCode == 1155)
            {
                // Only a Win32Exception with native code 1155 takes this path. It is logged at
                // info level, with a message about viewing the file rather than downloading it.
                BugsnagHelper.Info(e);
                MessageBox.Show(Properties.Resources.TemplateViewErrorMessage, Properties.Resources.Error);
            }
            catch (Exception e)
            {
                // Every other failure, including download errors and a missing TemplateLinks
                // entry, is logged as an error and reported as a download failure.
                BugsnagHelper.Error(e);
                MessageBox.Show(Properties.Resources.TemplateDownloadErrorMessage, Properties.Resources.Error);
            }
        }

        /// <summary>
        /// Replaces ProcessFileTask with a new NotifyTask so bindings can track the export. A
        /// previous export still running is not awaited or cancelled here.
        /// </summary>
        private void _SaveExistingData(bool isBackup)
        {
            ProcessFileTask = NotifyTask.Create(_SaveDataTask(isBackup));
        }

        /// <summary>
        /// Dispatches to the export service for the current type, passing the project-level flag
        /// and whether this is a backup.
        /// </summary>
        private async Task _SaveDataTask(bool isBackup)
        {
            try
            {
                // Only Users, Vendors and Schedule are handled. For any other type the task
                // completes at once without exporting anything.
                switch (NavigationParam.ImportType)
                {
                    case Models.ImportType.Users:
                        await _userExportService.DownloadDataAsync(NavigationParam.IsProjectLevel, isBackup);
                        break;
                    case Models.ImportType.Vendors:
                        await _vendorExportService.DownloadDataAsync(NavigationParam.IsProjectLevel, isBackup);
                        break;
                    case Models.ImportType.Schedule:
                        await _scheduleExportService.DownloadDataAsync(NavigationParam.IsProjectLevel, isBackup);
                        break;
                }
            }
            catch (Exception e)
            {
                // The exception is handled inside the task, so the NotifyTask in ProcessFileTask
                // completes successfully even when the export failed; the user sees only the
                // message box.
                BugsnagHelper.Error(e);
                MessageBox.Show(Properties.Resources.UnknownImportError, Properties.Resources.Error);
            }
        }
        private void _Back()
        {
            // Clearing through the property setter raises the dependent display properties, which
            // then return their empty values.
            NavigationParam = null;
            // The field is written directly because the SelectedSegment setter ignores null.
            // IsSegmentSelected is raised by hand for the same reason.
            _selectedSegment = null;
            RaisePropertyChanged(nameof(IsSegmentSelected));
            // NavigationParam is null at this point, so ToolPage receives no parameter.
            _navigationService.Navigate("ToolPage", NavigationParam);
        }

        /// <summary>
        /// downloadSkipped is true when Next is pressed without downloading, which records a
        /// per-type "skipped" event. It is false when called after _SaveTemplate, which has already
        /// reported the download.
        /// </summary>
        private void _NextPage(bool downloadSkipped)
        {
            // Captured before the switch. The two custom-segment cases reassign it to the same
            // value, so the type carried into Add mode is the current one.
            var importType = NavigationParam.ImportType;
            if (downloadSkipped)
            {
                string analyticsEvent;
                switch (NavigationParam.ImportType)
                {
                    case Models.ImportType.Users:
                        analyticsEvent = NavigationParam.IsProjectLevel
                            ? AnalyticsEvents.ImportsEvents.PROJECT_USER_TEMPLATE_DOWNLOAD_SKIPPED
                            : AnalyticsEvents.ImportsEvents.COMPANY_USER_TEMPLATE_DOWNLOAD_SKIPPED;
                        AnalyticsClient.Current.TrackEventAsync(analyticsEvent);
                        break;
                    case Models.ImportType.Vendors:
                        analyticsEvent = NavigationParam.IsProjectLevel
                            ? AnalyticsEvents.ImportsEvents.PROJECT_VENDOR_TEMPLATE_DOWNLOAD_SKIPPED
                            : AnalyticsEvents.ImportsEvents.COMPANY_VENDOR_TEMPLATE_DOWNLOAD_SKIPPED;
                        AnalyticsClient.Current.TrackEventAsync(analyticsEvent);
                        break;
                    case Models.ImportType.CustomSegmentsFlat:
                        importType = Models.ImportType.CustomSegmentsFlat;
                        analyticsEvent = NavigationParam.IsProjectLevel
                            ? AnalyticsEvents.ImportsEvents.PROJECT_FLAT_SEGMENT_TEMPLATE_DOWNLOAD_SKIPPED
                            : AnalyticsEvents.ImportsEvents.COMPANY_FLAT_SEGMENT_TEMPLATE_DOWNLOAD_SKIPPED;
                        AnalyticsClient.Current.TrackEventAsync(analyticsEvent);
                        break;
                    case Models.ImportType.CustomSegmentsTiered:
                        importType = Models.ImportType.CustomSegmentsTiered;
                        analyticsEvent = NavigationParam.IsProjectLevel
                            ? AnalyticsEvents.ImportsEvents.PROJECT_TIERED_SEGMENT_TEMPLATE_DOWNLOAD_SKIPPED
                            : AnalyticsEvents.ImportsEvents.COMPANY_TIERED_SEGMENT_TEMPLATE_DOWNLOAD_SKIPPED;
                        AnalyticsClient.Current.TrackEventAsync(analyticsEvent);
                        break;
                    case Models.ImportType.CostCodes:
                        analyticsEvent = NavigationParam.IsProjectLevel
                            ? AnalyticsEvents.ImportsEvents.PROJECT_COST_CODE_TEMPLATE_DOWNLOAD_SKIPPED
                            : AnalyticsEvents.ImportsEvents.COMPANY_COST_CODE_TEMPLATE_DOWNLOAD_SKIPPED;
                        AnalyticsClient.Current.TrackEventAsync(analyticsEvent);
                        break;
                    // Locations, Contacts, Punch and Schedule always send the project-level event,
                    // whatever IsProjectLevel holds.
                    case Models.ImportType.Locations:
                        AnalyticsClient.Current.TrackEventAsync(
                            AnalyticsEvents.ImportsEvents.PROJECT_LOCATION_TEMPLATE_DOWNLOAD_SKIPPED);
                        break;
                    case Models.ImportType.Contacts:
                        AnalyticsClient.Current.TrackEventAsync(
                            AnalyticsEvents.ImportsEvents.PROJECT_CONTACT_TEMPLATE_DOWNLOAD_SKIPPED);
                        break;
                    case Models.ImportType.Punch:
                        AnalyticsClient.Current.TrackEventAsync(
                            AnalyticsEvents.ImportsEvents.PROJECT_PUNCH_TEMPLATE_DOWNLOAD_SKIPPED);
                        break;
                    case Models.ImportType.Schedule:
                        AnalyticsClient.Current.TrackEventAsync(
                            AnalyticsEvents.ImportsEvents.PROJECT_SCHEDULE_TEMPLATE_DOWNLOAD_SKIPPED);
                        break;
                    // Submittals uses a literal event name instead of an AnalyticsEvents constant.
                    case Models.ImportType.Submittals:
                        AnalyticsClient.Current.TrackEventAsync(
                            "ux.imports.submittal.project.template_download_skipped");
                        break;
                }
            }

            // In the Select action the page reloads itself as an Add step for the chosen segment.
            // Otherwise the wizard moves on to SelectTemplatePage.
            if (NavigationParam.ImportAction == ImportConstants.ImportAction.Select)
            {
                // Switching to Add also makes IsSelectSegmentAction false, which stops
                // NextPageCommand from waiting for a segment on the reloaded page.
                NavigationParam.ImportAction = ImportConstants.ImportAction.Add;
                NavigationParam.ImportType = importType;
                // Cleared so the Add step does not carry over any holder from the earlier step.
                NavigationParam.ImportsHolder = null;
                if (_selectedSegment != null)
                {
                    NavigationParam.SelectedSegmentId = _selectedSegment.Id;
                }
                // The same NavigationParameter instance is passed on, so the next page sees every
                // field written above.
                _navigationService.Navigate("TemplatePage", NavigationParam);
            }
            else
            {
                // Add and Update both continue here with the parameter unchanged apart from what
                // _SaveTemplate may have rewritten.
                _navigationService.Navigate("SelectTemplatePage", NavigationParam);
            }
        }


        /// <summary>
        /// Picks the project or company variant of the event. The tracking call's task is not
        /// awaited, so reporting never delays the save flow.
        /// </summary>
        private static void _ReportSaveUserTemplateAnalytics(bool isProjectLevel)
        {
            string analyticsEvent = isProjectLevel
                ? AnalyticsEvents.ImportsEvents.PROJECT_USER_TEMPLATE_DOWNLOADED
                : AnalyticsEvents.ImportsEvents.COMPANY_USER_TEMPLATE_DOWNLOADED;
            // Any exception stored in the returned task is not observed here.
            AnalyticsClient.Current.TrackEventAsync(analyticsEvent);
        }

        private static void _ReportSaveVendorTemplateAnalytics(bool isProjectLevel)
        {
            string analyticsEvent = isProjectLevel
                ? AnalyticsEvents.ImportsEvents.PROJECT_VENDOR_TEMPLATE_DOWNLOADED
                : AnalyticsEvents.ImportsEvents.COMPANY_VENDOR_TEMPLATE_DOWNLOADED;
            AnalyticsClient.Current.TrackEventAsync(analyticsEvent);
        }

        /// <summary>
        /// Shared by all three cost-code and custom-segment branches of _SaveTemplate, so flat and
        /// tiered segment downloads report the cost-code event too.
        /// </summary>
        private static void _ReportSaveCostCodeTemplateAnalytics(bool isProjectLevel)
        {
            string analyticsEvent = isProjectLevel
                ? AnalyticsEvents.ImportsEvents.PROJECT_COST_CODE_TEMPLATE_DOWNLOADED
                : AnalyticsEvents.ImportsEvents.COMPANY_COST_CODE_TEMPLATE_DOWNLOADED;
            AnalyticsClient.Current.TrackEventAsync(analyticsEvent);
        }

        private static void _ReportSaveLocationTemplateAnalytics()
        {
            AnalyticsClient.Current.TrackEventAsync(AnalyticsEvents.ImportsEvents.PROJECT_LOCATION_TEMPLATE_DOWNLOADED);
        }

        private static void _ReportSaveContactListTemplateAnalytics()
        {
            AnalyticsClient.Current.TrackEventAsync(AnalyticsEvents.ImportsEvents.CONTACT_TEMPLATE_DOWNLOADED);
        }

        private static void _ReportSavePunchListTemplateAnalytics()
        {
            AnalyticsClient.Current.TrackEventAsync(AnalyticsEvents.ImportsEvents.PUNCH_LIST_TEMPLATE_DOWNLOADED);
        }

        private static void _ReportSaveScheduleTemplateAnalytics()
        {
            AnalyticsClient.Current.TrackEventAsync(AnalyticsEvents.ImportsEvents.SCHEDULE_TEMPLATE_DOWNLOADED);
        }

        private static void _ReportSaveSubmittalsTemplateAnalytics()
        {
            AnalyticsClient.Current.TrackEventAsync(AnalyticsEvents.ImportsEvents.SUBMITTALS_TEMPLATE_DOWNLOADED);
        }
        
        /// <summary>
        /// Async void, so callers cannot await it. Errors are caught inside and never reach
        /// OnNavigatedTo.
        /// </summary>
        private async void _RetrieveSegmentsData(bool isProjectLevel)
        {
            try
            {
                // Fetches the segments for the project or the company, depending on the level of
                // the current import.
                CustomSegments = await _segmentsHelper.GetSegmentsAsync(isProjectLevel);
            }
            catch (Exception e)
            {
                BugsnagHelper.Error(e);
                // On failure an empty list is used so bindings get a non-null collection, and the
                // user is told that segments could not be loaded.
                CustomSegments = new List<Segment>();
                MessageBox.Show(Properties.Resources.ErrorMessageRetrievingCustomSegments, Properties.Resources.Error);
            }

            // Raised after the fetch, on both success and failure, because the auto-property does
            // not notify on its own.
            RaisePropertyChanged(nameof(CustomSegments));
            RaisePropertyChanged(nameof(SelectedSegment));
        }

        /// <summary>
        /// Maps a segment to its import type by comparing Structure and Type case-insensitively.
        /// For example, Structure "Tiered" with Type "COST_CODE" gives CostCodes, a tiered segment
        /// of any other type gives CustomSegmentsTiered, and every non-tiered structure, not only
        /// "flat", gives CustomSegmentsFlat.
        /// </summary>
        private ImportType _GetImportType(Segment segment)
        {
            return segment.Structure.ToLower() == "tiered"
                ? (segment.Type.ToLower() == "cost_code" ? Models.ImportType.CostCodes : Models.ImportType.CustomSegmentsTiered)
                : Models.ImportType.CustomSegmentsFlat;
        }
        

#endregion
    }
}
