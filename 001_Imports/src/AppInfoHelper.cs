using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Imports;

public static class AppInfoHelper
{
    public static string Name = "Veldalin Imports";
    public static string Company = "Veldalin Technologies";
    public static string DataFolderName = "Veldalin.Imports";

    public static string BucketName
    {
        get => Assembly.GetExecutingAssembly()
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(attr => attr.Key == "BucketName")?.Value ?? "veldalin-imports-release";
    }
    public static string AmazonS3Host => $"{BucketName}.s3.amazonaws.com";

    public static string NameWithoutSpaces => Name.Replace(" ", string.Empty);

    private static readonly Version _applicationVersion = Assembly.GetExecutingAssembly().GetName().Version!;

    public static string GetOsArchitecture() => RuntimeInformation.OSArchitecture.ToString();

    public static string OSVersionString => Environment.OSVersion.VersionString;

    public static string GetApplicationVersion() => _applicationVersion.ToString();

    public static string VersionString
    {
        get
        {
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return version.ProductVersion;
        }
    }
    public static string GetApplicationVersionForBugsnag() => _applicationVersion.ToString(3);

    // Usage: (major, minor, build, revision) = AppInfoHelper.GetApplicationVersionParts();
    public static (int major, int minor, int build, int revision) GetApplicationVersionParts() =>
        (
            _applicationVersion.Major,
            _applicationVersion.Minor,
            _applicationVersion.Build,
            _applicationVersion.Revision
        );


    /// <summary>
    /// Returns true if the running assembly lives in an *installed* location:
    /// the data folder under LocalAppData or the installation root under Program Files (x86).
    /// </summary>
    public static bool IsInstalledApp()
    {
        var exeDir = Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "");
        var roots = new[]
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DataFolderName),
            InstallationRootDirPath(),
        };
        // normalize roots to full paths with trailing '\'
        var normRoots = roots.Select(r =>
        {
            var rf = Path.GetFullPath(r);
            return rf.EndsWith(Path.DirectorySeparatorChar.ToString()) ? rf : rf + Path.DirectorySeparatorChar;
        }).ToArray();

        return normRoots.Any(root => exeDir.StartsWith(root, StringComparison.OrdinalIgnoreCase));
    }

    public static string InstallationRootDirPath()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), Company, Name);
    }

    public static string GetManufacturerAndModel()
    {
        try
        {
            using (var searcher = new ManagementObjectSearcher("SELECT manufacturer, model FROM Win32_ComputerSystem"))
            using (var results = searcher.Get())
            {
                var systemInfo = results.Cast<ManagementBaseObject>().FirstOrDefault();

                string manufacturer = null, model = null;

                if (systemInfo is not null)
                {
                    manufacturer = systemInfo.Properties["manufacturer"].Value?.ToString();
                    model = systemInfo.Properties["model"].Value?.ToString();
                }

                return _RemoveControlCharacters(manufacturer + "/" + model);
            }
        }
        catch (Exception)
        {
            // Hard failures (WMI missing/blocked) → return something neutral
            return string.Empty;
        }
    }
    public static string BuildUserAgentString()
    {
        // <Product Name>/<version> (<platform details>) <comment> 
        var sb = new StringBuilder();
        sb.Append(NameWithoutSpaces);           // VeldalinImports
        sb.Append('/');
        sb.Append(GetApplicationVersion());    // 2025.11.1
        sb.Append(" (Windows NT ");
        sb.Append(Environment.OSVersion.Version);
        sb.Append(' ');
        sb.Append(GetOsArchitecture());                   // X64 / Arm64
        sb.Append(") ");

        return sb.ToString();
    }

    public static bool IsDebugBuild()
    {
        #region build_type pragmas
#if DEBUG
        return true;
#else
            return false;
#endif
        #endregion
    }

    private static string _RemoveControlCharacters(string input)
    {
        return new string(input.Where(c => !char.IsControl(c)).ToArray());
    }

    public static bool IsMachineInstall
    {
        get
        {
            // Store in Program Files (x86) [Assuming machine install wouldn' be put in Program Files (x64)
            string executablePath = Assembly.GetExecutingAssembly().Location;
            string programFilesX86Path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            return executablePath.Contains(programFilesX86Path);
        }
    }

    public static string InstallTypeString
    {
        get
        {
            if (IsMachineInstall)
            {
                return "Machine";
            }

            return "Local";
        }
    } 
}
