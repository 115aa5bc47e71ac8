namespace Imports;

/// <summary>
///     LaunchDarkly feature flag keys for Imports tool.
/// </summary>
public static class LaunchDarklyKeys
{
  /// <summary>
  /// The key strings must match the flag keys defined in LaunchDarkly exactly; renaming a constant
  /// is fine, but changing its value is not.
  /// </summary>
  public const string ENABLE_EXCEL_EXPORTS = "enable-excel-exports";
  public const string IsFedrampEnabled = "is-fedramp-enabled";
}
