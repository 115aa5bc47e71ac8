/*
 * Exposes the shared DeveloperOptions.Default instance and persists host settings into it. The
 * constructor reloads the instance so that bound controls show what is stored rather than stale
 * in-memory values. SaveDeveloperOptions copies the API and OAuth protocol, host and port, then
 * calls Save.
 */
namespace Imports.Settings;

using System.Configuration;

using ViewModels;

internal class SettingsService : ISettingsService
{
    public DeveloperOptions DeveloperOptions { get; } = DeveloperOptions.Default;

    public SettingsService()
    {
        //Ensure all the options are current before showing them on the wpf controls
        ApplicationSettingsBase[] settingsToReload =
        [
            DeveloperOptions
        ];
        foreach (var setting in settingsToReload)
        {
            setting.Reload();
        }
    }

    public void SaveDeveloperOptions(HostConfigurationOptions veldalinApiConfig, HostConfigurationOptions veldalinOAuthConfig)
    {
        DeveloperOptions.VeldalinApiProtocol = veldalinApiConfig.Protocol;
        DeveloperOptions.VeldalinApiHost = veldalinApiConfig.Host;
        DeveloperOptions.VeldalinApiPort = veldalinApiConfig.Port;
        DeveloperOptions.VeldalinOAuthProtocol = veldalinOAuthConfig.Protocol;
        DeveloperOptions.VeldalinOAuthHost = veldalinOAuthConfig.Host;
        DeveloperOptions.VeldalinOAuthPort = veldalinOAuthConfig.Port;
        // Without Save, the six assignments stay in memory only and are lost when the process
        // exits.
        DeveloperOptions.Save();
    }
}
