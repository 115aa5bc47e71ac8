/*
 * Keeps, per refresh, whether the project allows manual calendar edits, with null meaning unknown.
 */
using Imports.Helpers;
using Veldalin.Api;
using System;
using System.Threading.Tasks;

namespace Imports.Services
{
    public class ProjectConfigurationService : IProjectConfigurationService
    {
        private readonly IVeldalinClient _veldalinClient;

        public ProjectConfigurationService(IVeldalinClient veldalinClient)
        {
            _veldalinClient = veldalinClient;
        }

        public bool? CanUpdateSchedule { get; private set; } = null;

        public async Task RefreshProjectConfigurationAsync(long projectId)
        {
            // Reset first, so a failed request, or a response without a ResponseObject, leaves
            // null rather than a previous project's value.
            CanUpdateSchedule = null;
            try
            {
                var projectConfigurationResponse = await _veldalinClient.ProjectConfigurations.GetAsync(projectId).ConfigureAwait(false);
                CanUpdateSchedule = projectConfigurationResponse.ResponseObject.AllowManualCalendarEdits;
            }
            catch (Exception ex)
            {
                BugsnagHelper.Error(ex);
            }
        }
    }
}
