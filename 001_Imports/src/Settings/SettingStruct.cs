/*
 * Holds one setting's name, text value and serialization mode as strings, either read from the XML
 * file or captured from a live SettingsPropertyValue before writing.
 */
namespace Imports.Settings;

using System.Configuration;

public struct SettingStruct
{
    public SettingStruct(string name, string value, string serializeAs)
    {
        Name = name;
        Value = value;
        SerializeAs = serializeAs;
    }

    public SettingStruct(SettingsPropertyValue settingsPropertyValue)
    {
        Name = settingsPropertyValue.Name;
        Value = settingsPropertyValue.PropertyValue?.ToString() ?? "";
        SerializeAs = settingsPropertyValue.Property.SerializeAs.ToString();
    }

    public string Name { get; }

    public string SerializeAs { get; }

    public string Value { get; }
}
