/*
 * Builds the schedule export rows for the current project. It reads all of the project's schedule
 * tasks and then all of its schedule resources, and builds a map from each task id to its task
 * name. Each task is then converted with that map, the resource list and the project's time zone
 * name. It overrides the base ExportService's analytics keys, Type and model population.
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
    /// Exports the project's schedule tasks as import rows, with their dates in the project's time
    /// zone and their parents and resources by name.
    /// </summary>
    public class ScheduleExportService : ExportService<ImportScheduleModel>
    {
        public ScheduleExportService(IVeldalinClient veldalinClient, IApplicationState applicationState) : base(veldalinClient, applicationState)
        {
        }

        // The schedule is a project tool only.
        protected override string CompanyDataDownloadedAnalyticsKey => AnalyticsEvents.ImportsEvents.PROJECT_SCHEDULE_EXISTING_DATA_DOWNLOADED;
        protected override string ProjectDataDownloadedAnalyticsKey => AnalyticsEvents.ImportsEvents.PROJECT_SCHEDULE_EXISTING_DATA_DOWNLOADED;
        protected override string Type => Resources.Schedule;

        protected override async Task<IList<ImportScheduleModel>> _PopulateModelsAsync(bool isProjectLevel, bool isBackup)
        {
            var projectId = _applicationState.Project.Id;
            var tasks = await _veldalinClient.ScheduleTasks.ListAllProjectScheduleTasksAsync(projectId).ConfigureAwait(false);
            var resources = await _veldalinClient.ScheduleResources.ListAllProjectScheduleResourcesAsync(projectId).ConfigureAwait(false);
            // Built once and passed to every conversion. For example, tasks 5 "Pour" and 7 "Cure"
            // give {5: Pour, 7: Cure}. Two tasks with the same id would make ToDictionary throw
            // ArgumentException, which fails the whole export.
            var taskNames = tasks.ToDictionary(task => task.Id, task => task.TaskName);

            // ToList runs every conversion here, so the caller gets finished rows: one per task,
            // in the order the API returned them.
            return tasks.Select(task => ScheduleConverter.ConvertToImportScheduleModel(task, taskNames, _applicationState.ProjectTzName, resources)).ToList();
        }
    }
}
