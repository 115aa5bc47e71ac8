using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Imports.Helpers;
using Imports.Services;
using Newtonsoft.Json;
using Prism.Commands;

namespace Imports.ViewModels
{
    /// <summary>
    /// The view model for the Updates window.
    /// </summary>
    public class UpdateWindowViewModel : ViewModelBase
    {
        private readonly IConnectionService _connectionService;
        private readonly IUpdateService _updateService;
        private bool _isDownloading;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateWindowViewModel"/> class.
        /// </summary>
        /// <param name="connectionService">The internet connection service.</param>
        /// <param name="updateService">The update service.</param>
        public UpdateWindowViewModel(IConnectionService connectionService, IUpdateService updateService)
        {
            _connectionService = connectionService;
            _updateService = updateService;
            UpdateCommand = new DelegateCommand(_UpdateAsync);
            CloseCommand = new DelegateCommand(_Close);
            Releases = _ReadReleaseNotes();
        }

        /// <summary>
        /// Gets the release notes.
        /// </summary>
        public List<Release> Releases { get; }

        /// <summary>
        /// Gets the update command.
        /// </summary>
        public ICommand UpdateCommand { get; }

        /// <summary>
        /// Gets the close command.
        /// </summary>
        public ICommand CloseCommand { get; }

        /// <summary>
        /// Gets or sets a value indicating whether an update is being downloaded at the moment.
        /// This property value should be false when the Update Window is opened.
        /// Otherwise, it indicates that the window was closed while an update was being downloaded and something is wrong.
        /// </summary>
        public bool IsDownloading
        {
            get => _isDownloading;
            set => SetProperty(ref _isDownloading, value);
        }

        /// <summary>
        /// async void: exceptions from the download or apply steps are not caught here.
        /// </summary>
        private async void _UpdateAsync()
        {
            // Set before the connectivity check so the view shows busy during it; the finally
            // clears it even on early return or failure.
            IsDownloading = true;
            try
            {
                if (!await _connectionService.HasInternetAccessAsync())
                {
                    MessageBox.Show(Properties.Resources.LostInternetConnectionError, Properties.Resources.Error);
                    return;
                }

                await _updateService.DownloadUpdatesAsync();
                // If this restarts the process, the finally below may not run, which matches
                // IsDownloading expecting false on reopen.
                _updateService.ApplyUpdatesAndRestart();
            }
            finally
            {
                IsDownloading = false;
            }
        }

        private void _Close()
        {
            App.ReleaseMutexAndShutdown();
        }

        private static List<Release> _ReadReleaseNotes()
        {
            try
            {
                var releaseNotesFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "release-notes.json");
                if (File.Exists(releaseNotesFilePath))
                {
                    var jsonContents = File.ReadAllText(releaseNotesFilePath);
                    if (!string.IsNullOrWhiteSpace(jsonContents))
                    {
                        // HTML-sensitive characters are escaped in serializer output; reading the
                        // notes is otherwise unchanged.
                        var settings = new JsonSerializerSettings() { StringEscapeHandling = StringEscapeHandling.EscapeHtml };
                        var rawReleases = JsonConvert.DeserializeObject<IEnumerable<Release>>(jsonContents, settings);
                        // Newest first; a release with no date gets the default DateTimeOffset and
                        // sorts last.
                        return rawReleases.OrderByDescending(r => r.ReleaseDate).ToList();
                    }
                }
            }
            catch (Exception exception)
            {
                BugsnagHelper.Error(exception);
            }

            // A missing, empty or unreadable file gives an empty list rather than an error; read
            // failures are reported to Bugsnag.
            return [];
        }
    }
}
