/*
 * Boots the WPF importer as a Prism application on a Unity container, with Velopack install and
 * uninstall hooks running first in Main. The App constructor sets up file logging, the shared
 * user-agent header, error reporting and TLS before any startup work. OnStartup fixes the culture,
 * then uses a named mutex to hand off to an already running instance and exit. Only the first
 * instance reaches base.OnStartup, where Prism calls RegisterTypes, CreateShell and OnInitialized
 * to build the container and attach regions. Update checks, WebView2 installation and desktop
 * shortcut creation follow, and the mutex is released again through ReleaseMutex or
 * ReleaseMutexAndShutdown.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;

using Serilog;
using Serilog.Events;
using Prism.Ioc;
using Prism.Unity;
using Unity.Lifetime;
using Imports.Views;
using Imports.Services;
using Imports.Helpers;

using Veldalin.Api;
using Veldalin.Api.Config;
using Prism.Events;
using Veldalin.Utilities.Analytics;
using Veldalin.Api.Services;
using Veldalin.Api.RequestHandlers;
using Unity;
using Velopack;
using Prism.Regions;

namespace Imports
{
    public partial class App
    {
        /// <summary>
        /// Named mutex created in _ShutdownIfRunning and owned by the UI thread when this process
        /// created it; it stays referenced here so it is not collected while the app runs.
        /// </summary>
        private static Mutex _mutex;

        [STAThread]
        private static void Main(string[] args)
        {
            // The Velopack hooks are handled before any WPF object exists, so an install or
            // uninstall invocation can be served and end the process without starting the app.
            VelopackApp.Build().OnBeforeUninstallFastCallback(_ =>
            {
                _CleanupAppDataFolder();
            }).Run();

            // InitializeComponent loads the App.xaml resources and wires handlers such as
            // App_OnExit before Run starts the dispatcher loop and raises OnStartup.
            var app = new App();
            app.InitializeComponent();
            app.Run();
        }

        /// <summary>
        /// Removes the app data folder under LocalApplicationData on uninstall, since Velopack's
        /// uninstall does not remove app-created AppData folders.
        /// </summary>
        private static void _CleanupAppDataFolder()
        {
            try
            {
                // This is the same folder that _SetupLogging writes its "logs" subfolder into, so
                // the recursive delete also removes the log files.
                var dataPath = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    AppInfoHelper.Company, AppInfoHelper.DataFolderName);
                if (!System.IO.Directory.Exists(dataPath))
                    return;

                // The second argument makes the delete recursive; without it a folder that still
                // holds files or subfolders would throw instead of being removed.
                System.IO.Directory.Delete(dataPath, true);
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "Failed to clean up app data folder during uninstall");
            }
        }

        public App()
        {
            // Logging comes first so that the header, Bugsnag and TLS steps below can already
            // write to the log file.
            _SetupLogging();
            _InitializeHeaders();
            BugsnagHelper.Initialize();

            try
            {
                // This assignment replaces the process-wide protocol set with TLS 1.2 alone for
                // HTTP made through ServicePointManager; a failure is only reported, and startup
                // goes on.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            }
            catch (Exception ex)
            {
                BugsnagHelper.Error(ex);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // The culture must be applied before any FrameworkElement is created, because the
            // Language metadata override only affects elements built afterwards.
            _SetCurrentCulture();
            // The mutex check precedes base.OnStartup so a second instance never builds the
            // container or runs the registrations.
            if (_ShutdownIfRunning()) return;

            base.OnStartup(e);

            Log.Information("S3 Bucket (from Assembly Metadata for Auto Update): {S3Bucket}", AppInfoHelper.BucketName ?? "(not found)");
            Log.Information("IsInstalledApp: {value}", AppInfoHelper.IsInstalledApp());

            // A false result stops startup here, before the update check, the WebView2 install and
            // the shortcut task run.
            if (!DotNetFrameworkHelper.EnsureRequiredVersionInstalled()) return;

            // The update check is started without awaiting it, so startup continues while it runs;
            // the method catches its own exceptions because nothing observes the returned task.
            if (AppInfoHelper.IsInstalledApp())
                _CheckForUpdatesAndShowWindowAsync();

            try
            {
                // A failed WebView2 installation is reported but does not stop startup.
                WebView2Installer.Install();
            }
            catch (Exception ex)
            {
                BugsnagHelper.Error(ex);
            }

            // Runs on a thread-pool thread so the UI thread is not blocked; shortcuts for this exe
            // are created on the desktop and Start menu root only when UninstallBobcat.Execute
            // returns true.
            Task.Run(() =>
            {
                if (!UninstallBobcat.Execute()) return;
                try
                {
                    var shortcuts = new Velopack.Windows.Shortcuts(null);
                    shortcuts.CreateShortcutForThisExe(Velopack.Windows.ShortcutLocation.Desktop | Velopack.Windows.ShortcutLocation.StartMenuRoot);
                }
                catch (Exception ex) { BugsnagHelper.Warning(ex); }
            });
        }

        private static void _SetCurrentCulture()
        {
            // The thread's current culture is copied to the UI culture and to the defaults used by
            // threads created later, so formatting and resource lookup agree everywhere.
            var currentCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;
            CultureInfo.DefaultThreadCurrentCulture = currentCulture;
            CultureInfo.DefaultThreadCurrentUICulture = currentCulture;

            // WPF bindings format with the element's Language, which defaults to en-US; overriding
            // the metadata makes bound dates and numbers follow the user's culture. This override
            // may be applied only once per type.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
        }

        private static bool _ShutdownIfRunning()
        {
            // The mutex name is the app name, so every instance of the same app on the machine
            // shares it; createdNew is false when another process already holds it.
            _mutex = new Mutex(true, AppInfoHelper.Name, out var createdNew);
            if (!createdNew)
            {
                var currentProcess = Process.GetCurrentProcess();
                var processesWithSameName = Process.GetProcessesByName(currentProcess.ProcessName);

                if (processesWithSameName.Length > 0)
                {
                    // GetProcessesByName also returns the current process, so its own Id is
                    // excluded; for example, with one earlier instance running, the array has two
                    // entries and the earlier one is picked.
                    var processWithWindow = processesWithSameName.FirstOrDefault(proc => proc.Id != currentProcess.Id);
                    // With no other process there is no title to look for, and FindWindow with a
                    // null title would match any top-level window, so none is looked up.
                    var hWnd = processWithWindow == null ? 0 : UserNativeMethods.FindWindow(null, processWithWindow.MainWindowTitle);
                    if (hWnd > 0)
                    {
                        // SW_RESTORE brings back a minimised window before it is pushed to the
                        // foreground.
                        UserNativeMethods.ShowWindow(hWnd, UserNativeMethods.SW_RESTORE);
                        UserNativeMethods.SetForegroundWindow(hWnd);
                    }
                }

                Log.Information("Shutting down: {AppVersion}", AppInfoHelper.GetApplicationVersion());
                // Shutdown only queues the exit; OnStartup returns on true, so the second instance
                // skips base.OnStartup and the checks after it.
                Current.Shutdown();
                return true;
            }

            return false;
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // ContainerControlledLifetimeManager keeps one instance per container for each
            // registration below, so every resolve of these services shares state; the
            // LaunchDarkly service alone uses SingletonLifetimeManager.
            var container = Container.GetContainer();

            container
                // Services
                .RegisterType<Services.IUpdateService, Services.UpdateService>(new ContainerControlledLifetimeManager())
                .RegisterType<OAuth.IAuthToken, OAuth.AuthToken>(new ContainerControlledLifetimeManager())
                .RegisterType<IApplicationState, ApplicationState>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.IConnectionService, Services.ConnectionService>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.Validators.CostCodeValidationService>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.Validators.LocationValidationService>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.Validators.PunchValidationService>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.Validators.SubmittalValidationService>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.Validators.UserValidationService>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.Validators.VendorValidationService>(new ContainerControlledLifetimeManager())
                .RegisterType<IRequestHandler, VeldalinRequestHandler>(new ContainerControlledLifetimeManager())
                .RegisterType<IVeldalinService, VeldalinService>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.INavigationService, Services.NavigationService>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.IToolService, ToolService>(new ContainerControlledLifetimeManager())
                .RegisterType<Utilities.IDispatcher, Utilities.UIThreadDispatcher>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.Uploaders.CostCodeUploadService>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.Uploaders.LocationUploadService>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.Uploaders.PunchUploadService>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.Uploaders.SubmittalUploadService>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.Uploaders.UserUploadService>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.Uploaders.VendorUploadService>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.Uploaders.ContactUploadService>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.Uploaders.ScheduleUploadService>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.Exporters.ScheduleExportService>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.Exporters.UserExportService>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.Exporters.VendorExportService>(new ContainerControlledLifetimeManager())
                .RegisterType<ILaunchDarklyService, LaunchDarklyService>(new SingletonLifetimeManager())
                .RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager())
                .RegisterType<Settings.ISettingsService, Settings.SettingsService>(new ContainerControlledLifetimeManager())
                .RegisterType<IAnalyticsClient, AnalyticsClientService>(new ContainerControlledLifetimeManager())
                .RegisterType<Helpers.ISegmentsHelper, SegmentsHelper>(new ContainerControlledLifetimeManager())
                .RegisterType<Helpers.IScheduleResourceUploadHelper, ScheduleResourceUploadHelper>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.ITempScheduleFileService, TempScheduleFileService>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.IScheduleFileUploadService, ScheduleFileUploadService>(new ContainerControlledLifetimeManager())
                .RegisterType<Services.IProjectConfigurationService, ProjectConfigurationService>(new ContainerControlledLifetimeManager())
                ;

            // The order matters: _RegisterClients resolves ISettingsService registered above, and
            // _InitializeInstances resolves IAnalyticsClient, which needs the registrations before
            // it.
            _RegisterTypesForNavigation();
            _RegisterViewModels();
            _RegisterClients();
            _InitializeInstances();
        }

        /// <summary>
        /// Each page is registered under its type name so the region navigation can create it by
        /// name.
        /// </summary>
        private void _RegisterTypesForNavigation()
        {
            var container = Container.GetContainer();

            container
                .RegisterTypeForNavigation<Views.CompanyProjectPage>()
                .RegisterTypeForNavigation<Views.DeactivatePage>()
                .RegisterTypeForNavigation<Views.ToolPage>()
                .RegisterTypeForNavigation<Views.SelectTemplatePage>()
                .RegisterTypeForNavigation<Views.TemplatePage>()
                .RegisterTypeForNavigation<Views.UploadPage>()
                .RegisterTypeForNavigation<Views.ValidationsPage>()
                ;
        }

        private void _RegisterViewModels()
        {
            var container = Container.GetContainer();

            container
                .RegisterSingleton<ViewModels.DeveloperOptionsWindowViewModel>()
                .RegisterSingleton<ViewModels.LoginViewModel>()
                .RegisterSingleton<ViewModels.ImportsHeaderViewModel>()
                ;
        }

        private void _RegisterClients()
        {
            var settingsService = Container.Resolve<Settings.ISettingsService>();
            // The client id and secret are picked from the API and OAuth hosts set in the
            // developer options.
            var veldalinClientId =
                OAuth.OAuthInfo.GetClientId(settingsService.DeveloperOptions.VeldalinApiHost,
                    settingsService.DeveloperOptions.VeldalinOAuthHost);
            var veldalinClientSecret =
                OAuth.OAuthInfo.GetClientSecret(settingsService.DeveloperOptions.VeldalinApiHost,
                    settingsService.DeveloperOptions.VeldalinOAuthHost);

            // FedRamp
            Constants.Defaults.IsFedRamp = Settings.Settings.Default.IsFedRampServer;
            // The FedRamp server setting overrides the developer options: fixed production FedRamp
            // credentials and hosts are used and the method returns, so only one IVeldalinClient
            // instance is ever registered.
            if (Constants.Defaults.IsFedRamp)
            {
                var fedrampConfig = new VeldalinConfig(OAuth.OAuthInfo.ProductionFedrampClientId, OAuth.OAuthInfo.ProductionFedrampClientSecret, OAuth.OAuthInfo.RedirectUri)
                {
                   UserAgent = AppInfoHelper.BuildUserAgentString()
                };
                // The hosts are stored without a scheme, so HTTPS is added here to form the auth
                // and API base URIs.
                fedrampConfig.VeldalinAuthUri = new Uri($"https://{Constants.Defaults.AuthHostFedRamp}");
                fedrampConfig.VeldalinApiUri = new Uri($"https://{Constants.Defaults.ApiHostFedRamp}");
                Container.GetContainer().RegisterInstance<IVeldalinClient>(new VeldalinClient(fedrampConfig));
                return;
            }

            var config = new VeldalinConfig(veldalinClientId, veldalinClientSecret, OAuth.OAuthInfo.RedirectUri)
            {
               UserAgent = AppInfoHelper.BuildUserAgentString()
            };
            Container.GetContainer().RegisterInstance<IVeldalinClient>(new VeldalinClient(config));
        }

        private static void _InitializeHeaders()
        {
            // A global static header value, set in the constructor so it is in place before any
            // request is sent.
            Veldalin.Utilities.Constants.Http.Header.UserAgent = AppInfoHelper.BuildUserAgentString();
            Log.Information("UserAgent: {UserAgent}", Veldalin.Utilities.Constants.Http.Header.UserAgent);
        }

        private void _InitializeInstances()
        {
            Log.Debug("Method called: {Method}", nameof(_InitializeInstances));
            // Publishes the container's analytics client through a static property, so code
            // without container access uses the same instance.
            AnalyticsClient.Current = Container.Resolve<IAnalyticsClient>();
        }

        private static void _SetupLogging()
        {
            // The file path matches the app data folder removed on uninstall. With the daily
            // rolling interval, Serilog inserts the date before the extension, keeps at most two
            // files and starts a new file once one reaches 1 GB.
            try
            {
                // This sets up the static logger for the application.
                Log.Logger = new LoggerConfiguration()
                    .Enrich.FromLogContext()
                    .MinimumLevel.Information()
                    .WriteTo.File(
                        System.IO.Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                            AppInfoHelper.Company, AppInfoHelper.DataFolderName, "logs", "VeldalinImports-.txt"),
                        LogEventLevel.Verbose,
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u4}] {Message}{NewLine}{Exception}",
                        fileSizeLimitBytes: 1024 * 1024 * 1024, // bytes == 1GB
                        shared: true,
                        rollingInterval: RollingInterval.Day,
                        retainedFileCountLimit: 2)
                    .CreateLogger();
            }
            catch { }

            // Marks where a new process run begins, since shared: true lets several processes,
            // such as a second instance about to shut down, append to the same file.
            Log.Information(new string('-', 50));
            Log.Information("App Class Created");
            Log.Information("Manufacturer and Model: {GetManufacturerAndModel}", AppInfoHelper.GetManufacturerAndModel());
        }

        /// <summary>
        /// Prism shows nothing because this returns null; the main window is resolved in
        /// OnInitialized instead.
        /// </summary>
        protected override Window CreateShell()
        {
            // Return null to prevent the shell or main window from automatically opening
            return null;
        }

        protected override void OnInitialized()
        {
            // Set RegionManager for the MainWindow
            RegionManager.SetRegionManager(Container.Resolve<MainWindow>(), Container.Resolve<IRegionManager>());
            // UpdateRegions processes the region declarations waiting in the window, so regions
            // are available before modules load and navigate.
            RegionManager.UpdateRegions();

            InitializeModules();
            base.OnInitialized();
        }

        private async Task _CheckForUpdatesAndShowWindowAsync()
        {
            try
            {
                // The result decides whether a dialog is shown; false returns without touching the
                // UI.
                var updateDetected = await Container.Resolve<Services.IUpdateService>().CheckForUpdatesAsync();

                if (!updateDetected) return;
                Log.Information("Update available, showing UpdateWindow");

                // The window is built through the dispatcher so it is always created on the UI
                // thread, however the await above resumed.
                await Current.Dispatcher.InvokeAsync(() =>
                {
                    var updateWindow = new UpdateWindow
                    {
                        Owner = Current.MainWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        ResizeMode = ResizeMode.NoResize,
                        Topmost = true
                    };

                    // ShowDialog blocks until the update window is closed; Topmost keeps it above
                    // other windows while it is open.
                    updateWindow.ShowDialog();
                });
            }
            catch (Exception ex)
            {
                // Errors are logged and reported here because the caller does not await this task
                // and would never see them.
                Log.Error(ex, "Update check failed");
                BugsnagHelper.Error(ex);
            }
        }

        private void App_OnExit(object sender, ExitEventArgs e)
        {
            Log.Information("Exiting Application: {sender} {version} {args}", sender.ToString(), AppInfoHelper.GetApplicationVersion(), e.ApplicationExitCode);

            // The LaunchDarkly service is a singleton, so it is disposed once here at exit. A second
            // instance exits before base.OnStartup builds the container.
            Container?.Resolve<ILaunchDarklyService>().Dispose();
        }

        /// <summary>
        /// A Mutex can only be released by the thread that owns it, and only while it is owned;
        /// either failure throws and is reported to Bugsnag instead of crashing.
        /// </summary>
        public static void ReleaseMutex()
        {
            try
            {
                _mutex?.ReleaseMutex();
            }
            catch (Exception ex)
            {
                BugsnagHelper.Error(ex);
            }
        }

        public static void ReleaseMutexAndShutdown()
        {
            // Invoke runs synchronously on the UI thread, the thread that took the mutex, so this
            // can be called from any thread. Releasing first lets a new instance start, then the
            // main window closes and the app exits with code 0.
            Current.Dispatcher.Invoke(() =>
            {
                ReleaseMutex();
                Current.MainWindow?.Close();
                Current.Shutdown(0);
            });
        }
    }
}
