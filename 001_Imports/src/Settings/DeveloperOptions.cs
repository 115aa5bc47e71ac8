/*
 * Holds the protocol, host and port of both the API and the OAuth server as user-scoped settings.
 * They live in one shared instance and are read and written through ApplicationSettingsBase's
 * indexer under each property's own name. The private constructor sets every default at run time
 * from Constants.Defaults, not through DefaultSettingValue attributes.
 */
namespace Imports.Settings;

using System.Configuration;

using Imports.Constants;

/// <summary>
/// The API and OAuth hosts the program talks to, kept in the user.config file of the
/// DeveloperOptionsSettingsProvider; a value missing from the file is its Constants.Defaults value.
/// </summary>
[SettingsProvider(typeof(DeveloperOptionsSettingsProvider))]
public sealed class DeveloperOptions : ApplicationSettingsBase
{
    /// <summary>
    /// Initialized when the type is first used. Because the constructor is private, every caller
    /// shares this one instance and the values it has loaded.
    /// </summary>
    public static DeveloperOptions Default { get; } = new DeveloperOptions();

    private DeveloperOptions()
    {
        // The base class fills Properties from the [UserScopedSetting] properties below, so each
        // name looked up here must match one of them. An unknown name gives null from the
        // collection, and this assignment then throws NullReferenceException.
        Properties[nameof(VeldalinApiProtocol)].DefaultValue = Defaults.Protocol;
        Properties[nameof(VeldalinApiHost)].DefaultValue = Defaults.ApiHost;
        // The port default is given as text. When no stored value exists, ApplicationSettingsBase
        // converts it to the property's int type.
        Properties[nameof(VeldalinApiPort)].DefaultValue = Defaults.Port.ToString();
        Properties[nameof(VeldalinOAuthProtocol)].DefaultValue = Defaults.Protocol;
        Properties[nameof(VeldalinOAuthHost)].DefaultValue = Defaults.AuthHost;
        Properties[nameof(VeldalinOAuthPort)].DefaultValue = Defaults.Port.ToString();
    }

    [UserScopedSetting]
    public string VeldalinApiProtocol
    {
        get => (string)this[nameof(VeldalinApiProtocol)];
        set => this[nameof(VeldalinApiProtocol)] = value;
    }

    [UserScopedSetting]
    public string VeldalinApiHost
    {
        get => (string)this[nameof(VeldalinApiHost)];
        set => this[nameof(VeldalinApiHost)] = value;
    }

    [UserScopedSetting]
    public int VeldalinApiPort
    {
        get => (int)this[nameof(VeldalinApiPort)];
        set => this[nameof(VeldalinApiPort)] = value;
    }

    [UserScopedSetting]
    public string VeldalinOAuthProtocol
    {
        get => (string)this[nameof(VeldalinOAuthProtocol)];
        set => this[nameof(VeldalinOAuthProtocol)] = value;
    }

    [UserScopedSetting]
    public string VeldalinOAuthHost
    {
        get => (string)this[nameof(VeldalinOAuthHost)];
        set => this[nameof(VeldalinOAuthHost)] = value;
    }

    [UserScopedSetting]
    public int VeldalinOAuthPort
    {
        get => (int)this[nameof(VeldalinOAuthPort)];
        set => this[nameof(VeldalinOAuthPort)] = value;
    }
}
