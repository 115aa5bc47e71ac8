/*
 * Drives the import step where the user picks a template file, reads it into an imports holder,
 * and validates it before moving on in the import flow. A file comes in through the open dialog or
 * a drag and drop. It passes a name and extension check and is then read in the background into
 * NavigationParam.ImportsHolder. For company cost codes, a cost code list may need to be chosen.
 * The Process command then runs the validation service that matches the import type and navigates
 * to the upload page or the validations page. NavigationParam is shared state: it carries the
 * import type, level and holder into and out of this page, and every step reads or replaces its
 * holder.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Imports.Behaviors;
using Imports.Helpers;
using Imports.Models;
using Imports.Properties;
using Imports.Services;
using Imports.Services.Validators;
using Imports.Utilities;
using Microsoft.Win32;
using Nito.Mvvm;
using Prism.Commands;
using Prism.Regions;
using Veldalin.Api;
using Veldalin.Api.Exceptions;
using Veldalin.Api.Models;
using Veldalin.Imports.Exceptions;
using Veldalin.Imports.Holders;
using Veldalin.Imports.Models;
using Veldalin.Imports.Transporters;
using Veldalin.Utilities.Analytics;
using IOException = System.IO.IOException;
using VeldalinException = Veldalin.Api.Exceptions.VeldalinException;

namespace Imports.ViewModels
{
    /// <summary>
    /// View model that also accepts dropped files through IDragDropHandler; all reading, validation
    /// and navigation state lives on NavigationParam and the fields below.
    /// </summary>
    public class SelectTemplatePageViewModel : ViewModelBase, IDragDropHandler
    {
        private readonly IApplicationState _applicationState;
        private readonly IConnectionService _connectionService;
        private readonly INavigationService _navigationService;
        private readonly CostCodeValidationService _costCodeValidationService;
        private readonly CustomSegmentsValidationService _customSegmentsValidationService;
        private readonly CustomSegmentsTieredValidationService _customTieredSegmentValidationService;
        private readonly ILaunchDarklyService _launchDarklyService;
        private readonly LocationValidationService _locationValidationService;
        private readonly ContactValidationService _contactValidationService;
        private readonly PunchValidationService _punchValidationService;
        private readonly ScheduleValidationService _scheduleValidationService;
        private readonly SubmittalValidationService _submittalValidationService;
        private readonly UserValidationService _userValidationService;
        private readonly VendorValidationService _vendorValidationService;
        private readonly IVeldalinClient _veldalinClient;
        private string _selectedFile;
        private bool _showSelectFromListDialog;
        /// <summary>
        /// Cost code lists fetched for the current company while a cost code file is read; filled
        /// by _PopulateCompanyCostCodeListAsync and offered in the select-from-list dialog.
        /// </summary>
        private RangeEnabledObservableCollection<StandardCostCodeList> _companyCostCodeLists;
        private StandardCostCodeList _selectedCostCodeList;
        private NavigationParameter _navigationParam;
        /// <summary>
        /// Starts as an already completed task so anything bound to ProcessFileTask has a non-null,
        /// finished task before any file is read.
        /// </summary>
        private NotifyTask _processFileTask = NotifyTask.Create(Task.CompletedTask);

        public SelectTemplatePageViewModel(INavigationService navigationService,
                                           CostCodeValidationService costCodeValidationService,
                                           LocationValidationService locationValidationService,
                                           ContactValidationService contactValidationService,
                                           PunchValidationService punchValidationService,
                                           ScheduleValidationService scheduleValidationService,
                                           SubmittalValidationService submittalValidationService,
                                           UserValidationService userValidationService,
                                           VendorValidationService vendorValidationService,
                                           IApplicationState applicationState,
                                           IConnectionService connectionService,
                                           IVeldalinClient veldalinClient,
                                           CustomSegmentsValidationService customSegmentsValidationService,
                                           CustomSegmentsTieredValidationService customTieredValidationService,
                                           ILaunchDarklyService launchDarklyService)
        {
            _navigationService = navigationService;
            _costCodeValidationService = costCodeValidationService;
            _locationValidationService = locationValidationService;
            _contactValidationService = contactValidationService;
            _punchValidationService = punchValidationService;
            _scheduleValidationService = scheduleValidationService;
            _submittalValidationService = submittalValidationService;
            _userValidationService = userValidationService;
            _vendorValidationService = vendorValidationService;
            _applicationState = applicationState;
            _connectionService = connectionService;
            _veldalinClient = veldalinClient;
            _customSegmentsValidationService = customSegmentsValidationService;
            _customTieredSegmentValidationService = customTieredValidationService;
            _launchDarklyService = launchDarklyService;

            // Each command wraps a private handler; none has a CanExecute predicate, so guards
            // such as the internet check run inside the handlers.
            SelectFileCommand = new DelegateCommand(_SelectFile);
            RemoveFileCommand = new DelegateCommand(_RemoveFile);
            ProcessFileCommand = new DelegateCommand(_ProcessFile);

            ConfirmCostCodeListSelection = new DelegateCommand(_ConfirmCostCodeListSelection);
            BackCommand = new DelegateCommand(_Back);
        }

        public ICommand SelectFileCommand { get; }

        public ICommand RemoveFileCommand { get; }

        public ICommand ProcessFileCommand { get; }

        public ICommand BackCommand { get; }

        public ICommand ConfirmCostCodeListSelection { get; }

        public string SelectedFile
        {
            get => _selectedFile;
            set
            {
                if (_selectedFile != value)
                {
                    _selectedFile = value;

                    RaisePropertyChanged();
                }
            }
        }

        public bool ShowSelectFromListDialog
        {
            get => _showSelectFromListDialog;
            set => SetProperty(ref _showSelectFromListDialog, value);
        }

        public RangeEnabledObservableCollection<StandardCostCodeList> CompanyCostCodeLists
        {
            get => _companyCostCodeLists;
            set => SetProperty(ref _companyCostCodeLists, value);
        }

        /// <summary>
        /// Setting a list also copies its Id onto the current holder's CostCodeListServerId, and
        /// null clears it. The cast presumes the holder is a CostCodeImportsHolder whenever a
        /// holder exists.
        /// </summary>
        public StandardCostCodeList SelectedCostCodeList
        {
            get => _selectedCostCodeList;
            set
            {
                SetProperty(ref _selectedCostCodeList, value);
                // Picking a list before a holder exists only updates this view model; the holder
                // picks up the Id only if the holder is already present.
                if (NavigationParam?.ImportsHolder != null)
                    ((CostCodeImportsHolder)NavigationParam.ImportsHolder).CostCodeListServerId = _selectedCostCodeList?.Id;
            }
        }

        public NavigationParameter NavigationParam
        {
            get => _navigationParam;
            // ImportType, ImportAction, ImportTitle and HelpPageLink are all computed from
            // NavigationParam, so they are raised here whenever it is replaced; without this the
            // view would keep showing the previous import's title and link.
            private set
            {
                if (_navigationParam != value)
                {
                    _navigationParam = value;

                    RaisePropertyChanged(nameof(ImportType));
                    RaisePropertyChanged(nameof(ImportAction));
                    RaisePropertyChanged(nameof(ImportTitle));
                    RaisePropertyChanged(nameof(HelpPageLink));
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
        /// The enum name, for example the name of ImportType.CostCodes, is used as the resource
        /// key; with no NavigationParam the key passed is null.
        /// </summary>
        public string ImportType => ResourceStringHelper.GetString(NavigationParam?.ImportType.ToString());
        public string ImportAction => ResourceStringHelper.GetString(NavigationParam?.ImportAction.ToString());

        /// <summary>
        /// ImportAction fills the first placeholder of the ActionTitle format and ImportType the
        /// second.
        /// </summary>
        public string ImportTitle => string.Format(Resources.ActionTitle, ImportAction, ImportType);

        public string HelpPageLink
        {
            get
            {
                if (NavigationParam == null)
                {
                    return string.Empty;
                }

                return SupportLinkHelper.GetSupportLinkForSelectTemplatePage(NavigationParam.ImportType, NavigationParam.ImportAction, NavigationParam.IsProjectLevel);
            }
        }

        /// <summary>
        /// Reads the parameter stored under the key "NavigationParam"; if it is absent, the
        /// previous NavigationParam is kept. File, list choice and task are then reset on every
        /// arrival so the page starts empty.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            var param = (NavigationParameter)navigationContext.Parameters.FirstOrDefault(kvp => kvp.Key == nameof(NavigationParam)).Value;
            if (param != null)
            {
                NavigationParam = param;
            }

            SelectedFile = default;
            // Because of the SelectedCostCodeList setter, this also clears CostCodeListServerId on
            // any holder still attached to NavigationParam.
            SelectedCostCodeList = default;
            ProcessFileTask = NotifyTask.Create(Task.CompletedTask);
        }

        public Task<bool> CanDragFilesIntoApp()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Blank drops are ignored. _ValidateFile runs synchronously and the file reading continues
        /// through ProcessFileTask, so the returned task is already complete before reading
        /// finishes.
        /// </summary>
        public Task HandleDropAsync(string droppedFile)
        {
            if (!string.IsNullOrWhiteSpace(droppedFile))
            {
                _ValidateFile(droppedFile);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs from SelectFileCommand; the connection is checked before the dialog opens, and a
        /// chosen file takes the same path as a dropped one.
        /// </summary>
        private async void _SelectFile()
        {
            // The no-connection message has already been shown.
            if (await _HasNoInternetAccess())
                return;

            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Multiselect = false
            };

            // The filter is built from every registered importer's Extension. With two importers
            // whose values are A and B, it reads "Templates (A,B)|A;B": commas for the label,
            // semicolons for the pattern part.
            string extensions = string.Join(",", Transporters.Importers.Select(x => x.Extension));
            openFileDialog.Filter = $"Templates ({extensions})|{extensions.Replace(",", ";")}";
            if (openFileDialog.ShowDialog() == true)
            {
                _ValidateFile(openFileDialog.FileName);
            }
        }

        private void _RemoveFile()
        {
            SelectedFile = default;
        }

        /// <summary>
        /// Sets IsBusy and starts reading in the background. _CreateImportHolder clears IsBusy in
        /// its finally block, and the view can follow progress through ProcessFileTask.
        /// </summary>
        private void _ReadRecords()
        {
            IsBusy = true;
            ProcessFileTask = NotifyTask.Create(_CreateImportHolder(NavigationParam.ImportType));
        }

        /// <summary>
        /// Runs from ProcessFileCommand. It either re-reads the file to obtain a cost code list,
        /// stops with an error when the holder is empty, or validates and then navigates. Failures
        /// anywhere in the try block end in _HandleException.
        /// </summary>
        private async void _ProcessFile()
        {
            try
            {
                if (await _HasNoInternetAccess())
                    return;

                // A company-level cost code import needs a chosen list. Without one, the file is
                // read again, which fetches the lists and either auto-selects the only list or
                // opens the selection dialog. The method then returns, so the user must press
                // Process again to validate.
                if (NavigationParam.ImportType == Models.ImportType.CostCodes && !NavigationParam.IsProjectLevel && SelectedCostCodeList == null)
                {
                    _ReadRecords();
                    return;
                }

                // Covers a file whose read failed earlier (holder null) and a file that produced
                // no rows. The file is cleared so the user has to pick again.
                if (NavigationParam.ImportsHolder == null || !NavigationParam.ImportsHolder.ImportsCollection.Any())
                {
                    _RemoveFile();
                    MessageBox.Show(Resources.FileReadImportError, Resources.Error);
                    return;
                }

                var validateTask = _ValidateAsync(NavigationParam.ImportType, NavigationParam.ImportsHolder);

                // The task is published to ProcessFileTask before it is awaited so the view can
                // reflect the running validation. The await that follows rethrows any failure into
                // the catch block below.
                ProcessFileTask = NotifyTask.Create(validateTask);

                await validateTask;

                _ValidationsFinished();

                _NavigateToNextStep();
            }
            catch (Exception ex)
            {
                // Resets ProcessFileTask to a completed task so a faulted validation task no
                // longer drives the view, and clears IsBusy.
                await _HandleException(ex);

                ProcessFileTask = NotifyTask.Create(Task.CompletedTask);
                _ValidationsFinished();
            }
        }

        /// <summary>
        /// Casts the holder to the concrete type for each import type and starts that type's
        /// validation service. Custom segment holders first receive the segment id from
        /// NavigationParam. Any other type gets a completed task, so no validation runs and
        /// navigation goes ahead with the rows as they are.
        /// </summary>
        private Task _ValidateAsync(ImportType importType, IImportsHolder importHolder)
        {
            switch (importType)
            {
                case Models.ImportType.Users:
                    return _userValidationService.ValidateAsync((UserImportsHolder)importHolder);

                case Models.ImportType.Vendors:
                    return _vendorValidationService.ValidateAsync((VendorImportsHolder)importHolder);

                case Models.ImportType.CostCodes:
                    return _costCodeValidationService.ValidateAsync((CostCodeImportsHolder)importHolder);

                case Models.ImportType.CustomSegmentsTiered:
                    var customTieredSegmentHolder = (CustomSegmentsTieredHolder)importHolder;
                    customTieredSegmentHolder.SegmentId = NavigationParam.SelectedSegmentId;
                    return _customTieredSegmentValidationService.ValidateAsync(customTieredSegmentHolder);

                case Models.ImportType.CustomSegmentsFlat:
                    var customSegmentsHolder = (CustomSegmentsFlatHolder)importHolder;
                    customSegmentsHolder.SegmentId = NavigationParam.SelectedSegmentId;
                    return _customSegmentsValidationService.ValidateAsync(customSegmentsHolder);

                case Models.ImportType.Locations:
                    return _locationValidationService.ValidateAsync((LocationImportsHolder)importHolder);

                case Models.ImportType.Schedule:
                    return _scheduleValidationService.ValidateAsync((ScheduleImportsHolder)importHolder);

                case Models.ImportType.Submittals:
                    return _submittalValidationService.ValidateAsync((SubmittalImportsHolder)importHolder);

                case Models.ImportType.Contacts:
                    return _contactValidationService.ValidateAsync((ContactImportsHolder)importHolder);

                case Models.ImportType.Punch:
                    return _punchValidationService.ValidateAsync((PunchImportsHolder)importHolder);

                default:
                    return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Shows the lost-connection message itself before returning true, so callers only need to
        /// return.
        /// </summary>
        private async Task<bool> _HasNoInternetAccess()
        {
            if (!await _connectionService.HasInternetAccessAsync())
            {
                _ShowNoInternetMessage();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the holder from SelectedFile and assigns it to NavigationParam before any
        /// follow-up step. This order matters: the cost code list lookup can then write the chosen
        /// list's Id onto it through the SelectedCostCodeList setter. With no file selected, the
        /// holder is still created but the cost code and schedule steps are skipped.
        /// </summary>
        private async Task _CreateImportHolder(ImportType importType)
        {
            try
            {
                NavigationParam.ImportsHolder =
                    ImportsHolderHelper.CreateImportsHolder(NavigationParam.ImportType, SelectedFile,
                        NavigationParam.IsProjectLevel, NavigationParam.ImportAction);
                if (SelectedFile != null)
                {
                    if (importType == Models.ImportType.CostCodes)
                    {
                        await _PopulateCompanyCostCodeListAsync();
                    }

                    if (importType == Models.ImportType.Schedule)
                    {
                        // Keeps the schedule holder's file on NavigationParam so later pages can
                        // reach it without the holder.
                        NavigationParam.ScheduleTempFile = ((ScheduleImportsHolder)NavigationParam.ImportsHolder).ScheduleFile;
                    }
                }
            }
            catch (Veldalin.Api.Exceptions.VeldalinException ex)
            {
                // API and REST failures are reported to the error log and shown as a generic
                // import error; the file stays selected.
                BugsnagHelper.Error(ex);

                MessageBox.Show(Resources.UnknownImportError, Resources.Error);
            }
            catch (Imports.RestActions.RestException ex)
            {
                BugsnagHelper.Error(ex);

                MessageBox.Show(Resources.UnknownImportError, Resources.Error);
            }
            catch (System.ArgumentOutOfRangeException)
            {
                // Rethrown instead of falling into the general catch below. Because this method
                // runs inside a NotifyTask, the exception faults ProcessFileTask rather than
                // reaching a direct caller.
                throw;
            }
            catch (HeadersMissingException)
            {
                // Header and data problems each clear the file, record a matching analytics event
                // and show their own message; none of them is logged as an error.
                _HandleHeadersMissingException(NavigationParam.IsProjectLevel, NavigationParam.ImportType);
            }
            catch (LegacyCostCodeHeadersException)
            {
                _HandleLegacyCostCodeHeadersException(NavigationParam.IsProjectLevel, NavigationParam.ImportType);
            }
            catch (HeaderMismatchException)
            {
                _HandleHeadersMismatchException(NavigationParam.IsProjectLevel, NavigationParam.ImportType);
            }
            catch (NoImportDataException)
            {
                _HandleNoImportDataException(NavigationParam.IsProjectLevel, NavigationParam.ImportType);
            }
            catch (Exception ex)
            {
                await _HandleException(ex);
            }
            finally
            {
                // Runs on every path, including the rethrow, so the busy state never stays on
                // after a read.
                _ValidationsFinished();
            }
        }

        private void _ValidationsFinished()
        {
            IsBusy = false;
        }

        /// <summary>
        /// With no lists returned, nothing else happens: there is no ERP check and the selection
        /// stays null. Otherwise the company's ERP view is checked first, and only then is a list
        /// chosen for company-level imports.
        /// </summary>
        private async Task _PopulateCompanyCostCodeListAsync()
        {
            var response = await _veldalinClient.CostCodes.ListCostCodeListsAsync(_applicationState.Company.Id);
            CompanyCostCodeLists = new RangeEnabledObservableCollection<StandardCostCodeList>(response.ResponseObject);
            if (CompanyCostCodeLists.Count > 0)
            {
                // check if ERP is enabled for the company
                var companyERP = await _veldalinClient.CostCodes.GetCompanyErpViewAsync(_applicationState.Company.Id);
                // The property pattern treats a null ResponseObject as not integrated. When
                // integrated, the file and holder are dropped so this file cannot go on to
                // validation.
                if (companyERP.ResponseObject is { ErpIntegrated: true })
                {
                    _RemoveFile();
                    NavigationParam.ImportsHolder = null;
                    MessageBox.Show(Resources.CannotImportERP, Resources.CannotImport);
                    return;
                }

                // Project-level imports fetch the lists but choose none here. At company level,
                // two or more lists open the dialog, and exactly one, for example a single list
                // with Id 7, is selected directly, which writes 7 onto the holder.
                if (!NavigationParam.IsProjectLevel)
                {
                    if (CompanyCostCodeLists.Count > 1)
                        ShowSelectFromListDialog = true;
                    else
                        SelectedCostCodeList = CompanyCostCodeLists.FirstOrDefault();
                }
            }
        }

        private void _HandleNoImportDataException(bool isProjectLevel, ImportType importType)
        {
            _RemoveFile();

            _ReportNoImportDataAnalytic(isProjectLevel, importType);

            MessageBox.Show(Resources.FileReadNoData, Resources.Error);
        }

        private void _HandleHeadersMismatchException(bool isProjectLevel, ImportType importType)
        {
            _RemoveFile();

            _ReportHeadersMismatchAnalytic(isProjectLevel, importType);

            MessageBox.Show(Resources.FileReadHeaderMismatchFormat, Resources.Error);
        }

        /// <summary>
        /// Legacy cost code headers are counted under the header-mismatch analytics event but get
        /// their own message.
        /// </summary>
        private void _HandleLegacyCostCodeHeadersException(bool isProjectLevel, ImportType importType)
        {
            _RemoveFile();

            _ReportHeadersMismatchAnalytic(isProjectLevel, importType);

            MessageBox.Show(Resources.LegacyCostCodeHeadersMessage, Resources.Error);
        }

        private void _HandleHeadersMissingException(bool isProjectLevel, ImportType importType)
        {
            _RemoveFile();

            _ReportHeadersMissingAnalytic(isProjectLevel, importType);

            MessageBox.Show(Resources.FileReadHeaderMissingFormat, Resources.Error);
        }

        /// <summary>
        /// The error is logged before the connection check, so it is recorded even when offline.
        /// When offline, only the connection message appears and the selected file is kept.
        /// Otherwise the file is cleared, and a FileFormatException gets the corrupt-data message
        /// instead of the generic one.
        /// </summary>
        private async Task _HandleException(Exception ex)
        {
            // Log exception
            BugsnagHelper.Error(ex);

            if (await _HasNoInternetAccess())
                return;

            _RemoveFile();

            if (ex is System.IO.FileFormatException)
            {
                MessageBox.Show(Resources.FileReadCorruptData, Resources.Error);
            }
            else
            {
                MessageBox.Show(Resources.FileReadImportError, Resources.Error);
            }
        }

        /// <summary>
        /// Goes to "UploadPage" when every row is valid and to "ValidationsPage" otherwise, passing
        /// the same NavigationParam with its holder. Without a holder, the page stays where it is.
        /// </summary>
        private void _NavigateToNextStep()
        {
            if (NavigationParam.ImportsHolder == null)
                return;

            var destination = NavigationParam.ImportsHolder.ImportsCollection.All(model => model.IsValid)
                                 ? "UploadPage"
                                 : "ValidationsPage";

            _navigationService.Navigate(destination, NavigationParam);
        }

        /// <summary>
        /// Drops the holder before going back to "TemplatePage", so the next visit here has to read
        /// a file again.
        /// </summary>
        private void _Back()
        {
            if (NavigationParam == null)
                return;

            NavigationParam.ImportsHolder = null;
            _navigationService.Navigate("TemplatePage", NavigationParam);
        }

        private static void _ShowNoInternetMessage()
        {
            MessageBox.Show(Resources.LostInternetConnectionError, Resources.Error);
        }

        /// <summary>
        /// For internal users, the text of the project id (project level) or company id (company
        /// level) must appear somewhere in the full file path. For example, with company id 42, a
        /// path containing "42" passes. The extension is then lower-cased and matched by substring
        /// against each importer's Extension; a match selects the file and starts reading it.
        /// </summary>
        private void _ValidateFile(string inputFile)
        {
            long matchId = NavigationParam.IsProjectLevel ? _applicationState.Project.Id : _applicationState.Company.Id;

            if (ViewModelBase.IsInternalUser && !inputFile.Contains(matchId.ToString()))
            {
                _RemoveFile();
                _ShowWrongFileDialog();
                return;
            }

            string extension = System.IO.Path.GetExtension(inputFile).ToLower();
            if (Transporters.Importers.Any(x => x.Extension.Contains(extension)))
            {
                SelectedFile = inputFile;
                _ReadRecords();
            }
            else
            {
                _RemoveFile();
                MessageBox.Show(Resources.FileReadImportError, Resources.Error);
            }
        }

        private static void _ShowWrongFileDialog()
        {
            MessageBox.Show(Resources.FileNameCompanyMismatchMessage,
                             Resources.FileNameCompanyMismatchTitle);
        }

        /// <summary>
        /// Only closes the dialog; the chosen list has already been recorded through the
        /// SelectedCostCodeList setter.
        /// </summary>
        private void _ConfirmCostCodeListSelection()
        {
            ShowSelectFromListDialog = false;
        }

        /// <summary>
        /// Maps the import type to a header-mismatch event name. Cost codes, vendors and users
        /// choose a project or company event by level, while locations, contacts, punch, schedule
        /// and submittals have only project events. Other types leave the name null.
        /// </summary>
        private static void _ReportHeadersMismatchAnalytic(bool isProjectLevel, ImportType importType)
        {
            string analytics = null;

            switch (importType)
            {
                case Models.ImportType.CostCodes:
                    analytics = isProjectLevel ? AnalyticsEvents.ImportsEvents.PROJECT_COST_CODE_HEADER_MISMATCH : AnalyticsEvents.ImportsEvents.COMPANY_COST_CODE_HEADER_MISMATCH;
                    break;
                case Models.ImportType.Locations:
                    analytics = AnalyticsEvents.ImportsEvents.PROJECT_LOCATION_HEADER_MISMATCH;
                    break;
                case Models.ImportType.Contacts:
                    analytics = AnalyticsEvents.ImportsEvents.PROJECT_CONTACT_HEADER_MISMATCH;
                    break;
                case Models.ImportType.Punch:
                    analytics = AnalyticsEvents.ImportsEvents.PROJECT_PUNCH_HEADER_MISMATCH;
                    break;
                case Models.ImportType.Schedule:
                    analytics = AnalyticsEvents.ImportsEvents.PROJECT_SCHEDULE_HEADER_MISMATCH;
                    break;
                case Models.ImportType.Submittals:
                    analytics = AnalyticsEvents.ImportsEvents.PROJECT_SUBMITTAL_HEADER_MISMATCH;
                    break;
                case Models.ImportType.Vendors:
                    analytics = isProjectLevel ? AnalyticsEvents.ImportsEvents.PROJECT_VENDOR_HEADER_MISMATCH : AnalyticsEvents.ImportsEvents.COMPANY_VENDOR_HEADER_MISMATCH;
                    break;
                case Models.ImportType.Users:
                    analytics = isProjectLevel ? AnalyticsEvents.ImportsEvents.PROJECT_USER_HEADER_MISMATCH : AnalyticsEvents.ImportsEvents.COMPANY_USER_HEADER_MISMATCH;
                    break;
                default:
                    break;
            }

            // The returned task is not awaited, so sending the event does not hold up the message
            // shown after it.
            AnalyticsClient.Current.TrackEventAsync(analytics);
        }

        /// <summary>
        /// Same mapping as the header-mismatch report, using the header-missing event names.
        /// </summary>
        private static void _ReportHeadersMissingAnalytic(bool isProjectLevel, ImportType importType)
        {
            string analytics = null;

            switch (importType)
            {
                case Models.ImportType.CostCodes:
                    analytics = isProjectLevel ? AnalyticsEvents.ImportsEvents.PROJECT_COST_CODE_HEADER_MISSING : AnalyticsEvents.ImportsEvents.COMPANY_COST_CODE_HEADER_MISSING;
                    break;
                case Models.ImportType.Locations:
                    analytics = AnalyticsEvents.ImportsEvents.PROJECT_LOCATION_HEADER_MISSING;
                    break;
                case Models.ImportType.Contacts:
                    analytics = AnalyticsEvents.ImportsEvents.PROJECT_CONTACT_HEADER_MISSING;
                    break;
                case Models.ImportType.Punch:
                    analytics = AnalyticsEvents.ImportsEvents.PROJECT_PUNCH_HEADER_MISSING;
                    break;
                case Models.ImportType.Schedule:
                    analytics = AnalyticsEvents.ImportsEvents.PROJECT_SCHEDULE_HEADER_MISSING;
                    break;
                case Models.ImportType.Submittals:
                    analytics = AnalyticsEvents.ImportsEvents.PROJECT_SUBMITTAL_HEADER_MISSING;
                    break;
                case Models.ImportType.Vendors:
                    analytics = isProjectLevel ? AnalyticsEvents.ImportsEvents.PROJECT_VENDOR_HEADER_MISSING : AnalyticsEvents.ImportsEvents.COMPANY_VENDOR_HEADER_MISSING;
                    break;
                case Models.ImportType.Users:
                    analytics = isProjectLevel ? AnalyticsEvents.ImportsEvents.PROJECT_USER_HEADER_MISSING : AnalyticsEvents.ImportsEvents.COMPANY_USER_HEADER_MISSING;
                    break;
                default:
                    break;
            }

            AnalyticsClient.Current.TrackEventAsync(analytics);
        }

        /// <summary>
        /// Same mapping again for files with headers but no data rows. It is called only from
        /// _HandleNoImportDataException, before the no-data message.
        /// </summary>
        private static void _ReportNoImportDataAnalytic(bool isProjectLevel, ImportType importType)
        {
            string analytics = null;

            switch (importType)
            {
                case Models.ImportType.CostCodes:
                    analytics = isProjectLevel ? AnalyticsEvents.ImportsEvents.PROJECT_COST_CODE_NO_IMPORT_DATA : AnalyticsEvents.ImportsEvents.COMPANY_COST_CODE_NO_IMPORT_DATA;
                    break;
                case Models.ImportType.Locations:
                    analytics = AnalyticsEvents.ImportsEvents.PROJECT_LOCATION_NO_IMPORT_DATA;
                    break;
                case Models.ImportType.Contacts:
                    analytics = AnalyticsEvents.ImportsEvents.PROJECT_CONTACT_NO_IMPORT_DATA;
                    break;
                case Models.ImportType.Punch:
                    analytics = AnalyticsEvents.ImportsEvents.PROJECT_PUNCH_NO_IMPORT_DATA;
                    break;
                case Models.ImportType.Schedule:
                    analytics = AnalyticsEvents.ImportsEvents.PROJECT_SCHEDULE_NO_IMPORT_DATA;
                    break;
                case Models.ImportType.Submittals:
                    analytics = AnalyticsEvents.ImportsEvents.PROJECT_SUBMITTAL_NO_IMPORT_DATA;
                    break;
                case Models.ImportType.Vendors:
                    analytics = isProjectLevel ? AnalyticsEvents.ImportsEvents.PROJECT_VENDOR_NO_IMPORT_DATA : AnalyticsEvents.ImportsEvents.COMPANY_VENDOR_NO_IMPORT_DATA;
                    break;
                case Models.ImportType.Users:
                    analytics = isProjectLevel ? AnalyticsEvents.ImportsEvents.PROJECT_USER_NO_IMPORT_DATA : AnalyticsEvents.ImportsEvents.COMPANY_USER_NO_IMPORT_DATA;
                    break;
                default:
                    break;
            }

            AnalyticsClient.Current.TrackEventAsync(analytics);
        }

    }
}
