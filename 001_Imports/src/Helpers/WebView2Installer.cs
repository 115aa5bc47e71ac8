using System.Diagnostics;
using System.IO;
using System.Net;
using Microsoft.Win32;

namespace Imports.Helpers
{
	public static class WebView2Installer
	{
		#region - Install WebView2 -

		// WebView2 can be installed multiple ways: Per User, or Machine-wide
		//
		// We do the following:
		//
		// - Check to see if it's installed Machine-wide and skip if so
		// - Check to see if it's installed Per User and skip if so
		//
		// - If we can't find the "Evergreen Bootstrapper" installer then
		// - Download the WebView2 Setup file to the TEMP folder
		// - Run the silent installer and wait for the process to finish (Machine-wide install needs UAC)
		// - Delete the Setup file from the TEMP folder
		//
		public static void Install()
		{
			// Check registry for machine-wide WebView2 runtime
			if (LocalMachineWebView2Exists())
			{
				// Previously installed
				return;
			}

			// Check registry for per-user WebView2 runtime
			if (CurrentUserWebView2Exists())
			{
				// Previously installed
				return;
			}

			// A fixed name in TEMP means a leftover from an earlier run is deleted first, so an
			// old file is never run.
			var installerPath = GetTempInstallerPath();

			// Clean up any existing download
			if (File.Exists(installerPath))
			{
				File.Delete(installerPath);
			}

			DownloadInstaller(installerPath);
			// The installer is run only if the download produced a file. Download errors are
			// thrown to the caller.
			if (File.Exists(installerPath))
			{
				RunInstaller(installerPath);
				File.Delete(installerPath);
			}
		}

		private static bool CurrentUserWebView2Exists()
		{
			using (var hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
			{
				using (var subKey = hkcu.OpenSubKey(@"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}"))
				{
					var result = subKey?.GetValue("pv") as string;
					return !string.IsNullOrEmpty(result);
				}
			}
		}

		private static void DownloadInstaller(string installerPath)
		{
			using (var wc = new WebClient())
			{
				wc.DownloadFile("https://go.microsoft.com/fwlink/p/?LinkId=2124703", installerPath);
			}
		}

		private static string GetTempInstallerPath()
		{
			return Path.Combine(Path.GetTempPath(), "MicrosoftEdgeWebview2Setup.exe");
		}

		private static bool LocalMachineWebView2Exists()
		{
			using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			{
				// A 64-bit view combined with the WOW6432Node path reads the 32-bit machine-wide
				// registration.
				using (var subKey = hklm.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}"))
				{
					var result = subKey?.GetValue("pv") as string;
					return !string.IsNullOrEmpty(result);
				}
			}
		}

		private static void RunInstaller(string installerPath)
		{
			var startInfo = new ProcessStartInfo
			{
				Arguments = "/silent /install",
				FileName = installerPath,
				UseShellExecute = false
			};

			using (var process = Process.Start(startInfo))
			{
				// Waits with no timeout, so startup blocks until the installer exits.
				process?.WaitForExit();
			}
		}

		#endregion
	}
}
