using System.Threading.Tasks;

namespace Imports.Services;

/// <summary>
///     Service for migrating users from Squirrel to Velopack by downloading and running the setup installer.
/// </summary>
public interface IVelopackMigrationService
{
  /// <summary>
  ///     Gets whether a migration is available.
  /// </summary>
  bool IsMigrationAvailable { get; }

  /// <summary>
  ///     Checks if a migration is available for the current user.
  ///     Returns true if the user should be migrated from Squirrel to Velopack.
  /// </summary>
  Task<bool> CheckForMigrationAsync();

  /// <summary>
  ///     Downloads the setup installer and runs it to perform the migration.
  ///     The current Squirrel app will be closed and replaced.
  /// </summary>
  Task DownloadAndRunSetupAsync();
}
