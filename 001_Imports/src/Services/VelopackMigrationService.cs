/*
 * Finds and runs a newer installer published to an Amazon S3 bucket. The bucket name comes from
 * the assembly's BucketName metadata or a built-in default, and every URL is derived from it.
 * CheckForMigrationAsync probes for the releases manifest with a HEAD request, and
 * DownloadAndRunSetupAsync downloads the MSI to the temp folder, launches it and shuts the app
 * down. Failures are logged and never thrown to the caller.
 */
using Imports.Helpers;
using Serilog;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace Imports.Services
{
    public class VelopackMigrationService : IVelopackMigrationService
    {
        private const string ReleasesJsonFileName = "releases.win.json";
        private const string SetupMsiFileName = "VeldalinImportsSetup.msi";

        // S3 Bucket URLs for new installer (from BucketName in assembly metadata or default)
        private static readonly string BucketName = typeof(VelopackMigrationService)
            .Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(attr => attr.Key == "BucketName")?
            .Value ?? "veldalin-imports-release";
        /// <summary>
        /// Builds the host from the bucket name, so both file URLs follow the bucket chosen in
        /// assembly metadata.
        /// </summary>
        private string AmazonS3Host => BucketName + ".s3.amazonaws.com";
        private string ReleasesJsonUrl => $"https://{AmazonS3Host}/{ReleasesJsonFileName}";
        private string SetupMsiUrl => $"https://{AmazonS3Host}/{SetupMsiFileName}";

        /// <summary>
        /// Checks if a separate migration is available by hitting releases.win.json on S3.
        /// Returns true if the file exists and is accessible, false otherwise.
        /// </summary>
        public bool IsMigrationAvailable { get; private set; }

        public async Task<bool> CheckForMigrationAsync()
        {
            try
            {
                var request = WebRequest.CreateHttp(ReleasesJsonUrl);
                // HEAD asks only for headers, so the manifest's existence is checked without
                // downloading its body.
                request.Method = "HEAD";

                using (var response = (HttpWebResponse)await request.GetResponseAsync())
                {
                    // HttpWebRequest throws WebException for error statuses, so non-200 answers
                    // usually land in the catch below; this check covers other success codes.
                    IsMigrationAvailable = (response.StatusCode == HttpStatusCode.OK);
                    return IsMigrationAvailable;
                }
            }
            catch (WebException webEx)
            {
                // A 404 returns false silently, while other web errors, such as DNS or timeout
                // failures, are logged as warnings.
                if ((webEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
                {
                    // 404 just means no new installer yet - not an error
                    return false;
                }
                Serilog.Log.Warning(webEx, "Failed to check for releases.win.json");
                return false;
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "Failed to check for releases.win.json");
                return false;
            }
        }

        /// <summary>
        /// Downloads Setup.msi from S3, launches it, and exits the Bobcat app.
        /// </summary>
        public async Task DownloadAndRunSetupAsync()
        {
            // A fixed file name in the temp folder, so every run targets the same path.
            var tempPath = Path.Combine(Path.GetTempPath(), SetupMsiFileName);

            try
            {
                // Clean up any existing file
                if (File.Exists(tempPath))
                {
                    // Removing a leftover file first means the existence check after the download
                    // proves that this download wrote it.
                    File.Delete(tempPath);
                }

                Serilog.Log.Information("Downloading Velopack Setup.msi from {Url}...", SetupMsiUrl);

                // Download the file from S3
                using (var client = new WebClient())
                {
                    await client.DownloadFileTaskAsync(SetupMsiUrl, tempPath);
                }

                if (!File.Exists(tempPath))
                {
                    Serilog.Log.Error("Setup.msi download completed but file not found at {Path}", tempPath);
                    return;
                }

                Serilog.Log.Information("Setup.msi downloaded to {Path}. Launching installer...", tempPath);

                // Launch the installer
                Process.Start(new ProcessStartInfo
                {
                    FileName = tempPath,
                    UseShellExecute = true
                });

                Serilog.Log.Information("Velopack installer started. Exiting Bobcat app...");

                // Exit the app so the installer can run
                App.ReleaseMutexAndShutdown();
            }
            catch (Exception ex)
            {
                // Any failure, whether in the download or the launch, is logged and reported
                // through BugsnagHelper, and the app keeps running.
                Serilog.Log.Error(ex, "Failed to download or run Velopack Setup.msi");
                BugsnagHelper.Error(ex);
            }
        }
    }
}
