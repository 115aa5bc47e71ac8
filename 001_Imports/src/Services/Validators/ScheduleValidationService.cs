/*
 * Validates schedule imports against the project's existing tasks and, when any row names
 * resources, its existing resources. Both requests start before either is awaited so they run
 * concurrently, and both lists are handed to Validator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veldalin.Api;
using Veldalin.Api.Models;
using Veldalin.Imports;
using Veldalin.Imports.Holders;
using Veldalin.Imports.Models;

namespace Imports.Services.Validators
{
    public class ScheduleValidationService : ValidationService<ScheduleImportsHolder>
    {
        public ScheduleValidationService(IApplicationState applicationState, IVeldalinClient veldalinClient)
            : base(applicationState, veldalinClient)
        {
        }

        public override async Task ValidateAsync(ScheduleImportsHolder scheduleImportsHolder)
        {
            // Not awaited yet, so the task list downloads while resources are being requested and
            // read.
            var listOfScheduleTasks = _veldalinClient.ScheduleTasks.ListAllProjectScheduleTasksAsync(_applicationState.Project.Id);
            Task<IList<ScheduleResource>> listOfScheduleResources = null;

            if (_HasResources(scheduleImportsHolder))
            {
                listOfScheduleResources = _veldalinClient.ScheduleResources.ListAllProjectScheduleResourcesAsync(_applicationState.Project.Id);
            }

            // Starts empty so the SCHEDULE_RESOURCES key is always present, even when no resources
            // were fetched.
            IList<(long Id, string Name, string SourceUid)> existingResources = new List<(long Id, string Name, string SourceUid)>();
            if (listOfScheduleResources != null)
            {
                var resources = await listOfScheduleResources.ConfigureAwait(false);
                existingResources = resources
                    .Select(resource => (resource.Id, resource.Name, resource.SourceUid))
                    .ToList();
            }

            var listOfScheduleTasksInProject = (await listOfScheduleTasks.ConfigureAwait(false))
                .Select(task => (task.Id, task.Name))
                .ToList();

            var validationInputs = new Dictionary<string, IList<object>>
            {
                { ListOfExistingFieldKeys.SCHEDULE_TASKS, listOfScheduleTasksInProject.Cast<object>().ToList() },
                { ListOfExistingFieldKeys.SCHEDULE_RESOURCES, existingResources.Cast<object>().ToList() }
            };

            Validator.Validate<ImportScheduleModel>(scheduleImportsHolder, validationInputs);
        }

        private static bool _HasResources(ScheduleImportsHolder scheduleImportsHolder)
        {
            // True when at least one row has a Resources value other than null, empty or
            // whitespace; if every row has only "" or " ", the resource request is skipped.
            return scheduleImportsHolder.Imports.Any(task => !string.IsNullOrWhiteSpace(task.Resources));
        }
    }
}
