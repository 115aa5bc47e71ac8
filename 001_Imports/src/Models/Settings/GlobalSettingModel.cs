namespace Imports.Models.Settings
{
    /// <summary>
    /// A global setting handed to the editable-grid checks.
    /// </summary>
    public class GlobalSettingModel
    {
    }
}
