using System.Threading.Tasks;
using Imports.Models;

namespace Imports.Services;

/// <summary>
///     Sets and provides service to informe Tool's Access status.
/// </summary>
public interface IToolService
{
  /// <summary>
  /// Each value reflects the most recent refresh. Call the matching Refresh method after the
  /// company or project changes.
  /// </summary>
  ToolAccess CompanyAdminToolAccess { get; }

  ToolAccess CompanyDirectoryToolAccess { get; }

  ToolAccess ProjectAdminToolAccess { get; }

  ToolAccess ProjectDirectoryToolAccess { get; }

  ToolAccess ProjectScheduleToolAccess { get; }

  ToolAccess ProjectPunchToolAccess { get; }

  ToolAccess ProjectSubmittalsToolAccess { get; }

  /// <summary>
  ///     Refreshes the Company level tools access.
  /// </summary>
  /// <param name="companyId">Company id</param>
  Task RefreshCompanyToolAccessAsync(long companyId);

  /// <summary>
  ///     Refreshes the Company and Project tools access.
  /// </summary>
  /// <param name="companyId">Company id</param>
  /// <param name="projectId">Project id</param>
  Task RefreshCompanyAndProjectToolAccessAsync(long companyId, long projectId);

  /// <summary>
  /// Fetches the project directory permission again instead of returning the cached
  /// ProjectDirectoryToolAccess.
  /// </summary>
  Task<ToolAccess> GetLatestProjectDirectoryPermissionAsync(long projectId);
}
