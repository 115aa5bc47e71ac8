namespace Imports.Settings;

using System.Configuration;
using System.IO;

public abstract class BaseSettingsProvider<TApplicationSettingsBase> : CustomXmlFileSettingsProvider<TApplicationSettingsBase> where TApplicationSettingsBase : ApplicationSettingsBase
{
    #region Properties

    private static string _LocalAppData => System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

    #endregion // Properties

    public BaseSettingsProvider(string companyName, string applicationName) : base(applicationName: applicationName, userConfigFilePath: Path.Combine(_LocalAppData, companyName, applicationName, "user.config")) { }
}
