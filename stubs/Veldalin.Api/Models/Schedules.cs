// Stands in for the Veldalin SDK and service: schedule tasks and resources, folders and files.
using System;
using System.Collections.Generic;
using System.IO;

namespace Veldalin.Api.Models
{
    public class ScheduleTask
    {
        public long Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The same as <see cref="Name"/>.
        /// </summary>
        public string TaskName { get; set; }

        public long? ParentId { get; set; }

        public DateTimeOffset? StartDatetime { get; set; }

        public DateTimeOffset? FinishDatetime { get; set; }

        public DateTimeOffset? ActualStart { get; set; }

        public DateTimeOffset? ActualFinish { get; set; }

        public DateTimeOffset? BaselineStart { get; set; }

        public DateTimeOffset? BaselineFinish { get; set; }

        public long? Percentage { get; set; }

        public bool? CriticalPath { get; set; }

        public bool? Milestone { get; set; }

        public string Notes { get; set; }

        public long[] ResourceIds { get; set; }
    }

    public class ScheduleTaskSyncBody
    {
        /// <summary>
        /// The task to update; null creates a task.
        /// </summary>
        public long? Id { get; set; }

        public string Name { get; set; }

        public long? ParentId { get; set; }

        public bool? HasChildren { get; set; }

        public string Notes { get; set; }

        public bool? Milestone { get; set; }

        public bool? CriticalPath { get; set; }

        public long? Percentage { get; set; }

        public DateTimeOffset? Start { get; set; }

        public DateTimeOffset? Finish { get; set; }

        public DateTimeOffset? BaselineStart { get; set; }

        public DateTimeOffset? BaselineFinish { get; set; }

        public DateTimeOffset? ActualStart { get; set; }

        public DateTimeOffset? ActualFinish { get; set; }

        public long? ScheduleDuration { get; set; }

        public long[] ResourceIds { get; set; }
    }

    public class ScheduleTaskSyncResponse
    {
        public ScheduleTask[] Tasks { get; set; }

        public ScheduleTaskSyncError[] Errors { get; set; }
    }

    public class ScheduleTaskSyncError
    {
        public string Name { get; set; }

        public IDictionary<string, IEnumerable<string>> Errors { get; set; }
    }

    public class ScheduleResource
    {
        public long Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The resource's id in the schedule file it came from; null for one created by name.
        /// </summary>
        public string SourceUid { get; set; }
    }

    public class ScheduleResourceBody
    {
        public string Name { get; set; }
    }

    public class ProjectFolder
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }

    public class ProjectFile
    {
        public long Id { get; set; }
    }

    public class FileBody
    {
        public long ParentId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Read to its end during the call.
        /// </summary>
        public Stream Data { get; set; }

        /// <summary>
        /// When a file of that name is already in the folder, save this one under a new name.
        /// </summary>
        public bool UniqueName { get; set; }

        public bool ExplicitPermissions { get; set; }
    }
}
