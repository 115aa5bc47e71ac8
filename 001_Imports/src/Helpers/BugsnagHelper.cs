using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows;
using Bugsnag;
using Bugsnag.Payload;
using Microsoft.VisualBasic.Devices;
using Microsoft.Win32;
using Veldalin.Utilities.Extensions;
using Exception = System.Exception;
using PayloadUser = Bugsnag.Payload.User;

namespace Imports.Helpers
{
	/// <summary>
	/// Static holder for the Bugsnag client plus the user, company and project context that gets
	/// stamped onto every report. Initialize must run first; until then every notify call is a
	/// no-op because _client is null.
	/// </summary>
	internal static class BugsnagHelper
	{
		#region Constants
		
		private const string _API_KEY = "YOUR_BUGSNAG_API_KEY";
		private const string _APP_CONTEXT_TAB_NAME = "App Context";
		private const string _ARCHITECTURE_TAB_NAME = "Architecture";
		private const string _MEMORY_INFO_TAB_NAME = "MemoryInfo";
		#endregion

		#region Fields

		private static Bugsnag.Configuration _config;
		private static Client _client;
		private static PayloadUser _user;
		private static string _company;
		private static string _project;
		private static long? _companyId;
		private static long? _projectId;

		#endregion

		#region Public Methods

		public static void Initialize()
		{
			_config = new Bugsnag.Configuration(_API_KEY)
			{
				ReleaseStage = AppInfoHelper.IsDebugBuild() ? "Dev" : "Release",
				ProjectNamespaces = new[]
				{
					"Imports",
					"Veldalin.Imports",
					"Veldalin.Utilities.Std"
				},
				ProjectRoots = new[]
				{
					_TryGetRepoRootPath()
				},

				// AppVersion is set here at AppStart.
				// But when a software update is applied the expectation
				// is the app will restart immediately. If this version is
				// not accurate it may need to be updated late in the software
				// update process.
				AppVersion = AppInfoHelper.GetApplicationVersionForBugsnag()
			};

			_client = new Client(_config);

			// Windows version values are read once at startup and captured by the callback. They
			// are empty strings if the registry read throws.
			_TrySetWindowsProductVersion(out var product, out var editionId, out var releaseId);

			var machineArchitecture = System.Environment.Is64BitOperatingSystem ? "x64" : "x86";
			var appArchitecture = System.Environment.Is64BitProcess ? "x64" : "x86";

			// This callback runs for every report, so it reads the current static context at send
			// time. User, company and project set after Initialize still show up on later reports.
			_client.BeforeNotify(report =>
			{
				if (_user != null)
				{
					report.Event.User = _user;
				}

				report.Event.App.AddIfValueNotNull("Company", _company);
				report.Event.App.AddIfValueNotNull("Project", _project);
				report.Event.App.AddIfValueNotNull("Company ID", _companyId);
				report.Event.App.AddIfValueNotNull("Project ID", _projectId);
				report.Event.Device.AddIfValueNotNull("Windows OS", product);
				report.Event.Device.AddIfValueNotNull("Windows Edition", editionId);
				report.Event.Device.AddIfValueNotNull("Windows Release", releaseId);

				report.Event.Metadata.Add(_ARCHITECTURE_TAB_NAME, new
				{
					machineArchitecture,
					appArchitecture
				});

				// Memory is sampled per report, so the figures reflect the moment of the error.
				// They are all zero if the lookup fails.
				var memoryInfo = _TryGetMemoryInfo();

				report.Event.Metadata.Add(_MEMORY_INFO_TAB_NAME, new
				{
					TotalPhysicalMemory = memoryInfo.totalPhysicalMemory,
					AvailablePhysicalMemory = memoryInfo.availablePhysicalMemory,
					GcMemTotalBytes = memoryInfo.gcMemTotalBytes,
					EnvWorkingSetBytes = memoryInfo.envWorkingSetBytes
				});
			});

			_client.SessionTracking.CreateSession();
		}

		public static void SetUser(string email, string name)
		{
			_user = new PayloadUser
			{
				Id = email,
				Email = email,
				Name = name
			};
		}

		public static void SetCompany(long? companyId, string companyName)
		{
			// With a null id this yields " - Name", and a null name yields "12 - ". For example,
			// id 12 and name Acme give "12 - Acme".
			_company = $"{companyId} - {companyName}";
			_companyId = companyId;
		}

		public static void SetProject(long? projectId, string projectName)
		{
			_project = $"{projectId} - {projectName}";
			_projectId = projectId;
		}

		public static string GetUserEmail()
		{
			return _user?.Email ?? null;
		}

		#region Severity Levels
		
		public static void Info(Exception ex)
		{
			_Notify(ex, Severity.Info);
		}

		public static void Info(Exception ex, params (string, object)[] metadata)
		{
			_Notify(ex, Severity.Info, metadata);
		}

		public static void Fatal(Exception ex)
		{
			// Fatal reports are marked as unhandled exceptions, not as a chosen severity, which is
			// how Bugsnag classifies them.
			_Notify(ex, HandledState.ForUnhandledException());
		}

		public static void Fatal(Exception ex, params (string, object)[] metadata)
		{
			_Notify(ex, HandledState.ForUnhandledException(), metadata);
		}

		public static void Error(Exception ex)
		{
			_Notify(ex, Severity.Error);
		}

		public static void Error(Exception ex, params (string, object)[] metadata)
		{
			_Notify(ex, Severity.Error, metadata);
		}

		public static void Warning(Exception ex)
		{
			_Notify(ex, Severity.Warning);
		}

		public static void Warning(Exception ex, params (string, object)[] metadata)
		{
			_Notify(ex, Severity.Warning, metadata);
		}

		#endregion

		#region Central Notifiers

		private static void _Notify(Exception ex, Severity severity)
		{
			_Notify(ex, HandledState.ForUserSpecifiedSeverity(severity));
		}

		private static void _Notify(Exception ex, HandledState handledState)
		{
			_client?.Notify(ex, handledState);
		}

		// NOTE: There's some weirdness with the Bugsnag plugin on how
		// it handles multiple `ValueTuples` of the same name.
		//
		// Rather than writing it multiple times (ie: `AppContext (string, object)`)
		// AppContext is just `string`. So you may get multiple `string`'s which are
		// distinct ValueTuples of 2 items each.
		//
		// The following logic will group variables by their name, and from there
		// convert them into object[] (if there are duplciates) or object (if not)
		// and when added to the Middleware, it will then show duplicate entries.
		private static void _Notify(Exception ex, Severity severity, params (string,object)[] metadata)
		{
			_Notify(ex, HandledState.ForUserSpecifiedSeverity(severity), metadata);
		}

		private static void _Notify(Exception ex, HandledState handledState, params (string,object)[] metadata)
		{
			var middleware = new Middleware(report =>
			{
				// Entries with the same key are merged. A key seen once maps to its single value;
				// a repeated key maps to an array of all its values. For example, ("Row", 3) and
				// ("Row", 5) become Row = [3, 5]. With null metadata the dictionary is null.
				var appContextMetadata = metadata?
					.GroupBy(k => k.Item1, v => v.Item2)
					.ToDictionary(k => k.Key, v => v.Count() == 1 ? v.First() : v.ToArray());

				report.Event.Metadata.AddToPayload<object>(_APP_CONTEXT_TAB_NAME, appContextMetadata);
			});

			_client?.Notify(ex, handledState, middleware);
		}

		#endregion

		private static void _TrySetWindowsProductVersion(out string product, out string editionId, out string releaseId)
		{
			product = string.Empty;
			editionId = string.Empty;
			releaseId = string.Empty;

			try
			{
				// Get the Version of Windows
				product = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "n/a").ToString();

				// Get the Edition of Windows (Home, Professional, Enterprise, etc)
				editionId = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "EditionId", "n/a").ToString();

				// Get the Release ID (aka Display Version) of Windows
				releaseId = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", "n/a").ToString();
			}
			catch (Exception ex)
			{
				// This can run during Initialize after _client exists, so a registry failure is
				// itself reported.
				Error(ex);
			}
		}

		private static string _TryGetRepoRootPath([CallerFilePath] string filePath = "")
		{
			try
			{
				// The path is compiled in by CallerFilePath, so it is the build machine's source
				// path. Everything before the first "\src" becomes the project root, and no match
				// gives an empty string.
				int rootIndex = filePath.IndexOf(@"\src");
				return (rootIndex > 0) ? filePath.Substring(0, rootIndex) : string.Empty;
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		private static (ulong totalPhysicalMemory, ulong availablePhysicalMemory, long gcMemTotalBytes, long envWorkingSetBytes) _TryGetMemoryInfo()
		{
			try
			{
				var ci = new ComputerInfo();
				var total = ci.TotalPhysicalMemory;
				var available = ci.AvailablePhysicalMemory;

				// App-process perspective:
				var gcMemTotal = System.GC.GetTotalMemory(false); // managed heap, bytes
				var workingSet = System.Environment.WorkingSet; // process working set, bytes

				return (total, available, gcMemTotal, workingSet);
			}
			catch
			{
				return (0, 0, 0, 0);
			}
		}

		#endregion
	}
}
