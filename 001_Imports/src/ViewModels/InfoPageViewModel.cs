using Imports.Events;
using Imports.Helpers;
using Imports.Services;
using Imports.Views;
using Prism.Commands;
using Prism.Events;
using System.Diagnostics;
using System.Windows.Input;

namespace Imports.ViewModels
{
    /// <summary>
    /// The view model for the information page.
    /// </summary>
    public class InfoPageViewModel : ViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoPageViewModel"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="navigationService">The navigation service.</param>
        public InfoPageViewModel(IEventAggregator eventAggregator, INavigationService navigationService)
        {
            _eventAggregator = eventAggregator;
            _navigationService = navigationService;
            CloseInfoPageCommand = new DelegateCommand(_CloseInfoPage);
            ContactSupportCommand = new DelegateCommand(_ContactSupport);
            DeactivateCommand = new DelegateCommand(_Deactivate);
            DocumentationCommand = new DelegateCommand(_Documentation);
            FeedbackCommand = new DelegateCommand(_Feedback);
            PrivacyPolicyCommand = new DelegateCommand(_PrivacyPolicy);
            ReleaseNotesCommand = new DelegateCommand(_ReleaseNotes);
            TermsOfServiceCommand = new DelegateCommand(_TermsOfService);
            _eventAggregator.GetEvent<ShowInfoPageEvent>().Subscribe(_OnInfoDialogToggled, ThreadOption.UIThread);
        }

        /// <summary>
        /// Gets the close info page command.
        /// </summary>
        public ICommand CloseInfoPageCommand { get; }

        /// <summary>
        /// Gets the contact support command.
        /// </summary>
        public ICommand ContactSupportCommand { get; }

        /// <summary>
        /// Gets the <see cref="DelegateCommand"/> to navigate to <see cref="DeactivatePage"/>,
        /// where the currently authenticated user can be deactivated in the selected companies.
        /// </summary>
        public ICommand DeactivateCommand { get; }

        /// <summary>
        /// Gets the documentation link command.
        /// </summary>
        public ICommand DocumentationCommand { get; }

        /// <summary>
        /// Gets the feedback link command.
        /// </summary>
        public ICommand FeedbackCommand { get; }

        /// <summary>
        /// Gets the privacy policy link command.
        /// </summary>
        public ICommand PrivacyPolicyCommand { get; }

        /// <summary>
        /// Gets the release notes link command.
        /// </summary>
        public ICommand ReleaseNotesCommand { get; }

        /// <summary>
        /// Gets the terms of service link command.
        /// </summary>
        public ICommand TermsOfServiceCommand { get; }

        /// <summary>
        /// Refreshes the internal user state when the <see cref="InfoPage"/> is toggled.
        /// </summary>
        public void _OnInfoDialogToggled()
        {
            // Signals a change for a property this class does not define, so bindings re-query it
            // from elsewhere.
            RaisePropertyChanged("IsInternalUser");
        }

        private void _ContactSupport()
        {
            // Process.Start with a link opens it in the default handler; failures are not caught
            // here.
            Process.Start(SupportLinkHelper.GetContactSupportLink());
        }

        private void _ReleaseNotes()
        {
            Process.Start(SupportLinkHelper.GetReleaseNotesLink());
        }

        private void _Feedback()
        {
            Process.Start(SupportLinkHelper.GetFeedbackLink());
        }

        private void _Documentation()
        {
            Process.Start(SupportLinkHelper.GetDocumentationLink());
        }

        private void _PrivacyPolicy()
        {
            Process.Start(SupportLinkHelper.GetPrivacyPolicyLink());
        }

        private void _TermsOfService()
        {
            Process.Start(SupportLinkHelper.GetTermsOfServiceLink());
        }

        private void _Deactivate()
        {
            _navigationService.Navigate(nameof(Views.DeactivatePage), null);
            // Publishing the toggle event closes the info dialog after navigating, since it was
            // open when this command ran.
            _eventAggregator.GetEvent<ShowInfoPageEvent>().Publish();
        }

        private void _CloseInfoPage()
        {
            // Closing uses the same toggle event as opening, so it assumes the dialog is currently
            // shown.
            _eventAggregator.GetEvent<ShowInfoPageEvent>().Publish();
        }
    }
}
