/*
 * Caches the signed-in user's access level for each tool in the current company and project, as
 * reported by the permissions API. Callers refresh either the company alone or the company and
 * project together, then read the properties. Every property starts at None and stays None for any
 * tool the response omits. The direct project-directory query returns a fresh value and leaves the
 * cached properties untouched.
 */
using System.Linq;
using System.Threading.Tasks;
using Imports.Models;
using Veldalin.Api;
using Veldalin.Api.Models;

namespace Imports.Services
{
    public class ToolService : IToolService
    {
        private readonly IVeldalinClient _veldalinClient;

        public ToolAccess CompanyAdminToolAccess { get; private set; } = ToolAccess.None;
        public ToolAccess CompanyDirectoryToolAccess { get; private set; } = ToolAccess.None;
        public ToolAccess ProjectAdminToolAccess { get; private set; } = ToolAccess.None;
        public ToolAccess ProjectDirectoryToolAccess { get; private set; } = ToolAccess.None;
        public ToolAccess ProjectScheduleToolAccess { get; private set; } = ToolAccess.None;
        public ToolAccess ProjectPunchToolAccess { get; private set; } = ToolAccess.None;
        public ToolAccess ProjectSubmittalsToolAccess { get; private set; } = ToolAccess.None;

        public ToolService(IVeldalinClient veldalinClient)
        {
            _veldalinClient = veldalinClient;
        }

        public async Task RefreshCompanyToolAccessAsync(long companyId)
        {
            // Each refresh starts from no access, so a refused call keeps none of the previous company's.
            CompanyAdminToolAccess = ToolAccess.None;
            CompanyDirectoryToolAccess = ToolAccess.None;

            // These are company level, and thus no available
            ProjectAdminToolAccess = ToolAccess.None;
            ProjectDirectoryToolAccess = ToolAccess.None;
            ProjectPunchToolAccess = ToolAccess.None;
            ProjectScheduleToolAccess = ToolAccess.None;
            ProjectSubmittalsToolAccess = ToolAccess.None;

            var permission = (await _veldalinClient.Permissions.GetCompanyPermissionsAsync(companyId).ConfigureAwait(false)).ResponseObject;

            // Tool names match case-insensitively, so a tool reported as "Admin" still fills
            // CompanyAdminToolAccess.
            CompanyAdminToolAccess = _ParsePermissionResponse(permission, "admin");
            CompanyDirectoryToolAccess = _ParsePermissionResponse(permission, "directory");
        }

        public async Task RefreshCompanyAndProjectToolAccessAsync(long companyId, long projectId)
        {
            // Both requests run concurrently. The company refresh clears the project properties
            // while the project call is in flight, but they are filled only after WhenAll, so that
            // clear cannot overwrite them.
            var refreshCompanyPermissionsTask = RefreshCompanyToolAccessAsync(companyId);
            var refreshProjectPermissionsTask = _veldalinClient.Permissions.GetProjectPermissionsAsync(projectId);

            await Task.WhenAll(refreshCompanyPermissionsTask, refreshProjectPermissionsTask).ConfigureAwait(false);

            // Reading Result here does not block, because WhenAll has already completed this task;
            // a failure in either request surfaces from the await above instead.
            var projectPermission = refreshProjectPermissionsTask.Result.ResponseObject;

            ProjectAdminToolAccess = _ParsePermissionResponse(projectPermission, "admin");
            ProjectDirectoryToolAccess = _ParsePermissionResponse(projectPermission, "directory");
            // Punch, schedule and submittals map to the API tool names punch_list, calendar and
            // submittal_log, which differ from the property names.
            ProjectPunchToolAccess = _ParsePermissionResponse(projectPermission, "punch_list");
            ProjectScheduleToolAccess = _ParsePermissionResponse(projectPermission, "calendar");
            ProjectSubmittalsToolAccess = _ParsePermissionResponse(projectPermission, "submittal_log");
        }

        /// <summary>
        /// Retrieves the authenticated user's project-level directory permission.
        /// </summary>
        /// <returns>Their project-level directory permission.</returns>
        public async Task<ToolAccess> GetLatestProjectDirectoryPermissionAsync(long projectId)
        {
            var projectPermission = (await _veldalinClient.Permissions.GetProjectPermissionsAsync(projectId).ConfigureAwait(false)).ResponseObject;
            return _ParsePermissionResponse(projectPermission, "directory");
        }

        /// <summary>
        /// Returns None when the manifest, its tool list, the matching tool or its access level is
        /// missing, and also when ToolAccess.Parse yields null. Only the first tool with the given
        /// name counts.
        /// </summary>
        private static ToolAccess _ParsePermissionResponse(PermissionManifest permission, string toolName)
        {
            return ToolAccess.Parse(permission?.Tools?.FirstOrDefault(p => string.Equals(p.Name, toolName, System.StringComparison.OrdinalIgnoreCase))?.UserAccessLevel?.Name)
                ?? ToolAccess.None;
        }
    }
}
