// Stands in for the Veldalin SDK and service: companies, projects, permissions, permission
// templates, regions and work classifications.
using System.Collections.Generic;
using System.Threading.Tasks;
using Veldalin.Api.Models;
using Veldalin.Api.Wrappers;

namespace Veldalin.Api.Managers
{
    public class Companies
    {
        private readonly VeldalinStore _store;

        internal Companies(VeldalinStore store)
        {
            _store = store;
        }

        /// <summary>
        /// The companies the signed-in user is active in.
        /// </summary>
        public Task<IList<Company>> ListAllAsync()
        {
            return Remote.Call<IList<Company>>(() => _store.ListCompanies());
        }

        public Task<IVeldalinResponse<IList<SubmittalStatus>>> ListSubmittalStatuses(long companyId)
        {
            return Remote.Respond<IList<SubmittalStatus>>(() => _store.ListSubmittalStatuses(companyId));
        }
    }

    public class CompanyUsers
    {
        private readonly VeldalinStore _store;

        internal CompanyUsers(VeldalinStore store)
        {
            _store = store;
        }

        /// <summary>
        /// Changes a user's standing in the company: <see cref="FullUser.IsActive"/> false deactivates them there.
        /// </summary>
        public Task UpdateAsync(long companyId, FullUser user)
        {
            return Remote.Call(() => _store.UpdateCompanyUser(companyId, user));
        }
    }

    public class Projects
    {
        private readonly VeldalinStore _store;

        internal Projects(VeldalinStore store)
        {
            _store = store;
        }

        public Task<IList<Project>> ListAllAsync(long companyId)
        {
            return Remote.Call<IList<Project>>(() => _store.ListProjects(companyId));
        }

        public Task<IVeldalinResponse<Project>> GetAsync(long companyId, long projectId)
        {
            return Remote.Respond(() => _store.GetProject(companyId, projectId));
        }
    }

    public class ProjectConfigurations
    {
        private readonly VeldalinStore _store;

        internal ProjectConfigurations(VeldalinStore store)
        {
            _store = store;
        }

        public Task<IVeldalinResponse<ProjectConfiguration>> GetAsync(long projectId)
        {
            return Remote.Respond(() => _store.GetProjectConfiguration(projectId));
        }
    }

    /// <summary>
    /// The signed-in user's access to each tool.
    /// </summary>
    public class Permissions
    {
        private readonly VeldalinStore _store;

        internal Permissions(VeldalinStore store)
        {
            _store = store;
        }

        public Task<IVeldalinResponse<PermissionManifest>> GetCompanyPermissionsAsync(long companyId)
        {
            return Remote.Respond(() => _store.GetCompanyPermissions(companyId));
        }

        public Task<IVeldalinResponse<PermissionManifest>> GetProjectPermissionsAsync(long projectId)
        {
            return Remote.Respond(() => _store.GetProjectPermissions(projectId));
        }
    }

    public class PermissionTemplates
    {
        private readonly VeldalinStore _store;

        internal PermissionTemplates(VeldalinStore store)
        {
            _store = store;
        }

        /// <summary>
        /// Which kind of templates a company listing returns.
        /// </summary>
        public enum FilterType
        {
            /// <summary>
            /// The company's own (company-level) permission templates.
            /// </summary>
            VeldalinDefault,
        }

        public class PermissionTemplatesParameters
        {
            public FilterType? FilterTypes { get; set; }
        }

        /// <summary>
        /// The project templates usable in the project: the company's general ones and the project's own.
        /// </summary>
        public Task<IVeldalinResponse<IList<PermissionTemplate>>> ListForProjectAsync(long projectId)
        {
            return Remote.Respond<IList<PermissionTemplate>>(() => _store.ListProjectPermissionTemplates(projectId));
        }

        /// <summary>
        /// Without a filter, every project template of the company (project-specific ones marked);
        /// with <see cref="FilterType.VeldalinDefault"/>, the company-level templates.
        /// </summary>
        public Task<IVeldalinResponse<IList<PermissionTemplate>>> ListForCompanyAsync(long companyId, PermissionTemplatesParameters parameters = null)
        {
            return Remote.Respond<IList<PermissionTemplate>>(() => _store.ListCompanyPermissionTemplates(companyId, parameters?.FilterTypes));
        }
    }

    public class PermissionTemplateAssignments
    {
        private readonly VeldalinStore _store;

        internal PermissionTemplateAssignments(VeldalinStore store)
        {
            _store = store;
        }

        public Task UpdateAsync(long projectId, PermissionTemplateAssignmentsBody body)
        {
            return Remote.Call(() => _store.AssignPermissionTemplate(projectId, body));
        }
    }

    public class Regions
    {
        private readonly VeldalinStore _store;

        internal Regions(VeldalinStore store)
        {
            _store = store;
        }

        public Task<IVeldalinResponse<IList<Region>>> ListRegionsAsync()
        {
            return Remote.Respond<IList<Region>>(() => _store.ListRegions());
        }

        public Task<IVeldalinResponse<IList<SubRegion>>> ListSubRegionsAsync(string regionId)
        {
            return Remote.Respond<IList<SubRegion>>(() => _store.ListSubRegions(regionId));
        }
    }

    public class WorkClassifications
    {
        private readonly VeldalinStore _store;

        internal WorkClassifications(VeldalinStore store)
        {
            _store = store;
        }

        public Task<IVeldalinResponse<IList<WorkClassification>>> ListAsync(long companyId)
        {
            return Remote.Respond<IList<WorkClassification>>(() => _store.ListWorkClassifications(companyId));
        }
    }
}
