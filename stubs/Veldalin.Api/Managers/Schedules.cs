// Stands in for the Veldalin SDK and service: schedule tasks and resources, the schedules folder,
// and file uploads.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Veldalin.Api.Models;
using Veldalin.Api.Wrappers;

namespace Veldalin.Api.Managers
{
    public class ScheduleTasks
    {
        private readonly VeldalinStore _store;

        internal ScheduleTasks(VeldalinStore store)
        {
            _store = store;
        }

        public Task<IList<ScheduleTask>> ListAllProjectScheduleTasksAsync(long projectId)
        {
            return Remote.Call<IList<ScheduleTask>>(() => _store.ListScheduleTasks(projectId));
        }

        /// <summary>
        /// Creates (no id) or updates (id) the project's tasks; each row comes back as a task,
        /// whose TaskName is the name sent, or as an error.
        /// </summary>
        public Task<IVeldalinResponse<ScheduleTaskSyncResponse>> SyncProjectScheduleTaskAsync(long projectId, IList<ScheduleTaskSyncBody> tasks)
        {
            return Remote.Respond(() => _store.SyncScheduleTasks(projectId, tasks));
        }
    }

    public class ScheduleResources
    {
        private readonly VeldalinStore _store;

        internal ScheduleResources(VeldalinStore store)
        {
            _store = store;
        }

        public Task<IList<ScheduleResource>> ListAllProjectScheduleResourcesAsync(long projectId)
        {
            return Remote.Call<IList<ScheduleResource>>(() => _store.ListScheduleResources(projectId));
        }

        public Task<IVeldalinResponse<ScheduleResource>> CreateScheduleResourceAsync(long projectId, ScheduleResourceBody body)
        {
            return Remote.Respond(() => _store.CreateScheduleResource(projectId, body));
        }
    }

    public class ScheduleIntegrations
    {
        private readonly VeldalinStore _store;

        internal ScheduleIntegrations(VeldalinStore store)
        {
            _store = store;
        }

        /// <summary>
        /// The project's "Schedules" folder, created on first use.
        /// </summary>
        public Task<IVeldalinResponse<ProjectFolder>> CreateSchedulesFoldersAsync(long projectId)
        {
            return Remote.Respond(() => _store.GetOrCreateSchedulesFolder(projectId));
        }
    }

    public class Files
    {
        private readonly VeldalinStore _store;

        internal Files(VeldalinStore store)
        {
            _store = store;
        }

        /// <summary>
        /// Reads the body's stream to its end and saves it in the folder named by ParentId.
        /// </summary>
        public Task<IVeldalinResponse<ProjectFile>> CreateFileAsync(long projectId, FileBody body)
        {
            return Remote.Respond(() => _store.CreateFile(projectId, body, ReadAll(body.Data)));
        }

        private static byte[] ReadAll(Stream data)
        {
            using (var copy = new MemoryStream())
            {
                data.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
