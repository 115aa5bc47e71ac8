using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Serilog;

namespace Imports.Helpers
{
	/// <summary>
	/// Silently removes an older install of the tool by running its uninstaller from the
	/// per-machine and per-user locations.
	/// </summary>
	internal static class UninstallBobcat
	{
		#region Constants

		private const string BobcatCompany = "Veldalin Technologies";
		private const string BobcatProductName = "Veldalin Imports";
		private const string UninstallerFileName = "Veldalin ImportsUninstaller.exe";

		#endregion

		#region Public Methods

		/// <summary>
		/// Checks known install locations and runs any Bobcat uninstallers found silently.
		/// Returns true if at least one uninstaller was found and run. This can be used to determine
		/// weather Bobcat was uninstalled or not and take action on that.
		/// </summary>
		public static bool Execute()
		{
			bool anyFound = false;

			string[] possableUninstallerPaths = new[]
			{
				Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), BobcatCompany, BobcatProductName, UninstallerFileName),
				Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), BobcatCompany, BobcatProductName, UninstallerFileName)
			};

			// Both locations are always tried, so an install in each place is removed.
			foreach (string uninstallerPath in possableUninstallerPaths)
			{
				if (_RunUninstaller(uninstallerPath))
				{
					anyFound = true;
				}
			}

			return anyFound;
		}

		#endregion

		#region Private Methods

		private static bool _RunUninstaller(string uninstallerPath)
		{
			try
			{
				if (!File.Exists(uninstallerPath))
				{
					return false;
				}

				Log.Information("Bobcat uninstaller found at: {UninstallerPath}. Starting uninstall...", uninstallerPath);

				ProcessStartInfo processStartInfo = new ProcessStartInfo();
				processStartInfo.FileName = uninstallerPath;
				processStartInfo.UseShellExecute = false;
				processStartInfo.CreateNoWindow = true;

				// Waits at most 120 seconds for the process. A process that is still running after
				// that is left alone, and execution moves on to the file polling.
				using (var process = Process.Start(processStartInfo))
				{
					process?.WaitForExit(120000);
				}

				// The uninstaller deletes files asynchronously after the parent process exits,
				// so we wait for all files to be removed from the install directory before returning.
				_WaitForFileDeletion(uninstallerPath, 120);

				Log.Information("Bobcat uninstaller completed for: {UninstallerPath}", uninstallerPath);
				// Returns true once an uninstaller ran, even if the file wait timed out.
				return true;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Failed to run Bobcat uninstaller at {UninstallerPath}", uninstallerPath);
				return false;
			}
		}

		// Polls until the uninstaller file no longer exists, meaning the deferred cleanup is done.
		private static void _WaitForFileDeletion(string filePath, int timeoutSeconds)
		{
			DateTime deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
			while (File.Exists(filePath) && DateTime.UtcNow < deadline)
			{
				// Polls every half second, so the default 120 second timeout gives up to about 240
				// checks.
				Thread.Sleep(500);
			}

			if (!File.Exists(filePath))
			{
				Log.Information("Bobcat install directory fully removed (uninstaller file gone): {FilePath}", filePath);
			}
			else
			{
				Log.Warning("Bobcat uninstaller file still present after {TimeoutSeconds}s timeout: {FilePath}", timeoutSeconds, filePath);
			}
		}

		#endregion
	}
}
