/*
 * Stores DeveloperOptions settings in a user.config file under the folder names that AppInfoHelper
 * supplies.
 */
namespace Imports.Settings;

internal class DeveloperOptionsSettingsProvider : BaseSettingsProvider<DeveloperOptions>
{
    public DeveloperOptionsSettingsProvider() : base(companyName: AppInfoHelper.Company, applicationName: AppInfoHelper.DataFolderName) { }
}
