namespace Imports.Settings;

using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// Utility class for writing the settings to an XML config file
/// Optimized for XDocument
/// </summary>
public class XmlConfigFileHelper<TApplicationSettingsBase> where TApplicationSettingsBase : ApplicationSettingsBase
{
    private static class XmlStrings
    {
        /// <summary>
        /// The section element is named after the settings class's full name, so renaming or moving
        /// that class leaves earlier values unread.
        /// </summary>
        internal static string SettingsSectionName => typeof(TApplicationSettingsBase).FullName;
        
        internal static string Configuration => "configuration";

        internal static string UserSettings => "userSettings";

        internal static string Setting => "setting";

        internal static string SerializeAs => "serializeAs";

        internal static string Name => "name";
    }

    public void EnsureCreated(string configFilePath)
    {
        //Check to see if the file exists. If so, end method
        if (File.Exists(configFilePath)) return;

        //If the file does not exist create the directory and the file
        Directory.CreateDirectory(Path.GetDirectoryName(configFilePath));
        // Skeleton layout is configuration, then userSettings, then the section element.
        // ReadFromFile and WriteToFile expect this path.
        var document = new XDocument(
            new XDeclaration("1.0", "utf-8", true.ToString()),
            new XElement(XmlStrings.Configuration, new XElement(XmlStrings.UserSettings, new XElement(XmlStrings.SettingsSectionName))));
        document.Save(configFilePath);
    }

    public IDictionary<string, SettingStruct> ReadFromFile(string configFilePath)
    {
        // Returns null when any level of the path is missing, and the loop below then reads no
        // settings.
        XElement loadSettings(string filePath)
        {
            var document = XDocument.Load(uri: filePath);
            return document?.Element(name: XmlStrings.Configuration)?.Element(name: XmlStrings.UserSettings)?.Element(name: XmlStrings.SettingsSectionName);
        }

        //Create a dictionary to hold the loaded settings = what we are about to create from the file
        var loadedSetting = new Dictionary<string, SettingStruct>();

        //Check to see if it exists to make sure its there and have which files have been loaded
        if (!File.Exists(configFilePath)) return loadedSetting;

        XElement root;

        //This code is just to be sure everything is loaded before trying to do anything
        try
        {
            // A file that does not parse is replaced with an empty skeleton, so every stored value
            // is lost and defaults are used. Other load failures, such as a locked file, go to the
            // caller and the file is kept.
            root = loadSettings(configFilePath);
        }
        catch (System.Xml.XmlException)
        {
            //Unable to parse settings file so it is corrupted
            try
            {
                //Delete the corrupted settings file
                var fileInfo = new FileInfo(fileName: configFilePath)
                {
                    Attributes = FileAttributes.Normal
                };
                // The attributes are reset first so a read-only file can still be deleted. Delete
                // errors are ignored, but if the bad file remains, the reload below throws to the
                // caller.
                fileInfo.Delete();
            }
            catch
            {
                // ignored
            }

            //Create a new copy of the settings file
            EnsureCreated(configFilePath);

            //Load the new settings file
            root = loadSettings(configFilePath);
        }

        foreach (XElement element in root?.Elements(XmlStrings.Setting) ?? Enumerable.Empty<XElement>())
        {
            // A setting without a name attribute is keyed as "".
            string elementName = element.Attribute(XmlStrings.Name)?.Value ?? "";
            var settingElement = new SettingStruct(
                name: elementName,
                value: element.Value ?? "",
                serializeAs: element.Attribute(XmlStrings.SerializeAs)?.Value ?? "");

            // Duplicate setting names make Add throw ArgumentException.
            loadedSetting.Add(elementName, settingElement);
        }

        return loadedSetting;
    }

    /// <summary>
    /// Replaces every setting node in the section with the given settings.
    /// </summary>
    public void WriteToFile(string configFilePath, IDictionary<string, SettingStruct> settings)
    {
        //Make sure the file and everything exists
        EnsureCreated(configFilePath);

        //Load the document for editing
        var settingsDocument = XDocument.Load(uri: configFilePath);

        //Get the settings node
        var applicationSettings = settingsDocument?.Element(name: XmlStrings.Configuration)?.Element(name: XmlStrings.UserSettings)?.Element(name: XmlStrings.SettingsSectionName);

        //If the node does not exist, create it
        if (applicationSettings == null)
        {
            //Make the settings node
            applicationSettings = new XElement(XmlStrings.SettingsSectionName);

            //Add the settings node, under a new userSettings node when that is missing too
            var userSettings = settingsDocument?.Element(name: XmlStrings.Configuration)?.Element(name: XmlStrings.UserSettings);
            if (userSettings == null)
            {
                settingsDocument?.Element(name: XmlStrings.Configuration)?.Add(content: new XElement(XmlStrings.UserSettings, applicationSettings));
            }
            else
            {
                userSettings.Add(content: applicationSettings);
            }
        }

        //Clear the Setting Nodes
        applicationSettings.RemoveNodes();

        // The element's name attribute comes from the struct's Name, not the dictionary key.
        foreach (var setting in settings)
        {
            applicationSettings.Add(new XElement(XmlStrings.Setting,
                new XAttribute(XmlStrings.Name, setting.Value.Name),
                new XAttribute(XmlStrings.SerializeAs, setting.Value.SerializeAs), setting.Value.Value ?? ""));
        }

        // Rewrites the whole file.
        settingsDocument.Save(configFilePath);
    }
}
