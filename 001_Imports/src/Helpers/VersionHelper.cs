using System;
using System.IO;

namespace Imports.Helpers
{
	public static class VersionHelper
	{
		#region Public Methods

		public static bool IsAppDir(string dirPath)
		{
			// Replace strips "app-" anywhere, so a bare name like 1.2 also counts.
			var dirName = Path.GetFileName(dirPath)?.Replace("app-", "");
			return Version.TryParse(dirName, out var _);
		}

		// Package should be in the format like `app-1.3.0.1`
		public static Version FromAppDir(string dir)
		{
			var dirName = Path.GetFileName(dir);
			if (dirName.StartsWith("app-") && Version.TryParse(dirName.Substring(4), out var result))
			{
				return result;
			}

			return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
		}

		#endregion
	}
}
