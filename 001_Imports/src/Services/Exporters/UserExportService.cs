/*
 * Builds user export rows either for the current project or for the whole company, chosen by
 * isProjectLevel. The company's work classifications are always fetched first, from the company
 * endpoint even for a project export. They are passed to the converter with every user, together
 * with the level flag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Imports.Models.Converters;
using Imports.Properties;
using Veldalin.Api;
using Veldalin.Imports.Models;
using Veldalin.Utilities.Analytics;

namespace Imports.Services.Exporters
{
    /// <summary>
    /// Exports the company's or the project's directory users as import rows.
    /// </summary>
    public class UserExportService : ExportService<ImportUserModel>
    {
        public UserExportService(IVeldalinClient veldalinClient, IApplicationState applicationState) : base(veldalinClient, applicationState)
        {
        }

        protected override string CompanyDataDownloadedAnalyticsKey => AnalyticsEvents.ImportsEvents.COMPANY_USER_EXISTING_DATA_DOWNLOADED;
        protected override string ProjectDataDownloadedAnalyticsKey => AnalyticsEvents.ImportsEvents.PROJECT_USER_EXISTING_DATA_DOWNLOADED;
        protected override string Type => Resources.Users;

        protected override async Task<IList<ImportUserModel>> _PopulateModelsAsync(bool isProjectLevel, bool isBackup)
        {
            // Read once per export and shared by every conversion below, not fetched again for
            // each user.
            var workClassifications = (await _veldalinClient.WorkClassifications.ListAsync(_applicationState.Company.Id).ConfigureAwait(false)).ResponseObject;

            // Project export: only the users of the current project are read, by project id, and
            // the company user list below is never fetched on this path.
            if (isProjectLevel)
            {
                var projectUsers = await _veldalinClient.Users.ListAllProjectUsersAsync(_applicationState.Project.Id).ConfigureAwait(false);
                return projectUsers.Select(user => UserConverter.ConvertToImportUserModel(user, isProjectLevel, workClassifications)).ToList();
            }

            var companyUsers = await _veldalinClient.Users.ListAllCompanyUsersAsync(_applicationState.Company.Id).ConfigureAwait(false);
            // Company export: every company user becomes one row, in the order the API returned
            // them.
            return companyUsers.Select(user => UserConverter.ConvertToImportUserModel(user, isProjectLevel, workClassifications)).ToList();
        }
    }
}
