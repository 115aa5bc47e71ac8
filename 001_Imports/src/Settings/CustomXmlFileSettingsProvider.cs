/*
 * Backs .NET application settings with one XML file instead of the default configuration system.
 * Initialize creates the file if it is absent. GetPropertyValues rereads the file on every call
 * and falls back to each property's DefaultValue for names the file lacks. SetPropertyValues hands
 * all current values to XmlConfigFileHelper, which rewrites the settings section with exactly
 * those entries.
 */
namespace Imports.Settings;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;

public class CustomXmlFileSettingsProvider<TApplicationSettingsBase>
    : SettingsProvider where TApplicationSettingsBase : ApplicationSettingsBase
{
    private readonly string _applicationName;

    private readonly string _userConfigFilePath;

    private readonly XmlConfigFileHelper<TApplicationSettingsBase> _xmlConfigFileHelper =
        new XmlConfigFileHelper<TApplicationSettingsBase>();

    public CustomXmlFileSettingsProvider(string applicationName, string userConfigFilePath)
    {
        _applicationName = applicationName;
        _userConfigFilePath = userConfigFilePath;
    }

    public override string ApplicationName
    {
        get => _applicationName;
        // Assignments are discarded, so the provider always reports the name passed to the
        // constructor.
        set => _ = value;
    }

    public override void Initialize(string name, NameValueCollection config)
    {
        // The file must exist before any read or write, and creating it here means a first run
        // starts from an empty settings section.
        _xmlConfigFileHelper.EnsureCreated(_userConfigFilePath);

        base.Initialize(_applicationName, config);
    }

    public override SettingsPropertyValueCollection GetPropertyValues(
        SettingsContext context,
        SettingsPropertyCollection collection)
    {
        IDictionary<string, SettingStruct> loadedFromXml = _xmlConfigFileHelper.ReadFromFile(_userConfigFilePath);
        var values = new SettingsPropertyValueCollection();

        foreach (SettingsProperty property in collection)
        {
            Type propertyType = Type.GetType(property.PropertyType.FullName);

            var value = new SettingsPropertyValue(property) { IsDirty = false };

            if (loadedFromXml.ContainsKey(property.Name))
            {
                value.SerializedValue = loadedFromXml[property.Name].Value;
                // Stored text is converted to the property's type, so "8080" becomes int 8080, and
                // text that cannot be converted throws here.
                value.PropertyValue = Convert.ChangeType(loadedFromXml[property.Name].Value, propertyType);
            }
            else
            {
                value.SerializedValue = property.DefaultValue;
                value.PropertyValue = Convert.ChangeType(property.DefaultValue, propertyType);
            }

            values.Add(value);
        }

        return values;
    }

    public override void SetPropertyValues(
        SettingsContext context,
        SettingsPropertyValueCollection collection)
    {
        var values = new Dictionary<string, SettingStruct>();

        foreach (SettingsPropertyValue property in collection)
        {
            values.Add(property.Name, new SettingStruct(property));
        }

        // Settings not in this collection disappear from the file, because the helper clears the
        // section before writing.
        _xmlConfigFileHelper.WriteToFile(_userConfigFilePath, values);
    }
}
