/*
 * Checks for and downloads updates, then applies them and restarts the app; IsUpdateAvailable
 * reports availability.
 */
using System.Threading.Tasks;

namespace Imports.Services;

public interface IUpdateService
{
  bool IsUpdateAvailable { get; }
  Task<bool> CheckForUpdatesAsync();
  Task DownloadUpdatesAsync();
  void ApplyUpdatesAndRestart();
}
