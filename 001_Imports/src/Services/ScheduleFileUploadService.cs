/*
 * Uploads a temporary schedule file into the current project's schedules folder. It first asks the
 * API to create or return that folder and throws if the id is not positive. It then streams the
 * temp file into a new file named with a local timestamp and returns the new file's id. Deleting
 * the temp file is a separate call whose failures are only reported.
 */
using Imports.Helpers;
using Veldalin.Api;
using Veldalin.Api.Models;
using Veldalin.Imports.Models;
using System;
using System.Threading.Tasks;

namespace Imports.Services
{
    public class ScheduleFileUploadService : IScheduleFileUploadService
    {
        private readonly IVeldalinClient _veldalinClient;
        private readonly IApplicationState _applicationState;
        private readonly ITempScheduleFileService _tempScheduleFileService;

        public ScheduleFileUploadService(
            IVeldalinClient veldalinClient,
            IApplicationState applicationState,
            ITempScheduleFileService tempScheduleFileService)
        {
            _veldalinClient = veldalinClient;
            _applicationState = applicationState;
            _tempScheduleFileService = tempScheduleFileService;
        }

        public async Task<long> UploadScheduleFileAsync(ScheduleTempFile scheduleTempFile)
        {
            var scheduleFolderId = await _GetScheduleFolderIdAsync().ConfigureAwait(false);
            // An id of zero or below counts as no folder and ends in a VeldalinException with
            // NotFound.
            if (scheduleFolderId > 0)
            {
                return await _UploadScheduleFile(scheduleTempFile, scheduleFolderId).ConfigureAwait(false);
            }

            throw new Veldalin.Api.Exceptions.VeldalinException("Unable to find or create Schedules folder", System.Net.HttpStatusCode.NotFound);
        }

        public void DeleteTempScheduleFile(string fileToDelete)
        {
            try
            {
                _tempScheduleFileService.Delete(fileToDelete);
            }
            catch (Exception ex)
            {
                // Deletion failures are reported at info level and not rethrown.
                BugsnagHelper.Info(ex);
            }
        }

        private async Task<long> _UploadScheduleFile(ScheduleTempFile scheduleTempFile, long parentId)
        {
            // The stream stays open only until the awaited create call returns, so the upload must
            // have read it by then.
            using (var fileStream = _tempScheduleFileService.GetFileStream(scheduleTempFile.TempFilePath))
            {
                var fileBody = new FileBody()
                {
                    ParentId = parentId,
                    Name = _GetFileName(scheduleTempFile.FileName),
                    Data = fileStream,
                    UniqueName = true,
                    ExplicitPermissions = false
                };

                var response = await _veldalinClient.Files.CreateFileAsync(_applicationState.Project.Id, fileBody).ConfigureAwait(false);
                // Assumes a successful response; a null ResponseObject would throw here and reach
                // the caller.
                return response.ResponseObject.Id;
            }
        }

        private async Task<long> _GetScheduleFolderIdAsync()
        {
            var folderResponse = await _veldalinClient.ScheduleIntegrations.CreateSchedulesFoldersAsync(_applicationState.Project.Id).ConfigureAwait(false);
            return folderResponse.ResponseObject.Id;
        }

        /// <summary>
        /// Path.GetFileName drops any directories. The hh and tt formats give a 12-hour time with a
        /// culture AM/PM designator, so plan.xml uploaded at 2:05 PM is named with 02:05 PM before
        /// " - plan.xml".
        /// </summary>
        private static string _GetFileName(string fileToUpload)
        {
            var fileName = System.IO.Path.GetFileName(fileToUpload);
            var now = DateTime.Now;

            return string.Format("{0:MM-dd-yy} at {1:hh:mm tt} - {2}", now, now, fileName);
        }
    }
}
