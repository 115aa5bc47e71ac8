using Imports.Constants;
using Imports.Events;
using Imports.Settings;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Imports.ViewModels
{
    /// <summary>
    /// The view model for the Developer Options Window.
    /// </summary>
    public class DeveloperOptionsWindowViewModel : ViewModelBase
    {
        private readonly ISettingsService _settingsService;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Gets the collection of options in the Protocol combobox.
        /// </summary>
        public ObservableCollection<string> Protocols { get; } = [Defaults.Protocol];

        /// <summary>
        /// Initializes a new instance of the <see cref="DeveloperOptionsWindowViewModel"/> class.
        /// </summary>
        /// <param name="settingsService">The settings service.</param>
        /// <param name="eventAggregator">The global event aggregator.</param>
        public DeveloperOptionsWindowViewModel(ISettingsService settingsService, IEventAggregator eventAggregator)
        {
            _settingsService = settingsService;
            _eventAggregator = eventAggregator;
            // Options are copied from saved settings; edits stay in these objects until Save
            // writes them back.
            VeldalinApiConfiguration = new HostConfigurationOptions(
                settingsService.DeveloperOptions.VeldalinApiProtocol,
                settingsService.DeveloperOptions.VeldalinApiHost,
                settingsService.DeveloperOptions.VeldalinApiPort);

            VeldalinOAuthConfiguration = new HostConfigurationOptions(
                settingsService.DeveloperOptions.VeldalinOAuthProtocol,
                settingsService.DeveloperOptions.VeldalinOAuthHost,
                settingsService.DeveloperOptions.VeldalinOAuthPort);

            SetSandboxMonthlySettingsCommand = new DelegateCommand(_SetSandboxMonthlySettings);
            SaveDeveloperSettingsCommand = new DelegateCommand(_SaveDeveloperSettings);
            RestoreDefaultsCommand = new DelegateCommand(_RestoreDefaults);
        }

        /// <summary>
        /// Event handler for when the user clicks the save button.
        /// </summary>
        public event EventHandler<EventArgs> SaveComplete;

        /// <summary>
        /// Gets the Veldalin API host configuration options.
        /// </summary>
        public HostConfigurationOptions VeldalinApiConfiguration { get; }

        /// <summary>
        /// Gets the Veldalin OAuth host configuration options.
        /// </summary>
        public HostConfigurationOptions VeldalinOAuthConfiguration { get; }

        /// <summary>
        /// Gets the command to set the settings for SandBox Monthly Host.
        /// </summary>
        public ICommand SetSandboxMonthlySettingsCommand { get; }

        /// <summary>
        /// Gets the command to save the developer options.
        /// </summary>
        public ICommand SaveDeveloperSettingsCommand { get; }

        /// <summary>
        /// Gets the command to restore the defaults configuration for the Veldalin API and OAuth hosts.
        /// </summary>
        public ICommand RestoreDefaultsCommand { get; }

        private void _SetSandboxMonthlySettings()
        {
            VeldalinApiConfiguration.Protocol = Defaults.Protocol;
            VeldalinApiConfiguration.Host = Defaults.SandboxMonthlyHost;
            VeldalinApiConfiguration.Port = Defaults.Port;

            VeldalinOAuthConfiguration.Protocol = Defaults.Protocol;
            VeldalinOAuthConfiguration.Host = Defaults.SandboxMonthlyHost;
            VeldalinOAuthConfiguration.Port = Defaults.Port;
            // Published without saving, so listeners see the sandbox values only through these
            // objects; settings on disk are unchanged until Save.
            _eventAggregator.GetEvent<DeveloperOptionsChanged>().Publish();
        }

        private void _SaveDeveloperSettings()
        {
            _settingsService.SaveDeveloperOptions(VeldalinApiConfiguration, VeldalinOAuthConfiguration);
            _eventAggregator.GetEvent<DeveloperOptionsChanged>().Publish();
            // Raised with null event args; subscribers must not rely on the argument.
            SaveComplete?.Invoke(this, null);
        }

        /// <summary>
        /// Like the sandbox preset, this only changes the in-memory options until Save is pressed.
        /// </summary>
        private void _RestoreDefaults()
        {
            VeldalinApiConfiguration.Protocol = Defaults.Protocol;
            VeldalinApiConfiguration.Host = Defaults.ApiHost;
            VeldalinApiConfiguration.Port = Defaults.Port;

            VeldalinOAuthConfiguration.Protocol = Defaults.Protocol;
            VeldalinOAuthConfiguration.Host = Defaults.AuthHost;
            VeldalinOAuthConfiguration.Port = Defaults.Port;
            _eventAggregator.GetEvent<DeveloperOptionsChanged>().Publish();
        }
    }

    /// <summary>
    /// The view model for host configuration options.
    /// </summary>
    public class HostConfigurationOptions : ViewModelBase
    {
        private string _host;
        /// <summary>
        /// Field defaults are overwritten by the constructor, so they only matter if a subclass
        /// reads them earlier.
        /// </summary>
        private string _protocol = Defaults.Protocol;
        private int _port = Defaults.Port;

        /// <summary>
        /// Initializes a new instance of the <see cref="HostConfigurationOptions"/> class.
        /// </summary>
        /// <param name="protocol">The protocol.</param>
        /// <param name="host">The host.</param>
        /// <param name="port">The port.</param>
        public HostConfigurationOptions(string protocol, string host, int port)
        {
            Protocol = protocol;
            Host = host;
            Port = port;
        }

        /// <summary>
        /// Gets or sets the protocol in use.
        /// </summary>
        public string Protocol
        {
            get => _protocol;
            set => SetProperty(ref _protocol, value);
        }

        /// <summary>
        /// Gets or sets the port in use.
        /// </summary>
        public int Port
        {
            get => _port;
            set => SetProperty(ref _port, value);
        }

        /// <summary>
        /// Gets or sets the host in use.
        /// </summary>
        public string Host
        {
            get => _host;
            set => SetProperty(ref _host, value);
        }
    }
}
