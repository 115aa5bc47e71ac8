/*
 * Refreshes a project's configuration; CanUpdateSchedule is nullable, so callers must handle null
 * as well as true and false.
 */
using System.Threading.Tasks;
using Imports.Models;

namespace Imports.Services;

public interface IProjectConfigurationService
{
  bool? CanUpdateSchedule { get; }
  Task RefreshProjectConfigurationAsync(long projectId);
}
