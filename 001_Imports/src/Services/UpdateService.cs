/*
 * Checks for, downloads and applies application updates with Velopack from a web release feed. The
 * three steps run in order and pass state through fields: the check sets _updateInfo, the download
 * sets _pendingUpdate, and the apply step uses it. Each step does nothing when the state from the
 * step before is missing. Exceptions are logged and not rethrown, so callers see only false or no
 * effect.
 */
using Serilog;
using System;
using System.Threading.Tasks;
using Velopack;
using Imports.Helpers;
using Velopack.Sources;

namespace Imports.Services
{
    public class UpdateService : IUpdateService
    {
        private UpdateInfo _updateInfo;
        private VelopackAsset _pendingUpdate;
        private UpdateManager _updateManager;

        public UpdateService()
        {
            // If initialization fails, _updateManager stays null and every later method returns
            // false or does nothing.
            _InitializeUpdateManager();
        }

        /// <summary>
        /// Reflects only the most recent check; it is false before any check runs.
        /// </summary>
        public bool IsUpdateAvailable => _updateInfo != null;

        private void _InitializeUpdateManager()
        {
            try
            {
                // Releases are read from the root of the AppInfoHelper.AmazonS3Host host over
                // HTTPS.
                var source = new SimpleWebSource("https://" + AppInfoHelper.AmazonS3Host + "/");
                _updateManager = new UpdateManager(source);
                Log.Information("UpdateService initialized. Current version: {Version}", _updateManager.CurrentVersion);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception initializing UpdateService");
            }
        }

        public async Task<bool> CheckForUpdatesAsync()
        {
            try
            {
                if (_updateManager == null)
                {
                    return false;
                }

                // Replaces any earlier result; null means no newer release was found.
                _updateInfo = await _updateManager.CheckForUpdatesAsync();

                if (_updateInfo != null)
                {
                    Log.Information("Update found: {Version}", _updateInfo.TargetFullRelease.Version);
                }
                else
                {
                    Log.Information("No update available");
                }

                return _updateInfo != null;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception in CheckForUpdatesAsync");
                return false;
            }
        }

        public async Task DownloadUpdatesAsync()
        {
            try
            {
                // Needs a prior successful CheckForUpdatesAsync that found a release.
                if (_updateManager == null || _updateInfo == null)
                {
                    return;
                }

                Log.Information("Downloading update: {Version}", _updateInfo.TargetFullRelease.Version);

                await _updateManager.DownloadUpdatesAsync(_updateInfo);
                // Set only after the download completes, so ApplyUpdatesAndRestart cannot pick up
                // a release whose download failed.
                _pendingUpdate = _updateInfo.TargetFullRelease;

                Log.Information("Update downloaded successfully");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception in DownloadUpdatesAsync");
            }
        }

        public void ApplyUpdatesAndRestart()
        {
            try
            {
                // Runs only after DownloadUpdatesAsync has finished successfully in this instance.
                if (_updateManager != null && _pendingUpdate != null)
                {
                    Log.Information("Applying updates and restarting");
                    // Done before the apply call, because Velopack's ApplyUpdatesAndRestart exits
                    // this process to restart the app.
                    App.ReleaseMutex();
                    _updateManager.ApplyUpdatesAndRestart(_pendingUpdate);
                }
                else
                {
                    Log.Information("No pending update to apply");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception in ApplyUpdatesAndRestart");
            }
        }
    }
}
