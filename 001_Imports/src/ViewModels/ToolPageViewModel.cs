/*
 * Backs the tool selection page. Each import tool gets a command that navigates to the template
 * page with its import type, level and action. Each tool also gets a visibility that is worked out
 * on every read from the access levels held by the tool service. Company or project level depends
 * on whether the application state has a project selected. OnNavigatedTo refreshes tool access,
 * and at project level the project configuration, at the same time, then raises change
 * notifications so the page re-reads every visibility. A refusal saying the app is not connected
 * to the company shows a banner instead.
 */
using Imports.Models;
using Imports.Services;
using Prism.Commands;
using Prism.Regions;
using Veldalin.Imports;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Veldalin.Imports.Transporters;
using Imports.Helpers;
using Imports.Properties;

namespace Imports.ViewModels
{
    public class ToolPageViewModel : ViewModelBase
    {
        private readonly IApplicationState _applicationState;
        private readonly INavigationService _navigationService;
        private readonly ILaunchDarklyService _launchDarklyService;
        private readonly IToolService _toolService;
        private readonly IProjectConfigurationService _projectConfigurationService;

        public ToolPageViewModel(IApplicationState applicationState, INavigationService navigationService,
            ILaunchDarklyService launchDarklyService, IToolService toolService, IProjectConfigurationService projectConfigurationService)
        {
            _applicationState = applicationState;
            _navigationService = navigationService;
            _launchDarklyService = launchDarklyService;
            _toolService = toolService;
            _projectConfigurationService = projectConfigurationService;

            //setup commands
            AddProjectUsersCommand = new DelegateCommand(() =>
            {
                _CreateNavigationParameter(ImportType.Users, true, ImportConstants.ImportAction.Add);
            });

            AddCompanyUsersCommand = new DelegateCommand(() =>
            {
                _CreateNavigationParameter(ImportType.Users, false, ImportConstants.ImportAction.Add);
            });

            AddProjectVendorsCommand = new DelegateCommand(() =>
            {
                _CreateNavigationParameter(ImportType.Vendors, true, ImportConstants.ImportAction.Add);
            });

            AddCompanyVendorsCommand = new DelegateCommand(() =>
            {
                _CreateNavigationParameter(ImportType.Vendors, false, ImportConstants.ImportAction.Add);
            });

            UpdateCompanyUsersCommand = new DelegateCommand(() =>
            {
                _CreateNavigationParameter(ImportType.Users, false, ImportConstants.ImportAction.Update);
            });
            UpdateProjectUsersCommand = new DelegateCommand(() =>
            {
                _CreateNavigationParameter(ImportType.Users, true, ImportConstants.ImportAction.Update);
            });
            UpdateCompanyVendorsCommand = new DelegateCommand(() =>
            {
                _CreateNavigationParameter(ImportType.Vendors, false, ImportConstants.ImportAction.Update);
            });
            UpdateProjectVendorsCommand = new DelegateCommand(() =>
            {
                _CreateNavigationParameter(ImportType.Vendors, true, ImportConstants.ImportAction.Update);
            });

            AddLocationsCommand = new DelegateCommand(() =>
            {
                _CreateNavigationParameter(ImportType.Locations, true, ImportConstants.ImportAction.Add);
            });
            // Both schedule actions first check the loaded project configuration and only then use
            // the shared navigation helper.
            AddScheduleCommand = new DelegateCommand(() =>
            {
                _CreateScheduleNavigationParameter(ImportConstants.ImportAction.Add);
            });
            UpdateScheduleCommand = new DelegateCommand(() =>
            {
                _CreateScheduleNavigationParameter(ImportConstants.ImportAction.Update);
            });
            AddSubmittalsCommand = new DelegateCommand(() =>
            {
                _CreateNavigationParameter(ImportType.Submittals, true, ImportConstants.ImportAction.Add);
            });
            AddPunchCommand = new DelegateCommand(() =>
            {
                _CreateNavigationParameter(ImportType.Punch, true, ImportConstants.ImportAction.Add);
            });

            AddCompanyCostCodesCommand = new DelegateCommand(() =>
            {
                _CreateNavigationParameter(ImportType.CostCodes, false, ImportConstants.ImportAction.Add);
            });

            AddProjectCostCodesCommand = new DelegateCommand(() =>
            {
                _CreateNavigationParameter(ImportType.CostCodes, true, ImportConstants.ImportAction.Add);
            });
            AddContactCommand = new DelegateCommand(() =>
            {
                _CreateNavigationParameter(ImportType.Contacts, true, ImportConstants.ImportAction.Add);
            });
            // Segments use the Select action rather than Add or Update, at company level here and
            // at project level below.
            AddSelectSegmentCompanyCommand = new DelegateCommand(() =>
            {
                _CreateNavigationParameter(ImportType.Segments, false, ImportConstants.ImportAction.Select);
            });
            AddSelectSegmentProjectCommand = new DelegateCommand(() =>
            {
                _CreateNavigationParameter(ImportType.Segments, true, ImportConstants.ImportAction.Select);
            });


            GoToDeactivatePageCommand = new DelegateCommand(_GoToDeactivatePage);
            // Opens a fixed web address through the shell. Any failure is reported to Bugsnag, and
            // the user sees nothing.
            ActivateImports = new DelegateCommand(() =>
            {
                try
                {
                    Process.Start("http://app.veldalin.com/");
                }
                catch (Exception ex)
                {
                    BugsnagHelper.Error(ex);
                }
            });

            // The flag is read here once, with false passed as the default, and its result goes to
            // the static toggle on Transporters.
            _EnableExcelExportsIfAllowed();
        }

        public ICommand AddProjectUsersCommand { get; }

        public ICommand AddCompanyUsersCommand { get; }

        public ICommand AddProjectVendorsCommand { get; }

        public ICommand AddCompanyVendorsCommand { get; }

        public ICommand AddCompanyCostCodesCommand { get; }

        public ICommand AddProjectCostCodesCommand { get; }

        public ICommand GoToDeactivatePageCommand { get; }

        public ICommand UpdateCompanyUsersCommand { get; }

        public ICommand UpdateProjectUsersCommand { get; }

        public ICommand UpdateCompanyVendorsCommand { get; }

        public ICommand UpdateProjectVendorsCommand { get; }

        public ICommand AddLocationsCommand { get; }

        public ICommand AddSubmittalsCommand { get; }

        public ICommand AddPunchCommand { get; }
        public ICommand AddContactCommand { get; }

        public ICommand AddScheduleCommand { get; }

        public ICommand UpdateScheduleCommand { get; }

        public ICommand AddSelectSegmentCompanyCommand { get; }
      
        public ICommand AddSelectSegmentProjectCommand { get; }

        public ICommand ActivateImports { get; }



        /// <summary>
        /// True when at least one of the nine listed tool visibilities is Visible; the contacts and
        /// both schedule visibilities are not part of the test. It reads the same getters, so it
        /// changes only after the tool service is refreshed and OnNavigatedTo raises the
        /// notification.
        /// </summary>
        public bool AllowAppUsage
        {
            get
            {
                return CompanyCostCodesToolVisibility == Visibility.Visible || CompanyUsersToolVisibility == Visibility.Visible ||
                       CompanyVendorsToolVisibility == Visibility.Visible || LocationsToolVisibility == Visibility.Visible ||
                       ProjectCostCodesToolVisibility == Visibility.Visible || ProjectUsersToolVisibility == Visibility.Visible ||
                       ProjectVendorsToolVisibility == Visibility.Visible || SubmittalsToolVisibility == Visibility.Visible ||
                       PunchToolVisibility == Visibility.Visible;
            }
        }

        /// <summary>
        /// Company-level tools collapse whenever a project is selected. Cost codes also need Admin
        /// on the company admin tool.
        /// </summary>
        public Visibility CompanyCostCodesToolVisibility
        {
            get
            {
                if (IsProjectLevel || _toolService.CompanyAdminToolAccess != ToolAccess.Admin)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Users and vendors, at both levels, depend on company directory access rather than on a
        /// project-level tool.
        /// </summary>
        public Visibility CompanyUsersToolVisibility
        {
            get
            {
                if (IsProjectLevel || _toolService.CompanyDirectoryToolAccess != ToolAccess.Admin)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public Visibility CompanyVendorsToolVisibility
        {
            get
            {
                if (IsProjectLevel || _toolService.CompanyDirectoryToolAccess != ToolAccess.Admin)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Project-level tools need a selected project. Locations and project cost codes need only
        /// Admin on the project admin tool.
        /// </summary>
        public Visibility LocationsToolVisibility
        {
            get
            {
                if (!IsProjectLevel || _toolService.ProjectAdminToolAccess != ToolAccess.Admin)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public Visibility ProjectCostCodesToolVisibility
        {
            get
            {
                if (!IsProjectLevel || _toolService.ProjectAdminToolAccess != ToolAccess.Admin)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Project users and vendors differ from their company counterparts only in needing a
        /// selected project.
        /// </summary>
        public Visibility ProjectUsersToolVisibility
        {
            get
            {
                if (!IsProjectLevel || _toolService.CompanyDirectoryToolAccess != ToolAccess.Admin)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public Visibility ProjectVendorsToolVisibility
        {
            get
            {
                if (!IsProjectLevel || _toolService.CompanyDirectoryToolAccess != ToolAccess.Admin)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// Contacts accept any project directory level except None, but still need Admin on project
        /// admin.
        /// </summary>
        public Visibility ContactsToolVisibility
        {
            get
            {
                if (!IsProjectLevel || _toolService.ProjectDirectoryToolAccess == ToolAccess.None ||
                    _toolService.ProjectAdminToolAccess != ToolAccess.Admin)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Both schedule visibilities use the same test: a selected project and Admin on both the
        /// project admin and schedule tools. With project admin at Admin but schedule below it, the
        /// schedule tools collapse while locations stay visible.
        /// </summary>
        public Visibility ScheduleToolVisibility
        {
            get
            {
                if (!IsProjectLevel || _toolService.ProjectAdminToolAccess != ToolAccess.Admin || _toolService.ProjectScheduleToolAccess != ToolAccess.Admin)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public Visibility ScheduleToolUpdateVisibility
        {
            get
            {
                if (!IsProjectLevel || _toolService.ProjectAdminToolAccess != ToolAccess.Admin || _toolService.ProjectScheduleToolAccess != ToolAccess.Admin)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Punch takes the contacts rule and adds a need for Admin on the punch tool.
        /// </summary>
        public Visibility PunchToolVisibility
        {
            get
            {
                if (!IsProjectLevel || _toolService.ProjectDirectoryToolAccess == ToolAccess.None ||
                    _toolService.ProjectAdminToolAccess != ToolAccess.Admin || _toolService.ProjectPunchToolAccess != ToolAccess.Admin)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Submittals need only a project and Admin on the submittals tool; project admin access is
        /// not checked.
        /// </summary>
        public Visibility SubmittalsToolVisibility
        {
            get
            {
                if (!IsProjectLevel || _toolService.ProjectSubmittalsToolAccess != ToolAccess.Admin)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Declared async void as a navigation override, so failures have to be handled inside; the
        /// catch covers both refreshes. IsBusy brackets the work. AllowAppUsage is raised at the
        /// start with the access the tool service held before this refresh.
        /// </summary>
        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            try
            {
                IsBusy = true;
                // Each refresh starts with no banner; only a refusal below shows it.
                AppIsNotConnectedToTheCompany = Visibility.Collapsed;
                RaisePropertyChanged(nameof(AllowAppUsage));
                // Both tasks start before the await, so they run at the same time. WhenAll faults
                // if either does, and the await rethrows the first exception. _RefreshPermissions
                // can also throw before any task exists, for instance when the company is null,
                // and that lands in the same catch.
                var permissionsTask = _RefreshPermissions();
                var projectConfigurationTask = _RefreshProjectConfiguration();

                await Task.WhenAll(permissionsTask, projectConfigurationTask);

            }
            catch (Exception ex)
            {
                // The message is lower-cased and searched for the phrase, so the phrase matches in
                // any casing. Every other failure leaves the banner collapsed, and the tools show
                // whatever access the tool service reports afterwards.
                AppIsNotConnectedToTheCompany = ex.Message.ToLower().Contains("app is not connected to this company.")
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
            finally
            {
                // AppIsNotConnectedToTheCompany is an auto-property that raises nothing itself, so
                // its change is announced here.
                RaisePropertyChanged(nameof(AppIsNotConnectedToTheCompany));
                // The visibility getters read the tool service on every call, so they are
                // raised once the refresh completes or fails.
                RaisePropertyChanged(nameof(CompanyCostCodesToolVisibility));
                RaisePropertyChanged(nameof(CompanyUsersToolVisibility));
                RaisePropertyChanged(nameof(CompanyVendorsToolVisibility));
                RaisePropertyChanged(nameof(ProjectCostCodesToolVisibility));
                RaisePropertyChanged(nameof(ProjectUsersToolVisibility));
                RaisePropertyChanged(nameof(ProjectVendorsToolVisibility));
                RaisePropertyChanged(nameof(ContactsToolVisibility));
                RaisePropertyChanged(nameof(PunchToolVisibility));
                RaisePropertyChanged(nameof(LocationsToolVisibility));
                RaisePropertyChanged(nameof(SubmittalsToolVisibility));
                RaisePropertyChanged(nameof(ScheduleToolVisibility));
                RaisePropertyChanged(nameof(ScheduleToolUpdateVisibility));
                // AllowAppUsage is raised after IsBusy is cleared, once every visibility reflects
                // the refresh.
                IsBusy = false;
                RaisePropertyChanged(nameof(AllowAppUsage));
            }

        }
        /// <summary>
        /// With no project, only company access is refreshed; with one, a single call refreshes
        /// company and project access together. A non-null company in the application state is
        /// needed either way.
        /// </summary>
        private Task _RefreshPermissions()
        {
            return !IsProjectLevel
                ? _toolService.RefreshCompanyToolAccessAsync(_applicationState.Company.Id)
                : _toolService.RefreshCompanyAndProjectToolAccessAsync(_applicationState.Company.Id, _applicationState.Project.Id);
        }
        /// <summary>
        /// Company level has no project configuration, so this returns an already completed task
        /// and lets WhenAll handle both levels the same way.
        /// </summary>
        private Task _RefreshProjectConfiguration()
        {
            return !IsProjectLevel ? Task.CompletedTask : _projectConfigurationService.RefreshProjectConfigurationAsync(_applicationState.Project.Id);
        }
        /// <summary>
        /// Bound to the not-connected banner; in this class only OnNavigatedTo writes it.
        /// </summary>
        public Visibility AppIsNotConnectedToTheCompany { get; set; } = Visibility.Collapsed;
        /// <summary>
        /// Everything here that depends on the level reads this: a selected project means project
        /// level, and there is no separate flag to keep in sync.
        /// </summary>
        private bool IsProjectLevel => _applicationState.Project != null;

        /// <summary>
        /// Relies on the configuration loaded by OnNavigatedTo. When CanUpdateSchedule is false,
        /// the error shows in a modal box and there is no navigation, for add as well as update.
        /// </summary>
        private void _CreateScheduleNavigationParameter(ImportConstants.ImportAction importAction)
        {
            if (_projectConfigurationService.CanUpdateSchedule == false)
            {
                MessageBox.Show(Imports.Properties.Resources.ErrorMessageScheduleChangesNotAllowed, Imports.Properties.Resources.Error);
                return;
            }

            _CreateNavigationParameter(ImportType.Schedule, true, importAction);
        }

        /// <summary>
        /// The parameter object is the only data handed to the template page: the import type, the
        /// level flag chosen by the command, and the action.
        /// </summary>
        private void _CreateNavigationParameter(ImportType importType, bool isProjectLevel, ImportConstants.ImportAction importAction)
        {
            var navigationParameter = new NavigationParameter
            {
                IsProjectLevel = isProjectLevel,
                ImportType = importType,
                ImportAction = importAction
            };
            _navigationService.Navigate(Imports.Models.Page.TemplatePage.ToString(), navigationParameter);
        }

        private void _GoToDeactivatePage()
        {
           // Navigates with a null parameter, so the deactivate page gets no import type, level or
           // action.
           _navigationService.Navigate(Imports.Models.Page.DeactivatePage.ToString(), null);
        }

        private void _EnableExcelExportsIfAllowed()
        {
            Transporters.ToggleExcelTransporter(_launchDarklyService.BoolVariation(LaunchDarklyKeys.ENABLE_EXCEL_EXPORTS,  false));
        }

        
    }

}
