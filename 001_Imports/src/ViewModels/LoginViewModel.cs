/*
 * Points the shared API client at the OAuth and API servers described by the developer options,
 * builds the OAuth authorize URL the login view loads, and starts or ends a session.
 * _SetConfigUrls runs once from the constructor and again whenever DeveloperOptionsChanged is
 * published. That way AuthorizeUrl and the client's base URIs follow edits made in the developer
 * options dialog, which shares the same options view model. HandleOAuthLogin exchanges an auth
 * code for a session, stores the access token, loads the current user and navigates to the company
 * and project page. LogoutAsync ends with a null token.
 */
using Imports.Events;
using Imports.Helpers;
using Imports.OAuth;
using Imports.Views;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Veldalin.Api;
using Veldalin.Api.Exceptions;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Imports.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        private readonly IVeldalinClient _client;
        private readonly DeveloperOptionsWindowViewModel _developerOptionsViewModel;
        private readonly IRegionManager _regionManager;
        private readonly ILaunchDarklyService _launchDarklyService;
        private readonly IApplicationState _applicationState;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// IsFedRampServer starts from the saved setting. _originalFedRampServer holds the snapshot
        /// taken by SaveOriginalSettings, so later edits can be undone.
        /// </summary>
        private bool _fedRampServer;
        private bool _originalFedRampServer;
        /// <summary>
        /// Holds about:blank only until the constructor's first _SetConfigUrls call replaces it.
        /// </summary>
        private Uri _authorizeUrl = new Uri("about:blank");
        public LoginViewModel(IVeldalinClient client, DeveloperOptionsWindowViewModel developerOptionsViewModel, IRegionManager regionManager, ILaunchDarklyService launchDarklyService, IEventAggregator eventAggregator, IApplicationState applicationState)
        {
            _client = client;
            _developerOptionsViewModel = developerOptionsViewModel;
            _regionManager = regionManager;
            _launchDarklyService = launchDarklyService;
            _eventAggregator = eventAggregator;
            _applicationState = applicationState;
            // Called before subscribing, so the client and AuthorizeUrl are usable at once. It
            // then runs again on each DeveloperOptionsChanged event.
            _SetConfigUrls();

            _eventAggregator.GetEvent<DeveloperOptionsChanged>().Subscribe(_SetConfigUrls);

            OpenDeveloperOptionsCommand = new DelegateCommand(_OpenDeveloperOptions);
            // Neither this flag nor its saved setting feeds _SetConfigUrls, which reads
            // Constants.Defaults.IsFedRamp instead.
            _fedRampServer = Settings.Settings.Default.IsFedRampServer;
        }

        public ICommand OpenDeveloperOptionsCommand { get; }

        public Uri AuthorizeUrl
        {
            get => _authorizeUrl;
            set => SetProperty(ref _authorizeUrl, value);
        }

        public bool IsFedRampServer
        {
            get => _fedRampServer;
            set => SetProperty(ref _fedRampServer, value);
        }

        public void SaveOriginalSettings()
        {
            _originalFedRampServer = _fedRampServer;
        }

        /// <summary>
        /// Goes through the property setter so bound controls are notified. Without a prior
        /// SaveOriginalSettings call it restores false, the field's default.
        /// </summary>
        public void RevertToOriginalSettings()
        {
            IsFedRampServer = _originalFedRampServer;
        }

        /// <summary>
        /// An auth code that yields no session returns false and leaves the application state
        /// untouched, and exceptions from the exchange reach the caller. A failure while loading
        /// the user is only reported, so login still returns true and navigates even if CurrentUser
        /// was not set.
        /// </summary>
        public async Task<bool> HandleOAuthLogin(string authCode)
        {
            var session = await _client.Auth.AuthenticateAsync(authCode);

            if (session == null)
                return false;

            _applicationState.UpdateAccessToken(session.AccessToken);

            await _SetUserForAfterLoginAsync();

            _regionManager.RequestNavigate("ContentRegion", Models.Page.CompanyProjectPage.ToString());

            return true;
        }

        /// <summary>
        /// Only VeldalinTokenDoesNotExistException is caught and reported. Any other exception from
        /// the server logout propagates, and then the stored token is not cleared. The Logout event
        /// is published first however the call ends.
        /// </summary>
        public async Task LogoutAsync()
        {
            //Raise logout event to cancel any background API requests that are taking place.
            _eventAggregator.GetEvent<Logout>().Publish();
            try
            {
                await _client.Auth.LogoutAsync();
            }
            catch (VeldalinTokenDoesNotExistException veldalinTokenException)
            {
                BugsnagHelper.Error(veldalinTokenException);
            }

            _applicationState.UpdateAccessToken(null);
        }

        /// <summary>
        /// Sets the user for error reporting, then for feature flags, then in the application
        /// state. Any exception stops the remaining steps and is sent to Bugsnag instead of being
        /// thrown.
        /// </summary>
        private async Task _SetUserForAfterLoginAsync()
        {
            try
            {
                var user = (await _client.Me.ShowAsync()).ResponseObject;
                BugsnagHelper.SetUser(user.Login, user.Name);
                _launchDarklyService.SetUser(user);

                _applicationState.CurrentUser = user;
            }
            catch (Exception ex)
            {
                BugsnagHelper.Error(ex);
            }
        }

        /// <summary>
        /// Opens modally, owned by the main window, and binds to the same developer options
        /// instance that _SetConfigUrls reads.
        /// </summary>
        private void _OpenDeveloperOptions()
        {
            new DeveloperOptionsWindow
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
                DataContext = _developerOptionsViewModel
            }.ShowDialog();
        }

        private void _SetConfigUrls()
        {
            // When this constant is set, only the hosts come from fixed constants; protocol and
            // port still come from developer options. The auth URI passes a null path and the API
            // URI an empty one, which _BuildUri treats alike.
            if (Constants.Defaults.IsFedRamp)
            {
                _client.Config.VeldalinAuthUri = _BuildUri(_developerOptionsViewModel.VeldalinOAuthConfiguration.Protocol, Constants.Defaults.AuthHostFedRamp,
                    _developerOptionsViewModel.VeldalinOAuthConfiguration.Port, null);
                _client.Config.VeldalinApiUri = _BuildUri(_developerOptionsViewModel.VeldalinApiConfiguration.Protocol, Constants.Defaults.ApiHostFedRamp,
                    _developerOptionsViewModel.VeldalinApiConfiguration.Port, string.Empty);
                AuthorizeUrl = OAuthInfo.GetAuthCodeUri(_BuildServerPath(_developerOptionsViewModel.VeldalinOAuthConfiguration.Protocol, Constants.Defaults.AuthHostFedRamp,
                        _developerOptionsViewModel.VeldalinOAuthConfiguration.Port), _client.Config.ClientId, OAuthInfo.RedirectUri);
            }
            else
            {
                _client.Config.VeldalinAuthUri = _BuildUri(_developerOptionsViewModel.VeldalinOAuthConfiguration.Protocol,
                    _developerOptionsViewModel.VeldalinOAuthConfiguration.Host,
                    _developerOptionsViewModel.VeldalinOAuthConfiguration.Port, null);
                _client.Config.VeldalinApiUri = _BuildUri(_developerOptionsViewModel.VeldalinApiConfiguration.Protocol,
                    _developerOptionsViewModel.VeldalinApiConfiguration.Host,
                    _developerOptionsViewModel.VeldalinApiConfiguration.Port, string.Empty);
                AuthorizeUrl = OAuthInfo.GetAuthCodeUri(_BuildServerPath(_developerOptionsViewModel.VeldalinOAuthConfiguration.Protocol,
                        _developerOptionsViewModel.VeldalinOAuthConfiguration.Host, _developerOptionsViewModel.VeldalinOAuthConfiguration.Port),
                    _client.Config.ClientId, OAuthInfo.RedirectUri);
            }
        }

        /// <summary>
        /// A null path becomes empty and whitespace is trimmed, so both callers get a root path and
        /// AbsoluteUri ends with a slash after the host and port.
        /// </summary>
        private static Uri _BuildUri(string protocol, string host, int port, string path)
        {
            var uriBuilder = new UriBuilder
            {
                Scheme = protocol,
                Host = host,
                Port = port,
                Path = (path ?? string.Empty).Trim()
            };

            return uriBuilder.Uri;
        }

        /// <summary>
        /// Gives the OAuth server's root as a string, the form GetAuthCodeUri takes.
        /// </summary>
        private static string _BuildServerPath(string protocol, string host, int port)
        {
            return _BuildUri(protocol, host, port, null).AbsoluteUri;
        }
    }
}
