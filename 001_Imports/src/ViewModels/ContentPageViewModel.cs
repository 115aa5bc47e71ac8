using System.Windows.Input;
using Imports.Events;
using Imports.Services;
using Prism.Commands;
using Prism.Events;

namespace Imports.ViewModels
{
    /// <summary>
    /// The view model for the content page.
    /// This page contains navigation to the home page.
    /// </summary>
    public class ContentPageViewModel : ViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly INavigationService _navigationService;
        private readonly LoginViewModel _loginViewModel;
        private bool _showConfirmHomeNavDialog;
        private bool _showConfirmLogOutDialog;
        private bool _showInfoDialog;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentPageViewModel"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="navigationService">The navigation service.</param>
        /// <param name="loginViewModel">The login viewmodel.</param>
        public ContentPageViewModel(IEventAggregator eventAggregator, INavigationService navigationService, LoginViewModel loginViewModel)
        {
            _eventAggregator = eventAggregator;
            _navigationService = navigationService;
            _loginViewModel = loginViewModel;
            // Handlers run on the UI thread because they change bound properties, whichever thread
            // publishes the event.
            _eventAggregator.GetEvent<ShowConfirmHomeNavEvent>().Subscribe(_ShowConfirmHomeNavDialog, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ShowConfirmLogOutEvent>().Subscribe(_ShowConfirmLogOutDialog, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ShowInfoPageEvent>().Subscribe(_ToggleInfoDialog, ThreadOption.UIThread);
            CancelLogOutCommand = new DelegateCommand(_CancelLogout);
            CancelNavigateHomeCommand = new DelegateCommand(_CancelNavigate);

            LogOutCommand = new DelegateCommand(_Logout);
            NavigateHomeCommand = new DelegateCommand(_NavigateHome);
        }

        /// <summary>
        /// Gets the command showing user tries to navigate to the home page,
        /// but with a warning about resetting progress.
        /// </summary>
        public ICommand CancelNavigateHomeCommand { get; }

        /// <summary>
        /// Gets the command showing user tries to log out,
        /// but with a warning about resetting progress.
        /// </summary>
        public ICommand CancelLogOutCommand { get; }

        /// <summary>
        /// Gets the log out command.
        /// </summary>
        public ICommand LogOutCommand { get; }

        /// <summary>
        /// Gets the navigate home command.
        /// </summary>
        public ICommand NavigateHomeCommand { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the warning for navigating home will be displayed.
        /// </summary>
        public bool ShowConfirmHomeNavDialog
        {
            get => _showConfirmHomeNavDialog;
            set => SetProperty(ref _showConfirmHomeNavDialog, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the warning for logging out will be displayed.
        /// </summary>
        public bool ShowConfirmLogOutDialog
        {
            get => _showConfirmLogOutDialog;
            set => SetProperty(ref _showConfirmLogOutDialog, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the info page dialog will be displayed.
        /// </summary>
        public bool ShowInfoDialog
        {
            get => _showInfoDialog;
            set => SetProperty(ref _showInfoDialog, value);
        }

        private void _ShowConfirmHomeNavDialog(bool show)
        {
            ShowConfirmHomeNavDialog = show;
        }

        private void _ToggleInfoDialog()
        {
            // A toggle, not a set: the header info button and the info page close button both
            // publish the same event, so each publish flips visibility.
            ShowInfoDialog = !ShowInfoDialog;
        }

        private void _NavigateHome()
        {
            // Navigation happens before the dialogs close, so the confirm dialog stays visible
            // until the page change has been requested.
            _navigationService.Navigate(nameof(Views.CompanyProjectPage), null);
            _ShowConfirmHomeNavDialog(false);
            ShowInfoDialog = false;
        }

        private void _ShowConfirmLogOutDialog(bool show)
        {
            ShowConfirmLogOutDialog = show;
        }

        /// <summary>
        /// async void: an exception from LogoutAsync is not caught here and leaves the dialogs
        /// open.
        /// </summary>
        private async void _Logout()
        {
            // Dialogs are hidden only after logout completes.
            await _loginViewModel.LogoutAsync();
            _ShowConfirmLogOutDialog(false);
            ShowInfoDialog = false;
        }

        private void _CancelLogout()
        {
            _ShowConfirmLogOutDialog(false);
        }

        private void _CancelNavigate()
        {
            _ShowConfirmHomeNavDialog(false);
        }
    }
}
