/*
 * Hosts an OAuth sign-in page in a WebView2 browser, plus a settings popup for the login screen.
 * The constructor starts browser setup without waiting for it. Loaded picks up the LoginViewModel
 * and listens for AuthorizeUrl changes. Because either setup or Loaded can finish first,
 * navigation runs only once the browser core exists, and InitializeAsync navigates if Loaded has
 * already run. NavigationStarting catches the redirect that carries the authorization code,
 * cancels it and hands the code to the view model. Cookies are cleared at setup and after each
 * redirect.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Imports.Helpers;
using Imports.Properties;
using Imports.ViewModels;
using Microsoft.Web.WebView2.Core;

namespace Imports.Views
{
    public partial class Login : UserControl
    {
        /// <summary>
        /// Passed as userDataFolder, so the browser's cookies and cache are kept under the user's
        /// local app data.
        /// </summary>
        private static readonly string _appDataFolder =
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                AppInfoHelper.Company,
                AppInfoHelper.DataFolderName);

        /// <summary>
        /// The property name that _DataContext_PropertyChanged compares against to decide when to
        /// reload the sign-in page.
        /// </summary>
        private static string _AuthorizeUrlPropertyName => nameof(LoginViewModel.AuthorizeUrl);

        private readonly ILaunchDarklyService _launchDarklyService;

        private readonly IApplicationState _applicationState;

        private LoginViewModel _viewModel;

        public Login()
        {
            InitializeComponent();
            // Lets CustomPopupPlacementCallback decide where the settings popup appears relative
            // to its target.
            SettingsPopup.CustomPopupPlacementCallback = CustomPopupPlacementCallback;

            // The method is async void, so the constructor resumes at its first await, before the
            // browser core exists.
            InitializeAsync();

            // Both services must be resolved before ShowFedRampSettingsIfEnabled reads them.
            _launchDarklyService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILaunchDarklyService>();
            _applicationState = CommonServiceLocator.ServiceLocator.Current.GetInstance<IApplicationState>();

            ShowFedRampSettingsIfEnabled();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the core is not ready yet, the null-conditional access makes this call do
            // nothing.
            _TryClearBrowserState();

            // The cast throws if DataContext is not a LoginViewModel.
            _viewModel = (LoginViewModel)DataContext;
            _viewModel.PropertyChanged += _DataContext_PropertyChanged;

            // Does nothing if InitializeAsync has not finished; InitializeAsync then navigates
            // itself.
            _NavigateToOAuthLogin();

            // Subscribe to window size changes
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.SizeChanged += Window_SizeChanged;
                
                // Calculate initial popup height
                CalculatePopupHeight();
            }
        }

        private async void InitializeAsync()
        {
            _TryClearBrowserState();

            // Allows single sign-on using the operating system's primary account.
            var options = new CoreWebView2EnvironmentOptions
            {
                AllowSingleSignOnUsingOSPrimaryAccount = true,
            };

            try
            {
                var env = await CoreWebView2Environment.CreateAsync(
                    userDataFolder: _appDataFolder,
                    options: options);

                await WebBrowser.EnsureCoreWebView2Async(env);

                // A Loaded that came first skipped the navigation; it is made now in this environment.
                if (_viewModel != null)
                {
                    _NavigateToOAuthLogin();
                }
            }
            catch (Exception ex)
            {
                // If creating the environment or the core fails, the user sees a message and the
                // browser is never pointed at the sign-in page.
                MessageBox.Show(Properties.Resources.ErrorMessageLoadingLoginPage, Properties.Resources.Error);
                BugsnagHelper.Error(ex);
            }
        }

        private void _TryClearBrowserState()
        {
            try
            {
                // Removes any earlier session, so each sign-in starts without leftover cookies.
                WebBrowser.CoreWebView2?.CookieManager.DeleteAllCookies();
            }
            catch (Exception e)
            {
                BugsnagHelper.Error(e);
            }
        }

        private void _DataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is LoginViewModel vm))
            {
                return;
            }

            // A new authorize URL reloads the sign-in page.
            if (e.PropertyName == _AuthorizeUrlPropertyName)
            {
                _NavigateToOAuthLogin();
            }
        }

        private void _NavigateToOAuthLogin()
        {
            // Setting Source before InitializeAsync has made the core would start it in the default
            // environment and make the call with the custom one throw; InitializeAsync navigates then.
            if (WebBrowser.CoreWebView2 == null)
            {
                return;
            }

            WebBrowser.Source = _viewModel.AuthorizeUrl;
            WebBrowser.Visibility = Visibility.Visible;
        }

        private async void WebBrowser_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Only the redirect that returns the code is intercepted, and all other navigations
            // proceed. The URI is lowercased first, so the match ignores case.
            if (!e.Uri.ToLowerInvariant().Contains("https://veldalinimports/?code"))
            {
                return;
            }

            // Stops the browser from loading the redirect target and hides it while the code is
            // handled.
            e.Cancel = true;
            WebBrowser.Visibility = Visibility.Hidden;

            try
            {
                // For example, a query of ?code=abc&state=x yields "abc"; if there is no code
                // parameter, null is passed on.
                var query = HttpUtility.ParseQueryString(new Uri(e.Uri).Query);
                var code = query.Get("code");
                
                // Replaces the sign-in page so it does not stay loaded behind the hidden browser.
                WebBrowser.Source = new Uri("about:blank");

                // A false result reloads the authorize URL so the user can try again.
                if (!await _viewModel.HandleOAuthLogin(code))
                {
                    _NavigateToOAuthLogin();
                }
            }
            catch (Exception exception)
            {
                _NavigateToOAuthLogin();
                BugsnagHelper.Warning(exception);
            }
            finally
            {
                // Runs whether the sign-in succeeded, failed or threw.
                _TryClearBrowserState();
            }
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as LoginViewModel)?.SaveOriginalSettings();
            // Recomputed before toggling, so an opening popup fits the current window size.
            CalculatePopupHeight();
            SettingsPopup.IsOpen = !SettingsPopup.IsOpen;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = new LoginSettingsVM();
            // Both unchecked and indeterminate states save as false.
            viewModel.Save(FedRampCheckBox.IsChecked.GetValueOrDefault());
        }

        public CustomPopupPlacement[] CustomPopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            var window = Window.GetWindow(this);
            if (window == null)
            {
                // Fallback placement used when the control is not hosted in a window.
                return new[] { new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Horizontal) };
            }

            double windowHeight = window.ActualHeight;

            // The button's top-left corner in window coordinates.
            var buttonPosition = SettingsButton.TransformToAncestor(window).Transform(new Point(0, 0));

            double horizontalOffset = 0;
            double verticalOffset = 0;
            
            // Caps the popup at the window height minus 20; for example, a 900-high popup in an
            // 800-high window becomes 780.
            double maxPopupHeight = Math.Min(popupSize.Height, windowHeight - 20);
            SettingsPopup.Height = maxPopupHeight;
            
            // Keeps the popup at least 10 from the left edge; for example, a button at X 4 gives
            // an offset of 6.
            if (buttonPosition.X + horizontalOffset < 10)
            {
                horizontalOffset = -buttonPosition.X + 10;
            }
            
            verticalOffset = targetSize.Height + 5; // Default: Show below the button
            
            // Flips the popup above the button when it would pass within 10 of the bottom. For
            // example, with Y 100, a button 30 high, popup height 780 and a window 800 high, 910 >
            // 790, so the offset is -785. That would go off the top, so it becomes -90, which puts
            // the popup top at 10.
            if (buttonPosition.Y + targetSize.Height + maxPopupHeight > windowHeight - 10)
            {
                verticalOffset = -maxPopupHeight - 5; // Show above the button
                
                if (buttonPosition.Y + verticalOffset < 10)
                {
                    verticalOffset = -buttonPosition.Y + 10;
                }
            }
            
            return new[] { new CustomPopupPlacement(new Point(horizontalOffset, verticalOffset), PopupPrimaryAxis.Vertical) };
        }

        private void ShowFedRampSettingsIfEnabled()
        {
            // The context is set before the flag is read, so the flag is evaluated for the current
            // user, company and project. A missing user id becomes 0.
            _launchDarklyService.SetContext(
                userEmail: _applicationState.CurrentUser?.Login, 
                userId: _applicationState.CurrentUser?.Id ?? 0,
                companyId: _applicationState.Company?.Id, 
                projectId: _applicationState.Project?.Id);

            // Defaults to false if the flag cannot be evaluated.
            var isFedRampEnabledForUser = _launchDarklyService.BoolVariation(LaunchDarklyKeys.IsFedrampEnabled, false);

            if (isFedRampEnabledForUser)
            {
                // Otherwise the panel keeps the visibility set in XAML.
                _loginSettings.Visibility = Visibility.Visible;
            }
        }

        private void CloseSettingsPopup_Click(object sender, MouseButtonEventArgs e)
        {
            (DataContext as LoginViewModel)?.RevertToOriginalSettings();
            // Settings are reverted here, and SettingsPopup_Closed reverts them again when the
            // popup closes.
            SettingsPopup.IsOpen = false;
        }

        /// <summary>
        /// Closing by any route, such as clicking outside the popup, discards unsaved changes.
        /// </summary>
        private void SettingsPopup_Closed(object sender, EventArgs e)
        {
            (DataContext as LoginViewModel)?.RevertToOriginalSettings();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Recomputed only while the popup is open; SettingsButton_Click recomputes when it
            // opens.
            if (SettingsPopup.IsOpen)
            {
                CalculatePopupHeight();
            }
        }

        private void CalculatePopupHeight()
        {
            Window window = Window.GetWindow(this);
            if (window == null)
            {
                return;
            }

            try
            {
                var buttonPosition = SettingsButton.TransformToAncestor(window).Transform(new Point(0, 0));
                var windowHeight = window.ActualHeight;

                // For example, a window 800 high with the button at Y 100 and 30 high gives
                // 800 - 100 - 30 - 5 - 12 = 653.
                var availableHeight = windowHeight - buttonPosition.Y - SettingsButton.ActualHeight - 5 - 12; // Padding
                // The popup is never shorter than 300, even when less space is available.
                var newHeight = Math.Max(300, availableHeight);

                SettingsPopup.Height = newHeight;
            }
            catch (Exception e)
            {
                BugsnagHelper.Warning(e);
                // Fixed height used when the button's position cannot be transformed to window
                // coordinates.
                SettingsPopup.Height = 824;
            }
        }
    }
}
