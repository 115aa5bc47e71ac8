/*
 * Checks at startup that the installed .NET Framework meets a minimum release key read from a JSON
 * file on the app's S3 host. A missing, unreachable or malformed file counts as no requirement, so
 * the app goes on. If the installed key is too low, the user is prompted and the web installer is
 * downloaded to the temp folder while a status window shows. The installer then runs passively and
 * is waited on. Every install path ends in App.ReleaseMutexAndShutdown. When the download or the
 * installer fails, the code falls back to opening the installer URL.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace Imports.Helpers
{
    internal static class DotNetFrameworkHelper
    {
        /// <summary>
        /// The DWORD Release value under this key names the installed 4.x build, and a larger
        /// number means a newer release.
        /// </summary>
        private const string _registryPath = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
        private const string _requirementsFile = "dotnet-requirements.json";
        /// <summary>
        /// Twenty seconds, used both for getting the response and for reading its stream.
        /// </summary>
        private const int _fetchTimeoutMs = 20000;

        // Returns true if the required .NET Framework version is installed.
        // Returns false if the app should not continue (shutdown already triggered or installation in progress).
        public static bool EnsureRequiredVersionInstalled()
        {
            // A null result means the check fails open: a 404, a network error and a malformed
            // file are all treated alike.
            var requirements = _TryFetchRequirements();

            if (requirements == null)
            {
                Log.Information("{File} not found in S3 or could not be fetched — skipping .NET Framework check.", _requirementsFile);
                return true;
            }

            var installedReleaseKey = _GetInstalledReleaseKey();

            Log.Information("DotNet check — installed release key: {Installed}, required: {Required}",
                installedReleaseKey?.ToString() ?? "not found",
                requirements.MinimumReleaseKey);

            // A missing registry value always goes to installation. Example: an installed key of
            // 500 against a required 600 triggers the install, while exactly 600 passes because
            // the test is >=.
            if (installedReleaseKey != null && installedReleaseKey >= requirements.MinimumReleaseKey)
                return true;

            Log.Warning("Installed .NET release key {Installed} is below required {Required}. Triggering installation.",
                installedReleaseKey?.ToString() ?? "not found",
                requirements.MinimumReleaseKey);

            _InstallRequiredDotNetFramework(requirements);
            // By this point the install flow has already started the shutdown, so false tells the
            // caller to stop.
            return false;
        }

        private static DotNetRequirements _TryFetchRequirements()
        {
            var url = "https://" + AppInfoHelper.AmazonS3Host + "/" + _requirementsFile;

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Timeout = _fetchTimeoutMs;
                request.ReadWriteTimeout = _fetchTimeoutMs;

                // GetResponse throws a WebException for error status codes, which is how a 404
                // reaches the filtered catch below.
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    var requirements = JsonConvert.DeserializeObject<DotNetRequirements>(reader.ReadToEnd());

                    // A JSON object without minimumReleaseKey also fails here, since the int then
                    // stays 0. An empty or "null" body deserializes to null.
                    if (requirements == null || requirements.MinimumReleaseKey == 0 || string.IsNullOrWhiteSpace(requirements.InstallerDownloadUrl))
                    {
                        Log.Warning("Malformed {File} in S3 — skipping .NET Framework check.", _requirementsFile);
                        return null;
                    }

                    return requirements;
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse httpResponse && httpResponse.StatusCode == HttpStatusCode.NotFound)
            {
                // The when filter logs a missing file only as information. Any other failure falls
                // to the general catch and is logged as a warning.
                Log.Information("{File} not present in S3 (404) — skipping .NET Framework check.", _requirementsFile);
                return null;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not fetch {Url} — skipping .NET Framework check.", url);
                return null;
            }
        }

        private static int? _GetInstalledReleaseKey()
        {
            try
            {
                // A missing key gives null through key?, and a Release value that is absent or not
                // a DWORD gives null through the as int? cast.
                using (var key = Registry.LocalMachine.OpenSubKey(_registryPath))
                    return key?.GetValue("Release") as int?;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not read .NET Framework release key from registry.");
                return null;
            }
        }

        private static void _InstallRequiredDotNetFramework(DotNetRequirements requirements)
        {
            // OK goes on to the install. Cancel or closing the box declines, and the app shuts
            // down.
            var installPrompt = MessageBox.Show(
                "Veldalin Imports requires .NET Framework 4.8.1 or later, which is not installed on this machine.\n\n" +
                "Click OK to download and install it automatically. The application will close after installation — please relaunch it once the installation finishes.",
                "Required: .NET Framework 4.8.1",
                MessageBoxButton.OKCancel,
                MessageBoxImage.Information);

            if (installPrompt != MessageBoxResult.OK)
            {
                Log.Information("User declined automatic .NET Framework installation.");
                App.ReleaseMutexAndShutdown();
                return;
            }

            // The window is shown before the blocking download so the user sees status text. Each
            // branch below closes it.
            var infoWindow = _ShowDownloadInfoWindow();

            // A fixed file name in the temp folder, so each run overwrites the previous download.
            var installerPath = Path.Combine(Path.GetTempPath(), "ndp481-web.exe");

            try
            {
                Log.Information("Downloading .NET Framework installer to {Path}", installerPath);

                using (var webClient = new WebClient())
                {
                    // DownloadFile blocks the calling thread until done, which is why the status
                    // window was forced to paint first.
                    webClient.DownloadFile(requirements.InstallerDownloadUrl, installerPath);
                }

                Log.Information("Download complete. Launching .NET Framework installer: {Path}", installerPath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Automatic .NET Framework installation failed; falling back to browser download.");

                // Closed before the warning so that only the warning stays on screen.
                infoWindow.Close();

                // Opening the URL through the shell hands the manual download to the default
                // browser. A failure here is only logged, so the warning is still shown.
                try { Process.Start(requirements.InstallerDownloadUrl); }
                catch (Exception openEx) { Log.Warning(openEx, "Failed to open browser for .NET Framework installer URL."); }

                MessageBox.Show(
                    $"Could not install .NET Framework automatically.\n\nPlease download and install it manually from:\n{requirements.InstallerDownloadUrl}",
                    "Manual Installation Required",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                // This path returns before the try/finally below, so it has to shut down itself.
                App.ReleaseMutexAndShutdown();
                return;
            }

            infoWindow.Close();

            try
            {
                // /passive shows progress without prompts and /norestart leaves any reboot to the
                // user. UseShellExecute lets an installer that asks for elevation raise the UAC
                // prompt.
                var process = Process.Start(new ProcessStartInfo
                {
                    FileName = installerPath,
                    Arguments = "/passive /norestart",
                    UseShellExecute = true
                });

                process?.WaitForExit();

                // If Process.Start returned null the code becomes -1, which takes the failure
                // branch.
                var exitCode = process?.ExitCode ?? -1;

                // 0 means success and 3010 means success with a restart needed, as Windows
                // Installer defines them.
                if (exitCode == 0 || exitCode == 3010)
                {
                    Log.Information(".NET Framework installer finished. ExitCode={Code}", exitCode);

                    MessageBox.Show(
                        ".NET Framework installation is complete.\n\nPlease relaunch Veldalin Imports.",
                        "Restart Required",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
                else
                {
                    Log.Warning(".NET Framework installer exited with code {Code}; falling back to browser download.", exitCode);

                    try { Process.Start(requirements.InstallerDownloadUrl); }
                    catch (Exception openEx) { Log.Warning(openEx, "Failed to open browser for .NET Framework installer URL."); }

                    MessageBox.Show(
                        $"The .NET Framework installer did not complete successfully.\n\nPlease download and install it manually from:\n{requirements.InstallerDownloadUrl}",
                        "Manual Installation Required",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to run .NET Framework installer; falling back to browser download.");

                try { Process.Start(requirements.InstallerDownloadUrl); }
                catch (Exception openEx) { Log.Warning(openEx, "Failed to start browser for .NET Framework installer download."); }

                MessageBox.Show(
                    $"Could not run the .NET Framework installer automatically.\n\nPlease download and install it manually from:\n{requirements.InstallerDownloadUrl}",
                    "Manual Installation Required",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
            finally
            {
                // The finally shuts down whether the installer succeeded, failed or never started.
                App.ReleaseMutexAndShutdown();
            }
        }

        // Shows the download status window and forces a synchronous render pass so the
        // message is actually painted before the caller blocks on a long download.
        // Callers are responsible for closing the returned window.
        private static Window _ShowDownloadInfoWindow()
        {
            var text = new TextBlock
            {
                Text = "Downloading .NET Framework installer, please wait...",
                FontSize = 13,
                TextWrapping = System.Windows.TextWrapping.Wrap,
                TextAlignment = System.Windows.TextAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };

            var content = new StackPanel
            {
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new System.Windows.Thickness(28, 0, 28, 0)
            };
            content.Children.Add(text);

            var window = new Window
            {
                Title = "Veldalin Imports",
                Width = 340,
                Height = 120,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
                ResizeMode = System.Windows.ResizeMode.NoResize,
                WindowStyle = System.Windows.WindowStyle.SingleBorderWindow,
                Content = content
            };

            window.Show();

            // Called on the UI thread, Invoke pumps the dispatcher until this empty action runs.
            // Work queued earlier at Render priority or higher runs first, so the new window is
            // laid out and drawn.
            System.Windows.Application.Current.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Render,
                new System.Action(() => { }));

            return window;
        }

        /// <summary>
        /// Shape of the requirements JSON. JsonProperty maps the camelCase keys, and both fields
        /// must be present and non-empty for _TryFetchRequirements to accept the file.
        /// </summary>
        private sealed class DotNetRequirements
        {
            [JsonProperty("minimumReleaseKey")]
            public int MinimumReleaseKey { get; set; }

            [JsonProperty("installerDownloadUrl")]
            public string InstallerDownloadUrl { get; set; }
        }
    }
}
