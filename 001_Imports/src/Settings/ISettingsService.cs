using Bugsnag;
using Imports.Helpers;
using Imports.ViewModels;

namespace Imports.Settings;

/// <summary>
///     Interface For dealing with accessing and refreshing settings
/// </summary>
public interface ISettingsService
{
  /// <summary>
  ///     Gets the Developer Options parsed from the .ini settings file.
  ///     If none are provided, then the default options will be returned.
  /// </summary>
  DeveloperOptions DeveloperOptions { get; }

  /// <summary>
  ///     Saves a specific subset of the DeveloperOptions to the settings file. A failure to write this file will be logged.
  /// </summary>
  void SaveDeveloperOptions(HostConfigurationOptions veldalinApiConfig,
    HostConfigurationOptions veldalinOAuthConfig);
}
