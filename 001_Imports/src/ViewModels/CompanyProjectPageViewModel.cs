using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Imports.Events;
using Imports.Helpers;
using Imports.Properties;
using Imports.Utilities;
using Veldalin.Api;
using Veldalin.Api.Models;
using Veldalin.Utilities.Analytics;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

namespace Imports.ViewModels
{
    /// <summary>
    /// ViewModel for the Company Project Selection Page.
    /// </summary>
    public class CompanyProjectPageViewModel : ViewModelBase
    {
        private readonly IVeldalinClient _client;
        private readonly ImportsHeaderViewModel _importsHeaderViewModel;
        private readonly IAnalyticsClient _analyticsClient;
        private readonly IApplicationState _applicationState;
        private readonly IRegionManager _regionManager;
        private Nito.Mvvm.NotifyTask _loadingTask;
        private readonly IComparer<string> _comparer = new AlphanumComparator<string>();
        private Company _selectedCompany;
        private Project _selectedProject;
        private bool _isProjectLoading;

        /// <summary>
        /// Gets the collection of companies.
        /// </summary>
        public RangeEnabledObservableCollection<Company> Companies { get; set; } = [];

        /// <summary>
        /// Gets the collection of projects.
        /// </summary>
        public RangeEnabledObservableCollection<Project> Projects { get; set; } = [];

        /// <summary>
        /// Initializes a new instance of the <see cref="CompanyProjectPageViewModel"/> class.
        /// </summary>
        /// <param name="client">The Veldalin API client.</param>
        /// <param name="importsHeaderViewModel">The imports header viewmodel.</param>
        /// <param name="analyticsClient">The analytics client.</param>
        /// <param name="applicationState">The application state.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="regionManager">The Prism region manager.</param>
        public CompanyProjectPageViewModel(IVeldalinClient client, ImportsHeaderViewModel importsHeaderViewModel, IAnalyticsClient analyticsClient, IApplicationState applicationState, IEventAggregator eventAggregator, IRegionManager regionManager)
        {
            _client = client;
            _importsHeaderViewModel = importsHeaderViewModel;
            _analyticsClient = analyticsClient;
            _applicationState = applicationState;
            _regionManager = regionManager;
            eventAggregator.GetEvent<Logout>().Subscribe(_Reset);
            ContinueCommand = new DelegateCommand(_Continue, _CanContinue).ObservesProperty(() => SelectedCompany);
        }

        /// <summary>
        /// Gets the continue button command.
        /// </summary>
        public System.Windows.Input.ICommand ContinueCommand { get; }

        /// <summary>
        /// Gets the notify task awaiting all page load operations.
        /// </summary>
        public Nito.Mvvm.NotifyTask LoadingTask
        {
            get => _loadingTask;
            private set => SetProperty(ref _loadingTask, value);
        }

        /// <summary>
        /// Gets or sets the selected company.
        /// </summary>
        public Company SelectedCompany
        {
            get => _selectedCompany;
            set
            {
                if (SetProperty(ref _selectedCompany, value))
                {
                    // Selecting a company always clears the project and its time zone, so a
                    // project from the previous company can never stay in application state.
                    _applicationState.Company = _selectedCompany;
                    _applicationState.Project = null;
                    _applicationState.ProjectTzName = string.Empty;
                    _importsHeaderViewModel.SelectedCompany = _selectedCompany;

                    // Called without awaiting; with a null company this still runs, so analytics
                    // is cleared along with the selection.
                    _analyticsClient.SetCompanyAndProjectAsync(SelectedCompany?.Id);

                    if (_selectedCompany != null)
                    {
                        // The client's company id is set before projects are loaded, so later API
                        // calls made through this client target the newly chosen company.
                        _client.Config.VeldalinCompanyId = SelectedCompany.Id;
                        // Each new company replaces LoadingTask; an earlier load may still finish,
                        // which is why _LoadProjectsAsync rechecks the selection.
                        LoadingTask = Nito.Mvvm.NotifyTask.Create(_LoadProjectsAsync(SelectedCompany));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected project.
        /// </summary>
        public Project SelectedProject
        {
            get => _selectedProject;
            set
            {
                if (SetProperty(ref _selectedProject, value))
                {
                    _applicationState.ProjectTzName = string.Empty;
                    // The placeholder entry from _LoadProjectsAsync is matched by its display text
                    // and stored as null, so "no project" never reaches application state or
                    // analytics.
                    if (_selectedProject != null && _selectedProject.DisplayName.Equals(Resources.NoProjectSelected))
                    {
                        // Only the backing field changes here, so bindings still hold the
                        // placeholder item while the rest of the app sees no project.
                        _selectedProject = null;
                    }

                    _applicationState.Project = _selectedProject;
                    _importsHeaderViewModel.SelectedProject = _selectedProject;
                    _analyticsClient.SetCompanyAndProjectAsync(SelectedCompany?.Id, SelectedProject?.Id);
                }
            }
        }

        /// <inheritdoc/>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            _importsHeaderViewModel.CurrentContentPage = nameof(Views.CompanyProjectPage);
            // Every visit reloads companies from scratch, so returning home always discards the
            // previous company and project.
            _Reset();
            _Initialize();
        }

        /// <inheritdoc/>
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _importsHeaderViewModel.CurrentContentPage = null;
        }

        /// <summary>
        /// Gets all available companies for the currently authenticated user and loads them asynchronously.
        /// </summary>
        /// <returns>The task to complete the load operation.</returns>
        private async Task _LoadCompaniesAsync()
        {
            // Clearing the selection first also clears the company and project in application
            // state and the header before the new list arrives.
            SelectedCompany = null;
            Companies.Clear();
            var companies = (await _client.Companies.ListAllAsync())
                .OrderBy(company => company.Name, _comparer);
            Companies.AddRange(companies);
            // With exactly one company it is chosen automatically, which also starts loading its
            // projects; with zero or several the user must choose.
            if (Companies.Count == 1)
            {
                SelectedCompany = Companies[0];
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the projects are loading.
        /// </summary>
        public bool IsProjectsLoading
        {
            get => _isProjectLoading;
            set
            {
                if (SetProperty(ref _isProjectLoading, value))
                {
                    // SetProperty has already raised the change notification, so this raises it a
                    // second time.
                    RaisePropertyChanged(nameof(IsProjectsLoading));
                }
            }
        }

        /// <summary>
        /// Loads the projects associated with the selectedCompany asynchronously.
        /// </summary>
        /// <param name="selectedCompany">The company to load the projects for.</param>
        /// <returns>The task to complete the load operation.</returns>
        private async Task _LoadProjectsAsync(Company selectedCompany)
        {
            if (selectedCompany == null)
            {
                return;
            }

            // Clearing the selection runs before the await, so stale projects vanish at once while
            // the request is pending.
            SelectedProject = null;
            Projects.Clear();
            IsProjectsLoading = true;
            var projects = (await _client.Projects.ListAllAsync(selectedCompany.Id))
                .Select(project =>
                {
                    // Display name example: Number "12" and Name "Tower" give "12 - Tower"; an
                    // empty or null number shows just "Tower".
                    project.DisplayName = string.IsNullOrEmpty(project.Number) ? project.Name : $"{project.Number} - {project.Name}";
                    return project;
                })
                .OrderBy(project => project.DisplayName, _comparer);

            // Do not continue if the user has changed the selected company before loading completes
            // Otherwise we will have a race condition wherein the wrong company's project is set as selected
            if (SelectedCompany != selectedCompany)
            {
                // An early return here leaves IsProjectsLoading to the load for the newer company,
                // which sets it false when it completes; with no company selected there is none.
                if (SelectedCompany == null)
                {
                    IsProjectsLoading = false;
                }

                return;
            }

            // Add a fake project to be used as the default option in the combobox
            // This is to trigger the combobox drop-down to show the menu below allowing the user to select
            // a valid project
            Projects.Add(new Project() { DisplayName = Resources.NoProjectSelected });
            Projects.AddRange(projects);

            // Select the first project by default
            SelectedProject = Projects[0];
            IsProjectsLoading = false;
        }

        private async Task<string> _GetProjectTimeZone(long companyId, long projectId)
        {
            var projectResponse = await _client.Projects.GetAsync(companyId, projectId);
            // Throws if the response has no ResponseObject; _Continue catches this and goes on
            // without a time zone.
            return projectResponse.ResponseObject.TzName;
        }

        private bool _CanContinue()
        {
            return SelectedCompany != null;
        }

        private async void _Continue()
        {
            // Guards against running while no company is set, since the command's CanExecute is
            // only refreshed on SelectedCompany changes.
            if (SelectedCompany == null)
            {
                return;
            }

            BugsnagHelper.SetCompany(SelectedCompany.Id, SelectedCompany.Name);
            BugsnagHelper.SetProject(SelectedProject?.Id, SelectedProject?.Name);

            if (SelectedProject != null)
            {
                try
                {
                    // A failure to fetch the time zone is reported but does not block navigation;
                    // ProjectTzName then stays empty.
                    _applicationState.ProjectTzName = await _GetProjectTimeZone(SelectedCompany.Id, SelectedProject.Id);
                }
                catch (Exception ex)
                {
                    BugsnagHelper.Error(ex);
                }
            }

            _regionManager.RequestNavigate("ContentRegion", nameof(Views.ToolPage));
        }

        private void _Initialize()
        {
            // Wrapping in NotifyTask lets the view show progress and errors from loading instead
            // of the exception going unobserved.
            LoadingTask = Nito.Mvvm.NotifyTask.Create(_LoadCompaniesAsync);
        }

        private void _Reset()
        {
            // Company is cleared before project, so the company setter has already reset
            // application state before the collections are emptied.
            SelectedCompany = null;
            SelectedProject = null;
            Companies.Clear();
            Projects.Clear();
        }
    }
}
