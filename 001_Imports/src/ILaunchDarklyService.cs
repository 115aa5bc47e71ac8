using Veldalin.Api.Models;

namespace Imports;

/// <summary>
///     Service for interacting with LaunchDarkly feature flags.
/// </summary>
public interface ILaunchDarklyService
{
  /// <summary>
  ///     Sets the user context for feature flag evaluation.
  /// </summary>
  /// <param name="user">The Veldalin user.</param>
  void SetUser(User user);

  /// <summary>
  ///     Evaluates a boolean feature flag.
  /// </summary>
  /// <param name="featureKey">The feature flag key.</param>
  /// <param name="defaultValue">The default value if the flag cannot be evaluated.</param>
  /// <returns>The flag value or default.</returns>
  bool BoolVariation(string featureKey, bool defaultValue = false);

  /// <summary>
  ///     Shuts down the LaunchDarkly client.
  /// </summary>
  void Dispose();

  /// <summary>
  /// Builds the flag evaluation context from the user, and optionally from the company and project,
  /// so flags can differ per company or project. A null id leaves that level out.
  /// </summary>
  void SetContext(string userEmail, long userId, long? companyId = null, long? projectId = null);
}
