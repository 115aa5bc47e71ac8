namespace Imports.Settings;

using System.Configuration;

/// <summary>
/// The user's own settings, kept by the framework's user.config.
/// </summary>
public sealed class Settings : ApplicationSettingsBase
{
    public static Settings Default { get; } = (Settings)Synchronized(new Settings());

    /// <summary>
    /// Whether the program signs in to the FedRAMP (government) server; read at start.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("False")]
    public bool IsFedRampServer
    {
        get => (bool)this[nameof(IsFedRampServer)];
        set => this[nameof(IsFedRampServer)] = value;
    }
}
