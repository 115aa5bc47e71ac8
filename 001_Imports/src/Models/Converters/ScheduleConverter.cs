/*
 * Converts schedule tasks in both directions: import rows become task sync bodies for update, and
 * existing tasks become import rows for export. Dates pass through DateTimeOffsetHelper with the
 * project time zone on both sides. Milestones get special handling each way: on import the finish
 * is forced to the end of the start day and the duration to 1, and on export every finish field is
 * blanked. The private helpers derive the duration, parent name and percent text. The task type
 * the export writes, "Milestone" or "Task", is matched case-insensitively by the import.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Veldalin.Api.Models;
using Veldalin.Imports.Models;
using Veldalin.Utilities.Helpers;

namespace Imports.Models.Converters
{
    public static class ScheduleConverter
    {
        /// <summary>
        /// Fields whose source text is blank or unparsable are left unset rather than cleared. For
        /// example, an Id of "abc" or a PercentComplete of "50%" leaves Id or Percentage at its
        /// default.
        /// </summary>
        public static ScheduleTaskSyncBody ConvertToScheduleTask_Update(ImportScheduleModel importModel, string projectTimeZone)
        {
            // HasChildren is null, not false, when the row has no Children collection.
            var model = new ScheduleTaskSyncBody() { Name = importModel.TaskName, ParentId = importModel.ParentId, HasChildren = importModel.Children?.Any() };

            if (!string.IsNullOrWhiteSpace(importModel.Id) && long.TryParse(importModel.Id, out long id))
                model.Id = id;

            if (!string.IsNullOrWhiteSpace(importModel.Notes))
                model.Notes = importModel.Notes;

            // A null TaskType leaves Milestone null, and any text other than "milestone" in any
            // case sets it to false, e.g. "Task" gives false.
            if (importModel.TaskType != null)
                model.Milestone = importModel.TaskType.Equals("milestone", System.StringComparison.InvariantCultureIgnoreCase);

            // Only "yes" or "no", in any case, sets CriticalPath; blank or other text leaves it
            // unset.
            if (importModel.CriticalPath?.Equals("yes", System.StringComparison.InvariantCultureIgnoreCase) ?? false)
                model.CriticalPath = true;
            else if (importModel.CriticalPath?.Equals("no", System.StringComparison.InvariantCultureIgnoreCase) ?? false)
                model.CriticalPath = false;

            if (long.TryParse(importModel.PercentComplete, out long percentage))
                model.Percentage = percentage;

            model.Start = DateTimeOffsetHelper.ConvertDateTime(importModel.StartDatetime, projectTimeZone);
            // Finish relies on Milestone and Start having been set above, so this must stay after
            // both. A milestone ignores FinishDatetime and ends at the end of its start day.
            model.Finish = model.Milestone == true
                ? DateTimeOffsetHelper.GetEndOfDay(model.Start)
                : DateTimeOffsetHelper.ConvertDateTime(importModel.FinishDatetime, projectTimeZone);

            // Duration reads the Start and Finish just computed, so it must stay after them.
            model.ScheduleDuration = _GetDuration(model.Start, model.Finish, model.Milestone);
            model.BaselineStart = DateTimeOffsetHelper.ConvertDateTime(importModel.BaselineStartDatetime, projectTimeZone);
            model.BaselineFinish = DateTimeOffsetHelper.ConvertDateTime(importModel.BaselineFinishDatetime, projectTimeZone);
            model.ActualStart = DateTimeOffsetHelper.ConvertDateTime(importModel.ActualStartDatetime, projectTimeZone);
            model.ActualFinish = DateTimeOffsetHelper.ConvertDateTime(importModel.ActualFinishDatetime, projectTimeZone);

            // ResourceIds is dereferenced without a null check, so the row must carry a
            // collection; an empty one leaves model.ResourceIds at its default.
            var resourceIdValues = importModel.ResourceIds.Values;

            if (resourceIdValues.Any())
                model.ResourceIds = resourceIdValues.ToArray();

            return model;
        }

        /// <summary>
        /// Builds an export row. Resource names follow the order of scheduleResourcesList, ids with
        /// no match there are dropped, and if none match the result is an empty string rather than
        /// null.
        /// </summary>
        public static ImportScheduleModel ConvertToImportScheduleModel
        (
            ScheduleTask scheduleTask,
            IDictionary<long, string> parentTaskNameDictionary,
            string projectTimezone,
            IList<ScheduleResource>? scheduleResourcesList
        )
        {
            string? resources = null;

            if (scheduleResourcesList != null && scheduleTask.ResourceIds.Length != 0)
            {
                var filteredResources = scheduleResourcesList.Where(sr => scheduleTask.ResourceIds.Contains(sr.Id));
                resources = string.Join(",", filteredResources.Select(sr => sr.Name));
            }

            // A null Milestone is treated as a plain task.
            bool isMilestone = scheduleTask.Milestone ?? false;

            return new ImportScheduleModel
            {
                Id = scheduleTask.Id.ToString(),
                TaskName = scheduleTask.TaskName,
                TaskType = isMilestone ? "Milestone" : "Task",
                StartDatetime = DateTimeOffsetHelper.ToString(scheduleTask.StartDatetime, projectTimezone),
                FinishDatetime = isMilestone ? null : DateTimeOffsetHelper.ToString(scheduleTask.FinishDatetime, projectTimezone),
                ActualStartDatetime = DateTimeOffsetHelper.ToString(scheduleTask.ActualStart, projectTimezone),
                ActualFinishDatetime = isMilestone ? null : DateTimeOffsetHelper.ToString(scheduleTask.ActualFinish, projectTimezone),
                BaselineStartDatetime = DateTimeOffsetHelper.ToString(scheduleTask.BaselineStart, projectTimezone),
                BaselineFinishDatetime = isMilestone ? null : DateTimeOffsetHelper.ToString(scheduleTask.BaselineFinish, projectTimezone),
                PercentComplete = _GetPercent(scheduleTask.Percentage),
                CriticalPath = StringHelper.ToYesNoString(scheduleTask.CriticalPath),
                Notes = scheduleTask.Notes,
                ParentName = _GetParentName(parentTaskNameDictionary, scheduleTask.ParentId),
                Resources = resources,
            };
        }

        #region Private Methods...

        /// <summary>
        /// Milestones always last 1. Otherwise the gap is rounded to whole days with Math.Round's
        /// default banker's rounding: 09:00 Monday to 17:00 Wednesday is 2.33 days and gives 2, and
        /// exactly 2.5 days also gives 2.
        /// </summary>
        private static long? _GetDuration(DateTimeOffset? start, DateTimeOffset? finish, bool? isMilestone)
        {
            if (isMilestone ?? false)
                return 1;

            if (start is null || finish is null)
                return null;
            return (long)Math.Round((finish.Value - start.Value).TotalDays);
        }

        /// <summary>
        /// Returns null for a task with no parent, or for a parent id that is not in the
        /// dictionary.
        /// </summary>
        private static string? _GetParentName(IDictionary<long, string> parentTaskNameDictionary, long? parentId)
            => parentId.HasValue && parentTaskNameDictionary.TryGetValue(parentId.Value, out var parentName)
            ? parentName
            : null;

        /// <summary>
        /// Both null and 0 export as null, so a 0% task shows a blank percent; 40 becomes "40".
        /// </summary>
        private static string? _GetPercent(long? percent)
            => percent is not null && percent != 0
            ? percent.ToString()
            : null;

        #endregion Private Methods...
    }
}
