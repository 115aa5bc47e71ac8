using System;
using System.Windows.Input;
using Imports.Events;
using Veldalin.Api.Models;
using Prism.Commands;
using Prism.Events;

namespace Imports.ViewModels
{
    /// <summary>
    /// The view model for the imports header.
    /// </summary>
    public class ImportsHeaderViewModel : ViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;
        private Company _selectedCompany;
        private Project _selectedProject;
        private string _currentContentPage;
        private bool _showInfoPanel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportsHeaderViewModel"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        public ImportsHeaderViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            NavigateToHomeCommand = new DelegateCommand(_NavigateToHome);
            LogoutCommand = new DelegateCommand(_Logout);
            InfoCommand = new DelegateCommand(_Info);
        }

        /// <summary>
        /// Gets the navigate to home button command.
        /// </summary>
        public ICommand NavigateToHomeCommand { get; }

        /// <summary>
        /// Gets the log out button command.
        /// </summary>
        public ICommand LogoutCommand { get; }

        /// <summary>
        /// Gets the info button command.
        /// </summary>
        public ICommand InfoCommand { get; }

        /// <summary>
        /// Gets or sets the selected company.
        /// </summary>
        public Company SelectedCompany
        {
            get => _selectedCompany;
            set => SetProperty(ref _selectedCompany, value);
        }

        /// <summary>
        /// Gets or sets the selected company project.
        /// </summary>
        public Project SelectedProject
        {
            get => _selectedProject;
            set => SetProperty(ref _selectedProject, value);
        }

        /// <summary>
        /// Gets or sets the name of the current content page being displayed.
        /// </summary>
        public string CurrentContentPage
        {
            get => _currentContentPage;
            set
            {
                if (SetProperty(ref _currentContentPage, value))
                {
                    // ShowHomeButton is derived from this value, so it has to be re-announced
                    // whenever the page changes.
                    RaisePropertyChanged(nameof(ShowHomeButton));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether to show the home button.
        /// </summary>
        public bool ShowHomeButton => !(CurrentContentPage?.Equals(nameof(Views.CompanyProjectPage)) ?? false);

        private void _NavigateToHome()
        {
            // Only asks for confirmation; ContentPageViewModel performs the actual navigation.
            _eventAggregator.GetEvent<ShowConfirmHomeNavEvent>().Publish(true);
        }

        private void _Logout()
        {
            _eventAggregator.GetEvent<ShowConfirmLogOutEvent>().Publish(true);
        }

        private void _Info()
        {
            // This local flag is not read anywhere here; visibility is tracked by the subscribers
            // of the event.
            _showInfoPanel = !_showInfoPanel;
            _eventAggregator.GetEvent<ShowInfoPageEvent>().Publish();
        }
    }
}
