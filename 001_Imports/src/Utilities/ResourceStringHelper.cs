/*
 * Looks up a resource string by key, returning empty for a null key.
 */
namespace Imports.Utilities;


using Properties;

public static class ResourceStringHelper
{
    public static string GetString(string resourceKey) => resourceKey == default ? string.Empty : Resources.ResourceManager.GetString(resourceKey);
}
